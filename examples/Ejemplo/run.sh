#!/usr/bin/env bash
# Starts the stand-in server (stubs/AduanaStub) on 127.0.0.1, runs the example against it, and
# stops the stand-in.
set -euo pipefail
cd "$(dirname "$0")/../.."
url=http://127.0.0.1:${PORT:-5080}
dotnet build -v q stubs/AduanaStub >/dev/null
dotnet stubs/AduanaStub/bin/Debug/net10.0/AduanaStub.dll "$url/" &
trap 'kill $!' EXIT
until (exec 3<>"/dev/tcp/127.0.0.1/${PORT:-5080}") 2>/dev/null; do sleep 0.2; done
export ADUANA_API_URL=$url ADUANA_APIADV_URL=$url KIT_REGISTRO_URL=$url TELEGRAM_API_URL=$url
dotnet run --project examples/Ejemplo
