#!/bin/bash
# Makes, when missing, the self-signed certificate for 127.0.0.1 that the Graph stand-in serves,
# and a CA bundle (the system's plus it) for SSL_CERT_FILE, in stubs/.cert (not tracked).
set -e
dir="$(cd "$(dirname "$0")" && pwd)/.cert"
[ -f "$dir/bundle.pem" ] && exit 0
mkdir -p "$dir"
openssl req -x509 -newkey rsa:2048 -nodes -days 3650 -subj /CN=127.0.0.1 -addext subjectAltName=IP:127.0.0.1 \
    -keyout "$dir/key.pem" -out "$dir/cert.pem" 2>/dev/null
cat /etc/ssl/certs/ca-certificates.crt "$dir/cert.pem" > "$dir/bundle.pem"
