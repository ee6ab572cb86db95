#!/bin/bash
# Starts the Microsoft Graph stand-in on https://127.0.0.1:5443 and the program against it; the
# stand-in stops when the program ends.
set -e
cd "$(dirname "$0")/.."
stubs/make-cert.sh
export SSL_CERT_FILE="$PWD/stubs/.cert/bundle.pem" GRAPH_BASE_URL=https://127.0.0.1:5443/v1.0 GRAPH_AUTHORITY_HOST=https://127.0.0.1:5443
dotnet build stubs/GraphServer -v q -nologo
dotnet stubs/GraphServer/bin/Debug/net10.0/GraphServer.dll https://127.0.0.1:5443 stubs/.cert/cert.pem stubs/.cert/key.pem &
trap "kill $!" EXIT
dotnet run --project src
