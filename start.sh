#!/usr/bin/env bash
# Starts the stand-in results and accounts servers, then the app on the stand-in phone pointed at
# them; the servers stop when the app ends.
set -euo pipefail
cd "$(dirname "$0")"
port=${PORT:-5080}
dotnet build syverel.sln -v q -nologo >&2
dotnet stubs/Backend/bin/Debug/net10.0/Backend.dll --urls "http://127.0.0.1:$port" &
server=$!
trap 'kill $server' EXIT
until (exec 3<>"/dev/tcp/127.0.0.1/$port") 2>/dev/null; do sleep 0.2; done
SYVEREL_BACKEND="http://127.0.0.1:$port" dotnet stubs/Device/bin/Debug/net10.0/Device.dll
