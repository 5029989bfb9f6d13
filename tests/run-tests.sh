#!/bin/bash
# Builds everything, then runs all tests under Mono and Xvfb; ends with "N passed, N failed".
set -e
cd "$(dirname "$0")/.."
dotnet build SolvaTra.sln -nologo -v q -clp:NoSummary
packages="$(dotnet nuget locals global-packages -l | sed 's/^global-packages: //')"
runner="$packages/xunit.runner.console/2.9.3/tools/net472/xunit.console.exe"
mkdir -p TestResults
rm -f TestResults/results.xml
# The test run gets a home and application data folders of its own.
run_home="$(mktemp -d)"
tests_dll="$PWD/tests/SolvaTra.Tests/bin/Debug/net48/SolvaTra.Tests.dll"
HOME="$run_home" XDG_CONFIG_HOME="$run_home/.config" XDG_DATA_HOME="$run_home/.local/share" \
MONO_IOMAP=all timeout 1200 xvfb-run -a mono "$runner" "$tests_dll" \
    -noshadow -parallel none -xml TestResults/results.xml &
runner_pid=$!
# Once the results are written, a thread the product left running may not hold the run open.
while kill -0 "$runner_pid" 2>/dev/null; do
    if python3 -c 'import xml.etree.ElementTree as E; E.parse("TestResults/results.xml")' 2>/dev/null; then
        sleep 15
        pkill -f "xunit.console.exe $tests_dll" || true
        break
    fi
    sleep 2
done
wait "$runner_pid" || true
python3 - <<'PY'
import sys, xml.etree.ElementTree as ET
try:
    root = ET.parse("TestResults/results.xml").getroot()
except Exception as e:
    print("0 passed, 1 failed"); sys.exit(1)
a = root.findall("assembly")
passed = sum(int(x.get("passed", 0)) for x in a)
failed = sum(int(x.get("failed", 0)) + int(x.get("errors", 0)) for x in a)
print(f"{passed} passed, {failed} failed")
sys.exit(1 if failed or not passed else 0)
PY
