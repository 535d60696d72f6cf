#!/bin/bash
# Starts the built web application on http://127.0.0.1:$PORT (default 8080): runs the database update step when
# there is no database yet, then the SMTP stand-in on $SMTP_PORT (the port in Web.config, 2525; mail goes to
# $RUN_DIR/posta) and fastcgi-mono-server4 behind nginx. Logs, pid and temp files go to $RUN_DIR (run/).
set -euo pipefail
ROOT=$(cd "$(dirname "$0")/.." && pwd)
WEB=${WEB_ROOT:-$ROOT/002_Web/src}
PORT=${PORT:-8080}
FCGI_PORT=${FCGI_PORT:-9000}
RUN=${RUN_DIR:-$ROOT/run}
SMTP_PORT=${SMTP_PORT:-2525}
mkdir -p "$RUN/tmp"
export TMPDIR="$RUN/tmp"
if [ ! -f "$WEB/App_Data/Sklad.sqlite" ]; then
    mono "$ROOT/003_AktualizaceDatabaze/bin/Debug/net48/AktualizaceDatabaze.exe" "$WEB"
fi
sed -e "s|@PORT@|$PORT|; s|@FCGI_PORT@|$FCGI_PORT|; s|@WEB@|$WEB|; s|@RUN@|$RUN|g" "$ROOT/scripts/nginx.conf" > "$RUN/nginx.conf"
OPENSSL_CONF="$ROOT/stubs/SmtpServer/openssl.cnf" nohup dotnet "$ROOT/stubs/SmtpServer/bin/Debug/net10.0/SmtpServer.dll" \
    "$SMTP_PORT" "$RUN/posta" "$ROOT/stubs/SmtpServer/cert/localhost.crt" "$ROOT/stubs/SmtpServer/cert/localhost.key" > "$RUN/smtp.log" 2>&1 &
echo $! > "$RUN/smtp.pid"
nohup fastcgi-mono-server4 /applications=/:"$WEB" /socket=tcp:127.0.0.1:"$FCGI_PORT" > "$RUN/fastcgi.log" 2>&1 &
echo $! > "$RUN/fastcgi.pid"
nginx -p "$RUN" -c "$RUN/nginx.conf" 2>/dev/null
echo "Started: http://127.0.0.1:$PORT/ (stop: scripts/stop.sh)"
