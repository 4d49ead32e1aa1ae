#!/usr/bin/env bash
# Builds the library and serves this example site on 127.0.0.1: the SQL Server stand-in, Debian's
# fastcgi-mono-server4 (ASP.NET under Mono) and nginx in front of it. Ctrl-C stops all three.
# PORT sets the site's port (8080). The stand-in's port is the one in Web.config.
set -euo pipefail
site=$(cd "$(dirname "$0")" && pwd)
port=${PORT:-8080}
work=$(mktemp -d)
pids=()
trap 'kill "${pids[@]}" 2>/dev/null; wait; rm -rf "$work"' EXIT

dotnet build "$site/../stubs/SqlServer" -o "$work/stub" -v quiet -nologo
dotnet build "$site/../src" -o "$work/library" -v quiet -nologo
mkdir -p "$site/bin"
cp "$work/library/Selrira.Globalization.Mvc.dll" "$site/bin/"

mono "$work/stub/SqlServerStub.exe" 14331 "$work/resources.db" & pids+=($!)
TMPDIR="$work" fastcgi-mono-server4 /applications=/:"$site" /socket=tcp:127.0.0.1:9081 & pids+=($!)
cat > "$work/nginx.conf" <<CONF
daemon off;
pid $work/nginx.pid;
error_log $work/nginx-error.log;
events {}
http {
    access_log off;
    server {
        listen 127.0.0.1:$port;
        location / {
            include /etc/nginx/fastcgi_params;
            fastcgi_param PATH_INFO "";
            fastcgi_param SCRIPT_FILENAME $site\$fastcgi_script_name;
            fastcgi_pass 127.0.0.1:9081;
        }
    }
}
CONF
nginx -c "$work/nginx.conf" & pids+=($!)

echo "Example site: http://127.0.0.1:$port/Home/Index (the first request compiles the pages; Ctrl-C stops)"
wait
