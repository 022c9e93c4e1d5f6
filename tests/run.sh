#!/usr/bin/env bash
# The one command: installs what is missing (Debian's Mono with libgdiplus, as root), builds every
# project and runs all the tests, the net48 ones under Mono.
set -euo pipefail
cd "$(dirname "$0")/.."

if ! dpkg -s mono-devel libgdiplus ca-certificates-mono >/dev/null 2>&1; then
    apt-get update
    DEBIAN_FRONTEND=noninteractive apt-get install -y mono-devel libgdiplus ca-certificates-mono
fi

# The code's paths use backslashes; the service names are Chinese.
export MONO_IOMAP=all LC_ALL=C.UTF-8

# The stand-in wallpaper server, up while the tests run.
export DGM_WALLPAPER_SERVER=${DGM_WALLPAPER_SERVER:-/tmp/dgm-wallpaper-server}
bash stubs/WallpaperServer/setup.sh "$DGM_WALLPAPER_SERVER"
python3 stubs/WallpaperServer/server.py "$DGM_WALLPAPER_SERVER" &
server=$!
trap 'kill $server' EXIT

dotnet build DGM.sln
dotnet test DGM.sln --no-build
