#!/usr/bin/env bash
# Builds the control and the demo page, then serves SELREREX.Web.UI.TreeGridDemo with Mono's
# ASP.NET FastCGI server (127.0.0.1:9000) behind nginx (http://127.0.0.1:8080/Default.aspx).
# Stop both with: bash demo/stop.sh
set -eu
top=$(cd "$(dirname "$0")/.." && pwd)
cd "$top"
dotnet build SELREREX.Web.UI.TreeGridDemo/SELREREX.Web.UI.TreeGridDemo.csproj -nologo -v q
bash demo/stop.sh 2>/dev/null || true
mkdir -p demo/run
export MONO_IOMAP=all
nohup fastcgi-mono-server4 --applications=/:"$top/SELREREX.Web.UI.TreeGridDemo" \
    --socket=tcp:127.0.0.1:9000 > demo/run/fastcgi.log 2>&1 &
echo $! > demo/run/fastcgi.pid
nginx -p "$top/demo/" -c "$top/demo/nginx.conf" > demo/run/nginx.log 2>&1
for i in $(seq 1 60); do
    if curl -sf -o /dev/null http://127.0.0.1:8080/Default.aspx; then break; fi
    sleep 1
done
echo "TreeGrid demo: http://127.0.0.1:8080/Default.aspx"
