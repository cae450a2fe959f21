#!/usr/bin/env bash
# Starts the example with what it needs from stubs/: MariaDB with the host database stand-in
# (loaded once, with its sample rows), the agent-side plug-in's MachineIds, and the Belnetia API stand-in on 127.0.0.1:8787.
# Usage: bash example/run.sh [seconds]   (without seconds, it stops on Enter)
set -euo pipefail
cd "$(dirname "$0")/.."
bash stubs/hostdb/start-mariadb.sh
db() { mysql -ulabtech -plabtech -h127.0.0.1 labtech "$@"; }
if [ "$(db -N -e "SHOW TABLES LIKE 'computers'")" = "" ]; then
    db < stubs/hostdb/labtech.sql
    db < stubs/hostdb/sample_host.sql
fi
BELNETIA_STUB_QUIET=1 python3 stubs/BelnetiaApi/belnetia_api.py --port 8787 &
api=$!
trap 'kill $api' EXIT
# The agent-side plug-in writes each computer's MachineId into the plug-in's table once the
# plug-in's start-up has made it; the sample rows stand in for it, written once.
(for _ in $(seq 1 120); do
    if [ "$(db -N -e "SELECT MigrationVersion FROM plugin_belnetia3_settings WHERE Id = 1" 2>/dev/null)" = "2" ]; then
        if [ "$(db -N -e "SELECT COUNT(*) FROM plugin_belnetia3_computers")" = "0" ]; then
            db < stubs/hostdb/sample_plugin.sql
        fi
        break
    fi
    sleep 1
done) &
dotnet build example/ZalmeVo.Example/ZalmeVo.Example.csproj -v q -nologo -clp:ErrorsOnly
MONO_IOMAP=all mono example/ZalmeVo.Example/bin/Debug/net48/ZalmeVo.Example.exe "$@"
