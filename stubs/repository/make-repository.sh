#!/usr/bin/env bash
# Makes the files of the template repository stand-in (a stand-in for the template web server):
# presets.xml, agent.xml, the agent zip and two templates made by the library's example from the SQL
# Server stand-in's sample database. Usage: make-repository.sh [agent version]; served by start.sh.
set -eu
. "$(dirname "$0")/../env.sh"
root=$(dirname "$stubs")
version=${1:-$WF_AGENT_VERSION}
out=$WF_REPOSITORY
url=http://127.0.0.1:$WF_REPO_PORT
mkdir -p "$out"

# The agent stand-in, built with its version as file version and zipped for UpdateAgentSetup; the next
# version's zip is made too, for announcing an update.
for v in "$version" $((version + 1)); do
    exe=$WF_SCRATCH/agent-build/$v/bin/LanteDex.WordFrame.Agent/debug/LanteDex.WordFrame.Agent.exe
    [ -f "$exe" ] || dotnet build "$stubs/agent/LanteDex.WordFrame.Agent.csproj" -nologo -v q -p:AgentVersion="$v" \
        --artifacts-path "$WF_SCRATCH/agent-build/$v" >/dev/null
    python3 -c 'import sys, zipfile; z = zipfile.ZipFile(sys.argv[1], "w", zipfile.ZIP_DEFLATED); z.write(sys.argv[2], "LanteDex.WordFrame.Agent.exe"); z.close()' \
        "$out/agent-$v.zip" "$exe"
done
printf '<agent version="%s">\n  <location>%s/agent-%s.zip</location>\n</agent>\n' "$version" "$url" "$version" > "$out/agent.xml"

# Two templates from the sample core database, made once.
example=$root/src/LanteDex.WordFrame.Presets/example/bin/Debug/net48/LanteDex.WordFrame.Presets.Example.exe
core="Data Source=127.0.0.1,$WF_SQL_PORT;Initial Catalog=WordFrameCore;User ID=sa;Password=$WF_SA_PASSWORD"
{
    echo '<presets minRequiredInstallerVersion="1">'
    for id in blog portal; do
        [ -f "$out/$id.wfibackup" ] || mono "$example" "$core" "$out/$id.wfibackup" "Sample $id" >/dev/null
        printf '  <preset>\n    <id>%s</id>\n    <name>Sample %s</name>\n    <description>The sample WordFrame site as a %s.</description>\n    <size>%s</size>\n    <location>%s/%s.wfibackup</location>\n  </preset>\n' \
            "$id" "$id" "$id" "$(stat -c %s "$out/$id.wfibackup")" "$url" "$id"
    done
    echo '</presets>'
} > "$out/presets.xml"
