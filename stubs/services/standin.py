#!/usr/bin/env python3
"""Stand-in for the servers whose addresses are fixed in the library's code: the OSM server
(overpass-api.de), the table service (api.airtable.com), the licence server's REST API
(api.cryptlex.com, which always refuses), the analytics service (fieldbookcode.com,
api.fieldbook.com) and the order server (api.nodeserver.example). It is none of those services:
written for this project from the library's calls, it answers from its data folder.

It listens on 127.0.0.1 as an HTTP proxy, so the code reaches it through http_proxy/https_proxy
(or WebRequest.DefaultWebProxy) and src/ keeps its addresses. A plain http request arrives with
its absolute url; an https one as CONNECT host:443, answered with TLS under one self-signed
certificate for all those hosts (standin.pem in the data folder, made with openssl when missing).

Usage: standin.py PORT DATA_FOLDER [PARENT_PID]
Port 0 takes a free one; the port is printed once listening. Given a PARENT_PID, it stops when
that process has ended.

Data folder: osm.xml; {base}/{table}.json (arrays of {"id", "fields"}); events.jsonl and orders/
are written by the stand-in.
"""
import json
import os
import re
import time
import ssl
import subprocess
import sys
import threading
import urllib.parse
import xml.etree.ElementTree as ET
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer

HOSTS = ["overpass-api.de", "api.airtable.com", "api.cryptlex.com", "fieldbookcode.com", "api.fieldbook.com",
         "api.nodeserver.example"]
lock = threading.Lock()


def osm(request, parts, query, body):
    """Overpass: the elements of osm.xml in the query's first (s,w,n,e) box, only those with one of
    its ["key"]s or ["key"="value"]s when it names any: nodes inside, ways touching it with all
    their nodes, and the relations holding such a way."""
    data = query.get("data", [""])[0]
    s, w, n, e = map(float, re.search(r"\(([-\d.]+),([-\d.]+),([-\d.]+),([-\d.]+)\)", data).groups())
    keys = set(re.findall(r'\["([^"]+)"(?:="([^"]*)")?\]', data))
    root = ET.parse(os.path.join(folder, "osm.xml")).getroot()
    tagged = lambda element: not keys or any({(tag.get("k"), ""), (tag.get("k"), tag.get("v"))} & keys for tag in element.iter("tag"))
    nodes = {node.get("id"): node for node in root.iter("node")}
    inside = {i for i, node in nodes.items() if s <= float(node.get("lat")) <= n and w <= float(node.get("lon")) <= e}
    ways = [way for way in root.iter("way") if tagged(way) and any(nd.get("ref") in inside for nd in way.iter("nd"))]
    way_ids = {way.get("id") for way in ways}
    kept = {i for i in inside if tagged(nodes[i])} | {nd.get("ref") for way in ways for nd in way.iter("nd")}
    relations = [relation for relation in root.iter("relation")
                 if any(m.get("type") == "way" and m.get("ref") in way_ids for m in relation.iter("member"))]
    answer = ET.Element("osm", version="0.6")
    answer.extend([node for i, node in nodes.items() if i in kept] + ways + relations)
    return 200, ET.tostring(answer, encoding="unicode")


def table(request, parts, query, body):
    """GET /v0/{base}/{table}[/{id}] from {base}/{table}.json: fields[], sort[0][...], maxRecords."""
    if not request.headers.get("Authorization", "").startswith("Bearer "):
        return 401, {"error": {"type": "AUTHENTICATION_REQUIRED"}}
    path = os.path.join(folder, *parts[1:3]) + ".json"
    if len(parts) not in (3, 4) or parts[0] != "v0" or not os.path.isfile(path):
        return 404, {"error": {"type": "TABLE_NOT_FOUND"}}
    with open(path) as file:
        records = json.load(file)
    if len(parts) == 4:
        found = [record for record in records if record["id"] == parts[3]]
        return (200, found[0]) if found else (404, {"error": {"type": "NOT_FOUND"}})
    if "sort[0][field]" in query:
        field = query["sort[0][field]"][0]
        records.sort(key=lambda r: r["fields"].get(field), reverse=query.get("sort[0][direction]") == ["desc"])
    if "maxRecords" in query:
        records = records[:int(query["maxRecords"][0])]
    if "fields[]" in query:
        records = [{"id": r["id"], "fields": {k: v for k, v in r["fields"].items() if k in query["fields[]"]}} for r in records]
    return 200, {"records": records}


