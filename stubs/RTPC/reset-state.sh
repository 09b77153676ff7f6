#!/usr/bin/env bash
# Lays the stand-in RTPC host's state anew (setup.sh runs it, the MRTD tests before each test): both units
# active, no clock set, and /opt/mrtd/SoftwareInfo.json and rtpcConfig.json as rtpc.env gives them.
set -euo pipefail
here=$(cd "$(dirname "$0")" && pwd)
. "$here/rtpc.env"
mkdir -p "$RTPC_STATE" /opt/mrtd
echo active > "$RTPC_STATE/mrtd"
echo active > "$RTPC_STATE/drtd"
rm -f "$RTPC_STATE/clock"
printf '{"softwareType":"MRTD","branch":{"name":"main"},"edition":{"number":"%s"}}\n' "$RTPC_MRTD_VERSION" > /opt/mrtd/SoftwareInfo.json
printf '{"nodeType":"master","nodeName":"rtpc","masterIP":"%s"}\n' "$RTPC_HOST" > /opt/mrtd/rtpcConfig.json
chown -R "$RTPC_USER:" /opt/mrtd
