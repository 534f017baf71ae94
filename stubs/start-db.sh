#!/usr/bin/env bash
# Starts what stands in for SQL Server here: a PostgreSQL cluster of its own, the database loaded afresh
# from db/schema.sql and db/sample.sql, and the TDS stand-in (stubs/SqlServer) on 127.0.0.1.
# Settings (environment): POS_PGDATA (/tmp/pos-pg), POS_PGPORT (5433), SQLSERVER_PORT (1433), POS_DB (pos),
# POS_MACHINE (the machine name the sample printers are set up for; this host's name).
set -e
root=$(cd "$(dirname "$0")/.." && pwd)
data=${POS_PGDATA:-/tmp/pos-pg}; pgport=${POS_PGPORT:-5433}; port=${SQLSERVER_PORT:-1433}; db=${POS_DB:-pos}
bin=$(ls -d /usr/lib/postgresql/*/bin | sort -V | tail -1)
as_pg() { if [ "$(id -u)" = 0 ]; then su postgres -s /bin/sh -c "$1"; else sh -c "$1"; fi; }
if [ ! -f "$data/PG_VERSION" ]; then
  mkdir -p "$data"; [ "$(id -u)" != 0 ] || chown postgres "$data"
  as_pg "$bin/initdb -D $data -U postgres -A trust >/dev/null"
fi
if ! as_pg "$bin/pg_ctl -D $data status" >/dev/null 2>&1; then
  as_pg "$bin/pg_ctl -D $data -l $data/log -w -o '-p $pgport -k /tmp -c listen_addresses=127.0.0.1' start" >/dev/null
fi
psql="psql -h 127.0.0.1 -p $pgport -U postgres -v ON_ERROR_STOP=1 -q"
$psql -d postgres -c "drop database if exists $db with (force)" -c "create database $db"
$psql -d "$db" -f "$root/db/schema.sql"
$psql -d "$db" -v machinename="${POS_MACHINE:-$(hostname)}" -f "$root/db/sample.sql"
if ! (exec 3<>/dev/tcp/127.0.0.1/$port) 2>/dev/null; then
  dotnet build "$root/stubs/SqlServer" -c Release -o "$root/stubs/SqlServer/bin/out" -v q -nologo >/dev/null
  PG_CONNECTION="Host=127.0.0.1;Port=$pgport;Username=postgres;Pooling=false" SQLSERVER_PORT=$port \
    nohup dotnet "$root/stubs/SqlServer/bin/out/SqlServer.dll" >/tmp/sqlserver-standin.log 2>&1 &
  for i in $(seq 60); do (exec 3<>/dev/tcp/127.0.0.1/$port) 2>/dev/null && break; sleep 0.5; done
fi
echo "database $db ready; SQL Server stand-in on 127.0.0.1:$port"
