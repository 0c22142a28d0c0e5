#!/usr/bin/env python3
"""Stands in for the MPC key service behind Users/otp-login and Users/check-otp.

POST /otp        {"seed", "user_id"}        -> {"otp"}: a fresh six-digit code for that pair
POST /otp/check  {"seed", "user_id", "otp"} -> {"hashed_user_id", "public_key"} when the code is the
                 one issued for the pair (it is then spent); 400 otherwise.
hashed_user_id is the SHA-256 of user_id; public_key is derived from the seed and user_id.
Usage: mpc_stub.py [port]  (listens on 127.0.0.1, port 5101 by default)
"""
import hashlib
import json
import secrets
import sys
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer

codes = {}


class Handler(BaseHTTPRequestHandler):
    def answer(self, status, body):
        data = json.dumps(body).encode()
        self.send_response(status)
        self.send_header("Content-Type", "application/json")
        self.send_header("Content-Length", str(len(data)))
        self.end_headers()
        self.wfile.write(data)

    def do_POST(self):
        try:
            body = json.loads(self.rfile.read(int(self.headers.get("Content-Length", 0))) or b"{}")
            pair = (str(body["seed"]), str(body["user_id"]))
        except (ValueError, KeyError, TypeError):
            return self.answer(400, {"detail": "seed and user_id are required"})

        if self.path == "/otp":
            codes[pair] = f"{secrets.randbelow(10**6):06d}"
            return self.answer(200, {"otp": codes[pair]})
        if self.path == "/otp/check":
            if body.get("otp") is None or codes.get(pair) != str(body["otp"]):
                return self.answer(400, {"detail": "invalid otp"})
            del codes[pair]
            return self.answer(200, {
                "hashed_user_id": hashlib.sha256(pair[1].encode()).hexdigest(),
                "public_key": "0x" + hashlib.sha256(f"{pair[0]}:{pair[1]}".encode()).hexdigest(),
            })
        return self.answer(404, {"detail": "not found"})

    def log_message(self, *args):
        pass


if __name__ == "__main__":
    ThreadingHTTPServer(("127.0.0.1", int(sys.argv[1]) if len(sys.argv) > 1 else 5101), Handler).serve_forever()
