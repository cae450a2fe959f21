#!/usr/bin/env python3
"""Stands in for the Belnetia cloud API (the routes ZalmeVo's ApiCaller calls), on 127.0.0.1.

State (account, tokens, sites and their admins, endpoints and their status, policies, threat
records) is kept in memory, seeded from a JSON file (default: seed.json beside this file), and
changed by the calls: tokens expire, sites are created, policies set, endpoints deactivated,
site admins added. Python 3 standard library only.

  python3 belnetia_api.py [--port 8787] [--seed FILE] [--token-lifetime SECONDS]
                          [--refresh-lifetime SECONDS] [--status-page-size N] [--threat-page-size N]

Each option also reads an environment variable (BELNETIA_STUB_PORT, _SEED, _TOKEN_LIFETIME,
_REFRESH_LIFETIME, _STATUS_PAGE_SIZE, _THREAT_PAGE_SIZE); the command line wins.
"""
import argparse, base64, json, os, re, secrets, threading, time, uuid
from datetime import datetime, timedelta, timezone
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import urlsplit, parse_qs

HERE = os.path.dirname(os.path.abspath(__file__))
STATUS_DEFAULTS = {
    "AgentVersion": "9.0.1.2", "AttentionRequired": False, "Infected": False, "ActiveThreats": 0,
    "IsExpired": False, "RealtimeShield": True, "RemediationEnabled": True, "IdShieldEnabled": True,
    "OfflineShieldEnabled": True, "PhishingShieldEnabled": True, "RootkitShieldEnabled": True,
    "UsbShieldEnabled": True, "WebThreatShieldEnabled": True, "DaysRemaining": "365", "SilentInstall": False,
    "LastScanDuration": "00:05:12", "FilesScanned": "48213", "ScheduledScanEnabled": True,
    "ScheduledScanTime": "02:00:00", "TotalScans": "42", "TotalThreatsRemoved": "3"}


def iso(dt):
    return dt.strftime("%Y-%m-%dT%H:%M:%SZ")


class State:
    def __init__(self, seed, opts):
        self.lock = threading.Lock()
        self.opts = opts
        now = datetime.now(timezone.utc)
        self.account = seed["account"]
        self.admins = seed["admins"]
        self.policies = seed["policies"]
        self.tokens, self.refresh_tokens = {}, {}
        self.sites, self.endpoints = [], []
        for s in seed["sites"]:
            site = {k: s.get(k) for k in ("SiteId", "SiteName", "Keycode", "PolicyId")}
            site.update(Deactivated=bool(s.get("Deactivated")), admins=list(s.get("admins", [])),
                        Groups=[{"GroupId": "g-" + s["SiteId"][:8], "GroupName": "Default Group"}])
            self.sites.append(site)
            for i in range(s.get("filler_endpoints", 0)):
                self.endpoints.append(self.new_endpoint({
                    "EndpointId": "e-fill-%s-%03d" % (s["SiteId"][:4], i + 1), "SiteId": s["SiteId"],
                    "MachineId": "MID-FILL-%s-%03d" % (s["SiteId"][:4], i + 1), "HostName": "FILLER-%03d" % (i + 1),
                    "PolicyId": s.get("PolicyId")}, now))
        for e in seed["endpoints"]:
            self.endpoints.append(self.new_endpoint(e, now))
        self.threats = []
        for t in seed["threats"]:
            ep = self.endpoint(t["EndpointId"])
            self.threats.append({"EndpointId": ep["EndpointId"], "MachineId": ep["MachineId"], "SiteId": ep["SiteId"],
                                 "FileName": t["FileName"], "PathName": t["PathName"], "MalwareGroup": t["MalwareGroup"],
                                 "FirstSeen": iso(now - timedelta(minutes=t["FirstSeenMinutesAgo"])),
                                 "LastSeen": iso(now - timedelta(minutes=t["LastSeenMinutesAgo"]))})

    def new_endpoint(self, e, now):
        status = dict(STATUS_DEFAULTS)
        status.update({k: v for k, v in e.get("status", {}).items() if k != "LastSeenMinutesAgo"})
        status.update(LastSeen=iso(now - timedelta(minutes=e.get("status", {}).get("LastSeenMinutesAgo", 15))),
                      SystemStateUpdated=iso(now - timedelta(minutes=15)), SignatureUpdate=iso(now - timedelta(hours=3)),
                      LastScan=iso(now - timedelta(hours=20)),
                      ExpirationDate=iso(now + timedelta(days=int(status["DaysRemaining"]))))
        return {"EndpointId": e["EndpointId"], "SiteId": e["SiteId"], "MachineId": e["MachineId"],
                "HostName": e.get("HostName"), "PolicyId": e.get("PolicyId"), "Deactivated": False, "status": status}

    def site(self, site_id):
        return next((s for s in self.sites if s["SiteId"].lower() == site_id.lower()), None)

    def endpoint(self, endpoint_id):
        return next((e for e in self.endpoints if e["EndpointId"] == endpoint_id), None)

    def policy(self, policy_id):
        return next((p for p in self.policies if p["PolicyId"] == policy_id), None)

    def api_user(self):
        return next(a for a in self.admins if a["Email"].lower() == self.account["username"].lower())

    def active_endpoints(self, site=None):
        live = {s["SiteId"] for s in self.sites if not s["Deactivated"]}
        return [e for e in self.endpoints if not e["Deactivated"] and e["SiteId"] in live
                and (site is None or e["SiteId"] == site["SiteId"])]

    def issue_tokens(self):
        access, refresh = secrets.token_urlsafe(24), secrets.token_urlsafe(32)
        self.tokens[access] = time.time() + self.opts.token_lifetime
        self.refresh_tokens[refresh] = time.time() + self.opts.refresh_lifetime
        return {"access_token": access, "refresh_token": refresh, "token_type": "bearer",
                "expires_in": int(round(self.opts.token_lifetime))}


