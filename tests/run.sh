#!/usr/bin/env bash
# Builds the solution and runs the tests (the README's build-and-test command):
# tests/Lordalia.Tests (net10.0) with dotnet test, tests/Lordalia.Desktop.Tests (net48) under Mono.
set -uo pipefail
cd "$(dirname "$0")/.."
dotnet build Lordalia.sln -nologo -v:q || exit 1

status=0
out=$(dotnet test tests/Lordalia.Tests/Lordalia.Tests.csproj --no-build -nologo -v:q 2>&1) || status=1
echo "$out"
passed=$(echo "$out" | grep -oE 'Passed: +[0-9]+' | grep -oE '[0-9]+' | awk '{s+=$1} END {print s+0}')
failed=$(echo "$out" | grep -oE 'Failed: +[0-9]+' | grep -oE '[0-9]+' | awk '{s+=$1} END {print s+0}')

runner="$(dotnet nuget locals global-packages -l | sed 's/^global-packages: //')/xunit.runner.console/2.9.3/tools/net472/xunit.console.exe"
out=$(mono "$runner" tests/Lordalia.Desktop.Tests/bin/Debug/net48/Lordalia.Desktop.Tests.dll 2>&1) || status=1
echo "$out"
total=$(echo "$out" | grep -oE 'Total: [0-9]+' | tail -1 | grep -oE '[0-9]+')
dfailed=$(echo "$out" | grep -oE 'Failed: [0-9]+' | tail -1 | grep -oE '[0-9]+')
derrors=$(echo "$out" | grep -oE 'Errors: [0-9]+' | tail -1 | grep -oE '[0-9]+')
passed=$(( ${passed:-0} + ${total:-0} - ${dfailed:-0} - ${derrors:-0} ))
failed=$(( ${failed:-0} + ${dfailed:-0} + ${derrors:-0} ))
[ -z "${total:-}" ] && { status=1; failed=$((failed + 1)); }
echo "$passed passed, $failed failed"
exit $status
