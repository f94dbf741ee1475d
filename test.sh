#!/usr/bin/env bash
# Builds both parts, the stand-ins and the tests, starts the stand-ins and runs every test under Mono
# (under Xvfb, since the installer's tests open its forms). Ends with the line "N passed, N failed".
set -eu
cd "$(dirname "$0")"
dotnet build LanteDex.WordFrame.sln -nologo -v q
stubs/start.sh
. stubs/env.sh
packages=$(dotnet nuget locals global-packages -l | sed 's/^global-packages: //')
result=$WF_SCRATCH/test-results.xml
status=0
xvfb-run -a -s "-screen 0 1024x768x24" mono "$packages/xunit.runner.console/2.9.3/tools/net472/xunit.console.exe" \
    tests/*/bin/Debug/net48/*.Tests.dll -noappdomain -xml "$result" "$@" || status=$?
python3 - "$result" <<'PY'
import sys, xml.etree.ElementTree as ET
runs = ET.parse(sys.argv[1]).getroot().findall("assembly")
total = lambda key: sum(int(a.get(key, 0)) for a in runs)
print("%d passed, %d failed" % (total("passed"), total("failed") + total("errors")))
PY
exit $status
