#!/usr/bin/env bash
# The start command. Builds, starts the back-end stand-in (stubs/ApiServer) in the background on
# 127.0.0.1, runs the app against it (commands on stdin, screen on stdout) and stops the stand-in
# when the app quits. While the app runs, from another terminal:
#   ./start.sh server-stop    stop the stand-in (the app loses its connection)
#   ./start.sh server-start   start it again, with the same data
# The stand-in's data, log and pid live in .rennovio/ (delete api-state.json to re-seed).
set -euo pipefail
cd "$(dirname "$0")"
PORT=${RENNOVIO_API_PORT:-5080}
DIR=.rennovio
PID=$DIR/api.pid
SERVER=stubs/ApiServer/bin/Debug/net10.0/ApiServer.dll
mkdir -p "$DIR"

running() { [ -f "$PID" ] && kill -0 "$(cat "$PID")" 2>/dev/null; }

server_start() {
    if running; then echo "back end already running (pid $(cat "$PID"))"; return; fi
    nohup dotnet "$SERVER" --urls "http://127.0.0.1:$PORT" --state "$DIR/api-state.json" >>"$DIR/api.log" 2>&1 &
    echo $! >"$PID"
    for _ in $(seq 50); do
        curl -sf "http://127.0.0.1:$PORT/checkconnection" >/dev/null && { echo "back end on http://127.0.0.1:$PORT (log $DIR/api.log)"; return; }
        running || break
        sleep 0.2
    done
    echo "back end did not start, see $DIR/api.log" >&2; exit 1
}

server_stop() {
    if running; then
        kill "$(cat "$PID")"
        while running; do sleep 0.1; done   # gone, so the app finds no connection from now on
        echo "back end stopped"
    fi
    rm -f "$PID"
}

case "${1:-}" in
    server-start) server_start ;;
    server-stop) server_stop ;;
    "")
        dotnet build stubs/ApiServer >"$DIR/build.log" 2>&1 && dotnet build RennoVio.Droid >>"$DIR/build.log" 2>&1 \
            || { cat "$DIR/build.log"; exit 1; }
        server_start
        trap server_stop EXIT
        RENNOVIO_API_URL="http://127.0.0.1:$PORT/" dotnet RennoVio.Droid/bin/Debug/net10.0/RennoVio.Droid.dll
        ;;
    *) echo "usage: ./start.sh [server-start|server-stop]" >&2; exit 2 ;;
esac
