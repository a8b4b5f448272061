#!/usr/bin/env bash
# Installs what is missing, builds, and runs the tests under Xvfb.
set -euo pipefail
cd "$(dirname "$0")"
missing=$(for p in mono-devel xvfb xauth; do dpkg -s "$p" >/dev/null 2>&1 || echo "$p"; done)
if [ -n "$missing" ]; then
    apt-get update
    DEBIAN_FRONTEND=noninteractive apt-get install -y $missing
fi
dotnet build tests -c Release
xvfb-run -a mono ~/.nuget/packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe \
    tests/bin/Release/net48/Tests.dll
