#!/bin/bash
# Makes the Graph stand-in's self-signed certificate for 127.0.0.1, and a CA bundle with it for SSL_CERT_FILE.
set -e
dir="$(cd "$(dirname "$0")" && pwd)/.cert"
[ -f "$dir/bundle.pem" ] && exit 0
mkdir -p "$dir"
openssl req -x509 -newkey rsa:2048 -nodes -days 3650 -subj /CN=127.0.0.1 -addext subjectAltName=IP:127.0.0.1 \
    -keyout "$dir/key.pem" -out "$dir/cert.pem" 2>/dev/null
cat /etc/ssl/certs/ca-certificates.crt "$dir/cert.pem" > "$dir/bundle.pem"
