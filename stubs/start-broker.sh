#!/usr/bin/env bash
# Starts the appointment broker (006_ApptBrokerService) with what it needs: builds it, starts
# PostgreSQL, the SQL Server stand-in with the schema loaded and the message server
# (stubs/services.sh), then runs the broker in the foreground under Mono, with
# TZDIR at stubs/zoneinfo for the Windows time zone ids it names. Ctrl-C stops the broker;
# `stubs/services.sh stop` stops the rest.
# Settings: 006_ApptBrokerService/App.config. Log: the console and
# 006_ApptBrokerService/bin/Debug/net48/logs/ApptBrokerService.log.
set -euo pipefail

ROOT="$(cd "$(dirname "$0")/.." && pwd)"
dotnet build "$ROOT/006_ApptBrokerService/ApptBrokerService.csproj" -nologo -v q
dotnet build "$ROOT/stubs/FM.WebSync/Server/WebSyncServer.csproj" -nologo -v q
"$ROOT/stubs/services.sh" start
MONO_IOMAP=all TZDIR="$ROOT/stubs/zoneinfo" exec mono --debug "$ROOT/006_ApptBrokerService/bin/Debug/net48/ApptBrokerService.exe"
