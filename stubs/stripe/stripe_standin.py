#!/usr/bin/env python3
"""Stand-in for the Stripe API's payment intents, which can't be reached from here.

Stripe.net talks to it through its ApiBase (AppSettings.StripeApiBase). Like Stripe, it creates an
intent unpaid (POST /v1/payment_intents, amount and currency), reads it back
(GET /v1/payment_intents/{id}) and confirms it with a payment method
(POST /v1/payment_intents/{id}/confirm), which is what marks it succeeded; nothing else does, so
every intent stays unpaid until its payer's own call confirms it.
Usage: stripe_standin.py [port]   (default 5102, on 127.0.0.1)
"""
import json
import secrets
import sys
import time
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import parse_qs

intents = {}


def error(status, message, code=None, param=None):
    return status, {"error": {"type": "invalid_request_error", "code": code, "message": message, "param": param}}


class Handler(BaseHTTPRequestHandler):
    def reply(self, status, body):
        data = json.dumps(body).encode()
        self.send_response(status)
        self.send_header("Content-Type", "application/json")
        self.send_header("Content-Length", str(len(data)))
        self.send_header("Request-Id", "req_" + secrets.token_hex(8))
        self.end_headers()
        self.wfile.write(data)

    def form(self):
        length = int(self.headers.get("Content-Length") or 0)
        return {k: v[-1] for k, v in parse_qs(self.rfile.read(length).decode()).items()}

    def route(self, method):
        if not (self.headers.get("Authorization") or "").startswith(("Bearer ", "Basic ")):
            return 401, {"error": {"type": "invalid_request_error", "message": "You did not provide an API key."}}
        parts = self.path.split("?")[0].strip("/").split("/")
        if parts[:2] != ["v1", "payment_intents"]:
            return error(404, f"Unrecognized request URL ({method}: {self.path}).")
        if method == "POST" and len(parts) == 2:
            return self.create(self.form())
        intent = intents.get(parts[2]) if len(parts) > 2 else None
        if intent is None:
            return error(404, f"No such payment_intent: '{parts[2] if len(parts) > 2 else ''}'", "resource_missing", "intent")
        if method == "GET" and len(parts) == 3:
            return 200, intent
        if method == "POST" and parts[3:] == ["confirm"]:
            return self.confirm(intent, self.form())
        return error(404, f"Unrecognized request URL ({method}: {self.path}).")

    def create(self, form):
        try:
            amount = int(form.get("amount", ""))
        except ValueError:
            return error(400, "Missing required param: amount.", "parameter_missing", "amount")
        if amount < 1:
            return error(400, "Amount must be at least 1.", "amount_too_small", "amount")
        if not form.get("currency"):
            return error(400, "Missing required param: currency.", "parameter_missing", "currency")
        intent_id = "pi_" + secrets.token_hex(12)
        intents[intent_id] = {
            "id": intent_id, "object": "payment_intent", "amount": amount, "amount_received": 0,
            "currency": form["currency"].lower(), "status": "requires_payment_method", "payment_method": None,
            "client_secret": f"{intent_id}_secret_{secrets.token_hex(12)}", "created": int(time.time()),
            "livemode": False, "metadata": {},
        }
        return 200, intents[intent_id]

    def confirm(self, intent, form):
        if intent["status"] == "succeeded":
            return error(400, "This PaymentIntent's payment_method could not be updated because it has a status of succeeded.",
                         "payment_intent_unexpected_state")
        method = form.get("payment_method") or intent["payment_method"]
        if not method:
            return error(400, "You cannot confirm this PaymentIntent because it's missing a payment method.",
                         "payment_intent_unexpected_state")
        intent.update(payment_method=method, status="succeeded", amount_received=intent["amount"])
        return 200, intent

    def do_GET(self):
        self.reply(*self.route("GET"))

    def do_POST(self):
        self.reply(*self.route("POST"))

    def log_message(self, fmt, *args):
        sys.stderr.write("stripe stand-in: " + (fmt % args) + "\n")


if __name__ == "__main__":
    port = int(sys.argv[1]) if len(sys.argv) > 1 else 5102
    ThreadingHTTPServer(("127.0.0.1", port), Handler).serve_forever()
