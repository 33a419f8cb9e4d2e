#!/usr/bin/env bash
# Starts Debian's chrony as the game's time server on 127.0.0.1:123, unless something answers there already.
set -eu
probe() {
  python3 - <<'PY'
import socket, sys
s = socket.socket(socket.AF_INET, socket.SOCK_DGRAM)
s.settimeout(1)
try:
    s.sendto(b'\x0b' + 47 * b'\0', ('127.0.0.1', 123))
    sys.exit(0 if len(s.recvfrom(48)[0]) >= 48 else 1)
except OSError:
    sys.exit(1)
PY
}
probe && exit 0
dir=$(mktemp -d /tmp/game-ntp.XXXXXX)
cat > "$dir/chrony.conf" <<CONF
local stratum 10
allow 127.0.0.1
bindaddress 127.0.0.1
port 123
cmdport 0
pidfile $dir/chronyd.pid
driftfile $dir/drift
CONF
chronyd -x -f "$dir/chrony.conf"
for _ in 1 2 3 4 5 6 7 8 9 10; do probe && exit 0; sleep 1; done
echo "time server did not answer on 127.0.0.1:123" >&2
exit 1
