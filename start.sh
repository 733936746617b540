#!/usr/bin/env bash
# Starts RenvaVio under Mono: bash start.sh [/env:NAME] [/scan] [/engineeringMode] [--device "DEVICE OPTIONS"]
# With --device, the stand-in device (stubs/Device) is started first on the port that its
# options name and plays the device until Ctrl-C, also while RenvaVio restarts itself; the
# device needs root, as it links the port into /dev. Without a DISPLAY, an Xvfb server is used.
set -eu
root=$(cd "$(dirname "$0")" && pwd)
app_args=()
device_args=()
while [ $# -gt 0 ]; do
    case "$1" in
        --device) read -r -a device_args <<< "$2"; shift 2 ;;
        *) app_args+=("$1"); shift ;;
    esac
done

dotnet build -nologo -v q "$root/stubs/Device/Device.csproj" > /dev/null
dotnet build -nologo -v q "$root/src/RenvaVio.csproj" > /dev/null

export MONO_IOMAP=all
export MONO_REGISTRY_PATH=${MONO_REGISTRY_PATH:-$HOME/.mono/registry}
export LD_PRELOAD="$root/stubs/ptyfix/libptyfix.so"

pids=()
trap 'for p in "${pids[@]}"; do kill "$p" 2> /dev/null || true; done; wait' EXIT
if [ -z "${DISPLAY:-}" ]; then
    Xvfb :87 -screen 0 1280x1024x24 > /dev/null 2>&1 &
    pids+=($!)
    export DISPLAY=:87
    sleep 1
fi

if [ ${#device_args[@]} -gt 0 ]; then
    mono "$root/stubs/Device/bin/Debug/net48/RenvaVioDevice.exe" "${device_args[@]}" &
    device=$!
    pids+=($device)
    sleep 2
fi

mono "$root/src/bin/Debug/net48/RenvaVio.exe" "${app_args[@]}"

if [ ${#device_args[@]} -gt 0 ]; then
    echo "RenvaVio has closed; the stand-in device plays on until Ctrl-C."
    wait "$device" || true
fi
