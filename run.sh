#!/usr/bin/env bash
# Starts the program with its stand-ins: the backend stand-in (stubs/api) on a copy of its data,
# ApiBase in the settings pointed at it, then the window. The stand-in core is built into core/.
set -euo pipefail
cd "$(dirname "$0")"
port=${API_PORT:-8787}
data=${API_DATA:-/tmp/pelranex-api-data.json}
[ -f "$data" ] || cp stubs/api/data.json "$data"
python3 stubs/api/server.py --port "$port" --data "$data" &
api=$!
trap 'kill $api 2>/dev/null' EXIT
dotnet build src/PelraNex.csproj -v q -nologo
settings="${XDG_CONFIG_HOME:-$HOME/.config}/PelraNex/settings.json"
mkdir -p "$(dirname "$settings")"
python3 - "$settings" "$port" <<'PY'
import json, sys
path, port = sys.argv[1], sys.argv[2]
try:
    s = json.load(open(path))
except (OSError, ValueError):
    s = {}
s["ApiBase"] = "http://127.0.0.1:%s/" % port
json.dump(s, open(path, "w"), indent=2)
PY
src/bin/Debug/net10.0/PelraNex "$@"
