#!/usr/bin/env bash
# Stand-in for systemd as process 1: Debian's package `systemctl` (docker-systemctl-replacement), a daemonless
# systemctl that reads the same unit files and starts and stops their ExecStart processes itself. The package
# conflicts with systemd, so it is not installed: it is downloaded and unpacked into a folder (default: .root
# beside this script), and the folder holding its `systemctl` is printed, to be put first on PATH.
# It ships no journalctl: a service's output goes to /var/log/journal/<unit>.log. Needs the apt lists.
# Usage: PATH="$(stubs/systemctl/install.sh [folder]):$PATH" ...
set -euo pipefail

dir="${1:-$(cd "$(dirname "$0")" && pwd)/.root}"
if [ ! -x "$dir/usr/bin/systemctl" ]; then
    download="$(mktemp -d)"
    trap 'rm -rf "$download"' EXIT
    # As root, apt would hand the download to its sandbox user, who may not write to the folder.
    (cd "$download" && apt-get -q -o APT::Sandbox::User=root download systemctl >&2)
    dpkg-deb -x "$download"/systemctl_*.deb "$download/root"
    # Its unit parser takes only word characters in a key, so it refuses a unit holding an `X-...=` line, which
    # systemd allows; keys may hold `-` here too.
    program="$download/root/usr/bin/systemctl"
    sed -i 's/re.match(r"(\\w+) \*=(.\*)", line)/re.match(r"([\\w-]+) *=(.*)", line)/' "$program"
    # `is-active` says "unknown" for a unit that runs but is not enabled; systemd says "active".
    sed -i '/if enabled != "enabled": active = "unknown"/d' "$program"
    if ! grep -qF '([\w-]+) *=' "$program" || grep -qF 'active = "unknown"' "$program"; then
        echo "systemctl: not the version this script patches" >&2
        exit 1
    fi
    mkdir -p "$dir"
    cp -a "$download/root/." "$dir/"
fi

echo "$dir/usr/bin"
