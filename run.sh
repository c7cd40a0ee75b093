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
dotnet build DBLib.sln -nologo -v q -clp:ErrorsOnly
case "$1" in
  test) mono "$(dotnet nuget locals global-packages -l | sed 's/^[^/]*//')"xunit.runner.console/2.9.3/tools/net48/xunit.console.exe \
          tests/DBLib.Tests/bin/Debug/net48/DBLib.Tests.dll ;;
  example) shift; mono example/bin/Debug/net48/Example.exe "$@" ;;
  *) echo "usage: bash run.sh test | bash run.sh example NAME..." >&2; exit 2 ;;
esac
