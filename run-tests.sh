#!/usr/bin/env bash
# Builds the whole suite into bin/ and runs every test under Mono, with an X display from Xvfb.
set -eo pipefail
cd "$(dirname "$0")"
dotnet build Suite.slnx -nologo -v q
packages=$(dotnet nuget locals global-packages -l | sed 's/^global-packages: //')
# The runner sits beside the suite, so that Application.StartupPath is bin/, where the schemas are.
cp "$packages/xunit.runner.console/2.9.3/tools/net48/"xunit.* bin/
runner=bin/xunit.console.exe
export MONO_IOMAP=all
log=$(mktemp)
set +e
timeout 1800 xvfb-run -a -s "-screen 0 1280x1024x24" mono "$runner" bin/SuiteTests.dll -noshadow -parallel none 2>&1 | tee "$log"
status=${PIPESTATUS[0]}
set -e
totals=$(grep -E "Total: [0-9]+, Errors: [0-9]+, Failed: [0-9]+, Skipped: [0-9]+" "$log" | tail -n 1)
total=$(sed -E 's/.*Total: ([0-9]+).*/\1/' <<<"$totals")
errors=$(sed -E 's/.*Errors: ([0-9]+).*/\1/' <<<"$totals")
failed=$(sed -E 's/.*Failed: ([0-9]+).*/\1/' <<<"$totals")
skipped=$(sed -E 's/.*Skipped: ([0-9]+).*/\1/' <<<"$totals")
rm -f "$log"
echo "$((${total:-0} - ${failed:-0} - ${skipped:-0})) passed, $((${failed:-0} + ${errors:-0})) failed, ${skipped:-0} skipped"
[ -n "$totals" ] && exit "$status"
exit 1
