#!/usr/bin/env bash
# The start: the partner API stand-in on a loopback port (UDS_PORT, 5080 by default), then the front
# stand-in with the plug-in, its settings pointed at the stand-in; the cashier's commands come from
# standard input.
set -euo pipefail
cd "$(dirname "$0")/../.."
port=${UDS_PORT:-5080}
dotnet build UDS.slnx -nologo -v q >/dev/null
dotnet stubs/UdsPartnerApi/bin/Debug/net10.0/UdsPartnerApi.dll "$port" >/dev/null &
api=$!
trap 'kill $api' EXIT
for i in $(seq 100); do (echo >/dev/tcp/127.0.0.1/"$port") 2>/dev/null && break; sleep 0.1; done
read -r company token < <(python3 -c 'import json; d = json.load(open("stubs/UdsPartnerApi/partner-data.json")); print(d["companyId"], d["token"])')
{ echo "settings http://127.0.0.1:$port/partner/v2 $company $token"; cat; } | dotnet stubs/FrontHost/bin/Debug/net10.0-windows/FrontHost.dll
