#!/usr/bin/env bash
# Builds every project of the solution and runs all tests under Mono (xunit console runner).
# The SQL Server stand-in is started for the tests and stopped after them.
set -uo pipefail
cd "$(dirname "$0")/.."
export MONO_IOMAP=all LANG=de_DE.UTF-8

dotnet build LuG2LODAS.slnx -c Release -nologo -v q || exit 1

# the SQL Server stand-in for the tests that use databases
port=${TORDEREL_SQLSERVERPORT:-14330}
export TORDEREL_SQLSERVERPORT=$port
results=$(mktemp -d)
dotnet stubs/SqlServer/bin/Release/net10.0/SqlServerStandIn.dll --port "$port" > "$results/sqlserver.log" 2>&1 &
sqlserver=$!
trap 'kill $sqlserver 2>/dev/null' EXIT
for i in $(seq 1 100); do grep -q listening "$results/sqlserver.log" && break; sleep 0.1; done

runner=$(find "${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3" -name xunit.console.exe -path "*net48*" | head -n 1)
xvfb=""
command -v xvfb-run >/dev/null && xvfb="xvfb-run -a"
$xvfb mono "$runner" tests/LuG2LODAS.Tests/bin/Release/net48/LuG2LODAS.Tests.dll -noshadow -xml "$results/results.xml"
rc=$?

# one plain closing line: "N passed, N failed, N skipped"
python3 - "$results/results.xml" <<'PY'
import sys, xml.etree.ElementTree as ET
try:
    a = ET.parse(sys.argv[1]).getroot().find("assembly")
    total, failed, skipped = int(a.get("total")), int(a.get("failed")) + int(a.get("errors")), int(a.get("skipped"))
    print(f"{total - failed - skipped} passed, {failed} failed, {skipped} skipped")
except Exception as e:
    print("0 passed, 1 failed")
PY
exit $rc
