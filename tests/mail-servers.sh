#!/usr/bin/env bash
# Local mail servers for the mail tests: IMAP from dovecot on 127.0.0.1:1143, SMTP from aiosmtpd on 127.0.0.1:8025.
# Usage: tests/mail-servers.sh start|stop. Everything lives in $MAIL_TEST_DIR (default /tmp/ginger-mail), emptied on start:
# the Maildir of IMAP user U is $MAIL_TEST_DIR/home/U/Maildir, mail received over SMTP is saved in $MAIL_TEST_DIR/smtp.
# Needs the Debian packages dovecot-imapd and python3-aiosmtpd.
set -u
D=${MAIL_TEST_DIR:-/tmp/ginger-mail}
USERS="buyer:buyer-pass"
case "${1:-}" in
start)
  bash "$0" stop
  rm -rf "$D"
  mkdir -p "$D/run" "$D/state" "$D/smtp"
  : > "$D/users"
  for u in $USERS; do
    echo "${u%%:*}:{PLAIN}${u#*:}" >> "$D/users"
    mkdir -p "$D/home/${u%%:*}/Maildir/"{new,cur,tmp} "$D/home/${u%%:*}/Maildir/.Archive/"{new,cur,tmp}
  done
  chown -R mail:mail "$D/home"
  cat > "$D/dovecot.conf" <<CONF
protocols = imap
listen = 127.0.0.1
base_dir = $D/run
state_dir = $D/state
log_path = $D/dovecot.log
ssl = no
disable_plaintext_auth = no
auth_mechanisms = plain login
first_valid_uid = 1
passdb {
  driver = passwd-file
  args = scheme=PLAIN $D/users
}
userdb {
  driver = static
  args = uid=mail gid=mail home=$D/home/%u
}
mail_location = maildir:~/Maildir
service imap-login {
  inet_listener imap {
    address = 127.0.0.1
    port = 1143
  }
  inet_listener imaps {
    port = 0
  }
}
CONF
  dovecot -c "$D/dovecot.conf" || exit 1
  nohup /usr/bin/python3 "$(dirname "$0")/mail_smtpd.py" "$D/smtp" 8025 $USERS > "$D/smtpd.log" 2>&1 &
  echo $! > "$D/smtpd.pid"
  for i in $(seq 50); do
    (echo > /dev/tcp/127.0.0.1/1143) 2>/dev/null && (echo > /dev/tcp/127.0.0.1/8025) 2>/dev/null && exit 0
    sleep 0.2
  done
  echo "mail servers did not start" >&2; cat "$D/dovecot.log" "$D/smtpd.log" >&2; exit 1
  ;;
stop)
  [ -f "$D/dovecot.conf" ] && doveadm -c "$D/dovecot.conf" stop 2>/dev/null
  [ -f "$D/smtpd.pid" ] && kill "$(cat "$D/smtpd.pid")" 2>/dev/null && rm -f "$D/smtpd.pid"
  exit 0
  ;;
*)
  echo "usage: $0 start|stop" >&2; exit 2
  ;;
esac
