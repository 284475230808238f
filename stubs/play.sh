#!/usr/bin/env bash
# Starts the analytics server stand-in on 127.0.0.1, points the game's analytics at it
# (ANALYTICS_URL) and runs the player; its arguments (a commands file) go to the player.
set -euo pipefail
cd "$(dirname "$0")/.."
port="${ANALYTICS_PORT:-7001}"
dotnet build stubs/AnalyticsServer -v q -nologo -clp:ErrorsOnly
dotnet build stubs/Player -v q -nologo -clp:ErrorsOnly
dotnet stubs/AnalyticsServer/bin/Debug/net10.0/AnalyticsServer.dll "$port" > "${ANALYTICS_LOG:-analytics.log}" 2>&1 &
server=$!
trap 'kill $server 2>/dev/null' EXIT
export ANALYTICS_URL="http://127.0.0.1:$port/bury"
dotnet stubs/Player/bin/Debug/net10.0/Player.dll "$@"
