#!/usr/bin/python3
"""Stand-in for the line monitoring device: its web page on 127.0.0.1:80 and its FTP server on
127.0.0.1:21 (Debian's python3-pyftpdlib), with the user name and password the app uses, over the
folder given as argument, which holds sdcard/LogFiles/yyyyMMdd/... The FTP data channel is
throttled to 256 KB/s, so a download's progress can be followed.

Usage: /usr/bin/python3 stubs/device/device.py FOLDER"""
import http.server
import sys
import threading

from pyftpdlib.authorizers import DummyAuthorizer
from pyftpdlib.handlers import FTPHandler, ThrottledDTPHandler
from pyftpdlib.servers import FTPServer

served = 0


class Page(http.server.BaseHTTPRequestHandler):
    def do_GET(self):
        global served
        served += 1
        body = ("<html><head><title>Line monitor: page %d</title></head>"
                "<body>Line monitor</body></html>" % served).encode()
        self.send_response(200)
        self.send_header("Content-Type", "text/html")
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        self.wfile.write(body)


web = http.server.ThreadingHTTPServer(("127.0.0.1", 80), Page)
threading.Thread(target=web.serve_forever, daemon=True).start()

authorizer = DummyAuthorizer()
authorizer.add_user("<ftp-user>", "<ftp-password>", sys.argv[1], perm="elr")
ThrottledDTPHandler.write_limit = 256 * 1024
FTPHandler.authorizer = authorizer
FTPHandler.dtp_handler = ThrottledDTPHandler
print("device: web page on http://127.0.0.1, FTP on 127.0.0.1:21 over " + sys.argv[1], flush=True)
FTPServer(("127.0.0.1", 21), FTPHandler).serve_forever()
