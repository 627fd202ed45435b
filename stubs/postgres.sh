#!/usr/bin/env bash
# Makes PostgreSQL ready on 127.0.0.1:5432 for the SQL Server and Oracle stand-ins: installs
# Debian's postgresql when it is missing, starts its cluster, and creates the role "em"
# (password "em") and its database "em". Run as root; safe to run twice.
set -euo pipefail
if ! ls /usr/lib/postgresql/*/bin/pg_ctl >/dev/null 2>&1; then
  apt-get update -qq
  DEBIAN_FRONTEND=noninteractive apt-get install -y -qq postgresql >/dev/null
fi
version=$(ls /usr/lib/postgresql | sort -V | tail -n 1)
[ -d "/etc/postgresql/$version/main" ] || pg_createcluster "$version" main >/dev/null
ready=0; pg_isready -q -h 127.0.0.1 -p 5432 || ready=$?
if [ "$ready" = 2 ]; then
  # No server answers: a killed one leaves its pid files, whose pid a new process may carry.
  rm -f "/var/lib/postgresql/$version/main/postmaster.pid" /var/run/postgresql/*.pid /var/run/postgresql/.s.PGSQL.5432*
  pg_ctlcluster "$version" main start
fi
for i in $(seq 30); do pg_isready -q -h 127.0.0.1 -p 5432 && break; sleep 1; done
pg_isready -h 127.0.0.1 -p 5432 || { tail -n 5 /var/log/postgresql/postgresql-"$version"-main.log; exit 1; }
sql() { runuser -u postgres -- psql -p 5432 -qtAc "$1"; }
[ "$(sql "SELECT 1 FROM pg_roles WHERE rolname = 'em'")" = 1 ] || sql "CREATE ROLE em LOGIN PASSWORD 'em'"
[ "$(sql "SELECT 1 FROM pg_database WHERE datname = 'em'")" = 1 ] || sql "CREATE DATABASE em OWNER em"
