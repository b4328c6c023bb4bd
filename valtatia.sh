#!/usr/bin/env bash
# Starts the add-in in the Word host on the .docx given (or a new document): builds, starts the SQL Server
# stand-in on the add-in's schema unless it already runs, puts the sample add-in settings where the add-in
# reads them unless there are some, and opens the Word host (inside Xvfb when there is no display).
set -euo pipefail
root=$(cd "$(dirname "$0")" && pwd)
export MONO_IOMAP=all LANG=${LANG:-de_DE.UTF-8}
dotnet build "$root/ValtaTia.slnx" -nologo -v q
data="$HOME/BELSAVIA"
mkdir -p "$data/Textbausteine"
if ! (exec 3<>/dev/tcp/127.0.0.1/14330) 2> /dev/null; then
  nohup mono "$root/stubs/SqlServer/bin/Debug/net48/SqlServer.exe" 14330 "$data/belsavia.db" "$root/ValtaTia/db/schema.sql" > "$data/sqlserver.log" 2>&1 &
  for _ in $(seq 50); do (exec 3<>/dev/tcp/127.0.0.1/14330) 2> /dev/null && break; sleep 0.2; done
fi
settings="${XDG_CONFIG_HOME:-$HOME/.config}/BELSAVIA"
mkdir -p "$settings"
[ -e "$settings/KC_3Party.ini" ] || cp "$root/ValtaTia/KC_3Party.ini" "$settings/"
host=(mono "$root/stubs/WordHost/bin/Debug/net48/WordHost.exe" "$root/ValtaTia/bin/Debug/net48/ValtaTia.dll" "$@")
if [ -n "${DISPLAY:-}" ]; then "${host[@]}"; else xvfb-run -a "${host[@]}"; fi
