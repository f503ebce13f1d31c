#!/usr/bin/env bash
# Starts the stand-in server and the stand-in phone together: the phone's requests go to the server.
# Passes through ACTIONCENTER_PLATFORM (Android or iOS) and ACTIONCENTER_SETTINGS_FILE; the phone reads stdin.
set -e
root="$(cd "$(dirname "$0")/.." && pwd)"
dotnet build "$root/stubs/Server/Server.csproj" -v q -nologo >&2
dotnet build "$root/stubs/Phone/Phone.csproj" -v q -nologo >&2
port=$(python3 -c 'import socket; s=socket.socket(); s.bind(("127.0.0.1", 0)); print(s.getsockname()[1])')
log=$(mktemp)
dotnet "$root/stubs/Server/bin/Debug/net10.0/Server.dll" "$port" > "$log" 2>&1 &
server=$!
trap 'kill $server 2>/dev/null; rm -f "$log"' EXIT
until grep -q "listening on" "$log"; do
    kill -0 $server 2>/dev/null || { cat "$log" >&2; exit 1; }
    sleep 0.1
done
ACTIONCENTER_SERVER="http://127.0.0.1:$port" dotnet "$root/stubs/Phone/bin/Debug/net10.0/Phone.dll"
