#!/usr/bin/env python3
"""Stand-in for the Telnedex update server (see README), on this machine's loopback.

HTTP (port 18080): GET serves the version table and release-notes pages from data/; POST
/authenticate always refuses ("Reason 6": the entitlement check, which nothing passes); POST
/maintenance always answers that the printer is not on maintenance; POST /report appends the
posted fields, as one JSON line, to the reports file and answers OK.
FTP (port 18021, Debian's python3-pyftpdlib): the upgrade files in ftp/, for the users the
updater logs in as, with the update password from the printer-software stand-in's Printers.xml.

Run: /usr/bin/python3 stubs/UpdateServer/update_server.py [--reports FILE]
"""
import argparse
import functools
import json
import os
import tempfile
import threading
import xml.etree.ElementTree as ET
from http.server import SimpleHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import parse_qs

from pyftpdlib.authorizers import DummyAuthorizer
from pyftpdlib.handlers import FTPHandler
from pyftpdlib.servers import FTPServer

HERE = os.path.dirname(os.path.abspath(__file__))
HTTP_PORT, FTP_PORT = 18080, 18021
FTP_USERS = ("UPDATE_FTP_USER", "ftp-download-user")


class UpdateServerHandler(SimpleHTTPRequestHandler):
    reports_file = None

    def do_POST(self):
        length = int(self.headers.get("Content-Length", 0))
        fields = {k: v[0] for k, v in parse_qs(self.rfile.read(length).decode("utf-8"), keep_blank_values=True).items()}
        if self.path == "/authenticate":
            answer = "Authentication refused: Reason 6 - serial number %s is not entitled to updates." % fields.get("SNum", "")
        elif self.path == "/maintenance":
            answer = "NotOnMaintenance"
        elif self.path == "/report":
            with open(self.reports_file, "a", encoding="utf-8") as f:
                f.write(json.dumps(fields) + "\n")
            answer = "OK"
        else:
            self.send_error(404)
            return
        body = answer.encode("utf-8")
        self.send_response(200)
        self.send_header("Content-Type", "text/plain; charset=utf-8")
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        self.wfile.write(body)


class UpdateFTPHandler(FTPHandler):
    sent_file = False

    def ftp_SIZE(self, path):
        # The updater asks for a file's size without switching to binary mode first.
        self._current_type = "i"
        return FTPHandler.ftp_SIZE(self, path)

    def ftp_RETR(self, file):
        self.sent_file = True
        return FTPHandler.ftp_RETR(self, file)

    def ftp_QUIT(self, line):
        # A distant server's 221 comes late; answered at once, the framework's FTP client, which
        # quits before the caller has read the data stream, may drop the file it was sent.
        if self.sent_file:
            self.ioloop.call_later(1, lambda: self._closed or FTPHandler.ftp_QUIT(self, line))
        else:
            FTPHandler.ftp_QUIT(self, line)


def main():
    parser = argparse.ArgumentParser(description="Stand-in for the Telnedex update server.")
    parser.add_argument("--reports", default=os.path.join(tempfile.gettempdir(), "telnedex-update-reports.log"),
                        help="file that receives the usage reports, one JSON line each")
    args = parser.parse_args()

    password = ET.parse(os.path.join(HERE, "..", "PrinterSoftware", "Printers.xml")).getroot().get("updatePassword")
    authorizer = DummyAuthorizer()
    for user in FTP_USERS:
        authorizer.add_user(user, password, os.path.join(HERE, "ftp"), perm="elr")
    UpdateFTPHandler.authorizer = authorizer
    ftp = FTPServer(("127.0.0.1", FTP_PORT), UpdateFTPHandler)
    threading.Thread(target=ftp.serve_forever, daemon=True).start()

    UpdateServerHandler.reports_file = args.reports
    handler = functools.partial(UpdateServerHandler, directory=os.path.join(HERE, "data"))
    http = ThreadingHTTPServer(("127.0.0.1", HTTP_PORT), handler)
    print("update server stand-in: http://127.0.0.1:%d/ ftp://127.0.0.1:%d/ reports: %s" % (HTTP_PORT, FTP_PORT, args.reports), flush=True)
    http.serve_forever()


if __name__ == "__main__":
    main()
