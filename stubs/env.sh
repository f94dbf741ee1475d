# Settings shared by the stand-ins, the wizard's start command and the tests (sourced, not run).
stubs=$(cd "$(dirname "${BASH_SOURCE[0]}")" && pwd)
export WF_SCRATCH=${WF_SCRATCH:-/tmp/wf-scratch}
export WF_REPOSITORY=${WF_REPOSITORY:-$WF_SCRATCH/repository}
export WF_SQL_PORT=${WF_SQL_PORT:-14330}
export WF_SA_PASSWORD=${WF_SA_PASSWORD:-StandIn-sa-1}
export WF_REPO_PORT=${WF_REPO_PORT:-8087}
export WF_AGENT_VERSION=${WF_AGENT_VERSION:-1}
export windir=$WF_SCRATCH/windir
export MONO_IOMAP=all
case ":$PATH:" in *":$stubs/sc:"*) ;; *) export PATH=$stubs/sc:$PATH ;; esac
