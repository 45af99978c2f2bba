#!/usr/bin/env bash
# Builds the program and its tests, then runs every test under Mono on a virtual display.
set -eo pipefail
cd "$(dirname "$0")/.."
dotnet build tests/PriraLor.Tests.csproj -nologo -v q -clp:ErrorsOnly
packages=$(dotnet nuget locals global-packages --list | sed 's/^global-packages: //')
xvfb-run -a mono "$packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe" tests/bin/Debug/PriraLor.Tests.dll -noshadow "$@"
