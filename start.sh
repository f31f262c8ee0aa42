#!/usr/bin/env bash
# Builds the site, writes the sample prices and starts it on http://127.0.0.1:8080/:
# fastcgi-mono-server4 on 127.0.0.1:9000 behind nginx. README.md says how to stop both.
set -e
cd "$(dirname "$0")"
dotnet build src
python3 stubs/write_prices.py
mkdir -p run
export WEBQUERY_DATA="$PWD/stubs/data"
nohup fastcgi-mono-server4 /applications=/:"$PWD/src" /socket=tcp:127.0.0.1:9000 > run/fastcgi.log 2>&1 &
echo $! > run/fastcgi.pid
nginx -p "$PWD/" -c nginx.conf
echo "Serving on http://127.0.0.1:8080/"
