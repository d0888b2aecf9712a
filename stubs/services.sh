#!/usr/bin/env bash
# Starts and stops the local services the project's tests and local runs need:
# a private PostgreSQL 15 cluster and the SQL Server stand-in (stubs/SqlServer) in front of it,
# and the local S3 stand-in (stubs/s3: s3rver, installed with npm ci; bucket lobbycentral) for AWSFactory.
# Usage: stubs/services.sh start|stop
# Ports: PGPORT_LC (default 55432), SQLPORT_LC (default 14330), S3PORT_LC (default 14331). PIDs and logs: /tmp/lobbycentral-run.
# Dirs: LC_PG_DIR (default /tmp/lobbycentral-pg), LC_RUN_DIR (default /tmp/lobbycentral-run).
# Also the message server of the FM.WebSync stand-in: stubs/msgserver.sh (MSGPORT_LC, default 18080).
set -euo pipefail

ROOT="$(cd "$(dirname "$0")/.." && pwd)"
PGBIN="${PGBIN:-/usr/lib/postgresql/15/bin}"
PGPORT_LC="${PGPORT_LC:-55432}"
SQLPORT_LC="${SQLPORT_LC:-14330}"
S3PORT_LC="${S3PORT_LC:-14331}"
PGDIR_LC="${LC_PG_DIR:-/tmp/lobbycentral-pg}"
PGDATA_LC="$PGDIR_LC/data"
RUN="${LC_RUN_DIR:-/tmp/lobbycentral-run}"
SCHEMA="$ROOT/002_GalsaRelLobbyCentralAppServerRem/Database/LobbyCentral.sql"
STANDIN="$ROOT/stubs/SqlServer/bin/Release/net10.0/SqlServer.dll"

wait_port() { # port, seconds
  for _ in $(seq 1 $(( $2 * 5 ))); do
    (exec 3<>"/dev/tcp/127.0.0.1/$1") 2>/dev/null && return 0
    sleep 0.2
  done
  echo "nothing listens on port $1" >&2; return 1
}

start_postgres() {
  mkdir -p "$PGDIR_LC"
  chown postgres: "$PGDIR_LC"
  if [ ! -f "$PGDATA_LC/PG_VERSION" ]; then
    runuser -u postgres -- "$PGBIN/initdb" -D "$PGDATA_LC" -U postgres --auth=trust -E UTF8 --locale=C.UTF-8 >/dev/null
  fi
  runuser -u postgres -- "$PGBIN/pg_ctl" -D "$PGDATA_LC" -l "$PGDIR_LC/postgres.log" -w \
    -o "-c listen_addresses=127.0.0.1 -p $PGPORT_LC -k $PGDIR_LC" start >/dev/null
  PGOPTIONS="-c client_min_messages=warning" "$PGBIN/psql" -h 127.0.0.1 -p "$PGPORT_LC" -U postgres -d postgres -q \
    -c "DROP DATABASE IF EXISTS lobbycentral WITH (FORCE)" -c "CREATE DATABASE lobbycentral"
}

start_sqlserver() {
  dotnet build -c Release "$ROOT/stubs/SqlServer" >"$RUN/sqlserver-build.log"
  local load=()
  [ -f "$SCHEMA" ] && load=(--load "$SCHEMA")
  nohup dotnet "$STANDIN" --port "$SQLPORT_LC" \
    --pg "Host=127.0.0.1;Port=$PGPORT_LC;Username=postgres;Database=lobbycentral" "${load[@]}" \
    >"$RUN/sqlserver.log" 2>&1 &
  echo $! >"$RUN/sqlserver.pid"
  wait_port "$SQLPORT_LC" 60 || { cat "$RUN/sqlserver.log" >&2; return 1; }
}

start_s3() {
  [ -d "$ROOT/stubs/s3/node_modules/s3rver" ] || npm ci --prefix "$ROOT/stubs/s3" --no-audit --no-fund >"$RUN/s3-install.log"
  rm -rf "$RUN/s3" && mkdir -p "$RUN/s3"
  nohup node "$ROOT/stubs/s3/s3.js" "$S3PORT_LC" "$RUN/s3" lobbycentral >"$RUN/s3.log" 2>&1 &
  echo $! >"$RUN/s3.pid"
  wait_port "$S3PORT_LC" 30 || { cat "$RUN/s3.log" >&2; return 1; }
}

stop_pid() { # name
  local f="$RUN/$1.pid"
  [ -f "$f" ] || return 0
  kill "$(cat "$f")" 2>/dev/null || true
  rm -f "$f"
}

case "${1:-}" in
  start)
    mkdir -p "$RUN"
    start_postgres
    start_sqlserver
    start_s3
    "$ROOT/stubs/msgserver.sh" start
    echo "services started (PostgreSQL on $PGPORT_LC, SQL Server stand-in on $SQLPORT_LC, S3 stand-in on $S3PORT_LC)"
    ;;
  stop)
    "$ROOT/stubs/msgserver.sh" stop
    stop_pid sqlserver
    stop_pid s3
    if [ -f "$PGDATA_LC/postmaster.pid" ]; then
      runuser -u postgres -- "$PGBIN/pg_ctl" -D "$PGDATA_LC" -m fast -w stop >/dev/null || true
    fi
    echo "services stopped"
    ;;
  *)
    echo "usage: $0 start|stop" >&2; exit 2
    ;;
esac
