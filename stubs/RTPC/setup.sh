#!/usr/bin/env bash
# Makes this Debian machine (run as root) the stand-in for the RTPC that the MRTD page drives over SSH:
# sshd on 127.0.0.1:22 with password login for the test user of rtpc.env, who may sudo with its password
# (read by sudo -S) and whose PATH, plain and under sudo, starts with the stand-ins of commands/ (systemctl,
# reboot, date), installed in /opt/rtpc-stand-in/bin; reset-state.sh lays /opt/mrtd/SoftwareInfo.json and
# rtpcConfig.json and the unit states anew. Safe to run again; does not restart a server already on port 22.
set -euo pipefail
here=$(cd "$(dirname "$0")" && pwd)
. "$here/rtpc.env"
base=/opt/rtpc-stand-in
if [ ! -x /usr/sbin/sshd ] || [ ! -x /usr/bin/sudo ]; then
  apt-get update -qq
  DEBIAN_FRONTEND=noninteractive apt-get install -y -qq openssh-server sudo > /dev/null
fi
id "$RTPC_USER" > /dev/null 2>&1 || useradd -m -s /bin/bash "$RTPC_USER"
echo "$RTPC_USER:$RTPC_PASSWORD" | chpasswd
# bash runs ~/.bashrc for commands that come through sshd: the stand-ins come first there.
grep -qs "^PATH=$base/bin:" "/home/$RTPC_USER/.bashrc" ||
  sed -i "1i PATH=$base/bin:\$PATH" "/home/$RTPC_USER/.bashrc"
cat > /etc/sudoers.d/rtpc-stand-in <<END
# Stand-in RTPC host (stubs/RTPC/setup.sh): the test user sudoes with its password, asked every time.
Defaults:$RTPC_USER secure_path="$base/bin:/usr/local/sbin:/usr/local/bin:/usr/sbin:/usr/bin:/sbin:/bin", timestamp_timeout=0
$RTPC_USER ALL=(ALL:ALL) ALL
END
chmod 440 /etc/sudoers.d/rtpc-stand-in
mkdir -p "$base/bin"
install -m 755 "$here"/commands/* "$base/bin/"
bash "$here/reset-state.sh"
if ! (exec 3<> /dev/tcp/127.0.0.1/22) 2> /dev/null; then
  ssh-keygen -A
  mkdir -p -m 755 /run/sshd
  /usr/sbin/sshd -o ListenAddress=127.0.0.1 -o Port=22 -o PasswordAuthentication=yes \
    -o AllowUsers="$RTPC_USER" -o PidFile=/run/rtpc-stand-in-sshd.pid
fi
