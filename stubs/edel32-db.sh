#!/usr/bin/env bash
# Stand-in for the EDEL32 database: PostgreSQL on 127.0.0.1 reached through the ODBC DSN EDEL32.
set -e
cd "$(dirname "$0")"
dpkg -s postgresql odbc-postgresql unixodbc >/dev/null 2>&1 ||
    { apt-get update && apt-get install -y postgresql odbc-postgresql unixodbc; }
# A lock left by a server that did not stop names a PID that another process may hold now.
pg_lsclusters -h | while read -r version cluster port status _; do
    [ "$status" = online ] ||
        { rm -f "/var/run/postgresql/.s.PGSQL.$port.lock"; pg_ctlcluster "$version" "$cluster" start; }
done
as_postgres() { runuser -u postgres -- psql -qtA -c "$1"; }
[ "$(as_postgres "SELECT 1 FROM pg_roles WHERE rolname = 'edel32'")" = 1 ] ||
    as_postgres "CREATE ROLE edel32 LOGIN PASSWORD 'edel32'"
[ "$(as_postgres "SELECT 1 FROM pg_database WHERE datname = 'edel32'")" = 1 ] ||
    as_postgres "CREATE DATABASE edel32 OWNER edel32 ENCODING 'UTF8' TEMPLATE template0"
PGPASSWORD=edel32 psql -q -h 127.0.0.1 -U edel32 -d edel32 -v ON_ERROR_STOP=1 -f edel32.sql
odbcinst -i -s -l -f odbc.ini
