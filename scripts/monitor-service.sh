#!/usr/bin/env bash
# Starts or stops the monitor service (001) with Debian's mono-service.
#   scripts/monitor-service.sh start|stop|status
# The service reads its SQL Server from EVMETOR.eShop.Monitor/App.config (ConnectionString).
# Its log: entries go to the database table t_sys_operator_log (the SQL Server stand-in's log shows them);
# entries the database refuses go to <bin>/Log/yyyyMMdd.log; mono-service's own output to run/monitor-service.out.
set -e
ROOT="$(cd "$(dirname "$0")/.." && pwd)"
BIN="$ROOT/EVMETOR.eShop.Monitor/bin/Debug/net48"
RUN="$ROOT/run"
LOCK="$RUN/monitor-service.lock"
export MONO_IOMAP=all
mkdir -p "$RUN"

running() { [ -f "$LOCK" ] && kill -0 "$(cat "$LOCK")" 2>/dev/null; }

case "$1" in
  start)
    if running; then echo "already running (pid $(cat "$LOCK"))"; exit 0; fi
    dotnet build -nologo -v q "$ROOT/EVMETOR.eShop.Monitor/EVMETOR.eShop.Monitor.csproj"
    rm -f "$LOCK"
    nohup mono-service --no-daemon -l:"$LOCK" -d:"$BIN" -m:eShopMonitor "$BIN/EVMETOR.eShop.Monitor.exe" >>"$RUN/monitor-service.out" 2>&1 &
    for _ in $(seq 20); do running && break; sleep 0.5; done
    running && echo "started (pid $(cat "$LOCK")), output: $RUN/monitor-service.out, file log: $BIN/Log/" || { echo "failed to start, see $RUN/monitor-service.out"; exit 1; }
    ;;
  stop)
    if ! running; then echo "not running"; exit 0; fi
    pid="$(cat "$LOCK")"
    kill "$pid"
    for _ in $(seq 40); do kill -0 "$pid" 2>/dev/null || break; sleep 0.5; done
    if kill -0 "$pid" 2>/dev/null; then echo "still running (pid $pid)"; exit 1; fi
    rm -f "$LOCK"; echo "stopped"
    ;;
  status)
    running && echo "running (pid $(cat "$LOCK"))" || echo "not running"
    ;;
  *) echo "usage: $0 start|stop|status"; exit 2 ;;
esac
