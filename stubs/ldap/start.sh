#!/bin/bash
# Stand-in for Active Directory: starts Debian's slapd (packages slapd, ldap-utils) on ldap://127.0.0.1:10389/
# in the background with a fresh database loaded from data.ldif; returns once it answers. Does nothing if it already answers.
set -e
PATH="$PATH:/usr/sbin"
here="$(cd "$(dirname "$0")" && pwd)"
url=ldap://127.0.0.1:10389/
run="${TMPDIR:-/tmp}/zaldatec-ldap-$(id -u)"
answers() { ldapsearch -x -H "$url" -b "" -s base defaultNamingContext >/dev/null 2>&1; }
answers && exit 0
# a pid file left from an earlier boot may name another process by now: only a slapd is stopped
pid="$(cat "$run/slapd.pid" 2>/dev/null)" && [ "$(cat "/proc/$pid/comm" 2>/dev/null)" = slapd ] && kill "$pid" && sleep 1
rm -rf "$run" && mkdir -p "$run/db"
cp "$here/slapd.conf" "$here/zaldatec-ad.schema" "$here/rootdse.ldif" "$run/"
cd "$run"
slapadd -q -f slapd.conf -l "$here/data.ldif"
slapd -f slapd.conf -h "$url"
for i in $(seq 50); do answers && exit 0; sleep 0.2; done
echo "slapd did not answer on $url" >&2
exit 1
