#!/usr/bin/env bash
# Builds and starts the sync service under mono-service (in the foreground; Ctrl+C stops it) with the
# stand-ins it calls: Catalog REST API (127.0.0.1:18080), EWS (18081), WebDAV (18082), slapd (10389), Azure AD
# sign-in and Graph (https, 18443, with a throwaway certificate that this user's Mono trusts).
# Usage: run.sh [PROFILE ...]  runs the named profiles of this folder (PROFILE.xml); default: profiles.config here.
# What the Catalog stand-in received is under $CATALOG_STORE (default /tmp/catalog); the log is bin/Debug/net48/logs/.
set -e
here=$(cd "$(dirname "$0")" && pwd)
root=$(dirname "$here")
out=$here/bin/Debug/net48
dotnet build -v q -nologo "$here/Zaldatec.Catalog.SyncService.csproj"
bash "$root/stubs/ldap/start.sh"
trap 'kill $(jobs -p) 2>/dev/null' EXIT
python3 "$root/stubs/catalog/server.py" --port 18080 --store "${CATALOG_STORE:-/tmp/catalog}" &
python3 "$root/stubs/ews/server.py" --port 18081 --data "$root/stubs/ews/mailboxes.json" &
python3 "$root/stubs/webdav/server.py" --port 18082 --data "$root/stubs/webdav/mailboxes.json" &
cert=$out/cert
if [ ! -f "$cert/dataSyncCert.pfx" ]; then
  mkdir -p "$cert"
  openssl req -x509 -newkey rsa:2048 -nodes -days 30 -subj /CN=127.0.0.1 -keyout "$cert/key.pem" -out "$cert/cert.pem" 2>/dev/null
  openssl pkcs12 -export -in "$cert/cert.pem" -inkey "$cert/key.pem" -out "$cert/dataSyncCert.pfx" \
    -passout pass:CERTIFICATE_PASSWORD_PLACEHOLDER -certpbe PBE-SHA1-3DES -keypbe PBE-SHA1-3DES -macalg sha1
fi
mkdir -p ~/.config/.mono/new-certs/Trust
cp "$cert/cert.pem" ~/.config/.mono/new-certs/Trust/"$(openssl x509 -hash -noout -in "$cert/cert.pem")".0
python3 "$root/stubs/azure/server.py" --port 18443 --cert "$cert/cert.pem" --key "$cert/key.pem" --data "$root/stubs/azure/users.json" &
if [ $# -gt 0 ]; then
  { echo '<profile><section name="Profiles">'
    for p in "$@"; do cp "$here/$p.xml" "$out/"; echo "<entry name=\"$p\">$p.xml</entry>"; done
    echo '</section></profile>'; } > "$out/profiles.config"
else
  cp "$here"/profiles.config "$here"/*.xml "$out/"
fi
cd "$out"
mono-service --no-daemon -l:"$out/service.lock" Zaldatec.Catalog.SyncService.exe
