#!/usr/bin/env bash
# Installs what the plug-in, its example and its tests need (Mono, Xvfb, MariaDB), starts MariaDB on
# 127.0.0.1:3306 with its data under /tmp when it is not already running, and loads the gas model's
# schema and the host stand-in's tables into a fresh database "gas". Running it again is harmless.
set -euo pipefail
cd "$(dirname "$0")"
DATA=/tmp/evneno-gas-mariadb
SOCKET=$DATA/mysqld.sock

if ! command -v mono >/dev/null || ! command -v xvfb-run >/dev/null || ! command -v mariadbd >/dev/null; then
    apt-get update
    DEBIAN_FRONTEND=noninteractive apt-get install -y mono-devel xvfb xauth mariadb-server
fi

if ! mariadb-admin --socket="$SOCKET" -uroot ping >/dev/null 2>&1; then
    if [ ! -d "$DATA/db" ]; then
        mkdir -p "$DATA"
        chown mysql:mysql "$DATA"
        mariadb-install-db --user=mysql --datadir="$DATA/db" >/dev/null
    fi
    setsid mariadbd --no-defaults --user=mysql --datadir="$DATA/db" --socket="$SOCKET" \
        --bind-address=127.0.0.1 --port=3306 --pid-file="$DATA/mysqld.pid" \
        --log-error="$DATA/error.log" </dev/null >/dev/null 2>&1 &
    for _ in $(seq 60); do
        mariadb-admin --socket="$SOCKET" -uroot ping >/dev/null 2>&1 && break
        sleep 1
    done
fi

mariadb --socket="$SOCKET" -uroot <<'SQL'
DROP DATABASE IF EXISTS gas;
CREATE DATABASE gas;
CREATE USER IF NOT EXISTS 'gas'@'127.0.0.1' IDENTIFIED BY 'gas';
GRANT ALL ON gas.* TO 'gas'@'127.0.0.1';
SQL
mariadb --socket="$SOCKET" -uroot gas < src/GasModel.sql
mariadb --socket="$SOCKET" -uroot gas < stubs/Topobase.sql
echo "MariaDB is ready on 127.0.0.1:3306, database gas"
