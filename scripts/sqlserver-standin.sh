#!/usr/bin/env bash
# Starts or stops the SQL Server stand-in (stubs/SqlServerStandIn), which answers as an empty database and logs each statement.
#   scripts/sqlserver-standin.sh [start|stop]
# SQL_STANDIN_PORT: its port on 127.0.0.1 (default 14330); SQL_STANDIN_DIR: where its pid and log go (default /tmp/sqlserver-standin).
# Connection strings then read: Data Source=127.0.0.1,14330;Initial Catalog=eshop;User ID=sa;Password=...;Encrypt=False
set -e
ROOT="$(cd "$(dirname "$0")/.." && pwd)"
PORT="${SQL_STANDIN_PORT:-14330}"
DIR="${SQL_STANDIN_DIR:-/tmp/sqlserver-standin}"
EXE="$ROOT/stubs/SqlServerStandIn/bin/Debug/net48/SqlServerStandIn.exe"
PID="$DIR/standin.pid"
mkdir -p "$DIR"

running() { [ -f "$PID" ] && kill -0 "$(cat "$PID")" 2>/dev/null; }

case "${1:-start}" in
  start)
    if running; then echo "already running (pid $(cat "$PID")), log: $DIR/sql.log"; exit 0; fi
    if (exec 3<>"/dev/tcp/127.0.0.1/$PORT") 2>/dev/null; then echo "port $PORT is already in use (another stand-in?): stop it or set SQL_STANDIN_PORT"; exit 1; fi
    if [ ! -f "$EXE" ] || [ -n "$(find "$ROOT/stubs/SqlServerStandIn" -name '*.cs' -newer "$EXE")" ]; then
      dotnet build "$ROOT/stubs/SqlServerStandIn/SqlServerStandIn.csproj" >/dev/null
    fi
    nohup mono "$EXE" --port "$PORT" --log "$DIR/sql.log" >"$DIR/standin.out" 2>&1 &
    echo $! >"$PID"
    for _ in $(seq 50); do (exec 3<>"/dev/tcp/127.0.0.1/$PORT") 2>/dev/null && break; sleep 0.2; done
    (exec 3<>"/dev/tcp/127.0.0.1/$PORT") 2>/dev/null || { echo "failed to start, see $DIR/standin.out"; exit 1; }
    echo "SQL Server stand-in on 127.0.0.1,$PORT (pid $(cat "$PID")), log: $DIR/sql.log"
    ;;
  stop)
    if running; then
      kill "$(cat "$PID")"
      for _ in $(seq 40); do running || break; sleep 0.25; done
      echo "stopped"
    else echo "not running"; fi
    rm -f "$PID"
    ;;
  *) echo "usage: $0 [start|stop]"; exit 2 ;;
esac
