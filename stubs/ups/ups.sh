#!/bin/bash
# Stand-in for the UPS on COM3 (a device): socat runs this script on the other end of the COM3 pty.
# It logs each command it receives, one a line, to ups.log, and answers Q1 with the line in status.txt.
while read -r -d $'\r' cmd; do
  echo "$cmd" >> ups.log
  if [ "$cmd" = Q1 ]; then printf '%s' "$(cat status.txt)"; fi
done
