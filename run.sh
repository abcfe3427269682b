#!/usr/bin/env bash
# bash run.sh up    installs mariadb-server when it is missing, starts MariaDB, creates the database dm
#                   and its user, loads db/schema.sql, builds and starts the SQL Server stand-in on
#                   127.0.0.1,14330, and leaves both running.
# bash run.sh test  does the same, builds and runs the tests, then stops what it started.
set -euo pipefail
cd "$(dirname "$0")"
pids=()

stop() {
  for pid in "${pids[@]}"; do kill "$pid" 2>/dev/null || true; done
  for pid in "${pids[@]}"; do while kill -0 "$pid" 2>/dev/null; do sleep 0.2; done; done
}

up() {
  if ! dpkg -s mariadb-server >/dev/null 2>&1; then
    apt-get update -qq
    DEBIAN_FRONTEND=noninteractive apt-get install -y -qq mariadb-server >/dev/null
  fi
  if ! mariadb-admin ping --silent 2>/dev/null; then
    mkdir -p /run/mysqld && chown mysql:mysql /run/mysqld
    /usr/sbin/mariadbd --user=mysql >/tmp/dm-mariadb.log 2>&1 &
    pids+=($!)
    for _ in $(seq 60); do mariadb-admin ping --silent 2>/dev/null && break; sleep 1; done
  fi
  mariadb -e "CREATE DATABASE IF NOT EXISTS dm;
    CREATE USER IF NOT EXISTS 'dm'@'localhost' IDENTIFIED BY 'dm'; GRANT ALL ON dm.* TO 'dm'@'localhost';
    CREATE USER IF NOT EXISTS 'dm'@'127.0.0.1' IDENTIFIED BY 'dm'; GRANT ALL ON dm.* TO 'dm'@'127.0.0.1';"
  mariadb dm < db/schema.sql
  dotnet build stubs/SqlServer -c Release -o .run/SqlServer -v q -nologo
  dotnet .run/SqlServer/SqlServer.dll 14330 &
  pids+=($!)
  for _ in $(seq 60); do (exec 3<>/dev/tcp/127.0.0.1/14330) 2>/dev/null && break; sleep 0.5; done
}

case "${1:-}" in
  up) up ;;
  test) trap stop EXIT; up; dotnet test tests ;;
  *) echo "usage: bash run.sh up|test" >&2; exit 2 ;;
esac
