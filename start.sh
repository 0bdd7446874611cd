#!/bin/bash
# Builds the library and the stand-ins into web/bin, makes the sample databases where they are missing,
# and serves web/ on http://127.0.0.1:PORT/ (8080 by default; FastCGI on PORT+1) until stopped.
# Usage: ./start.sh [PORT]
set -e
port=${1:-8080}
web=$(cd "$(dirname "$0")/web" && pwd)
dotnet build "$web/../src/MqDashBoard.csproj" -o "$web/bin" -nologo -v q
cd "$web"
[ -f App_Data/census.db ] || { cat ../stubs/schema.sql App_Data/census.sql | sqlite3 App_Data/census.db.tmp && mv App_Data/census.db.tmp App_Data/census.db; }
[ -f App_Data/sales.db ] || { sqlite3 App_Data/sales.db.tmp < App_Data/sales.sql && mv App_Data/sales.db.tmp App_Data/sales.db; }

run=$(mktemp -d)
cat > "$run/nginx.conf" <<CONF
daemon off;
user $(id -un) $(id -gn);
pid $run/nginx.pid;
error_log stderr;
events {}
http {
    access_log off;
    client_body_temp_path $run/body;
    fastcgi_temp_path $run/fastcgi;
    proxy_temp_path $run/proxy;
    uwsgi_temp_path $run/uwsgi;
    scgi_temp_path $run/scgi;
    server {
        listen 127.0.0.1:$port;
        root $web;
        location / {
            include /etc/nginx/fastcgi_params;
            fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
            fastcgi_index Default.aspx;
            fastcgi_pass 127.0.0.1:$((port + 1));
        }
    }
}
CONF
fastcgi-mono-server4 /applications=/:"$web" /socket=tcp:127.0.0.1:$((port + 1)) &
mono_pid=$!
nginx -p "$run" -e stderr -c "$run/nginx.conf" &
nginx_pid=$!
trap 'kill $mono_pid $nginx_pid 2>/dev/null; wait; rm -rf "$run"' EXIT
trap 'exit 0' INT TERM
echo "Serving http://127.0.0.1:$port/Default.aspx (Ctrl-C stops)"
wait -n
