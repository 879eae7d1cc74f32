#!/bin/bash
# Installs from Debian what MailPerformanceMonitor needs, configures and starts MariaDB, postfix
# (SMTP on 127.0.0.1:25) and dovecot (POP3 on 127.0.0.1:110), adds the mail users mpmuser1 and
# mpmuser2 and loads the database schema and sample data. Run as root; safe to run again.
set -e
cd "$(dirname "$0")"
PACKAGES="mono-devel libmono-system-data-entity4.0-cil mono-fastcgi-server4 nginx-light mariadb-server postfix dovecot-pop3d tmux"
if ! dpkg -s $PACKAGES >/dev/null 2>&1; then
  echo "postfix postfix/main_mailer_type select Local only" | debconf-set-selections
  echo "postfix postfix/mailname string localhost" | debconf-set-selections
  apt-get update -qq
  DEBIAN_FRONTEND=noninteractive apt-get install -y -qq $PACKAGES >/dev/null
fi

for user in mpmuser1 mpmuser2; do
  id $user >/dev/null 2>&1 || useradd -m $user
  echo "$user:$user" | chpasswd
done

postconf -e myhostname=localhost "mydestination=localhost, localhost.localdomain" inet_interfaces=loopback-only inet_protocols=ipv4 home_mailbox=Maildir/
postfix status >/dev/null 2>&1 && postfix stop >/dev/null 2>&1
postfix start >/dev/null 2>&1

sed -i '/^ssl_cert\|^ssl_key/d' /etc/dovecot/conf.d/10-ssl.conf
cat > /etc/dovecot/local.conf <<'CONF'
listen = 127.0.0.1
protocols = pop3
mail_location = maildir:~/Maildir
ssl = no
disable_plaintext_auth = no
CONF
doveadm stop >/dev/null 2>&1 || true
dovecot

service mariadb status >/dev/null 2>&1 || service mariadb start >/dev/null
mysql < MailPerformanceMonitorBL/Database/schema.sql
mysql < MailPerformanceMonitorBL/Database/sampledata.sql
