#!/usr/bin/env bash
# The README's test command: installs the Debian packages that are missing, starts on loopback the
# hosts that the tests talk to, builds the library and runs its tests, then stops the hosts.
set -euo pipefail
cd "$(dirname "$0")/.."
root=$PWD

packages="mono-complete"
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

dotnet test tests/BRIMEBEX.Tests
