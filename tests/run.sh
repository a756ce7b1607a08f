#!/usr/bin/env bash
# Builds the solution and runs the tests (the README's build-and-test command).
set -euo pipefail
cd "$(dirname "$0")/.."
dotnet build Lordalia.sln -nologo -v:q
dotnet test tests/Lordalia.Tests/Lordalia.Tests.csproj --no-build -nologo -v:q
