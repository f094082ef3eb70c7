#!/bin/sh
# Makes the EWS stand-in's TLS certificate for localhost (stubs/ews/localhost.crt and .key, not committed)
# and has the machine trust it, system store and Mono's: the injector accepts only certificates with no
# policy errors. Run as root.
set -e
cd "$(dirname "$0")"
openssl req -x509 -newkey rsa:2048 -nodes -days 365 -subj /CN=localhost \
    -addext "subjectAltName=DNS:localhost,IP:127.0.0.1" -keyout localhost.key -out localhost.crt 2>/dev/null
cp localhost.crt /usr/local/share/ca-certificates/ews-stand-in-localhost.crt
update-ca-certificates >/dev/null
cert-sync --quiet /etc/ssl/certs/ca-certificates.crt
