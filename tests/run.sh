#!/usr/bin/env bash
# The README's test command: installs the Debian packages that are missing, starts on loopback the
# hosts that the tests talk to, builds the library and runs its tests, then stops the hosts.
set -euo pipefail
cd "$(dirname "$0")/.."
root=$PWD

packages="mono-complete gcc postgresql python3-psycopg2 python3-aiosmtpd python3-pyftpdlib"
missing=""
for package in $packages; do
    dpkg -s "$package" >/dev/null 2>&1 || missing="$missing $package"
done
if [ -n "$missing" ]; then
    apt-get update -qq
    DEBIAN_FRONTEND=noninteractive apt-get install -y -qq $missing >/dev/null
fi

export BRIMEBEX_TEST_RUN="$root/.run"
rm -rf "$BRIMEBEX_TEST_RUN"
mkdir -p "$BRIMEBEX_TEST_RUN"
export MONO_IOMAP=all
export MONO_EVENTLOG_TYPE="local:$BRIMEBEX_TEST_RUN/eventlog"

# the netapi32 stand-in, which Mono loads for netapi32.dll, naming the network's domains
mkdir -p "$BRIMEBEX_TEST_RUN/native"
cc -shared -fPIC -O2 -o "$BRIMEBEX_TEST_RUN/native/libnetapi32.so" stubs/netapi32/netapi32.c
export LD_LIBRARY_PATH="$BRIMEBEX_TEST_RUN/native${LD_LIBRARY_PATH:+:$LD_LIBRARY_PATH}"
export NETAPI32_DOMAINS="TEST,GHOST"

pids=""
pgdata=""
stop_hosts() {
    for pid in $pids; do kill "$pid" 2>/dev/null || true; done
    if [ -n "$pgdata" ]; then
        runuser -u postgres -- "$pgbin/pg_ctl" -D "$pgdata/data" -m fast stop >/dev/null 2>&1 || true
        rm -rf "$pgdata"
    fi
}
trap stop_hosts EXIT
wait_for_port() {
    for _ in $(seq 1 100); do
        (exec 3<>"/dev/tcp/127.0.0.1/$1") 2>/dev/null && return 0
        sleep 0.2
    done
    echo "nothing listens on 127.0.0.1:$1" >&2
    return 1
}

# PostgreSQL on 127.0.0.1:5433, a cluster of its own, for the SQL Server and Oracle stand-ins
pgbin=$(ls -d /usr/lib/postgresql/*/bin | sort -V | tail -n 1)
pgdata=$(mktemp -d /tmp/brimebex-pg.XXXXXX)
chown postgres "$pgdata"
runuser -u postgres -- "$pgbin/initdb" -D "$pgdata/data" -A trust -U postgres >/dev/null
runuser -u postgres -- "$pgbin/pg_ctl" -D "$pgdata/data" -l "$pgdata/log" -w \
    -o "-p 5433 -k $pgdata -c listen_addresses=127.0.0.1" start >/dev/null
psql -q -h 127.0.0.1 -p 5433 -U postgres -c "CREATE DATABASE brimebex"
psql -q -h 127.0.0.1 -p 5433 -U postgres -d brimebex -v ON_ERROR_STOP=1 -f stubs/SqlServer/schema.sql

# the SQL Server stand-in on 127.0.0.1:1433, handing the work to that PostgreSQL
/usr/bin/python3 stubs/SqlServer/tds_server.py --port 1433 \
    --dsn "host=127.0.0.1 port=5433 dbname=brimebex user=postgres" >"$BRIMEBEX_TEST_RUN/sqlserver.log" 2>&1 &
pids="$pids $!"
wait_for_port 1433

# SMTP on 127.0.0.1:25, keeping what it receives in a Maildir that the tests read
/usr/bin/python3 -m aiosmtpd -n -l 127.0.0.1:25 -c aiosmtpd.handlers.Mailbox "$BRIMEBEX_TEST_RUN/maildir" \
    >"$BRIMEBEX_TEST_RUN/smtp.log" 2>&1 &
pids="$pids $!"
wait_for_port 25

# FTP on 127.0.0.1:21, one user whose home folder the tests check
mkdir -p "$BRIMEBEX_TEST_RUN/ftp"
/usr/bin/python3 -m pyftpdlib -i 127.0.0.1 -p 21 -w -d "$BRIMEBEX_TEST_RUN/ftp" -u brimebex -P ftp-secret \
    >"$BRIMEBEX_TEST_RUN/ftp.log" 2>&1 &
pids="$pids $!"
wait_for_port 21

dotnet test tests/BRIMEBEX.Tests
