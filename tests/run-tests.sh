#!/usr/bin/env bash
# Test harness: a throwaway PostgreSQL 15 on a free loopback port with the schema loaded, then the test suite.
# The tests get the connection string in BACKEND_TEST_CONNECTION; the server is stopped whatever happens.
# A throwaway LDAP directory (slapd, tests/Identity/directory.ldif) runs beside it: its URL is in BACKEND_TEST_LDAP.
set -euo pipefail
root="$(cd "$(dirname "$0")/.." && pwd)"
pgbin=/usr/lib/postgresql/15/bin
work="$(mktemp -d)"
chmod 755 "$work"
port="$(python3 -c 'import socket; s=socket.socket(); s.bind(("127.0.0.1", 0)); print(s.getsockname()[1])')"
password=backend
ldapport="$(python3 -c 'import socket; s=socket.socket(); s.bind(("127.0.0.1", 0)); print(s.getsockname()[1])')"

stop() {
    [ -s "$work/ldap/slapd.pid" ] && kill "$(cat "$work/ldap/slapd.pid")" 2>/dev/null || true
    runuser -u postgres -- "$pgbin/pg_ctl" -D "$work/data" -m immediate stop >/dev/null 2>&1 || true
    rm -rf "$work"
}
trap stop EXIT

echo "$password" > "$work/pwfile"
chown postgres "$work" "$work/pwfile"
runuser -u postgres -- "$pgbin/initdb" -D "$work/data" -U postgres -A scram-sha-256 --pwfile="$work/pwfile" >/dev/null
runuser -u postgres -- "$pgbin/pg_ctl" -D "$work/data" -l "$work/postgres.log" -w \
    -o "-p $port -k $work -c listen_addresses=127.0.0.1" start >/dev/null

export PGPASSWORD="$password"
psql -q -h 127.0.0.1 -p "$port" -U postgres -c "CREATE DATABASE backend" >/dev/null
psql -q -v ON_ERROR_STOP=1 -h 127.0.0.1 -p "$port" -U postgres -d backend -f "$root/sql/schema.sql" >/dev/null

mkdir "$work/ldap"
bash "$root/tests/Identity/slapd.sh" "$work/ldap" "$ldapport"
export BACKEND_TEST_LDAP="ldap://127.0.0.1:$ldapport/dc=example,dc=org"

export BACKEND_TEST_CONNECTION="Host=127.0.0.1;Port=$port;Username=postgres;Password=$password;Database=backend"
dotnet test "$root/Backend.sln" "$@"
