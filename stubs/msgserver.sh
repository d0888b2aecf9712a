#!/usr/bin/env bash
# Starts and stops the loopback message server of the FM.WebSync stand-in (stubs/FM.WebSync/Server),
# which the broker subscribes to and publishes on in place of a WebSync server.
# Usage: stubs/msgserver.sh start|stop
# Port: MSGPORT_LC (default 18080; the broker's App.config names it). PID and log: LC_RUN_DIR (default /tmp/lobbycentral-run).
set -euo pipefail

ROOT="$(cd "$(dirname "$0")/.." && pwd)"
MSGPORT_LC="${MSGPORT_LC:-18080}"
RUN="${LC_RUN_DIR:-/tmp/lobbycentral-run}"
SERVER="$ROOT/stubs/FM.WebSync/Server/bin/Debug/net48/WebSyncServer.exe"

stop() {
  [ -f "$RUN/msgserver.pid" ] || return 0
  kill "$(cat "$RUN/msgserver.pid")" 2>/dev/null || true
  rm -f "$RUN/msgserver.pid"
}

case "${1:-}" in
  start)
    mkdir -p "$RUN"
    stop
    dotnet build "$ROOT/stubs/FM.WebSync/Server/WebSyncServer.csproj" >"$RUN/msgserver-build.log"
    nohup mono "$SERVER" "$MSGPORT_LC" >"$RUN/msgserver.log" 2>&1 &
    echo $! >"$RUN/msgserver.pid"
    for _ in $(seq 1 100); do
      (exec 3<>"/dev/tcp/127.0.0.1/$MSGPORT_LC") 2>/dev/null && { echo "message server started on $MSGPORT_LC"; exit 0; }
      sleep 0.2
    done
    cat "$RUN/msgserver.log" >&2; echo "nothing listens on port $MSGPORT_LC" >&2; exit 1
    ;;
  stop)
    stop
    echo "message server stopped"
    ;;
  *)
    echo "usage: $0 start|stop" >&2; exit 2
    ;;
esac
