#!/usr/bin/env bash
# Stand-ins for what FTPManager talks to, for trying it and for its tests here: an X display
# (Xvfb), an FTP server (Debian's python3-pyftpdlib) and an S3 server (moto), all on this machine.
# It starts them, runs the command given with DISPLAY, MONO_IOMAP and AWS_ENDPOINT_URL_S3 set,
# then stops them by their process ids and ends with the command's exit code.
#   bash stubs/servers.sh COMMAND [ARG...]
# FTP: 127.0.0.1:$FTP_PORT (2121), user $FTP_USER (backup), password $FTP_PASSWORD (secret),
#      files under $FTP_ROOT (a new temporary folder). S3: 127.0.0.1:$S3_PORT (5000), bucket
#      $S3_BUCKET (backups), any access key and secret key.
set -u
export FTP_PORT=${FTP_PORT:-2121} FTP_USER=${FTP_USER:-backup} FTP_PASSWORD=${FTP_PASSWORD:-secret}
export FTP_ROOT=${FTP_ROOT:-$(mktemp -d)} S3_PORT=${S3_PORT:-5000} S3_BUCKET=${S3_BUCKET:-backups}
export DISPLAY=${XVFB_DISPLAY:-:99} MONO_IOMAP=all AWS_ENDPOINT_URL_S3=http://127.0.0.1:$S3_PORT
logs=$(mktemp -d)

Xvfb "$DISPLAY" -screen 0 1024x768x24 -nolisten tcp >"$logs/xvfb.log" 2>&1 & xvfb=$!
/usr/bin/python3 -m pyftpdlib -i 127.0.0.1 -p "$FTP_PORT" -w -d "$FTP_ROOT" -u "$FTP_USER" -P "$FTP_PASSWORD" >"$logs/ftp.log" 2>&1 & ftp=$!
python3 -m moto.server -H 127.0.0.1 -p "$S3_PORT" >"$logs/s3.log" 2>&1 & s3=$!
trap 'kill $xvfb $ftp $s3 2>/dev/null; wait 2>/dev/null' EXIT

for port in "$FTP_PORT" "$S3_PORT"; do
  for _ in $(seq 100); do (exec 3<>"/dev/tcp/127.0.0.1/$port") 2>/dev/null && break; sleep 0.2; done
done
for _ in $(seq 50); do [ -e "/tmp/.X11-unix/X${DISPLAY#:}" ] && break; sleep 0.2; done
python3 -c "import urllib.request as u; u.urlopen(u.Request('$AWS_ENDPOINT_URL_S3/$S3_BUCKET', method='PUT'))" ||
  { echo "servers.sh: the S3 server did not start; see $logs" >&2; exit 1; }

"$@"
