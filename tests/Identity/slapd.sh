#!/usr/bin/env bash
# Starts a throwaway OpenLDAP directory (Debian's slapd) on 127.0.0.1:<port> with the tree in directory.ldif
# (suffix dc=example,dc=org; admin cn=admin,dc=example,dc=org / admin-secret; users ana and luis; group operators).
# Usage: slapd.sh <empty work directory> <port>. Stop it with: kill "$(cat <work directory>/slapd.pid)"
set -euo pipefail
dir="$(cd "$1" && pwd)"
port="$2"
mkdir -p "$dir/db"
cat > "$dir/slapd.conf" <<CONF
include /etc/ldap/schema/core.schema
include /etc/ldap/schema/cosine.schema
include /etc/ldap/schema/inetorgperson.schema
pidfile $dir/slapd.pid
modulepath /usr/lib/ldap
moduleload back_mdb
database mdb
suffix "dc=example,dc=org"
rootdn "cn=admin,dc=example,dc=org"
directory $dir/db
access to attrs=userPassword by anonymous auth by * none
access to * by users read by * none
CONF
slapadd -q -f "$dir/slapd.conf" -l "$(dirname "$0")/directory.ldif"
slapd -f "$dir/slapd.conf" -h "ldap://127.0.0.1:$port/"
for _ in $(seq 50); do [ -s "$dir/slapd.pid" ] && break; sleep 0.1; done
