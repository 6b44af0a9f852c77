#!/bin/sh
# Builds every part and runs all tests under Mono, with windows on a virtual display.
set -e
cd "$(dirname "$0")"
dotnet build BriroVan.sln -c Release -nologo -v q
export MONO_IOMAP=all
exec xvfb-run -a -s "-screen 0 1280x1024x24" mono "${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe" tests/bin/Release/net48/BriroVan.Tests.dll -noshadow "$@"
