#!/bin/bash
# Starts the program on 127.0.0.1: the SQL Server stand-in, the CRM stand-in, and the example site
# (site/, laid out by build.sh) under Mono's fastcgi-mono-server4 behind nginx. Ctrl-C stops them all.
# Settings: SITE_PORT, SQL_PORT, CRM_PORT, FCGI_PORT, DATA_DIR (the SQL stand-in's database file).
set -e
cd "$(dirname "$0")"
SITE_PORT=${SITE_PORT:-8080} SQL_PORT=${SQL_PORT:-14330} CRM_PORT=${CRM_PORT:-5081} FCGI_PORT=${FCGI_PORT:-9000}
DATA_DIR=${DATA_DIR:-./data}

missing=""
for p in mono-devel mono-fastcgi-server4 libmono-system-web4.0-cil libmono-system-web-extensions4.0-cil libmono-system-data4.0-cil nginx curl; do
    dpkg -s $p >/dev/null 2>&1 || missing="$missing $p"
done
if [ -n "$missing" ]; then
    apt-get update && DEBIAN_FRONTEND=noninteractive apt-get install -y $missing
fi
SQL_DLL=stubs/SqlServer/bin/Debug/net10.0/SqlServer.dll CRM_DLL=stubs/CrmService/bin/Debug/net10.0/CrmService.dll
[ -f site/bin/CustomerPortal.dll ] || bash build.sh --no-tests
[ -f $SQL_DLL ] || dotnet build stubs/SqlServer
[ -f $CRM_DLL ] || dotnet build stubs/CrmService

RUN=$(mktemp -d)
pids=""
stop() {
    trap - EXIT INT TERM
    for pid in $pids; do kill $pid 2>/dev/null || true; done
    wait 2>/dev/null
    rm -rf "$RUN"
}
trap stop EXIT
trap 'exit 130' INT
trap 'exit 143' TERM
wait_port() {
    for i in $(seq 100); do (exec 3<>/dev/tcp/127.0.0.1/$1) 2>/dev/null && return; sleep 0.2; done
    echo "nothing listens on port $1" >&2; exit 1
}

mkdir -p "$DATA_DIR"
dotnet $SQL_DLL $SQL_PORT "$DATA_DIR/CustomerPortal.db" & pids="$pids $!"
dotnet $CRM_DLL $CRM_PORT & pids="$pids $!"
wait_port $SQL_PORT
wait_port $CRM_PORT

# each run serves its own copy of the site, with the SQL port in its web.config
cp -r site "$RUN/site"
sed "s/127\.0\.0\.1,14330/127.0.0.1,$SQL_PORT/" example/web.config > "$RUN/site/web.config"
fastcgi-mono-server4 /applications=/:"$RUN/site" /socket=tcp:127.0.0.1:$FCGI_PORT /printlog=false \
    >"$RUN/mono.log" 2>&1 & pids="$pids $!"
cat > "$RUN/nginx.conf" <<EOF
user $(id -un);
worker_processes 1;
pid $RUN/nginx.pid;
error_log $RUN/nginx-error.log;
events { worker_connections 256; }
http {
    include /etc/nginx/mime.types;
    access_log off;
    client_max_body_size 20m;
    client_body_temp_path $RUN/body;
    fastcgi_temp_path $RUN/fastcgi;
    proxy_temp_path $RUN/proxy;
    uwsgi_temp_path $RUN/uwsgi;
    scgi_temp_path $RUN/scgi;
    server {
        listen 127.0.0.1:$SITE_PORT;
        root $RUN/site;
        location ~* ^/(Scripts|DesktopModules/[^/]+/Assets)/ { }
        location / {
            include /etc/nginx/fastcgi_params;
            fastcgi_param PATH_INFO "";
            fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
            fastcgi_pass 127.0.0.1:$FCGI_PORT;
        }
    }
}
EOF
nginx -c "$RUN/nginx.conf" -p "$RUN" -e "$RUN/nginx-error.log" -g 'daemon off;' & pids="$pids $!"

URL=http://127.0.0.1:$SITE_PORT/Default.aspx
for i in $(seq 300); do
    code=$(curl -s -o /dev/null -w '%{http_code}' "$URL" || true)
    case $code in 000|502|503|504) sleep 0.5 ;; *) break ;; esac
done
case $code in 000|502|503|504) echo "the site does not answer" >&2; cat "$RUN/mono.log" >&2; exit 1 ;; esac
echo "Portal:      $URL"
echo "Admin:       $URL?module=CustomerPortalAdmin"
echo "CRM service: http://127.0.0.1:$CRM_PORT"
echo "Ctrl-C stops everything."
wait -n
