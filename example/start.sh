#!/bin/sh
# Starts the example with the certificate server stand-in beside it, on the address of
# src/Resources/SertificateDatabase.json.
set -e
cd "$(dirname "$0")/.."
dotnet build HackAttackOffice.slnx -v q -nologo
(cd stubs/CertificateServer && exec dotnet bin/Debug/net10.0/CertificateServer.dll 5080) &
server=$!
trap 'kill $server' EXIT
sleep 2
dotnet example/bin/Debug/net10.0/Example.dll
