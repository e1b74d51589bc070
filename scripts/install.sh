#!/usr/bin/env bash
# Installs what the site needs to build and run: Mono with its FastCGI server, nginx and MariaDB.
# The NuGet packages are restored by the build.
set -euo pipefail
packages="mono-complete mono-fastcgi-server4 nginx-light mariadb-server curl"
if ! dpkg -s $packages >/dev/null 2>&1; then
    apt-get update -q
    DEBIAN_FRONTEND=noninteractive apt-get install -y -q $packages
fi
