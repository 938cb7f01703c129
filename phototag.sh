#!/usr/bin/env bash
# ./phototag.sh test   builds the solution and runs the tests
# ./phototag.sh start  builds the solution and starts the site
# Both install Mono and PostgreSQL when missing, start PostgreSQL and create the database.
set -euo pipefail
cd "$(dirname "$0")"
export MONO_IOMAP=all

if ! command -v mono >/dev/null || ! command -v pg_ctlcluster >/dev/null; then
  apt-get update -qq
  DEBIAN_FRONTEND=noninteractive apt-get install -y -qq mono-complete postgresql >/dev/null
fi

pg_ctlcluster 15 main status >/dev/null 2>&1 || pg_ctlcluster 15 main start
as_postgres() { su postgres -c "psql -v ON_ERROR_STOP=1 -qtAc \"$1\""; }
[ "$(as_postgres "SELECT 1 FROM pg_roles WHERE rolname = 'phototag'")" = 1 ] ||
  as_postgres "CREATE ROLE phototag LOGIN PASSWORD 'phototag'"
[ "$(as_postgres "SELECT 1 FROM pg_database WHERE datname = 'phototag'")" = 1 ] ||
  as_postgres "CREATE DATABASE phototag OWNER phototag"
export PGPASSWORD=phototag
db() { psql -h 127.0.0.1 -U phototag -d phototag -v ON_ERROR_STOP=1 -qtA "$@"; }
[ "$(db -c "SELECT to_regclass('public.\"Photo\"') IS NOT NULL")" = t ] ||
  db -f CALLAREL.PhotoTag.Data/Schema/PhotoTag.sql >/dev/null

case "${1:-test}" in
  test) dotnet test PhotoTag.slnx ;;
  start)
    dotnet build PhotoTag.slnx -v q -nologo
    exec mono CALLAREL.PhotoTag.WebSite/bin/Debug/net48/CALLAREL.PhotoTag.WebSite.exe ;;
  *) echo "usage: $0 test|start" >&2; exit 2 ;;
esac
