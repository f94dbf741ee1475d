#!/usr/bin/env bash
# Sets up the IIS and Windows stand-ins in the scratch folder: the Windows folder stand-in (windir)
# copied to $WF_SCRATCH/windir, the IIS marker /inetsrv/inetinfo.exe (stubs/inetinfo, built by the
# main build), and an empty sc.exe stand-in service list. Prints the environment to use.
set -eu
. "$(dirname "$0")/env.sh"
rm -rf "$WF_SCRATCH/windir" "$WF_SCRATCH/sc-services.json"
mkdir -p "$WF_SCRATCH" /inetsrv
cp -r "$stubs/windir" "$WF_SCRATCH/windir"
cp "$stubs/inetinfo/bin/Debug/net48/inetinfo.exe" /inetsrv/inetinfo.exe
printf 'export WF_SCRATCH=%s windir=%s MONO_IOMAP=all PATH=%s/sc:$PATH\n' "$WF_SCRATCH" "$windir" "$stubs"
