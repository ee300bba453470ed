#!/usr/bin/env bash
# ./run.sh start  installs what is missing, builds, starts the site with every stand-in, prints its
#                 address and runs until Ctrl-C.
# ./run.sh test   the same, then runs the tests and stops what it started.
set -euo pipefail
cd "$(dirname "$0")"
ROOT=$PWD
RUN=$ROOT/.run

if ! dpkg -s mono-complete mono-fastcgi-server4 nginx python3-aiosmtpd >/dev/null 2>&1; then
    apt-get update
    DEBIAN_FRONTEND=noninteractive apt-get install -y mono-complete mono-fastcgi-server4 nginx python3-aiosmtpd
fi

dotnet build -nologo

rm -rf "$RUN" && mkdir -p "$RUN/nginx"
trap 'kill $(jobs -p) 2>/dev/null || true' EXIT
ENCRYPT_PWD=$(sed -n 's/.*key="EncryptPwd" value="\([^"]*\)".*/\1/p' src/EventRegister1/Web.config)
(cd stubs/ActivityApi && exec dotnet bin/Debug/net10.0/ActivityApi.dll --urls http://127.0.0.1:5100 --EncryptPwd "$ENCRYPT_PWD") > "$RUN/stubs.log" 2>&1 &
PYTHONUNBUFFERED=1 /usr/bin/python3 -m aiosmtpd -n -l 127.0.0.1:25 > "$RUN/mail.log" 2>&1 &
fastcgi-mono-server4 --applications=/:"$ROOT/src/EventRegister1" --socket=tcp:127.0.0.1:9001 > "$RUN/fastcgi.log" 2>&1 &
nginx -p "$ROOT/" -c deploy/nginx.conf -e "$RUN/nginx-error.log" &

for i in $(seq 120); do
    curl -sf -o /dev/null http://127.0.0.1:8080/Home/Index && curl -sf -o /dev/null http://127.0.0.1:5100/api/Activity/OrtherActivityInfo/0 && break
    sleep 1
done

if [ "${1:-}" = test ]; then
    SMTP_LOG="$RUN/mail.log" dotnet test tests/EventRegister1.Tests --no-build
else
    echo "The site runs at http://127.0.0.1:8080/ (logs and received mail in .run/). Ctrl-C stops it."
    wait
fi
