#!/bin/bash
# Builds everything in Security.sln and runs every test under Mono (WinForms and Gtk# tests on an Xvfb display).
set -e
cd "$(dirname "$0")"
export MONO_IOMAP=all
export DISPLAY="${DISPLAY:-:99}"
if ! xdpyinfo -display "$DISPLAY" >/dev/null 2>&1; then
    Xvfb "$DISPLAY" -screen 0 1280x1024x24 >/dev/null 2>&1 &
    sleep 2
fi
dotnet build Security.sln
dotnet test Security.sln --no-build -m:1
