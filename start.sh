#!/usr/bin/env bash
# Builds the service and starts it on 127.0.0.1:8080 in the foreground: the SQL Server stand-in
# (stubs/SqlServer) with db/schema.sql and the SQL files given here, mono-fastcgi-server4 on
# 127.0.0.1:9000 and nginx in front of it (nginx.conf). Ctrl-C stops all three.
set -e
files=()
for file in "$@"; do files+=("Authorization=$(realpath "$file")"); done
cd "$(dirname "$0")"
dotnet build stubs/SqlServer
dotnet build src
trap 'kill $(jobs -p) 2>/dev/null' EXIT
dotnet stubs/SqlServer/bin/Debug/net10.0/SqlServer.dll Authorization=db/schema.sql "${files[@]}" &
fastcgi-mono-server4 /applications=/:"$PWD/src" /socket=tcp:127.0.0.1:9000 &
nginx -p "$PWD/" -c nginx.conf &
wait -n
