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
run() { p4 -p "$root/Depot" -c RaveSample -u rave "$@" >/dev/null; }

printf 'Client: RaveSample\nOwner: rave\nRoot: %s\nView:\n\t//depot/... //RaveSample/...\n' "$ws" | run client -i

cd "$ws"
cp -r "$here/Depot/." .
mkdir -p Audio/Waves/Speech Anims/Custom
for wave in HELLO_01 THANKS_01 GONE_01; do echo "$wave" > "Audio/Waves/Speech/$wave.wav"; done
run add $(find . -type f | sort)
run submit -d "Sample data and waves"

sleep 1
for anim in HELLO_01 THANKS_01 BYE_01 GONE_01; do echo "$anim" > "Anims/Custom/$anim.anim"; done
echo "Lip-sync anims" > Anims/Custom/README.txt
run add Anims/Custom/*
run submit -d "Custom anims"

sleep 1
run edit Audio/Waves/Speech/HELLO_01.wav
echo "HELLO_01 take 2" > Audio/Waves/Speech/HELLO_01.wav
run delete Audio/Waves/Speech/GONE_01.wav
run submit -d "New HELLO_01 take; GONE_01 cut"
echo "Sample depot made in $root"
