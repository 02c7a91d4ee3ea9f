#!/usr/bin/env bash
# Starts the server stand-in on a loopback port, then the game on the stand-in player pointed at it;
# the server stops when the game ends (its standard input closes). Usage: bash start.sh [PORT]
set -e
cd "$(dirname "$0")"
port=${1:-8765}
dotnet build Game.slnx -v q -nologo >&2
coproc server { dotnet stubs/GameServer/bin/Debug/net10.0/GameServer.dll "$port"; }
read -r ready <&"${server[0]}"
echo "$ready" >&2
cat <&"${server[0]}" >&2 &
GAME_HOST="http://127.0.0.1:$port" dotnet example/bin/Debug/net10.0/Example.dll
