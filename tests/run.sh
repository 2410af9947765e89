#!/usr/bin/env bash
# Builds everything and runs every test under Xvfb. Needs what .ci/run installs (README).
set -euo pipefail
cd "$(dirname "$0")/.."
rm -rf "${TMPDIR:-/tmp}/soundagent-tests"
dotnet build SoundAgent.slnx -c Release -v quiet -nologo
(cd stubs/socket-server && npm ci --silent)
packages="$(dotnet nuget locals global-packages -l | sed 's/^global-packages: //')"
xvfb-run -a -s "-screen 0 1024x768x24" \
  mono "$packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe" tests/bin/Release/net48/SoundAgent.Tests.dll -noshadow
