#!/usr/bin/env bash
# Starts VALNOTIA against the provider stand-in and the virtual card (needs an X display).
set -euo pipefail
cd "$(dirname "$0")"
KLASOR="${1:-/tmp/sanal-eshs}"
ADRES="http://127.0.0.1:18555"   # the address in 003_VALNOTIA/App.config
dotnet build Security.sln -v q -nologo >/dev/null
E=stubs/SanalEshs/bin/Debug/net48/SanalEshs.exe
[ -f "$KLASOR/kart.txt" ] || mono "$E" kur "$KLASOR" "$ADRES" >/dev/null
mono "$E" sunucu "$KLASOR" "$ADRES" >/dev/null &
SUNUCU=$!
trap 'kill $SUNUCU 2>/dev/null || true' EXIT
sleep 1
echo "SMS onay kodu: $(sed -n 's/^smsKodu=//p' "$KLASOR/kart.txt")"
SANAL_KART="$KLASOR" SOFTHSM2_CONF="$KLASOR/softhsm2.conf" PKCS11_MODULE="${PKCS11_MODULE:-/usr/lib/softhsm/libsofthsm2.so}" \
    MONO_IOMAP=all mono 003_VALNOTIA/bin/Debug/net48/VALNOTIA.exe
