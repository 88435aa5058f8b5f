#!/usr/bin/env bash
# Starts or stops the MariaDB that MySQLProvider's tests use: on 127.0.0.1:3307, with a data
# folder of the checkout's own (.mariadb), the databases alpha_test and alpha_entity, and the
# user alpha. Usage: scripts/mariadb.sh start|stop
cd "$(dirname "$0")/.." || exit 1
D=$PWD/.mariadb; SOCK=$D.sock
case "$1" in
start)
  rm -rf "$D"
  mariadb-install-db --no-defaults --datadir="$D" --user=root --auth-root-authentication-method=socket --skip-test-db >/dev/null || exit 1
  /usr/sbin/mariadbd --no-defaults --datadir="$D" --socket="$SOCK" --port=3307 --bind-address=127.0.0.1 \
    --user=root --pid-file="$D.pid" --log-error="$D.err" --skip-name-resolve --character-set-server=utf8mb4 >/dev/null 2>&1 &
  for i in $(seq 1 300); do mariadb-admin --socket="$SOCK" -uroot ping >/dev/null 2>&1 && break; sleep 0.1; done
  mariadb --socket="$SOCK" -uroot -e "CREATE DATABASE alpha_test CHARACTER SET utf8mb4;
    CREATE DATABASE alpha_entity CHARACTER SET utf8mb4;
    CREATE USER 'alpha'@'127.0.0.1' IDENTIFIED BY 'alpha_pw';
    GRANT ALL ON alpha_test.* TO 'alpha'@'127.0.0.1'; GRANT ALL ON alpha_entity.* TO 'alpha'@'127.0.0.1';"
  ;;
stop)
  mariadb-admin --socket="$SOCK" -uroot shutdown
  ;;
*)
  echo "usage: $0 start|stop" >&2; exit 2
  ;;
esac
