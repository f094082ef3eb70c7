#!/bin/sh
# Machine setup for the EWS stand-in (run as root): its TLS certificate for localhost and exch01.corp.local
# (stubs/ews/localhost.crt and .key, not committed), trusted by the machine, system store and Mono's, as the
# injector accepts only certificates with no policy errors; and exch01.corp.local at two loopback addresses,
# an Exchange server whose name resolves to several addresses.
set -e
cd "$(dirname "$0")"
openssl req -x509 -newkey rsa:2048 -nodes -days 365 -subj /CN=localhost -keyout localhost.key -out localhost.crt \
    -addext "subjectAltName=DNS:localhost,DNS:exch01.corp.local,IP:127.0.0.1,IP:127.0.0.2" 2>/dev/null
cp localhost.crt /usr/local/share/ca-certificates/ews-stand-in-localhost.crt
update-ca-certificates >/dev/null
cert-sync --quiet /etc/ssl/certs/ca-certificates.crt
grep -q ' exch01.corp.local$' /etc/hosts || printf '127.0.0.1 exch01.corp.local\n127.0.0.2 exch01.corp.local\n' >> /etc/hosts
