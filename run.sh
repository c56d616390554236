#!/usr/bin/env bash
# Installs and starts what eBuzz needs (MariaDB with db/, RabbitMQ), builds it, then runs every
# test (./run.sh test, the default) or starts the provider stand-in and eBuzz.exe (./run.sh start).
set -euo pipefail
cd "$(dirname "$0")"
SUDO=; [ "$(id -u)" = 0 ] || SUDO=sudo
PACKAGES="mono-complete libmono-messaging-rabbitmq4.0-cil mariadb-server rabbitmq-server"
if ! dpkg -s $PACKAGES >/dev/null 2>&1; then
  $SUDO apt-get update -q
  $SUDO env DEBIAN_FRONTEND=noninteractive apt-get install -y -q $PACKAGES
fi

# MariaDB with the WebAdmin, ODIN and manager databases, reloaded from db/ on every run.
$SUDO service mariadb start >/dev/null
for f in webadmin odin manager users; do $SUDO mysql < "db/$f.sql"; done
# RabbitMQ, which carries MSMQ (System.Messaging) under Mono.
# Its init script reports a failed start when its own wait ends early, though the node comes up: await it.
$SUDO service rabbitmq-server start >/dev/null || sleep 5
$SUDO rabbitmqctl -q await_startup

dotnet build tests/eBuzz.Tests.csproj -nologo -v q
export MONO_IOMAP=all
case "${1:-test}" in
  test) mono "${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe" tests/bin/Debug/net48/eBuzz.Tests.dll ;;
  start)
    # The SMS/e-mail provider stand-in prints each message the outbound channels post to it.
    mono stubs/ProviderStandIn/bin/Debug/net48/ProviderStandIn.exe &
    trap "kill $!" EXIT
    cd src/bin/Debug/net48 && mono eBuzz.exe ;;
  *) echo "usage: ./run.sh [test|start]"; exit 2 ;;
esac
