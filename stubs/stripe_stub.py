#!/usr/bin/env python3
"""Local stand-in for Stripe's API (Stripe's servers can't be reached here; billing is not rebuilt).
It answers the three calls that Stripe.net makes for this site:
  POST /v1/checkout/sessions, GET /v1/checkout/sessions/{id}, GET /v1/payment_intents/{id}
Every session starts unpaid, with an unpaid payment intent. Only a test's own call,
  POST /test/checkout/sessions/{id}/pay
marks one paid. Unknown ids get Stripe-style 404 errors. Usage: stripe_stub.py [port] (default 12111)."""
import json, sys, uuid
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import parse_qs

sessions, intents = {}, {}


class Handler(BaseHTTPRequestHandler):
    def reply(self, code, body):
        data = json.dumps(body).encode()
        self.send_response(code)
        self.send_header("Content-Type", "application/json")
        self.send_header("Content-Length", str(len(data)))
        self.end_headers()
        self.wfile.write(data)

    def missing(self, kind, id):
        self.reply(404, {"error": {"type": "invalid_request_error", "code": "resource_missing",
                                   "param": "id", "message": "No such %s: '%s'" % (kind, id)}})

    def do_GET(self):
        parts = self.path.split("?")[0].strip("/").split("/")
        if parts[:3] == ["v1", "checkout", "sessions"] and len(parts) == 4:
            s = sessions.get(parts[3])
            return self.reply(200, s) if s else self.missing("checkout.session", parts[3])
        if parts[:2] == ["v1", "payment_intents"] and len(parts) == 3:
            pi = intents.get(parts[2])
            return self.reply(200, pi) if pi else self.missing("payment_intent", parts[2])
        self.reply(404, {"error": {"type": "invalid_request_error", "message": "Unrecognized request URL"}})

    def do_POST(self):
        parts = self.path.strip("/").split("/")
        length = int(self.headers.get("Content-Length") or 0)
        form = {k: v[0] for k, v in parse_qs(self.rfile.read(length).decode()).items()}
        if parts == ["v1", "checkout", "sessions"]:
            total, i = 0, 0
            while "line_items[%d][price_data][unit_amount]" % i in form:
                total += int(form["line_items[%d][price_data][unit_amount]" % i]) * int(form.get("line_items[%d][quantity]" % i, 1))
                i += 1
            currency = form.get("line_items[0][price_data][currency]", "usd")
            pi = {"id": "pi_" + uuid.uuid4().hex, "object": "payment_intent", "amount": total,
                  "currency": currency, "status": "requires_payment_method"}
            intents[pi["id"]] = pi
            s = {"id": "cs_test_" + uuid.uuid4().hex, "object": "checkout.session", "mode": form.get("mode"),
                 "success_url": form.get("success_url"), "cancel_url": form.get("cancel_url"),
                 "amount_total": total, "currency": currency, "status": "open",
                 "payment_status": "unpaid", "payment_intent": pi["id"]}
            sessions[s["id"]] = s
            return self.reply(200, s)
        if parts[:3] == ["test", "checkout", "sessions"] and len(parts) == 5 and parts[4] == "pay":
            s = sessions.get(parts[3])
            if not s:
                return self.missing("checkout.session", parts[3])
            s.update(status="complete", payment_status="paid")
            intents[s["payment_intent"]]["status"] = "succeeded"
            return self.reply(200, s)
        self.reply(404, {"error": {"type": "invalid_request_error", "message": "Unrecognized request URL"}})


if __name__ == "__main__":
    ThreadingHTTPServer(("127.0.0.1", int(sys.argv[1]) if len(sys.argv) > 1 else 12111), Handler).serve_forever()
