#!/usr/bin/env bash
# Builds the program and starts it with the stand-in servers from stubs/ (README). Each line typed here is
# a play command that the command server sends to the agent, such as {"type":"Delivery"}.
set -euo pipefail
cd "$(dirname "$0")"
dotnet build SoundAgent.slnx -c Release -v quiet -nologo
(cd stubs/socket-server && npm ci --silent)
trap 'kill $(jobs -p) 2>/dev/null' EXIT
nginx -p "$PWD/stubs/http-server" -c nginx.conf &
(cd src/bin/Release/net48 && mono SoundAgent.exe) &
node stubs/socket-server/server.js
