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
