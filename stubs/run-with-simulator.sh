#!/usr/bin/env bash
# Starts the simulated TRM instrument (stubs/trm_simulator.py), then the program, so that the
# instrument is the one serial port the add-device dialog lists (/dev/ttyS0).
# As root: the program runs in a private mount namespace where a tmpfs over /sys/class/tty holds
# the single entry ttyS0 and the instrument's pseudo-terminal is bind-mounted over /dev/ttyS0.
# Outside that namespace nothing changes; the machine's own /dev/ttyS0 is never opened.
# Arguments go to the simulator, e.g. --addresses 1,2 --ascii.
set -euo pipefail
root=$(cd "$(dirname "$0")/.." && pwd)
link=/tmp/ttyTRM0
[ "$(id -u)" = 0 ] || { echo "run as root (mount namespace)"; exit 1; }

python3 "$root/stubs/trm_simulator.py" --link "$link" "$@" &
simulator=$!
trap 'kill $simulator 2>/dev/null' EXIT
for _ in $(seq 50); do [ -L "$link" ] && break; sleep 0.1; done
pty=$(readlink -f "$link")

dotnet build "$root/src/TORVIFEN" -v q -nologo
unshare -m --propagation private bash -c '
    mount -t tmpfs none /sys/class/tty
    mkdir -p /sys/class/tty/ttyS0/device/of_node
    mount --bind "$1" /dev/ttyS0
    exec dotnet "$2/src/TORVIFEN/bin/Debug/net10.0/TORVIFEN.dll"' _ "$pty" "$root"
