#!/usr/bin/env bash
# Starts the program here: builds it, starts the local SMTP sink and the custody stand-in
# (stubs/CustodyStub) on 127.0.0.1, makes the Fireblocks signing key and the database when they
# are missing, then serves every service on http://127.0.0.1:8733/ until Ctrl+C.
set -euo pipefail
cd "$(dirname "$0")"
dotnet build PribeTec.INT.sln -v:q -nologo
python3 -m smtpd -n -c DebuggingServer 127.0.0.1:2525 &
mono stubs/CustodyStub/bin/Debug/net48/CustodyStub.exe http://127.0.0.1:8734/ liminal-local-key fireblocks-local-key &
trap 'kill $(jobs -p) 2>/dev/null' EXIT
trap 'exit' INT TERM
cd host/bin/Debug/net48
[ -f fireblocks.pem ] || openssl genrsa -out fireblocks.pem 2048 2>/dev/null
mono PribeTec.INT.Host.exe &
wait
