#!/usr/bin/env bash
# Starts MobilePrint.exe under Mono in a virtual X display (Xvfb), with the Windows stand-in
# (stubs/winapi) for its printer and console calls. Start the database first (stubs/start-db.sh).
# Settings (environment): PRINTER_SPOOL (/tmp/pos-spool; a printer is a folder of its name in it).
# Mono runs as a copy of itself named MobilePrint: Mono names another process after its executable, and
# Program.Main counts the processes of its own name to let only one copy run.
set -e
root=$(cd "$(dirname "$0")/.." && pwd)
lib=$root/stubs/winapi/bin
mkdir -p "$lib" "${PRINTER_SPOOL:=/tmp/pos-spool}" ~/.mono/registry/CurrentUser/software/microsoft/windows/currentversion/run
gcc -shared -fPIC -O2 -o "$lib/libwinapi.so" "$root/stubs/winapi/winapi.c"
ln -sf libwinapi.so "$lib/libwinspool.Drv.so"
ln -sf libwinapi.so "$lib/libuser32.so"
mono=$(readlink -f "$(command -v mono)")
cmp -s "$mono" "$lib/MobilePrint" || install "$mono" "$lib/MobilePrint"   # a running copy keeps its file
dotnet build "$root/002_SmartPrint" -v q -nologo >/dev/null
cd "$root/002_SmartPrint/bin/Debug/net48"
export PRINTER_SPOOL MONO_IOMAP=all LD_LIBRARY_PATH=$lib
exec xvfb-run -a env LD_PRELOAD="$lib/libwinapi.so" "$lib/MobilePrint" MobilePrint.exe
