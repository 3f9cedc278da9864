#!/usr/bin/env bash
# Starts the stand-ins that take the place of serial hardware and a radio (see README.md):
# socat pty pairs whose broker-side ends are /dev/ttyUSB0 (the radio) and /dev/ttyUSB1..3 (the
# clients), named so that the port lists show them, with their far ends in $FAR_DIR
# (radio, client1..3), and the radio stand-in on the radio's far end. Ctrl-C, or ending the
# script, stops them all.
set -euo pipefail
FAR_DIR=${FAR_DIR:-/tmp/civbroker}
ROOT=$(cd "$(dirname "$0")/.." && pwd)
mkdir -p "$FAR_DIR"
trap 'kill $(jobs -p) 2>/dev/null' EXIT
trap 'exit 0' INT TERM

socat pty,raw,echo=0,link=/dev/ttyUSB0 pty,raw,echo=0,link="$FAR_DIR/radio" &
for n in 1 2 3; do
    socat pty,raw,echo=0,link=/dev/ttyUSB$n pty,raw,echo=0,link="$FAR_DIR/client$n" &
done
until [ -e "$FAR_DIR/radio" ] && [ -e "$FAR_DIR/client3" ]; do sleep 0.1; done

mono "$ROOT/stubs/RadioStub/bin/Debug/net48/RadioStub.exe" "$FAR_DIR/radio" &
wait
