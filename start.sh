#!/usr/bin/env bash
# Starts the book server stand-in and the Player together; the phone's acts come on standard input.
set -eu
cd "$(dirname "$0")"
PORT=${PORT:-8090}
dotnet build -nologo -v q stubs/BookServer/BookServer.csproj >&2
dotnet build -nologo -v q stubs/Player/Player.csproj >&2
export WWW_HOST=${WWW_HOST:-http://127.0.0.1:$PORT}
export PERSISTENT_DATA_PATH=${PERSISTENT_DATA_PATH:-$PWD/.phone}
mono stubs/BookServer/bin/Debug/net48/BookServer.exe --port "$PORT" --latest-version "${LATEST_VERSION:-1.0.0}" &
server=$!
trap 'kill $server 2>/dev/null' EXIT
sleep 1
mono stubs/Player/bin/Debug/net48/Player.exe
