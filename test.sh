#!/usr/bin/env bash
# Builds the service, the SQL Server stand-in and the tests, then runs the tests under Mono
# against the stand-in, loaded with db/schema.sql and the tests' own rows (tests/data.sql).
set -e
cd "$(dirname "$0")"
dotnet build stubs/SqlServer
dotnet build tests
dotnet stubs/SqlServer/bin/Debug/net10.0/SqlServer.dll Authorization=db/schema.sql Authorization=tests/data.sql &
stand_in=$!
trap "kill $stand_in" EXIT
until (echo > /dev/tcp/127.0.0.1/1433) 2>/dev/null; do kill -0 $stand_in; sleep 0.2; done
mono "${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net472/xunit.console.exe" tests/bin/Debug/net48/Api.Authorization_Net.Tests.dll
