#!/usr/bin/env bash
# ./run.sh starts Comm-CF with the modem stand-in on COM1; ./run.sh test builds and runs the tests.
set -e
cd "$(dirname "$0")"
gcc -shared -fPIC -o stubs/ioctl_preload.so stubs/ioctl_preload.c -ldl
export LD_PRELOAD=$PWD/stubs/ioctl_preload.so
x=; [ -n "$DISPLAY" ] || x="xvfb-run -a"
if [ "$1" = test ]; then exec $x dotnet test tests; fi
dotnet build src -o out
cd out
python3 ../stubs/modem.py COM1 ../stubs/inbox.txt &
trap "kill $!" EXIT
$x mono Comm_CF.exe
