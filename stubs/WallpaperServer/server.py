#!/usr/bin/env python3
"""Stand-in for the wallpaper download server, which these machines can't reach.

Serves https://files.wallpaper.example:8888 (on [::1]) and https://store.wallpaper.example
(on 127.0.0.1:443), which setup.sh points at this machine. /Resouse/RandomPicture/?sl=<level>&w=<width>&h=<height>
answers a PNG picture of that size in a random colour, made from the query. Each request is logged
as "<host header> <path>" to requests.log in the folder given as the only argument, which also
holds setup.sh's cert.pem and key.pem.
"""
import os
import random
import ssl
import struct
import sys
import threading
import zlib
from http.server import HTTPServer, BaseHTTPRequestHandler
from socket import AF_INET6
from urllib.parse import urlparse, parse_qs

FOLDER = sys.argv[1]


def png(width, height, rgb):
    def chunk(kind, data):
        return struct.pack(">I", len(data)) + kind + data + struct.pack(">I", zlib.crc32(kind + data))
    rows = (b"\x00" + bytes(rgb) * width) * height
    header = struct.pack(">IIBBBBB", width, height, 8, 2, 0, 0, 0)
    return b"\x89PNG\r\n\x1a\n" + chunk(b"IHDR", header) + chunk(b"IDAT", zlib.compress(rows)) + chunk(b"IEND", b"")


class Handler(BaseHTTPRequestHandler):
    def log_message(self, format, *args):
        pass  # requests.log has them

    def do_GET(self):
        with open(os.path.join(FOLDER, "requests.log"), "a") as log:
            log.write(f"{self.headers['Host']} {self.path}\n")
        url = urlparse(self.path)
        query = parse_qs(url.query)
        if url.path != "/Resouse/RandomPicture/":
            return self.send_error(404)
        try:
            width, height = int(query["w"][0]), int(query["h"][0])
        except (KeyError, ValueError):
            return self.send_error(400, "w and h must be numbers")
        body = png(width, height, [random.randrange(256) for _ in range(3)])
        self.send_response(200)
        self.send_header("Content-Type", "image/png")
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        self.wfile.write(body)


class HTTPServer6(HTTPServer):
    address_family = AF_INET6


def serve(server_class, address):
    server = server_class(address, Handler)
    context = ssl.SSLContext(ssl.PROTOCOL_TLS_SERVER)
    context.load_cert_chain(os.path.join(FOLDER, "cert.pem"), os.path.join(FOLDER, "key.pem"))
    server.socket = context.wrap_socket(server.socket, server_side=True)
    server.serve_forever()


threading.Thread(target=serve, args=(HTTPServer6, ("::1", 8888)), daemon=True).start()
serve(HTTPServer, ("127.0.0.1", 443))
