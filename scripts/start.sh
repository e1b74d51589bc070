#!/usr/bin/env bash
# Builds and starts the site at http://localhost:8080 (MariaDB, fastcgi-mono-server4, nginx) and keeps it running.
#   --fresh  sets the database up anew from db/schema.sql and db/seed.sql
set -euo pipefail
root=$(cd "$(dirname "$0")/.." && pwd)
run=$root/run
mkdir -p "$run/tmp"

service mariadb start >/dev/null
if [[ ${1:-} == --fresh ]]; then mysql -e "DROP DATABASE IF EXISTS melsavel"; fi
mysql -e "CREATE DATABASE IF NOT EXISTS melsavel;
          CREATE USER IF NOT EXISTS 'melsavel'@'localhost' IDENTIFIED BY 'melsavel';
          GRANT ALL ON melsavel.* TO 'melsavel'@'localhost';"
if [[ -z $(mysql -N -e "SHOW TABLES FROM melsavel") ]]; then
    cat "$root/db/schema.sql" "$root/db/seed.sql" | mysql melsavel
fi

dotnet build "$root/src/MELSAVEL.csproj" -nologo -v q

cat > "$run/nginx.conf" <<CONF
daemon off;
pid $run/nginx.pid;
error_log $run/nginx-error.log;
events {}
http {
    access_log off;
    client_body_temp_path $run/tmp/body;
    fastcgi_temp_path $run/tmp/fastcgi;
    proxy_temp_path $run/tmp/proxy;
    uwsgi_temp_path $run/tmp/uwsgi;
    scgi_temp_path $run/tmp/scgi;
    server {
        listen 127.0.0.1:8080;
        server_name localhost;
        root $root/src;
        location / {
            include /etc/nginx/fastcgi_params;
            fastcgi_param PATH_INFO "";
            fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
            fastcgi_pass 127.0.0.1:9000;
        }
    }
}
CONF

trap 'kill $(jobs -p) 2>/dev/null' EXIT
fastcgi-mono-server4 /applications=/:"$root/src" /socket=tcp:127.0.0.1:9000 >"$run/fastcgi.log" 2>&1 &
nginx -c "$run/nginx.conf" &
echo "site starting at http://localhost:8080/ (the first page compiles the views)"
wait
