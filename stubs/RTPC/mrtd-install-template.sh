#!/bin/sh
# Test data standing in for the MRTD installer of an RTPC update package: tests copy it to mrtd-install-<version>.
# Run as root with "simple rtpc 0 -noreboot", it writes that version (from its own file name) into
# /opt/mrtd/SoftwareInfo.json and restarts mrtd and drtd.
v=$(expr "${0##*/}" : 'mrtd-install-\([0-9][0-9.]*\)$') && [ "$*" = "simple rtpc 0 -noreboot" ] ||
  { echo "usage: mrtd-install-<version> simple rtpc 0 -noreboot" >&2; exit 2; }
printf '{"softwareType":"MRTD","branch":{"name":"main"},"edition":{"number":"%s"}}\n' "$v" > /opt/mrtd/SoftwareInfo.json &&
  systemctl restart mrtd drtd
