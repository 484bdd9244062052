#!/usr/bin/env bash
# Starts or stops the web app (EVMETOR.ESHOP5.WebApi): builds it, starts the SQL Server stand-in, fastcgi-mono-server4
# and nginx on 127.0.0.1, and says the port.
#   scripts/webapp.sh [start|stop]
# WEBAPP_PORT: nginx's port (default 8080); WEBAPP_FCGI_PORT: fastcgi-mono-server4's port (default 9000);
# WEBAPP_RUN_DIR: where the pid, log and nginx files go (default run/webapp).
# 006's Web.config points the connection string at the stand-in's default port, 14330.
set -e
ROOT="$(cd "$(dirname "$0")/.." && pwd)"
APP="$ROOT/EVMETOR.ESHOP5.WebApi"
PORT="${WEBAPP_PORT:-8080}"
FCGI_PORT="${WEBAPP_FCGI_PORT:-9000}"
RUN="${WEBAPP_RUN_DIR:-$ROOT/run/webapp}"
FCGI_PID="$RUN/fastcgi.pid"
export MONO_IOMAP=all
mkdir -p "$RUN"

running() { [ -f "$1" ] && kill -0 "$(cat "$1")" 2>/dev/null; }
listening() { (exec 3<>"/dev/tcp/127.0.0.1/$1") 2>/dev/null; }

case "${1:-start}" in
  start)
    dotnet build -nologo -v q "$APP/EVMETOR.ESHOP5.WebApi.csproj"
    "$ROOT/scripts/sqlserver-standin.sh" start
    if ! running "$FCGI_PID"; then
        nohup fastcgi-mono-server4 /applications=/:"$APP" /socket=tcp:127.0.0.1:"$FCGI_PORT" \
            /logfile="$RUN/fastcgi.log" /loglevels=Standard >"$RUN/fastcgi.out" 2>&1 &
        echo $! >"$FCGI_PID"
        for _ in $(seq 50); do listening "$FCGI_PORT" && break; sleep 0.2; done
        listening "$FCGI_PORT" || { echo "fastcgi-mono-server4 failed to start, see $RUN/fastcgi.out"; exit 1; }
    fi
    if ! running "$RUN/nginx.pid"; then
        sed -e "s|@PORT@|$PORT|g" -e "s|@FCGI_PORT@|$FCGI_PORT|g" -e "s|@ROOT@|$APP|g" -e "s|@RUN@|$RUN|g" \
            "$ROOT/scripts/nginx.conf" >"$RUN/nginx.conf"
        nginx -c "$RUN/nginx.conf" -p "$RUN" -e "$RUN/nginx-error.log" || { echo "nginx failed to start, see $RUN/nginx-error.log"; exit 1; }
    fi
    echo "web app on http://127.0.0.1:$PORT/ (POST /api/{controller}/{action}), logs in $RUN"
    ;;
  stop)
    if running "$RUN/nginx.pid"; then nginx -c "$RUN/nginx.conf" -p "$RUN" -e "$RUN/nginx-error.log" -s stop; echo "nginx stopped"; fi
    if running "$FCGI_PID"; then
        pid="$(cat "$FCGI_PID")"; kill "$pid"
        for _ in $(seq 40); do kill -0 "$pid" 2>/dev/null || break; sleep 0.25; done
        echo "fastcgi-mono-server4 stopped"
    fi
    rm -f "$FCGI_PID"
    "$ROOT/scripts/sqlserver-standin.sh" stop
    ;;
  *) echo "usage: $0 [start|stop]"; exit 2 ;;
esac
