#!/usr/bin/env bash
# Stand-in for the Talvalix ERP database, used for local runs and tests: starts a private MariaDB on loopback,
# loads schema.sql and seed.sql (fresh on every start), starts the dialect proxy (proxy.py) in front of it and
# writes the ODBC DSN `talvalix` (user talvalix, password talvalix, principal dba).
#
# Usage:   stubs/talvalix/start.sh [DATA_DIR]        (default /tmp/talvalix-standin; stop with stop.sh [DATA_DIR])
# Ports:   TALVALIX_DB_PORT (mariadbd, default 33069), TALVALIX_PROXY_PORT (proxy = the DSN's port, default 33070)
#          TALVALIX_PROXY_LOG=1 makes the proxy log each rewrite to DATA_DIR/proxy.log
# Needs:   apt-get install -y mariadb-server unixodbc odbc-mariadb python3
# Service config: DbDataSourceName=talvalix DbUsername=talvalix DbPassword=talvalix DbPrincipalName=dba
set -euo pipefail

HERE=$(cd "$(dirname "$0")" && pwd)
RUN=${1:-/tmp/talvalix-standin}
DB_PORT=${TALVALIX_DB_PORT:-33069}
PROXY_PORT=${TALVALIX_PROXY_PORT:-33070}
DRIVER=${TALVALIX_ODBC_DRIVER:-MariaDB Unicode}
mkdir -p "$RUN"
RUN=$(cd "$RUN" && pwd)

"$HERE/stop.sh" "$RUN" >/dev/null

for tool in mariadb-install-db mariadbd mariadb python3 odbcinst; do
  command -v "$tool" >/dev/null || [ -x "/usr/sbin/$tool" ] ||
    { echo "start.sh: $tool missing (apt-get install -y mariadb-server unixodbc odbc-mariadb python3)" >&2; exit 1; }
done
odbcinst -q -d -n "$DRIVER" >/dev/null ||
  { echo "start.sh: ODBC driver '$DRIVER' is not registered (apt-get install -y odbc-mariadb)" >&2; exit 1; }
MARIADBD=$(command -v mariadbd || echo /usr/sbin/mariadbd)
AS_USER=(); [ "$(id -u)" = 0 ] && AS_USER=(--user=root)

if [ ! -d "$RUN/data/mysql" ]; then
  mariadb-install-db --no-defaults --datadir="$RUN/data" "${AS_USER[@]}" --auth-root-authentication-method=normal \
    --skip-test-db >"$RUN/install.log" 2>&1 || { cat "$RUN/install.log" >&2; exit 1; }
fi

setsid "$MARIADBD" --no-defaults --datadir="$RUN/data" "${AS_USER[@]}" --bind-address=127.0.0.1 --port="$DB_PORT" \
  --socket="$RUN/mariadb.sock" --pid-file="$RUN/mariadb.pid" --log-error="$RUN/mariadb.err" --skip-name-resolve \
  --character-set-server=utf8mb4 --collation-server=utf8mb4_general_ci </dev/null >/dev/null 2>&1 &

ROOT=(mariadb --no-defaults --socket="$RUN/mariadb.sock" -uroot)
for _ in $(seq 60); do "${ROOT[@]}" -e 'SELECT 1' >/dev/null 2>&1 && break; sleep 0.5; done
"${ROOT[@]}" -e 'SELECT 1' >/dev/null || { echo "start.sh: mariadbd did not start, see $RUN/mariadb.err" >&2; exit 1; }

"${ROOT[@]}" <"$HERE/schema.sql"
# Over TCP only talvalix gets in, as on a real ERP server; root keeps the socket used here.
"${ROOT[@]}" <<'SQL'
DROP USER IF EXISTS 'root'@'127.0.0.1', 'root'@'::1';
CREATE USER IF NOT EXISTS 'talvalix'@'127.0.0.1' IDENTIFIED BY 'talvalix';
GRANT ALL ON dba.* TO 'talvalix'@'127.0.0.1';
GRANT ALL ON M00.* TO 'talvalix'@'127.0.0.1';
SQL
"${ROOT[@]}" <"$HERE/seed.sql"

setsid python3 "$HERE/proxy.py" "$PROXY_PORT" "$DB_PORT" </dev/null >>"$RUN/proxy.log" 2>&1 &
echo $! >"$RUN/proxy.pid"

# The DSN. Comments stay on their own lines: unixODBC does not strip comments after a value.
if [ "$(id -u)" = 0 ]; then ODBC_INI=/etc/odbc.ini; else ODBC_INI=$HOME/.odbc.ini; fi
touch "$ODBC_INI"
awk '/^\[/ { skip = ($0 == "[talvalix]") } !skip' "$ODBC_INI" >"$ODBC_INI.tmp"
cat >>"$ODBC_INI.tmp" <<INI
[talvalix]
Description=Talvalix stand-in (MariaDB behind the dialect proxy, stubs/talvalix)
Driver=$DRIVER
SERVER=127.0.0.1
; the proxy, not mariadbd
PORT=$PROXY_PORT
DATABASE=dba
; 2 = FOUND_ROWS: UPDATE reports matched rows, like SQL Anywhere
OPTION=2
INI
mv "$ODBC_INI.tmp" "$ODBC_INI"

for _ in $(seq 60); do
  mariadb --no-defaults -h127.0.0.1 -P"$PROXY_PORT" -utalvalix -ptalvalix -e 'SELECT 1' >/dev/null 2>&1 && break
  sleep 0.5
done
mariadb --no-defaults -h127.0.0.1 -P"$PROXY_PORT" -utalvalix -ptalvalix -e 'SELECT 1' >/dev/null ||
  { echo "start.sh: the proxy does not answer, see $RUN/proxy.log" >&2; exit 1; }
echo "talvalix stand-in up: DSN talvalix ($ODBC_INI) -> proxy 127.0.0.1:$PROXY_PORT -> mariadbd 127.0.0.1:$DB_PORT, data in $RUN"