def site_json(state, s):
    policy = state.policy(s["PolicyId"]) or {}
    return {"SiteId": s["SiteId"], "SiteName": s["SiteName"], "Keycode": s["Keycode"], "Deactivated": s["Deactivated"],
            "PolicyId": s["PolicyId"], "PolicyName": policy.get("PolicyName")}


def endpoint_json(state, e):
    return {"EndpointId": e["EndpointId"], "MachineId": e["MachineId"], "HostName": e["HostName"],
            "PolicyId": e["PolicyId"], "PolicyName": (state.policy(e["PolicyId"]) or {}).get("PolicyName")}


def status_json(state, e):
    return dict(e["status"], MachineId=e["MachineId"], HostName=e["HostName"], EndpointId=e["EndpointId"],
                Keycode=state.site(e["SiteId"])["Keycode"])


class ApiError(Exception):
    def __init__(self, code, error, description):
        super().__init__(description)
        self.code, self.body = code, {"statusCode": code, "error": error, "error_description": description}


class Handler(BaseHTTPRequestHandler):
    state = None

    def log_message(self, fmt, *args):
        if os.environ.get("BELNETIA_STUB_QUIET") != "1":
            super().log_message(fmt, *args)

    def send(self, code, body=None):
        data = b"" if body is None else json.dumps(body).encode()
        self.send_response(code)
        if body is not None:
            self.send_header("Content-Type", "application/json")
        self.send_header("Content-Length", str(len(data)))
        self.end_headers()
        self.wfile.write(data)

    def handle_any(self, method):
        url = urlsplit(self.path)
        query = {k: v[0] for k, v in parse_qs(url.query, keep_blank_values=True).items()}
        length = int(self.headers.get("Content-Length") or 0)
        raw = self.rfile.read(length).decode() if length else ""
        try:
            with self.state.lock:
                code, body = self.route(method, url.path.strip("/"), query, raw)
        except ApiError as e:
            code, body = e.code, e.body
        self.send(code, body)

    do_GET = lambda self: self.handle_any("GET")
    do_POST = lambda self: self.handle_any("POST")
    do_PUT = lambda self: self.handle_any("PUT")

    def route(self, method, path, query, raw):
        st = self.state
        if path == "auth/token" and method == "POST":
            return self.token(parse_qs(raw))
        self.authorize()
        if path == "service/api/health/ping":
            return 200, {"Status": "OK"}
        m = re.fullmatch(r"service/api/status/(gsm|site)/([^/]+)", path)
        if m and method == "GET":
            if m.group(1) == "gsm":
                self.check_gsm(m.group(2))
                endpoints = st.active_endpoints()
            else:
                site = next((s for s in st.sites if s["Keycode"].lower() == m.group(2).lower()), None)
                endpoints = st.active_endpoints(site) if site else []
            return 200, self.status_page(endpoints, query)
        m = re.fullmatch(r"service/api/console/gsm/([^/]+)/(.*)", path)
        if not m:
            raise ApiError(404, "not_found", "No such route: " + path)
        self.check_gsm(m.group(1))
        return self.console(method, m.group(2), query, json.loads(raw) if raw.strip() else {})

    def token(self, form):
        st, acc = self.state, self.state.account
        try:
            client_id, _, secret = base64.b64decode(self.headers.get("Authorization", "")[6:]).decode().partition(":")
        except ValueError:
            client_id = secret = None
        if (client_id, secret) != (acc["client_id"], acc["client_secret"]):
            raise ApiError(401, "invalid_client", "The client id or client secret is incorrect.")
        grant = form.get("grant_type", [""])[0]
        if grant == "password":
            if (form.get("username", [""])[0].lower(), form.get("password", [""])[0]) != (acc["username"].lower(), acc["password"]):
                raise ApiError(400, "invalid_grant", "The user name or password is incorrect.")
        elif grant == "refresh_token":
            if st.refresh_tokens.get(form.get("refresh_token", [""])[0], 0) < time.time():
                raise ApiError(400, "invalid_grant", "The refresh token is invalid or has expired.")
        else:
            raise ApiError(400, "unsupported_grant_type", "The grant type is not supported.")
        return 200, st.issue_tokens()

    def authorize(self):
        header = self.headers.get("Authorization", "")
        token = header[7:] if header.startswith("Bearer ") else None
        if self.state.tokens.get(token, 0) < time.time():
            raise ApiError(401, "invalid_token", "The access token is invalid or has expired.")

    def check_gsm(self, gsm):
        if gsm.lower() != self.state.account["gsm_keycode"].lower():
            raise ApiError(403, "forbidden", "The GSM keycode %s is not this account's." % gsm)

    def status_page(self, endpoints, query):
        size = min(int(query.get("batchSize") or 1000), self.state.opts.status_page_size)
        if query.get("machineId"):
            found = [e for e in endpoints if e["MachineId"].lower() == query["machineId"].lower()]
            return {"QueryResults": [status_json(self.state, e) for e in found], "ContinuationURI": ""}
        start = int(query.get("Continuation") or 0)
        page = endpoints[start:start + size]
        more = start + size < len(endpoints)
        url = urlsplit(self.path)
        base = "http://%s%s?" % (self.headers.get("Host", "127.0.0.1"), url.path)
        batch = "batchSize=%s&" % query["batchSize"] if "batchSize" in query else ""
        return {"QueryResults": [status_json(self.state, e) for e in page],
                "ContinuationURI": base + batch + "Continuation=%d" % (start + size) if more else ""}

    def console(self, method, path, query, body):
        st = self.state
        if path == "sites" and method == "GET":
            return 200, {"Sites": [site_json(st, s) for s in st.sites]}
        if path == "sites" and method == "POST":
            if not body.get("SiteName") or int(body.get("Seats") or 0) <= 0:
                raise ApiError(400, "invalid_request", "SiteName and a positive Seats are required.")
            policy_id = body.get("PolicyId") or next(p["PolicyId"] for p in st.policies if p.get("default"))
            if not st.policy(policy_id):
                raise ApiError(400, "invalid_request", "Unknown policy " + policy_id)
            site = {"SiteId": str(uuid.uuid4()), "SiteName": body["SiteName"], "PolicyId": policy_id, "Deactivated": False,
                    "Keycode": "SA10-%s-%s-%04d" % (secrets.token_hex(2).upper(), secrets.token_hex(2).upper(), len(st.sites) + 1),
                    "admins": [st.api_user()["UserId"]], "Groups": [{"GroupId": "g-" + secrets.token_hex(4), "GroupName": "Default Group"}]}
            st.sites.append(site)
            return 200, {"SiteId": site["SiteId"]}
        if path == "policies" and method == "GET":
            return 200, {"Policies": [{"PolicyId": p["PolicyId"], "PolicyName": p["PolicyName"], "DefaultSetting": bool(p.get("default"))}
                                      for p in st.policies]}
        if path == "admins" and method == "GET":
            return 200, {"Admins": st.admins}
        m = re.fullmatch(r"sites/([^/]+)(/.*)?", path)
        site = st.site(m.group(1)) if m else None
        if not site:
            raise ApiError(404, "not_found", "No such site or route: " + path)
        sub = m.group(2) or ""
        if sub == "" and method == "PUT":
            if not st.policy(body.get("PolicyId")):
                raise ApiError(400, "invalid_request", "Unknown policy %s" % body.get("PolicyId"))
            site["PolicyId"] = body["PolicyId"]
            return 204, None
        if sub == "/admins" and method == "PUT":
            known = {a["UserId"] for a in st.admins}
            for admin in body.get("Admins") or []:
                if admin.get("UserId") not in known:
                    raise ApiError(400, "invalid_request", "Unknown user %s" % admin.get("UserId"))
                if admin["UserId"] not in site["admins"]:
                    site["admins"].append(admin["UserId"])
            return 204, None
        if st.api_user()["UserId"] not in site["admins"]:
            raise ApiError(403, "forbidden", "You are not an admin of site %s." % site["SiteName"])
        if sub == "/groups" and method == "GET":
            return 200, {"Groups": site["Groups"]}
        if sub == "/policies" and method == "GET":
            return 200, {"Policies": [{"PolicyId": p["PolicyId"], "PolicyName": p["PolicyName"],
                                       "DefaultSetting": p["PolicyId"] == site["PolicyId"]} for p in st.policies]}
        if sub == "/endpoints" and method == "GET":
            endpoints = st.active_endpoints(site)
            nr, size = max(int(query.get("pageNr") or 1), 1), max(int(query.get("pageSize") or 50), 1)
            return 200, {"Endpoints": [endpoint_json(st, e) for e in endpoints[(nr - 1) * size:nr * size]],
                         "TotalAvailable": len(endpoints), "PageNr": nr, "PageSize": size}
        if sub in ("/endpoints/policy", "/endpoints/deactivate") and method in ("PUT", "POST"):
            ids = [i.strip() for i in (body.get("EndpointsList") or "").split(",") if i.strip()]
            targets = [e for e in st.active_endpoints(site) if e["EndpointId"] in ids]
            if not ids or len(targets) != len(set(ids)):
                raise ApiError(400, "invalid_request", "Unknown endpoints in %s" % body.get("EndpointsList"))
            if sub == "/endpoints/policy":
                if method != "PUT" or not st.policy(body.get("PolicyId")):
                    raise ApiError(400, "invalid_request", "Unknown policy %s" % body.get("PolicyId"))
                for e in targets:
                    e["PolicyId"] = body["PolicyId"]
            else:
                for e in targets:
                    e["Deactivated"] = True
            return 204, None
        if sub == "/threathistory" and method == "GET":
            start = query.get("startDate") or "1970-01-01T00:00:00"
            start = datetime.strptime(start[:19], "%Y-%m-%dT%H:%M:%S").replace(tzinfo=timezone.utc)
            records = [t for t in st.threats if t["SiteId"] == site["SiteId"]
                       and datetime.strptime(t["LastSeen"], "%Y-%m-%dT%H:%M:%SZ").replace(tzinfo=timezone.utc) >= start]
            nr, size = max(int(query.get("pageNr") or 1), 1), st.opts.threat_page_size
            return 200, {"ThreatRecords": [{k: v for k, v in t.items() if k != "SiteId"} for t in records[(nr - 1) * size:nr * size]],
                         "MoreAvailable": nr * size < len(records), "PageNr": nr}
        raise ApiError(404, "not_found", "No such route: %s %s" % (method, path))


def main():
    env = lambda name, default: os.environ.get("BELNETIA_STUB_" + name, default)
    p = argparse.ArgumentParser(description="Stand-in for the Belnetia cloud API.")
    p.add_argument("--port", type=int, default=int(env("PORT", 8787)))
    p.add_argument("--seed", default=env("SEED", os.path.join(HERE, "seed.json")))
    p.add_argument("--token-lifetime", type=float, default=float(env("TOKEN_LIFETIME", 300)), help="access token seconds")
    p.add_argument("--refresh-lifetime", type=float, default=float(env("REFRESH_LIFETIME", 86400)), help="refresh token seconds")
    p.add_argument("--status-page-size", type=int, default=int(env("STATUS_PAGE_SIZE", 10)))
    p.add_argument("--threat-page-size", type=int, default=int(env("THREAT_PAGE_SIZE", 2)))
    opts = p.parse_args()
    with open(opts.seed) as f:
        Handler.state = State(json.load(f), opts)
    server = ThreadingHTTPServer(("127.0.0.1", opts.port), Handler)
    print("Belnetia API stand-in on http://127.0.0.1:%d" % opts.port, flush=True)
    server.serve_forever()


if __name__ == "__main__":
    main()
