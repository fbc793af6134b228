#!/usr/bin/env bash
# Builds the solution and runs the tests under Mono; prints "Tests: N passed, N failed".
set -euo pipefail
cd "$(dirname "$0")"
export MONO_IOMAP=all
dotnet build Belvenix.slnx -nologo -v q
runner=$(ls ~/.nuget/packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe)
set +e
xvfb-run -a mono "$runner" tests/Belvenix.Tests/bin/Debug/net48/Belvenix.Tests.dll -parallel none | tee /tmp/belvenix-tests.log
rc=${PIPESTATUS[0]}
set -e
total=$(grep -o 'Total: [0-9]*' /tmp/belvenix-tests.log | tail -1 | grep -o '[0-9]*')
failed=$(grep -o 'Failed: [0-9]*' /tmp/belvenix-tests.log | tail -1 | grep -o '[0-9]*')
errors=$(grep -o 'Errors: [0-9]*' /tmp/belvenix-tests.log | tail -1 | grep -o '[0-9]*')
echo "Tests: $(( ${total:-0} - ${failed:-0} )) passed, $(( ${failed:-0} + ${errors:-0} )) failed"
exit $rc
