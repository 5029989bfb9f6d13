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
# The run's own X server on a display it picks itself (-displayfd); only it and the runner, both
# started here, are ended here, by their ids.
display_file="$run_home/display"
Xvfb -displayfd 3 -screen 0 1280x1024x24 -nolisten tcp 3>"$display_file" >/dev/null 2>&1 &
xvfb_pid=$!
trap 'kill "$xvfb_pid" 2>/dev/null || true' EXIT
for _ in $(seq 100); do [ -s "$display_file" ] && break; sleep 0.1; done
DISPLAY=":$(head -n1 "$display_file")" HOME="$run_home" XDG_CONFIG_HOME="$run_home/.config" \
XDG_DATA_HOME="$run_home/.local/share" MONO_IOMAP=all \
    timeout 1200 mono "$runner" "$tests_dll" -noshadow -parallel none -xml TestResults/results.xml || true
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
