#!/usr/bin/env bash
# Builds, sets up a fresh database from schema and seed, starts the site and runs the tests against it.
set -euo pipefail
root=$(cd "$(dirname "$0")/.." && pwd)
cd "$root"

dotnet build tests/MELSAVEL.Tests.csproj -nologo -v q   # builds the site too

mkdir -p run
setsid bash scripts/start.sh --fresh > run/site.log 2>&1 &
site=$!
trap 'kill -- -$site 2>/dev/null; wait $site 2>/dev/null || true' EXIT
for i in $(seq 1 120); do
    code=$(curl -s -o /dev/null -w '%{http_code}' http://localhost:8080/league/999 || true)
    [[ $code == 404 ]] && break
    kill -0 $site 2>/dev/null || { cat run/site.log; exit 1; }
    sleep 2
done
packages=$(dotnet nuget locals global-packages -l | sed 's/^global-packages: //')
status=0
mono "${packages%/}/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe" tests/bin/MELSAVEL.Tests.dll -parallel none | tee run/tests.log || status=$?
sed -n 's/.*Total: \([0-9]*\), Errors: \([0-9]*\), Failed: \([0-9]*\).*/\1 \2 \3/p' run/tests.log |
    { read -r total errors failed; echo "tests: $((total - errors - failed)) passed, $((errors + failed)) failed"; }
exit $status
