#!/bin/bash
# Stand-in for the racing games: runs the built GameStandIn.exe <game> <frames-file> under the game's process name
# (Global.cs), a copy of the mono binary named after it, so that the ProcessMonitor finds it. Stopping this script ends the game.
declare -A names=([ac]=acs [iracing]=iRacingSim [gtr2]=GTR2 [gtl]=GTL [race07]=Race_Steam [r3e]=RRRE [pcars]=pCARS
    [rf1]=rFactor [rf2]=rFactor2 [gsce]=GSC [ams]=AMS [lfs]=LFS [beamng]=BeamNG.drive [dirt]=drt [f1]=F1_2015 [grid2]=grid2)
name=${names[${1:-none}]}
if [ -z "$name" ] || [ -z "$2" ]; then
    echo "usage: run-game.sh <game> <frames-file>, game one of: ${!names[*]}" >&2
    exit 2
fi
dir=/tmp/GameStandIn
mkdir -p "$dir"
cp "$(readlink -f "$(which mono)")" "$dir/$name.$$" && mv -f "$dir/$name.$$" "$dir/$name" || exit 1
exec "$dir/$name" "$(dirname "$(readlink -f "$0")")/bin/Debug/net48/GameStandIn.exe" "$1" "$2"
