#!/usr/bin/env bash
# Builds everything, starts the stand-ins and starts the setup wizard as a user runs it (README).
# The wizard runs from $WF_SCRATCH/run: under Mono the agent's install folder is taken relative to it.
set -eu
cd "$(dirname "$0")"
dotnet build LanteDex.WordFrame.sln -nologo -v q
stubs/start.sh
. stubs/env.sh
mkdir -p "$WF_SCRATCH/app" "$WF_SCRATCH/run"
cp -r src/LanteDex.WordFrame.Install/bin/Debug/net48/. "$WF_SCRATCH/app"
cd "$WF_SCRATCH/run"
[ -n "${DISPLAY:-}" ] || exec xvfb-run -a -s "-screen 0 1024x768x24" mono "$WF_SCRATCH/app/LanteDex.WordFrame.Install.exe"
exec mono "$WF_SCRATCH/app/LanteDex.WordFrame.Install.exe"
