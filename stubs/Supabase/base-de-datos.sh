#!/bin/sh
# La base de datos que en producción da Supabase, en el PostgreSQL de esta máquina: lo arranca, crea el rol
# valnorio y, si la base pedida no existe (o con --nueva), la crea vacía con src/Database/schema.sql.
# Uso: stubs/Supabase/base-de-datos.sh [base] [--nueva]        (base: valnorio si no se indica)
set -e
cd "$(dirname "$0")/../.."
base=${1:-valnorio}

command -v pg_lsclusters >/dev/null || { apt-get update && apt-get install -y postgresql; }
pg_ctlcluster $(pg_lsclusters -h | head -n 1 | cut -d' ' -f1,2) start >/dev/null 2>&1 || true

como_postgres() { (cd / && PGOPTIONS=--client-min-messages=warning runuser -u postgres -- psql -v ON_ERROR_STOP=1 -qtA -c "$1"); }
como_postgres "SELECT 1 FROM pg_roles WHERE rolname = 'valnorio'" | grep -q 1 ||
    como_postgres "CREATE ROLE valnorio LOGIN PASSWORD 'valnorio'"
[ "$2" = "--nueva" ] && como_postgres "DROP DATABASE IF EXISTS $base WITH (FORCE)"
if ! como_postgres "SELECT 1 FROM pg_database WHERE datname = '$base'" | grep -q 1; then
    como_postgres "CREATE DATABASE $base OWNER valnorio"
    PGPASSWORD=valnorio psql -v ON_ERROR_STOP=1 -q -h 127.0.0.1 -U valnorio -d "$base" -f src/Database/schema.sql
fi
