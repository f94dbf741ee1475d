#!/usr/bin/env bash
# Starts every stand-in this project needs (see README): the SQL Server stand-in, the template repository
# stand-in (made by repository/make-repository.sh, served by python3 -m http.server), and the IIS, Windows
# folder and sc.exe stand-ins (setup.sh). Each keeps its state under $WF_SCRATCH; started once.
set -eu
. "$(dirname "$0")/env.sh"
mkdir -p "$WF_SCRATCH/logs"
up() { python3 -c 'import socket, sys; socket.create_connection(("127.0.0.1", int(sys.argv[1])), 1)' "$1" 2>/dev/null; }
wait_up() { for _ in $(seq 50); do up "$1" && return 0; sleep 0.2; done; echo "port $1 did not open" >&2; return 1; }

if ! up "$WF_SQL_PORT"; then
    nohup python3 "$stubs/sqlserver/sqlserver.py" --port "$WF_SQL_PORT" --sa-password "$WF_SA_PASSWORD" \
        --data "$WF_SCRATCH/sql" > "$WF_SCRATCH/logs/sqlserver.log" 2>&1 &
    wait_up "$WF_SQL_PORT"
fi
"$stubs/setup.sh" > /dev/null
"$stubs/repository/make-repository.sh"
if ! up "$WF_REPO_PORT"; then
    nohup python3 -m http.server "$WF_REPO_PORT" --bind 127.0.0.1 --directory "$WF_REPOSITORY" \
        > "$WF_SCRATCH/logs/repository.log" 2>&1 &
    wait_up "$WF_REPO_PORT"
fi
