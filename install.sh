#!/bin/sh
# Installs what a new machine lacks: Mono (runs the net48 program, its tests and the
# web-service stand-in), Xvfb with a small window manager for a display, and a CJK font for the
# Chinese captions.
set -e
command -v mono >/dev/null && command -v xvfb-run >/dev/null && [ -f /usr/lib/mono/4.5/Mono.Data.Sqlite.dll ] && fc-list | grep -qi wqy && command -v matchbox-window-manager >/dev/null && exit 0
export DEBIAN_FRONTEND=noninteractive
apt-get update
apt-get install -y --no-install-recommends mono-complete xvfb xauth fonts-wqy-microhei libsqlite3-0 matchbox-window-manager
