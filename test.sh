#!/usr/bin/env bash
# Builds the solution and runs every test (WinForms tests need an X display: Xvfb).
set -euo pipefail
cd "$(dirname "$0")"
export MONO_IOMAP=all
exec xvfb-run -a timeout 1500 dotnet test Security.sln "$@"
