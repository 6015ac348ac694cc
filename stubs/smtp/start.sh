# Stand-in for the outside mail server that RegisterManager sends its confirmation email through.
# It makes a self-signed certificate for localhost, adds it to the machine's trusted certificates,
# and starts Debian's aiosmtpd (package python3-aiosmtpd) on localhost:2525 with STARTTLS,
# delivering every message into a Maildir. Run it as root, sourced, so that the settings the game
# reads are exported into your shell:
#
#   . stubs/smtp/start.sh [MAILDIR]     # MAILDIR (default /tmp/smtp-standin/Maildir) must not
#                                       # exist yet, or must hold tmp, new and cur
#
# It exports SMTP_SERVER=localhost, SMTP_PORT=2525 and SMTP_MAILDIR (read by the tests).
smtp_maildir="${1:-/tmp/smtp-standin/Maildir}"
smtp_state="$(dirname "$smtp_maildir")"
mkdir -p "$smtp_state"
openssl req -x509 -newkey rsa:2048 -nodes -days 30 -subj /CN=localhost -addext subjectAltName=DNS:localhost \
    -keyout "$smtp_state/key.pem" -out "$smtp_state/cert.pem" 2>/dev/null
cp "$smtp_state/cert.pem" /usr/local/share/ca-certificates/smtp-standin.crt
update-ca-certificates > /dev/null 2>&1
pkill -f "aiosmtpd -n -l localhost:2525" 2> /dev/null || true
nohup /usr/bin/python3 -m aiosmtpd -n -l localhost:2525 --tlscert "$smtp_state/cert.pem" --tlskey "$smtp_state/key.pem" \
    -c aiosmtpd.handlers.Mailbox "$smtp_maildir" > "$smtp_state/aiosmtpd.log" 2>&1 &
for _ in $(seq 50); do (exec 3<> /dev/tcp/127.0.0.1/2525) 2> /dev/null && break; sleep 0.1; done
export SMTP_SERVER=localhost SMTP_PORT=2525 SMTP_MAILDIR="$smtp_maildir"
