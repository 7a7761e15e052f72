#!/usr/bin/env bash
# Makes the sample project's depot through the Perforce stand-in (p4 on PATH): under the folder
# given (default /tmp/RaveSample, which ProjectSettings.xml names) a depot, the workspace
# RaveSample of user rave, the files of Depot/ and the waves and lip-sync anims submitted in three
# changelists a second apart, and the ped wiki page.
set -euo pipefail
here="$(cd "$(dirname "$0")" && pwd)"
root="${1:-/tmp/RaveSample}"
ws="$root/Workspace"

rm -rf "$root"
mkdir -p "$root/Depot" "$ws" "$root/Wiki"
cp "$here/Wiki/Peds.html" "$root/Wiki/"
p4() { command p4 -p "$root/Depot" -c RaveSample -u rave "$@"; }
run() { p4 "$@" >/dev/null; }
# Starts a pending changelist with the description given and prints its number.
change() { printf 'Change: new\nDescription:\n\t%s\n' "$1" | p4 change -i | sed -n 's/^Change \([0-9]*\) created.*/\1/p'; }

printf 'Client: RaveSample\nOwner: rave\nRoot: %s\nView:\n\t//depot/... //RaveSample/...\n' "$ws" | run client -i

cd "$ws"
cp -r "$here/Depot/." .
mkdir -p Audio/Waves/Speech Anims/Custom
for wave in HELLO_01 THANKS_01 GONE_01; do echo "$wave" > "Audio/Waves/Speech/$wave.wav"; done
number=$(change "Sample data and waves")
run add -c "$number" $(find . -type f | sort)
run submit -c "$number"

sleep 1
for anim in HELLO_01 THANKS_01 BYE_01 GONE_01; do echo "$anim" > "Anims/Custom/$anim.anim"; done
echo "Lip-sync anims" > Anims/Custom/README.txt
number=$(change "Custom anims")
run add -c "$number" Anims/Custom/*
run submit -c "$number"

sleep 1
number=$(change "New HELLO_01 take; GONE_01 cut")
run edit -c "$number" Audio/Waves/Speech/HELLO_01.wav
echo "HELLO_01 take 2" > Audio/Waves/Speech/HELLO_01.wav
run delete -c "$number" Audio/Waves/Speech/GONE_01.wav
run submit -c "$number"
echo "Sample depot made in $root"
