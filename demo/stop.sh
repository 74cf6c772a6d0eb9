#!/usr/bin/env bash
# Stops the nginx and FastCGI server that demo/start.sh started.
top=$(cd "$(dirname "$0")/.." && pwd)
[ -f "$top/demo/run/nginx.pid" ] && kill "$(cat "$top/demo/run/nginx.pid")" 2>/dev/null
[ -f "$top/demo/run/fastcgi.pid" ] && kill "$(cat "$top/demo/run/fastcgi.pid")" 2>/dev/null
rm -f "$top/demo/run/nginx.pid" "$top/demo/run/fastcgi.pid"
exit 0
