#!/usr/bin/env bash
# Builds DBLib and its stand-ins, starts the databases behind them, and runs the tests or the example.
#   bash run.sh test               build, then run every test under Mono
#   bash run.sh example NAME...    build, then run the example with the given names
set -e
cd "$(dirname "$0")"
missing=""
command -v mono >/dev/null || missing="$missing mono-complete"
command -v mariadbd >/dev/null || missing="$missing mariadb-server"
command -v pg_ctlcluster >/dev/null || missing="$missing postgresql"
if [ -n "$missing" ]; then
  apt-get update -qq
  DEBIAN_FRONTEND=noninteractive apt-get install -y -qq $missing >/dev/null
fi
mariadb -e "select 1" >/dev/null 2>&1 || service mariadb start >/dev/null
mariadb < stubs/Oracle/setup.sql
pg_ctlcluster 15 main status >/dev/null 2>&1 || pg_ctlcluster 15 main start
su postgres -c "psql -q -v ON_ERROR_STOP=1" < stubs/SqlServer/setup.sql
dotnet build DBLib.sln -nologo -v q -clp:"ErrorsOnly;NoSummary"
dotnet stubs/SqlServer/bin/Debug/net10.0/SqlServerStub.dll > /tmp/sqlserver-standin.log 2>&1 &
trap 'kill $!' EXIT
for i in $(seq 50); do grep -q listening /tmp/sqlserver-standin.log && break; sleep 0.2; done
case "$1" in
  test) mono "$(dotnet nuget locals global-packages -l | sed 's/^[^/]*//')"xunit.runner.console/2.9.3/tools/net48/xunit.console.exe \
          tests/DBLib.Tests/bin/Debug/net48/DBLib.Tests.dll ;;
  example) shift; mono example/bin/Debug/net48/Example.exe "$@" ;;
  *) echo "usage: bash run.sh test | bash run.sh example NAME..." >&2; exit 2 ;;
esac
