#!/usr/bin/env bash
# Stand-in for an Active Directory domain controller: Debian's slapd on 127.0.0.1:389 with
# exchange.schema, rootdse.ldif and seed.ldif (slapd.conf). Mono's DirectoryEntry takes the host from
# the path (LDAP://RootDSE, LDAP://<naming context>), so those names are pointed at 127.0.0.1, and the
# machine joins the domain (its DNS domain name, which GetCAS appends to the server's name).
# Needs root (port 389, /etc/hosts). "setup.sh" loads the data and starts slapd;
# "setup.sh stop" and "setup.sh start" stop and start it again over the same data.
set -euo pipefail
cd "$(dirname "$0")"
DATA=/tmp/ldap-stub

# A machine may keep the data folder of an earlier run, with a pid file whose slapd is gone:
# stop it only if that process is a slapd, wait while it lives (at most 10 s), then drop the file.
stop() {
	if [ -f $DATA/slapd.pid ]; then
		pid=$(cat $DATA/slapd.pid)
		if [ "$(cat /proc/$pid/comm 2>/dev/null)" = slapd ]; then
			kill "$pid"
			for _ in $(seq 100); do kill -0 "$pid" 2>/dev/null || break; sleep 0.1; done
		fi
		rm -f $DATA/slapd.pid
	fi
}

start() {
	slapd -f slapd.conf -h ldap://127.0.0.1:389/
	for _ in $(seq 100); do
		ldapsearch -x -H ldap://127.0.0.1 -s base -b "" >/dev/null 2>&1 && return 0
		sleep 0.1
	done
	echo "slapd does not answer on 127.0.0.1:389" >&2
	return 1
}

case "${1:-}" in
	stop) stop ;;
	start) start ;;
	*)
		# The packaged instance, if the install started it, holds port 389.
		service slapd stop >/dev/null 2>&1 || true
		stop
		rm -rf $DATA && mkdir -p $DATA
		slapadd -f slapd.conf -l seed.ldif
		grep -q '^127.0.0.1 RootDSE ' /etc/hosts ||
			echo '127.0.0.1 RootDSE DC=corp,DC=local CN=Configuration,DC=corp,DC=local' >> /etc/hosts
		domainname corp.local
		start ;;
esac
