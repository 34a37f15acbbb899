#!/usr/bin/env bash
# Builds the adapter, the host stand-in and the tests, then runs the tests under Mono.
set -e -o pipefail
cd "$(dirname "$0")"
dotnet build tests/Tests.csproj -nologo -v q
packages=$(dotnet nuget locals global-packages --list | sed 's/^global-packages: //')
export MONO_IOMAP=all
mono "$packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe" tests/bin/Debug/net48/Tests.dll -noshadow | tee /tmp/xunit.out
# The runner's summary as a plain "N passed, N failed" line.
sed -n 's/.*Total: \([0-9]*\), Errors: \([0-9]*\), Failed: \([0-9]*\), Skipped: \([0-9]*\).*/\1 \2 \3 \4/p' /tmp/xunit.out |
  awk '{ print "Tests: " ($1 - $2 - $3 - $4) " passed, " ($2 + $3) " failed, " $4 " skipped" }'
