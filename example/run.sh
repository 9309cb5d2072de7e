#!/usr/bin/env bash
# Starts the web server stand-in on a loopback port, then the example with WWW_BASE pointing at it.
set -e
cd "$(dirname "$0")/.."
port=${PORT:-8080}
dotnet build stubs/WebServer -v q -nologo >/dev/null
dotnet build example -v q -nologo >/dev/null
dotnet run --no-build --project stubs/WebServer -- "$port" >/dev/null &
server=$!
trap 'kill $server' EXIT
until (echo >/dev/tcp/127.0.0.1/"$port") 2>/dev/null; do sleep 0.2; done
export WWW_BASE=http://127.0.0.1:$port DATA_PATH=$PWD/src
export PERSISTENT_DATA_PATH=${PERSISTENT_DATA_PATH:-$HOME/.radioapp}
dotnet run --no-build --project example
