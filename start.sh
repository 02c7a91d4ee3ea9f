#!/usr/bin/env bash
# Starts the server stand-in on a loopback port, then the game on the stand-in player pointed at it;
# the server stops when the game ends (its standard input closes). Usage: bash start.sh [PORT]
set -e
cd "$(dirname "$0")"
port=${1:-8765}
dotnet build Game.slnx -v q -nologo >&2
# the server's output (its log and the mails it would send) goes to standard error
coproc server { exec dotnet stubs/GameServer/bin/Debug/net10.0/GameServer.dll "$port" >&2; }
until (exec 3<>"/dev/tcp/127.0.0.1/$port") 2>/dev/null; do sleep 0.2; done
GAME_HOST="http://127.0.0.1:$port" dotnet example/bin/Debug/net10.0/Example.dll
