#!/usr/bin/env bash
# Builds the solution and runs the tests under Mono, with the services the tests need
# started before and stopped after. Last line: "N passed, N failed, N skipped".
set -u
cd "$(dirname "$0")"
export MONO_IOMAP=all TZDIR="$PWD/stubs/zoneinfo"
trap 'bash stubs/services.sh stop >/dev/null 2>&1' EXIT
bash stubs/services.sh start || exit 1
log=$(mktemp)
dotnet test tests/LobbyCentral.Tests.csproj 2>&1 | tee "$log"
code=${PIPESTATUS[0]}
awk '/(Passed|Failed)! *- *Failed:/ { for (i = 1; i <= NF; i++) { v = $(i+1); gsub(/,/, "", v); if ($i == "Failed:") f += v; if ($i == "Passed:") p += v; if ($i == "Skipped:") s += v } }
     END { printf "%d passed, %d failed, %d skipped\n", p, f, s }' "$log"
rm -f "$log"
exit "$code"
