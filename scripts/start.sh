#!/usr/bin/env bash
# The start command: builds, starts the time server if needed, and runs the console host under Mono.
# Usage: scripts/start.sh [PLAYERPREFS_FILE] (commands on standard input, or piped in)
set -eu
cd "$(dirname "$0")/.."
dotnet build example/Example.csproj -c Release -v q -nologo > /tmp/game-build.log 2>&1 || { cat /tmp/game-build.log >&2; exit 1; }
bash scripts/timeserver.sh
exec mono example/bin/Release/net48/Example.exe "$@"
