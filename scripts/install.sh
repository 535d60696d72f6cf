#!/bin/bash
# Installs what the project needs on a Debian machine (as root): Mono, the web host, nginx, SQLite for Mono,
# then the browser scripts from npm. NuGet packages come with the build.
set -euo pipefail
ROOT=$(cd "$(dirname "$0")/.." && pwd)
export DEBIAN_FRONTEND=noninteractive
apt-get update -qq
apt-get install -y -qq mono-devel mono-fastcgi-server4 nginx-light libmono-sqlite4.0-cil \
    libmono-microsoft-web-infrastructure1.0-cil openssl ca-certificates > /dev/null
(cd "$ROOT/002_Web/src" && npm ci --no-audit --no-fund)
# The SMTP stand-in's certificate for localhost, trusted by Mono (update-ca-certificates runs Mono's hook).
CERT="$ROOT/stubs/SmtpServer/cert"
if [ ! -f "$CERT/localhost.crt" ]; then
    mkdir -p "$CERT"
    openssl req -x509 -newkey rsa:2048 -nodes -days 3650 -subj "/CN=localhost" -addext "subjectAltName=DNS:localhost" \
        -keyout "$CERT/localhost.key" -out "$CERT/localhost.crt" 2> /dev/null
fi
cp "$CERT/localhost.crt" /usr/local/share/ca-certificates/sklad-smtp-localhost.crt
update-ca-certificates > /dev/null
# Mono's TLS reads its own copy of the store (/usr/share/.mono/new-certs/Trust, a file per subject hash);
# where the hook left the certificate out of it, sync that copy from the whole bundle again.
TRUST="/usr/share/.mono/new-certs/Trust/$(openssl x509 -subject_hash -noout -in "$CERT/localhost.crt").0"
if [ "$(openssl x509 -noout -fingerprint -in "$TRUST" 2> /dev/null)" != "$(openssl x509 -noout -fingerprint -in "$CERT/localhost.crt")" ]; then
    cert-sync /etc/ssl/certs/ca-certificates.crt > /dev/null
fi
# The application reaches the stand-in by the name in its certificate, localhost.
getent ahostsv4 localhost > /dev/null || echo "127.0.0.1 localhost" >> /etc/hosts
