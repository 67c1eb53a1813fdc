#!/usr/bin/env bash
# Azurite, the Azure Storage emulator, stands in for Azure Blob storage in the upload tests.
# `azurite.sh start` installs it (npm), makes a self-signed certificate for 127.0.0.1 with openssl,
# trusts it as a root through the system store and starts the blob service with HTTPS and OAuth
# on https://127.0.0.1:10000; `azurite.sh stop` stops it.
set -euo pipefail
dir="${AZURITE_DIR:-${TMPDIR:-/tmp}/ps-azurite}"
case "${1:-start}" in
start)
  mkdir -p "$dir/data"
  [ -x "$dir/node_modules/.bin/azurite-blob" ] || npm install --prefix "$dir" --no-save --no-audit --no-fund azurite@3.37.0 >/dev/null
  if [ ! -f "$dir/cert.pem" ]; then
    openssl req -x509 -newkey rsa:2048 -nodes -days 30 -subj "/CN=127.0.0.1" \
      -addext "subjectAltName=IP:127.0.0.1,DNS:localhost" -keyout "$dir/key.pem" -out "$dir/cert.pem" 2>/dev/null
    cp "$dir/cert.pem" /usr/local/share/ca-certificates/ps-azurite.crt
    update-ca-certificates >/dev/null
  fi
  "$dir/node_modules/.bin/azurite-blob" --blobHost 127.0.0.1 --blobPort 10000 --location "$dir/data" \
    --cert "$dir/cert.pem" --key "$dir/key.pem" --oauth basic --silent >"$dir/azurite.log" 2>&1 &
  echo $! >"$dir/pid"
  for _ in $(seq 50); do (echo >/dev/tcp/127.0.0.1/10000) 2>/dev/null && exit 0; sleep 0.2; done
  cat "$dir/azurite.log"; exit 1 ;;
stop)
  # Azurite closes its service on SIGTERM but may keep running after that: it is killed then.
  [ -f "$dir/pid" ] || exit 0
  pid="$(cat "$dir/pid")"
  kill "$pid" 2>/dev/null || exit 0
  for _ in $(seq 25); do kill -0 "$pid" 2>/dev/null || exit 0; sleep 0.2; done
  kill -9 "$pid" 2>/dev/null || true ;;
esac
