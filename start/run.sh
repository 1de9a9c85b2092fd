#!/usr/bin/env bash
# Starts the game's server stand-in, waits for it, then the game; stops the server when the game ends.
set -euo pipefail
cd "$(dirname "$0")/.."
dotnet build start/Start.csproj -v q -nologo
dotnet build stubs/GameServer/GameServer.csproj -v q -nologo
dotnet run --no-build --project stubs/GameServer &
server=$!
game=
trap 'kill $server $game 2>/dev/null' EXIT INT TERM
until (echo > /dev/tcp/127.0.0.1/18080) 2>/dev/null; do sleep 0.2; done
dotnet run --no-build --project start &
game=$!
wait $game
