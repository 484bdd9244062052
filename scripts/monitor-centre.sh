#!/usr/bin/env bash
# Starts the monitor centre (002, WinForms) with Mono: on the current display, or under Xvfb when there is none.
#   scripts/monitor-centre.sh
# It reads its SQL Server and InstallLocation from EVMETOR.eShop.Tools/App.config.
set -e
ROOT="$(cd "$(dirname "$0")/.." && pwd)"
BIN="$ROOT/EVMETOR.eShop.Tools/bin/Debug/net48"
export MONO_IOMAP=all
dotnet build -nologo -v q "$ROOT/EVMETOR.eShop.Tools/EVMETOR.eShop.Tools.csproj"
cd "$BIN"
if [ -n "$DISPLAY" ]; then
  exec mono EVMETOR.eShop.Tools.exe
else
  exec xvfb-run -a -s "-screen 0 1024x768x24" mono EVMETOR.eShop.Tools.exe
fi
