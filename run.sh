#!/usr/bin/env bash
# Installs what eBuzz needs, builds it, then runs every test (./run.sh test, the default) or
# starts eBuzz.exe (./run.sh start).
set -euo pipefail
cd "$(dirname "$0")"
SUDO=; [ "$(id -u)" = 0 ] || SUDO=sudo
PACKAGES="mono-complete libmono-messaging-rabbitmq4.0-cil"
if ! dpkg -s $PACKAGES >/dev/null 2>&1; then
  $SUDO apt-get update -q
  $SUDO env DEBIAN_FRONTEND=noninteractive apt-get install -y -q $PACKAGES
fi

dotnet build tests/eBuzz.Tests.csproj -nologo -v q
export MONO_IOMAP=all
case "${1:-test}" in
  test) mono "${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe" tests/bin/Debug/net48/eBuzz.Tests.dll ;;
  start) cd src/bin/Debug/net48 && exec mono eBuzz.exe ;;
  *) echo "usage: ./run.sh [test|start]"; exit 2 ;;
esac
