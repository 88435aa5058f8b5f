#!/usr/bin/env bash
# Builds everything and runs every test, with MySQLProvider's tests against a MariaDB started for
# this run, then prints the closing line 'N passed, N failed, N skipped'.
cd "$(dirname "$0")/.." || exit 1
bash scripts/mariadb.sh start || exit 1
export ALPHA_MYSQL="Server=127.0.0.1;Port=3307;Database=alpha_test;Uid=alpha;Pwd=alpha_pw;"
dotnet test 2>&1 | tee test.log; rc=${PIPESTATUS[0]}
bash scripts/mariadb.sh stop
sed -nE 's/^(Passed|Failed)! +- Failed: +([0-9]+), Passed: +([0-9]+), Skipped: +([0-9]+).*/\3 passed, \2 failed, \4 skipped/p' test.log
exit $rc
