#!/usr/bin/env bash
# Builds the client, the web service stand-in and the tests, starts the stand-in at the port that
# src/App.config names, then starts the client, or with "test" runs the tests under Xvfb.
set -eu
cd "$(dirname "$0")"
dotnet build stubs/TaldanexWebService -nologo -v q
dotnet build tests/Client.Tests -nologo -v q
port=$(grep -o '127.0.0.1:[0-9]*' src/App.config | cut -d: -f2)
dotnet stubs/TaldanexWebService/bin/Debug/net10.0/TaldanexWebService.dll --urls "http://127.0.0.1:$port" --Logging:LogLevel:Default=Warning --Logging:LogLevel:SoapCore=None &
stub=$!
trap 'kill $stub' EXIT
for i in $(seq 100); do
  (exec 3<>"/dev/tcp/127.0.0.1/$port") 2>/dev/null && break
  kill -0 $stub && sleep 0.2
done
if [ "${1:-}" = test ]; then
  xvfb-run -a dotnet test tests/Client.Tests --no-build
else
  mono src/bin/Debug/net48/Client.exe
fi
