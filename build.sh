#!/usr/bin/env bash
# Installs what is missing (Mono, Xvfb), builds the native stand-ins and every project, and runs
# the tests under Xvfb.
set -euo pipefail
cd "$(dirname "$0")"

if ! command -v mono >/dev/null || ! command -v xvfb-run >/dev/null || ! command -v xauth >/dev/null; then
    apt-get update
    DEBIAN_FRONTEND=noninteractive apt-get install -y mono-complete xvfb xauth
fi

mkdir -p stubs/lib
gcc -shared -fPIC -Wall -o stubs/lib/libsetupapi.so stubs/setupapi/setupapi.c
gcc -shared -fPIC -Wall -o stubs/lib/libuser32.so stubs/user32/user32.c

dotnet build FlipControl.slnx
MONO_IOMAP=all xvfb-run -a dotnet test FlipControl.slnx --no-build
