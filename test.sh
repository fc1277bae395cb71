#!/usr/bin/env bash
# Installs what is missing (Debian packages, NuGet restore), builds everything and runs the tests.
set -e
cd "$(dirname "$0")"
missing=
for package in mono-devel libgdiplus xvfb xauth gcc; do
    dpkg -s $package >/dev/null 2>&1 || missing="$missing $package"
done
if [ -n "$missing" ]; then
    sudo=$([ "$(id -u)" = 0 ] || echo sudo)
    $sudo apt-get update
    DEBIAN_FRONTEND=noninteractive $sudo apt-get install -y $missing
fi
dotnet build WordCmdBars.slnx
packages=$(dotnet nuget locals global-packages --list | sed 's/^global-packages: //')
xvfb-run -a mono "$packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe" tests/bin/Debug/net48/Tests.dll
