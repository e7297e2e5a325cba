#!/bin/sh
# Stand-in for an installed ActiveSync: writes into Mono's registry under $MONO_REGISTRY_PATH the two
# values that ActiveSync's setup leaves in HKEY_LOCAL_MACHINE, its folder (INSTALLDIR) and the path
# of CEAPPMGR.EXE, here the CEAPPMGR stand-in built beside this script.
# Usage: MONO_REGISTRY_PATH=DIR stubs/activesync.sh INSTALLDIR
set -e
[ -n "$MONO_REGISTRY_PATH" ] || { echo "activesync.sh: set MONO_REGISTRY_PATH" >&2; exit 1; }
[ $# -eq 1 ] || { echo "usage: activesync.sh INSTALLDIR" >&2; exit 1; }
key() {
	mkdir -p "$MONO_REGISTRY_PATH/LocalMachine/$1"
	echo "<values><value name=\"$2\" type=\"string\">$3</value></values>" > "$MONO_REGISTRY_PATH/LocalMachine/$1/values.xml"
}
key "software/microsoft/windows ce services" InstalledDir "$1"
key "software/microsoft/windows/currentversion/app paths/ceappmgr.exe" "" \
	"$(cd "$(dirname "$0")" && pwd)/CEAPPMGR/bin/Debug/net48/CEAPPMGR.exe"
