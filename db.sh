#!/bin/bash
# Installs and starts MariaDB, makes the user holo and the database $1 (holo when none is named).
# A missing database is made from src/schema.sql; where data files follow, it is made anew from the schema and them.
set -e
cd "$(dirname "$0")"
command -v mariadbd >/dev/null || { apt-get update -qq; DEBIAN_FRONTEND=noninteractive apt-get install -y -qq mariadb-server >/dev/null; }
mariadb -e "SELECT 1" >/dev/null 2>&1 || service mariadb start >/dev/null
db=${1:-holo}
if [ $# -gt 1 ]; then mariadb -e "DROP DATABASE IF EXISTS $db"; fi
if mariadb -e "CREATE DATABASE $db" 2>/dev/null; then cat src/schema.sql "${@:2}" | mariadb "$db"; fi
mariadb -e "CREATE USER IF NOT EXISTS 'holo'@'127.0.0.1' IDENTIFIED BY 'holo'; GRANT ALL ON $db.* TO 'holo'@'127.0.0.1'"
