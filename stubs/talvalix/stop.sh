#!/usr/bin/env bash
# Stand-in for the Talvalix ERP database, used for local runs and tests: stops the proxy and mariadbd that
# start.sh started, by the pid files in DATA_DIR. The data directory and the DSN are left in place.
# Usage: stubs/talvalix/stop.sh [DATA_DIR]     (default /tmp/talvalix-standin)
set -u
RUN=${1:-/tmp/talvalix-standin}

stop() {  # pid file, expected text in the process's command line
  local pid
  pid=$(cat "$RUN/$1" 2>/dev/null) || return 0
  if [ -n "$pid" ] && tr '\0' ' ' <"/proc/$pid/cmdline" 2>/dev/null | grep -q "$2"; then
    kill "$pid"
    for _ in $(seq 60); do kill -0 "$pid" 2>/dev/null || break; sleep 0.5; done
    kill -0 "$pid" 2>/dev/null && kill -9 "$pid"
    echo "stopped $2 ($pid)"
  fi
  rm -f "$RUN/$1"
}

stop proxy.pid proxy.py
stop mariadb.pid mariadbd
