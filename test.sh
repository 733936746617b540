#!/usr/bin/env bash
# Installs what is missing (Debian packages; run as root), builds everything and runs the tests
# under Xvfb. The device tests link ports into /dev, so they too need root.
set -eu
root=$(cd "$(dirname "$0")" && pwd)
missing=()
for package in mono-devel libmono-system-windows-forms4.0-cil xvfb xauth; do
    dpkg -s "$package" > /dev/null 2>&1 || missing+=("$package")
done
if [ ${#missing[@]} -gt 0 ]; then
    apt-get update -qq
    DEBIAN_FRONTEND=noninteractive apt-get install -y -qq "${missing[@]}" > /dev/null
fi

dotnet build -nologo "$root/tests/RenvaVio.Tests/RenvaVio.Tests.csproj"

scratch=$(mktemp -d)
trap 'rm -rf "$scratch"' EXIT
export MONO_IOMAP=all
export MONO_REGISTRY_PATH="$scratch/registry"
export XDG_CONFIG_HOME="$scratch/config"
export LD_PRELOAD="$root/stubs/ptyfix/libptyfix.so"
xvfb-run -a -s "-screen 0 1280x1024x24" dotnet test --no-build -nologo "$root/tests/RenvaVio.Tests/RenvaVio.Tests.csproj" "$@"
