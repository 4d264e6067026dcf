#!/usr/bin/env bash
# Builds everything (the native engine stand-in, Mivora.Sdk, the host stand-ins, Mivora.gha, GhRun
# and the tests) and runs the tests under Mono. Usage: bash run-tests.sh
set -euo pipefail
cd "$(dirname "$0")"
dotnet build tests/Mivora.Tests/Mivora.Tests.csproj -c Release -nologo -v q
packages="${NUGET_PACKAGES:-$HOME/.nuget/packages}"
runner="$packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe"
out="tests/Mivora.Tests/bin/Release/net48"
[ -z "${MIVORA_OUT:-}" ] || out="$MIVORA_OUT/Mivora.Tests/bin/Release/net48"
# Mono's WinForms and Eto on Gtk need a display: the tests run under a virtual one, with a fresh
# HOME, so that no EULA acceptance or free-tier run is carried over from or into the user's own.
HOME="$(mktemp -d)" xvfb-run -a mono "$runner" "$out/Mivora.Tests.dll" -noshadow
