#!/usr/bin/env python3
"""STAND-IN for the service's backend, which is not rebuilt here.

Serves the backend contract of the README over a JSON data file, with its rules for real:
a user binds only another user's id and only once; the invite stats count the users whose
inviter is the signed-in one; only pending or paying orders can be cancelled. Sign-in is not
rebuilt: every request is the data file's one signed-in user ("me").

    server.py [--port 8787] [--data data.json]
"""
import argparse, json, threading
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import urlsplit

lock = threading.Lock()


class Handler(BaseHTTPRequestHandler):
    def answer(self, status, body):
        data = json.dumps(body).encode()
        self.send_response(status)
        self.send_header("Content-Type", "application/json")
        self.send_header("Content-Length", str(len(data)))
        self.end_headers()
        self.wfile.write(data)

    def user(self, uid):
        return next((u for u in self.server.db["users"] if u["id"] == uid), None)

    def do_GET(self):
        db, path = self.server.db, urlsplit(self.path).path.strip("/")
        me = self.user(db["me"])
        if path == "profile":
            return self.answer(200, {"id": me["id"], "email": me.get("email"), "inviter_id": me.get("inviter_id"),
                                     "invite_reward_days": db["invite_reward_days"]})
        if path == "nodes":
            return self.answer(200, {k: db[k] for k in ("token", "cf_ips", "unlock_domains", "nodes")})
        if path == "invitation/stats":
            invited = sum(1 for u in db["users"] if u.get("inviter_id") == me["id"])
            return self.answer(200, {"total_invites": invited, "days_earned": invited * db["invite_reward_days"],
                                     "reward_days": db["invite_reward_days"]})
        if path == "orders":
            return self.answer(200, {"orders": db["orders"]})
        self.answer(404, {"message": "not found"})

    def do_POST(self):
        db, path = self.server.db, urlsplit(self.path).path.strip("/")
        try:
            body = json.loads(self.rfile.read(int(self.headers.get("Content-Length") or 0)) or b"{}")
        except ValueError:
            return self.answer(400, {"message": "invalid JSON"})
        with lock:
            me = self.user(db["me"])
            if path == "invitation/bind":
                code = str(body.get("code") or "").strip()
                if me.get("inviter_id"):
                    return self.answer(400, {"message": "an inviter is already bound"})
                if code == me["id"] or self.user(code) is None:
                    return self.answer(400, {"message": "invalid invite code"})
                me["inviter_id"] = code
                return self.save()
            parts = path.split("/")
            if len(parts) == 3 and parts[0] == "orders" and parts[2] == "cancel":
                order = next((o for o in db["orders"] if str(o["id"]) == parts[1]), None)
                if order is None:
                    return self.answer(404, {"message": "order not found"})
                if order["status"] not in ("pending", "paying"):
                    return self.answer(400, {"message": "only a pending order can be cancelled"})
                order["status"] = "cancelled"
                return self.save()
        self.answer(404, {"message": "not found"})

    def save(self):
        with open(self.server.data_path, "w") as f:
            json.dump(self.server.db, f, indent=2)
        self.answer(200, {})


if __name__ == "__main__":
    ap = argparse.ArgumentParser()
    ap.add_argument("--port", type=int, default=8787)
    ap.add_argument("--data", default="data.json")
    a = ap.parse_args()
    server = ThreadingHTTPServer(("127.0.0.1", a.port), Handler)
    server.data_path = a.data
    with open(a.data) as f:
        server.db = json.load(f)
    print("backend stand-in on http://127.0.0.1:%d/" % a.port, flush=True)
    server.serve_forever()
