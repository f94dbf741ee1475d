#!/usr/bin/env bash
# Sets up the IIS and Windows stand-ins in the scratch folder: the Windows folder stand-in (windir)
# copied once to $WF_SCRATCH/windir, and the IIS marker /inetsrv/inetinfo.exe (stubs/inetinfo, built by
# the main build). Sites, pools and services stay in $WF_SCRATCH until it is removed. Prints the
# environment to use.
set -eu
. "$(dirname "$0")/env.sh"
mkdir -p "$WF_SCRATCH" /inetsrv
[ -d "$WF_SCRATCH/windir" ] || cp -r "$stubs/windir" "$WF_SCRATCH/windir"
cp "$stubs/inetinfo/bin/Debug/net48/inetinfo.exe" /inetsrv/inetinfo.exe
printf 'export WF_SCRATCH=%s windir=%s MONO_IOMAP=all PATH=%s/sc:$PATH\n' "$WF_SCRATCH" "$windir" "$stubs"
