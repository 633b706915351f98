#!/usr/bin/env bash
# ./run.sh start: installs what is missing, builds, starts PostgreSQL, the Stripe stand-in and the site on http://127.0.0.1:8080
# ./run.sh test:  the same on a fresh database, then runs the tests against the started site
set -e
cd "$(dirname "$0")"
mkdir -p .run
if ! { command -v fastcgi-mono-server4 && command -v nginx && command -v pg_ctlcluster && command -v mcs && command -v python3; } >/dev/null; then
    apt-get update -q
    DEBIAN_FRONTEND=noninteractive apt-get install -y -q mono-complete mono-fastcgi-server4 nginx postgresql python3
fi
for f in .run/*.pid; do [ -f "$f" ] && kill "$(cat "$f")" 2>/dev/null || true; rm -f "$f"; done
sleep 1

pg=$(ls /etc/postgresql | sort -n | tail -1)
pg_ctlcluster "$pg" main start 2>/dev/null || true
until su postgres -c "psql -qc 'select 1'" >/dev/null 2>&1; do sleep 1; done
[ "$1" = test ] && su postgres -c "dropdb --if-exists --force thechefday"
su postgres -c "psql -qc \"create role thechefday login password 'thechefday'\"" 2>/dev/null || true
su postgres -c "createdb -O thechefday thechefday" 2>/dev/null || true

nohup python3 stubs/stripe_stub.py 12111 > .run/stripe.log 2>&1 & echo $! > .run/stripe.pid
dotnet build src/TheChefDay.csproj -nologo -v q
nohup fastcgi-mono-server4 /applications=/:"$PWD/src" /socket=tcp:127.0.0.1:9000 > .run/fastcgi.log 2>&1 & echo $! > .run/fastcgi.pid
nohup nginx -p "$PWD/" -c nginx.conf > .run/nginx.log 2>&1 &
for i in $(seq 120); do curl -sf -o /dev/null http://127.0.0.1:8080/Chef/Pricing && break; sleep 2; done
echo "site on http://127.0.0.1:8080"

if [ "$1" = test ]; then
    dotnet test tests/TheChefDay.Tests.csproj
fi
