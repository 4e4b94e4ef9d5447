# Local SMTP server for the mail tests (stands in for the mail server an account sends through): aiosmtpd with
# AUTH LOGIN/PLAIN for the users given as USER:PASSWORD; each received message is saved as OUT/<time>-<n>.eml
# with its envelope recipients in a first header line "X-Envelope-To:".
# Usage: /usr/bin/python3 mail_smtpd.py OUT PORT [USER:PASSWORD ...]
import itertools, os, signal, sys, time
from aiosmtpd.controller import Controller
from aiosmtpd.smtp import AuthResult, LoginPassword

out, port = sys.argv[1], int(sys.argv[2])
users = dict(u.split(':', 1) for u in sys.argv[3:])
counter = itertools.count()


def authenticator(server, session, envelope, mechanism, auth_data):
    ok = isinstance(auth_data, LoginPassword) and users.get(auth_data.login.decode()) == auth_data.password.decode()
    return AuthResult(success=ok, handled=False)


class Saver:
    async def handle_DATA(self, server, session, envelope):
        name = os.path.join(out, '%d-%d.eml' % (time.time() * 1000, next(counter)))
        with open(name + '.tmp', 'wb') as f:
            f.write(('X-Envelope-To: %s\r\n' % ', '.join(envelope.rcpt_tos)).encode())
            f.write(envelope.original_content)
        os.rename(name + '.tmp', name)
        return '250 OK'


controller = Controller(Saver(), hostname='127.0.0.1', port=port, authenticator=authenticator, auth_require_tls=False)
controller.start()
signal.signal(signal.SIGTERM, lambda *a: sys.exit(0))
try:
    signal.pause()
finally:
    controller.stop()
