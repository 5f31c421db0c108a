#!/bin/sh
# Starts the gripper stand-in (GripperStub) on a pty linked at /dev/ttyUSB0, or at the path given
# as the first argument, with the node id given as the second (32 by default). Builds the pty
# modem-line library (libptymodem.so) that WindowsFormsApp2 needs preloaded under Mono.
set -e
here=$(cd "$(dirname "$0")" && pwd)
port=${1:-/dev/ttyUSB0}
[ "$here/libptymodem.so" -nt "$here/ptymodem.c" ] || gcc -shared -fPIC -o "$here/libptymodem.so" "$here/ptymodem.c" -ldl
exe="$here/GripperStub/bin/Debug/net48/GripperStub.exe"
[ -f "$exe" ] || dotnet build "$here/GripperStub/GripperStub.csproj"
exec socat pty,raw,echo=0,link="$port" EXEC:"mono $exe ${2:-32}"
