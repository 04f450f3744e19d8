#!/bin/sh
# Builds everything and runs all tests under Xvfb; the tests start the web-service stand-in
# themselves, on the port of tests/App.config.
set -e
cd "$(dirname "$0")"
xvfb-run -a -s "-screen 0 1280x800x24" dotnet test tests/Tests.csproj "$@"
