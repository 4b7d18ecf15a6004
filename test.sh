#!/usr/bin/env bash
# Builds everything and runs the tests of both parts, under Xvfb when there is no display.
cd "$(dirname "$0")" || exit 1
dotnet build Program.slnx || exit 1
runner="${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe"
xvfb=""
[ -z "${DISPLAY:-}" ] && xvfb="xvfb-run -a"
rc=0
for tests in ConvertToUnicodeDB/tests/bin/Debug/net48/ConvertToUnicodeDB.Tests.dll \
             NamespaceVaultComfunction/tests/bin/Debug/net48/NamespaceVaultComfunction.Tests.dll; do
    $xvfb mono "$runner" "$tests" || rc=1
done
exit $rc
