#!/usr/bin/env bash
# The README's test command: installs the Debian packages that are missing, starts on loopback the
# hosts that the tests talk to, builds the library and runs its tests, then stops the hosts.
set -euo pipefail
cd "$(dirname "$0")/.."
root=$PWD

packages="mono-complete python3-aiosmtpd python3-pyftpdlib"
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

pids=""
stop_hosts() {
    for pid in $pids; do kill "$pid" 2>/dev/null || true; done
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
