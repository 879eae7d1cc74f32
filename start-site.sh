#!/bin/bash
# Builds the results site and serves it at http://127.0.0.1:8080/Results.aspx: fastcgi-mono-server4
# on 127.0.0.1:9000 behind nginx, configured by MailPerformanceMonitorWeb/nginx.conf.
# Run as root after setup.sh; running it again restarts the site with a fresh build.
set -e
cd "$(dirname "$0")/MailPerformanceMonitorWeb"
dotnet build -nologo -v q MailPerformanceMonitorWeb.csproj
pkill -f "fastcgi-mono-server4.exe /applications=/:" || true
pkill -f "nginx -p .*/MailPerformanceMonitorWeb/ -c nginx.conf" || true
sleep 1
nohup fastcgi-mono-server4 /applications=/:$PWD /socket=tcp:127.0.0.1:9000 >/dev/null 2>&1 &
nginx -p "$PWD/" -c nginx.conf
for i in $(seq 120); do
  curl -sf -o /dev/null http://127.0.0.1:8080/Results.aspx && exit 0
  sleep 1
done
echo "The results site did not start" >&2
exit 1
