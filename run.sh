#!/bin/sh
# Builds and starts the web-service stand-in and the program, under Xvfb where there is no display.
# Arguments go to the program: nothing, M, V <topic key> or B <control name>.
set -e
cd "$(dirname "$0")"
dotnet build stubs/KBService/KBService.csproj -v q -nologo
dotnet build src/WinKB.csproj -v q -nologo
mono stubs/KBService/bin/Debug/net48/KBService.exe &
trap 'kill $!' EXIT
sleep 1
if [ -n "$DISPLAY" ]; then
  mono src/bin/Debug/net48/WinKB.exe "$@"
else
  xvfb-run -a -s "-screen 0 1280x800x24" sh -c 'matchbox-window-manager & mono src/bin/Debug/net48/WinKB.exe "$@"' run "$@"
fi
