#!/usr/bin/env bash
# ./run.sh start  serves the API at http://localhost:8080 with the sample data, until interrupted.
# ./run.sh test   does the same, runs the tests in tests/ against it, stops it and exits with their status.
set -euo pipefail
cd "$(dirname "$(readlink -f "$0")")"
root=$(pwd)
tmp=$(mktemp -d)
chmod 755 "$tmp" && chown postgres "$tmp"

missing=""
for pair in mono:mono-complete fastcgi-mono-server4:mono-fastcgi-server4 nginx:nginx-light /usr/lib/postgresql/15/bin/initdb:postgresql; do
    command -v "${pair%%:*}" >/dev/null || missing="$missing ${pair#*:}"
done
if [ -n "$missing" ]; then
    apt-get update -qq
    DEBIAN_FRONTEND=noninteractive apt-get install -y -qq $missing
fi
pgbin=$(ls -d /usr/lib/postgresql/*/bin | sort -V | tail -n 1)

stop() {
    [ -f "$tmp/nginx.pid" ] && kill "$(cat "$tmp/nginx.pid")" 2>/dev/null || true
    [ -n "${fastcgi:-}" ] && kill "$fastcgi" 2>/dev/null || true
    runuser -u postgres -- "$pgbin/pg_ctl" -D "$tmp/pg" -m fast stop >/dev/null 2>&1 || true
    rm -rf "$tmp"
}
trap stop EXIT
trap "exit 130" INT TERM

# PostgreSQL: a cluster of our own on 127.0.0.1:5433, with the schema and the sample data.
runuser -u postgres -- "$pgbin/initdb" -D "$tmp/pg" -A trust -U postgres >/dev/null
runuser -u postgres -- "$pgbin/pg_ctl" -D "$tmp/pg" -l "$tmp/pg/log" -w \
    -o "-p 5433 -k $tmp -c listen_addresses=127.0.0.1" start >/dev/null
psql="psql -q -v ON_ERROR_STOP=1 -h 127.0.0.1 -p 5433 -U postgres"
$psql -c "CREATE DATABASE melradex"
$psql -d melradex -f core/Sql/schema.sql -f core/Sql/sample.sql >/dev/null

dotnet build src/MelraDex.InternalApi.csproj -nologo -v q -clp:ErrorsOnly

# Mono's FastCGI server hosts the app in IIS's place; nginx serves it at 127.0.0.1:8080.
# S3 URLs are signed locally: placeholder credentials keep the SDK from looking for others.
export AWS_ACCESS_KEY_ID=${AWS_ACCESS_KEY_ID:-placeholder-access-key}
export AWS_SECRET_ACCESS_KEY=${AWS_SECRET_ACCESS_KEY:-placeholder-secret-key}
fastcgi-mono-server4 /applications=/:"$root/src" /socket=tcp:127.0.0.1:9000 >"$tmp/fastcgi.log" 2>&1 &
fastcgi=$!
cat >"$tmp/nginx.conf" <<CONF
pid $tmp/nginx.pid;
error_log $tmp/nginx-error.log;
events {}
http {
    access_log off;
    client_body_temp_path $tmp/body;
    fastcgi_temp_path $tmp/fastcgi;
    proxy_temp_path $tmp/proxy;
    scgi_temp_path $tmp/scgi;
    uwsgi_temp_path $tmp/uwsgi;
    server {
        listen 127.0.0.1:8080;
        root $root/src;
        location / {
            fastcgi_pass 127.0.0.1:9000;
            include /etc/nginx/fastcgi_params;
            fastcgi_param PATH_INFO "";
            fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
        }
    }
}
CONF
nginx -c "$tmp/nginx.conf"
for i in $(seq 1 120); do
    code=$(curl -s -o /dev/null -w '%{http_code}' http://localhost:8080/api/v1.0/jobs/Sites || true)
    [ "$code" = 417 ] && break
    sleep 1
done
[ "$code" = 417 ] || { echo "the service did not start (last answer: $code)"; cat "$tmp/fastcgi.log"; exit 1; }

case "${1:-}" in
    start)
        echo "Serving http://localhost:8080 (sample token: sample-token); Ctrl+C stops it."
        tail -f --pid="$fastcgi" "$tmp/fastcgi.log" &
        wait "$fastcgi"
        ;;
    test)
        dotnet test tests -nologo
        ;;
    *)
        echo "usage: $0 start|test"; exit 2
        ;;
esac
