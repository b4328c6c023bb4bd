#!/usr/bin/env bash
# Builds the solution and runs every test under Mono inside Xvfb; fails when anything fails.
set -euo pipefail
cd "$(dirname "$0")/.."
dotnet build ValtaTia.slnx -c Debug -nologo -v q
runner=$(ls "${NUGET_PACKAGES:-$HOME/.nuget/packages}"/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe)
scratch=$(mktemp -d)
trap 'rm -rf "$scratch"' EXIT
# the add-in runs in German and keeps its settings under the user's application data (a scratch folder here)
export LANG=de_DE.UTF-8 XDG_CONFIG_HOME="$scratch/config" TMPDIR="$scratch" MONO_IOMAP=all
status=0
xvfb-run -a mono "$runner" tests/bin/Debug/net48/Tests.dll -parallel none -noshadow "$@" | tee "$scratch/out.txt" || status=$?
# the closing line in the plain form: N passed, N failed
sed -n 's/.*Total: \([0-9]*\), Errors: \([0-9]*\), Failed: \([0-9]*\), Skipped: \([0-9]*\).*/\1 \2 \3 \4/p' "$scratch/out.txt" |
  while read -r total errors failed skipped; do echo "$((total - errors - failed - skipped)) passed, $((errors + failed)) failed, $skipped skipped"; done
exit $status
