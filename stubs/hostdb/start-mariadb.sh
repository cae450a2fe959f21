#!/usr/bin/env bash
# Starts MariaDB on 127.0.0.1 for the host database stand-in, with the database `labtech` and the
# user labtech/labtech that the tests and the example use. Table names are case-insensitive, as on
# the host's own database server (the code names `Agents`, `agents`, `Plugins`...).
set -euo pipefail
if mysqladmin ping --silent >/dev/null 2>&1 &&
   [ "$(mysql -uroot -N -e 'SELECT @@lower_case_table_names' 2>/dev/null)" != "1" ]; then
    mysqladmin -uroot shutdown
    sleep 2
fi
if ! mysqladmin ping --silent >/dev/null 2>&1; then
    mkdir -p /run/mysqld && chown mysql:mysql /run/mysqld 2>/dev/null || true
    (mysqld_safe --lower-case-table-names=1 --bind-address=127.0.0.1 >/dev/null 2>&1 &)
    for _ in $(seq 1 60); do
        mysqladmin ping --silent >/dev/null 2>&1 && break
        sleep 1
    done
fi
mysql -uroot <<'SQL'
CREATE DATABASE IF NOT EXISTS labtech;
CREATE USER IF NOT EXISTS 'labtech'@'127.0.0.1' IDENTIFIED BY 'labtech';
CREATE USER IF NOT EXISTS 'labtech'@'localhost' IDENTIFIED BY 'labtech';
GRANT ALL PRIVILEGES ON *.* TO 'labtech'@'127.0.0.1';
GRANT ALL PRIVILEGES ON *.* TO 'labtech'@'localhost';
FLUSH PRIVILEGES;
SQL
