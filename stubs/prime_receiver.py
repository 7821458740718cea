"""Stand-in for the remote PrimeReceiver web service, for running PrimeUpload here.

It answers on 127.0.0.1 the SOAP 1.1 document/literal requests that the proxy
PrimeUpload.PrimeWebService.PrimeReceiver sends (namespace http://tempuri.org/),
and keeps what each login sends in an SQLite file:
  records(login, tbl, rn, data)  one row a record sent, data is its columns as JSON
  uploads(login, tbl, at)        the UTC time of the last SaveData that held the table
Sign-in is only a check against the --user list.

    python3 stubs/prime_receiver.py --port 8080 --db service.db --user demo:secret
"""
import argparse
import datetime
import http.server
import json
import sqlite3
import xml.etree.ElementTree as ET
from xml.sax.saxutils import escape

TNS = "http://tempuri.org/"
XS = "{http://www.w3.org/2001/XMLSchema}"
DIFFGRAM = "{urn:schemas-microsoft-com:xml-diffgram-v1}diffgram"
TABLES = ["COMPANY", "CLIENTS", "PERSONS", "OFFICERS", "SHARECAP", "SHAREHOLDERS", "GRPCODE",
          "GRPCODE_DETAILS", "SEALS", "DOCUMENT", "ASC_CLASS", "ASC_CO_TYPE", "UNITS", "UNITS_REGISTER"]
LOGIN_REFUSED = 1


def local(tag):
    return tag.rsplit("}", 1)[-1]


class Service:
    def __init__(self, path, users):
        self.db = sqlite3.connect(path, isolation_level=None, check_same_thread=False)
        self.db.executescript("""
            CREATE TABLE IF NOT EXISTS records (login TEXT, tbl TEXT, rn INTEGER, data TEXT, PRIMARY KEY (login, tbl, rn));
            CREATE TABLE IF NOT EXISTS uploads (login TEXT, tbl TEXT, at TEXT, PRIMARY KEY (login, tbl));""")
        self.users = users

    def signed_in(self, p):
        return self.users.get(p.get("username")) == p.get("password")

    def getLastUploadTime(self, p, body):
        if not self.signed_in(p):
            return LOGIN_REFUSED, {}
        times = dict(self.db.execute("SELECT tbl, at FROM uploads WHERE login = ?", (p["username"],)))
        return 0, {t.lower() + "_lastime": times.get(t, "0001-01-01T00:00:00") for t in TABLES}

    def SaveData(self, p, body):
        if not self.signed_in(p):
            return LOGIN_REFUSED, {}
        ds = body.find("{%s}ds" % TNS)
        # Every table of the DataSet is named in its schema, also one without rows.
        tables = {e.get("name") for choice in ds.iter(XS + "choice") for e in choice.findall(XS + "element")}
        at = datetime.datetime.utcnow().strftime("%Y-%m-%dT%H:%M:%SZ")
        for data in ds.find(DIFFGRAM):
            for row in data:
                values = {local(c.tag): c.text for c in row}
                self.db.execute("INSERT OR REPLACE INTO records VALUES (?, ?, ?, ?)",
                                (p["username"], local(row.tag), int(values["RN"]), json.dumps(values)))
        for table in tables:
            self.db.execute("INSERT OR REPLACE INTO uploads VALUES (?, ?, ?)", (p["username"], table, at))
        return 0, {}

    def HandleDeletedRecords(self, p, body):
        if not self.signed_in(p):
            return LOGIN_REFUSED, {"strMSG": "login refused"}
        dropped = []
        for table in TABLES:
            keep = [int(rn) for rn in (p.get("RN_" + table) or "").split(",") if rn.strip()]
            cur = self.db.execute("DELETE FROM records WHERE login = ? AND tbl = ? AND rn NOT IN (SELECT value FROM json_each(?))",
                                  (p["username"], table, json.dumps(keep)))
            dropped.append("%s %d" % (table, cur.rowcount))
        return 0, {"strMSG": "deleted records: " + ", ".join(dropped)}

    def DeleteCompanyRecords(self, p, body):
        if not self.signed_in(p):
            return LOGIN_REFUSED, {"retMSG": "login refused for " + (p.get("username") or "")}
        login, code, agent = p["username"], p.get("CompanyCode"), p.get("AgentCode") or ""
        found = self.db.execute("DELETE FROM records WHERE login = ? AND tbl = 'COMPANY' AND json_extract(data, '$.CODE') = ?"
                                " AND (? = '' OR json_extract(data, '$.AGENT_CODE') = ?)", (login, code, agent, agent)).rowcount
        rest = self.db.execute("DELETE FROM records WHERE login = ? AND tbl <> 'COMPANY' AND json_extract(data, '$.CO_CODE') = ?",
                               (login, code)).rowcount
        return 0, {"retMSG": "company %s: deleted %d company and %d other records" % (code, found, rest)}


class Handler(http.server.BaseHTTPRequestHandler):
    protocol_version = "HTTP/1.1"

    def do_POST(self):
        envelope = ET.fromstring(self.rfile.read(int(self.headers["Content-Length"])))
        body = next(iter(envelope.find("{http://schemas.xmlsoap.org/soap/envelope/}Body")))
        method = local(body.tag)
        params = {local(c.tag): c.text for c in body}
        result, outs = getattr(self.server.service, method)(params, body)
        parts = "".join("<%s>%s</%s>" % (k, escape(v), k) for k, v in outs.items())
        reply = ('<?xml version="1.0" encoding="utf-8"?><soap:Envelope xmlns:soap="http://schemas.xmlsoap.org/soap/envelope/">'
                 '<soap:Body><%sResponse xmlns="%s"><%sResult>%d</%sResult>%s</%sResponse></soap:Body></soap:Envelope>'
                 % (method, TNS, method, result, method, parts, method)).encode("utf-8")
        self.send_response(200)
        self.send_header("Content-Type", "text/xml; charset=utf-8")
        self.send_header("Content-Length", str(len(reply)))
        self.end_headers()
        self.wfile.write(reply)


def main():
    parser = argparse.ArgumentParser(description=__doc__.splitlines()[0])
    parser.add_argument("--port", type=int, default=8080)
    parser.add_argument("--db", default="service.db")
    parser.add_argument("--user", action="append", default=[], help="username:password, once a login")
    args = parser.parse_args()
    server = http.server.ThreadingHTTPServer(("127.0.0.1", args.port), Handler)
    server.service = Service(args.db, dict(u.split(":", 1) for u in args.user))
    print("PrimeReceiver stand-in on 127.0.0.1:%d, database %s" % (args.port, args.db), flush=True)
    server.serve_forever()


if __name__ == "__main__":
    main()