def licence_api(request, parts, query, body):
    return 401, {"message": "The licence server stand-in refuses every request."}


def events(request, parts, query, body):
    """POST /{book}/{codelet}: stores the posted JSON with the codelet's name."""
    record = dict(json.loads(body or "{}"), codelet=parts[-1])
    with lock, open(os.path.join(folder, "events.jsonl"), "a") as file:
        file.write(json.dumps(record) + "\n")
    return 200, [record]


def book(request, parts, query, body):
    """GET /v1/{book}: the codelets that events were stored for."""
    if not request.headers.get("Authorization", "").startswith("Basic "):
        return 401, {"error": "Basic authorization required"}
    path = os.path.join(folder, "events.jsonl")
    with lock, open(path if os.path.exists(path) else os.devnull) as file:
        return 200, sorted({json.loads(line)["codelet"] for line in file if line.strip()})


def orders(request, parts, query, body):
    """POST /cc3d/sampledata and /cc3d/order: the body kept as the next numbered file of orders/."""
    if parts not in (["cc3d", "sampledata"], ["cc3d", "order"]):
        return 404, {"error": "unknown path"}
    with lock:
        os.makedirs(os.path.join(folder, "orders"), exist_ok=True)
        name = "%04d-%s.json" % (len(os.listdir(os.path.join(folder, "orders"))) + 1, parts[1])
        with open(os.path.join(folder, "orders", name), "wb") as file:
            file.write(body)
    return 200, {"file": name}


SERVICES = dict(zip(HOSTS, [osm, table, licence_api, events, book, orders]))


class Proxy(BaseHTTPRequestHandler):
    tunnel_host = None

    def do_CONNECT(self):
        host = self.path.split(":")[0]
        if host not in SERVICES:
            return self.answer(502, {"error": "no stand-in for " + host})
        self.send_response(200, "Connection established")
        self.end_headers()
        # The requests that follow on this connection are read through TLS.
        self.connection = context.wrap_socket(self.connection, server_side=True)
        self.rfile = self.connection.makefile("rb")
        self.wfile = self.connection.makefile("wb", buffering=0)
        self.tunnel_host = host
        self.close_connection = False

    def do_GET(self):
        url = urllib.parse.urlsplit(self.path)
        host = self.tunnel_host or url.hostname
        if host not in SERVICES:
            return self.answer(502, {"error": "no stand-in for %s" % host})
        body = self.rfile.read(int(self.headers.get("Content-Length", 0)))
        parts = [urllib.parse.unquote(part) for part in url.path.split("/") if part]
        self.answer(*SERVICES[host](self, parts, urllib.parse.parse_qs(url.query), body))

    do_POST = do_PATCH = do_GET

    def answer(self, status, content):
        text = content if isinstance(content, str) else json.dumps(content)
        data = text.encode("utf-8")
        self.send_response(status)
        self.send_header("Content-Type", "application/xml" if isinstance(content, str) else "application/json")
        self.send_header("Content-Length", str(len(data)))
        self.end_headers()
        self.wfile.write(data)

    def finish(self):
        super().finish()
        self.connection.close()

    def log_message(self, format, *args):
        pass


def stop_with(pid):
    while True:
        time.sleep(1)
        try:
            os.kill(pid, 0)
        except ProcessLookupError:
            os._exit(0)


if __name__ == "__main__":
    folder = os.path.abspath(sys.argv[2])
    os.makedirs(folder, exist_ok=True)
    cert, key = os.path.join(folder, "standin.pem"), os.path.join(folder, "standin.key")
    if not os.path.exists(cert):
        subprocess.run(["openssl", "req", "-x509", "-newkey", "rsa:2048", "-nodes", "-days", "3650", "-keyout", key,
                        "-out", cert, "-subj", "/CN=Maproom service stand-in",
                        "-addext", "subjectAltName=" + ",".join("DNS:" + host for host in HOSTS)],
                       check=True, stdout=subprocess.DEVNULL, stderr=subprocess.DEVNULL)
    context = ssl.SSLContext(ssl.PROTOCOL_TLS_SERVER)
    context.load_cert_chain(cert, key)
    server = ThreadingHTTPServer(("127.0.0.1", int(sys.argv[1])), Proxy)
    if len(sys.argv) > 3:
        threading.Thread(target=stop_with, args=(int(sys.argv[3]),), daemon=True).start()
    print(server.server_address[1], flush=True)
    server.serve_forever()
