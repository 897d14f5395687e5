#!/usr/bin/env bash
# Builds the solution and runs every test (WinForms tests need an X display: Xvfb).
# -noreset: Mono's WinForms opens and closes a display connection before the one it keeps; a server
# that resets when its last client leaves refuses a connection made during the reset.
set -euo pipefail
cd "$(dirname "$0")"
export MONO_IOMAP=all
exec xvfb-run -a -s "-screen 0 1280x1024x24 -noreset" timeout 1500 dotnet test Security.sln "$@"
