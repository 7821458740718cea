"""Stand-in for SQL Server, for running PrimeUpload here.

It speaks enough TDS (7.4, no encryption) on 127.0.0.1 for the program's
System.Data.SqlClient: PRELOGIN, LOGIN7, and each statement as an RPC to
sp_executesql. Every statement runs unchanged, with its parameters, on an
SQLite database file; the file is created from the schema file when it is new.
A statement that SQLite refuses comes back as a SQL error with SQLite's message.

    python3 stubs/sqlserver.py --port 1433 --db local.db --schema src/PrimeLocal.sql
"""
import argparse
import os
import socketserver
import sqlite3
import struct

PRELOGIN, LOGIN7, RPC, REPLY = 0x12, 0x10, 0x03, 0x04
COLLATION = bytes([0x09, 0x04, 0xD0, 0x00, 0x34])


def b_varchar(text):
    return bytes([len(text)]) + text.encode("utf-16-le")


def done(status=0x10, rows=0):
    return struct.pack("<BHHQ", 0xFD, status, 0, rows)


def error(message):
    body = (struct.pack("<iBB", 50000, 1, 16) + struct.pack("<H", len(message)) + message.encode("utf-16-le")
            + b_varchar("sqlite") + b_varchar("") + struct.pack("<i", 1))
    return b"\xAA" + struct.pack("<H", len(body)) + body + done(0x02)


def login_reply():
    env = bytes([7, len(COLLATION)]) + COLLATION + b"\x00"
    ack = b"\x01" + bytes([0x74, 0, 0, 0x04]) + b_varchar("PrimeLocal stand-in") + bytes([1, 0, 0, 0])
    return (b"\xE3" + struct.pack("<H", len(env)) + env
            + b"\xAD" + struct.pack("<H", len(ack)) + ack + done(0))


def prelogin_reply():
    # VERSION (6 bytes) and ENCRYPTION = 2 (not supported): the login that follows is in clear text.
    return bytes([0, 0, 11, 0, 6, 1, 0, 17, 0, 1, 0xFF]) + bytes([15, 0, 0, 0, 0, 0]) + b"\x02"


def parse_rpc(data):
    """Returns the statement and the named parameters of an RPC to sp_executesql."""
    pos = struct.unpack_from("<I", data)[0]  # ALL_HEADERS
    name_len = struct.unpack_from("<H", data, pos)[0]
    pos += 4 if name_len == 0xFFFF else 2 + 2 * name_len
    pos += 2  # option flags
    values = []
    while pos < len(data):
        n = data[pos]
        name = data[pos + 1:pos + 1 + 2 * n].decode("utf-16-le")
        pos += 1 + 2 * n + 1  # name, status flags
        kind = data[pos]
        if kind != 0xE7:
            raise ValueError("parameter type 0x%02X is not supported" % kind)
        size = struct.unpack_from("<H", data, pos + 8)[0]  # after the max length and collation
        pos += 10
        if size == 0xFFFF:
            values.append((name, None))
        else:
            values.append((name, data[pos:pos + size].decode("utf-16-le")))
            pos += size
    stmt = values[0][1]
    return stmt, {name.lstrip("@"): value for name, value in values[2:]}


def column(values):
    """TYPE_INFO for a column and the encoder of its values, from the values SQLite gave."""
    kinds = {type(v) for v in values if v is not None}
    if kinds == {int}:
        return b"\x26\x08", lambda v: b"\x00" if v is None else b"\x08" + struct.pack("<q", v)
    if kinds and kinds <= {int, float}:
        return b"\x6D\x08", lambda v: b"\x00" if v is None else b"\x08" + struct.pack("<d", v)

    def text(v):
        if v is None:
            return b"\xFF\xFF"
        raw = str(v).encode("utf-16-le")
        return struct.pack("<H", len(raw)) + raw
    return b"\xE7\x40\x1F" + COLLATION, text


def result(cursor):
    if cursor.description is None:
        return done(0x10, max(cursor.rowcount, 0))
    rows = cursor.fetchall()
    names = [d[0] for d in cursor.description]
    cols = [column([row[i] for row in rows]) for i in range(len(names))]
    out = [b"\x81", struct.pack("<H", len(names))]
    for name, (info, _) in zip(names, cols):
        out += [struct.pack("<IH", 0, 1), info, b_varchar(name)]
    for row in rows:
        out.append(b"\xD1")
        out += [encode(v) for (_, encode), v in zip(cols, row)]
    out.append(done(0x10, len(rows)))
    return b"".join(out)


class Handler(socketserver.BaseRequestHandler):
    def read_message(self):
        data = b""
        while True:
            header = self.recv(8)
            if header is None:
                return None, None
            kind, status, length = header[0], header[1], struct.unpack(">H", header[2:4])[0]
            data += self.recv(length - 8) or b""
            if status & 0x01:
                return kind, data

    def recv(self, n):
        buf = b""
        while len(buf) < n:
            chunk = self.request.recv(n - len(buf))
            if not chunk:
                return None
            buf += chunk
        return buf

    def send(self, payload, size=4096):
        for start in range(0, max(len(payload), 1), size - 8):
            part = payload[start:start + size - 8]
            last = start + size - 8 >= len(payload)
            self.request.sendall(struct.pack(">BBHHBB", REPLY, 1 if last else 0, len(part) + 8, 0, 1, 0) + part)

    def handle(self):
        db = sqlite3.connect(self.server.db, isolation_level=None)
        while True:
            kind, data = self.read_message()
            if kind is None:
                break
            if kind == PRELOGIN:
                self.send(prelogin_reply())
            elif kind == LOGIN7:
                self.send(login_reply())
            elif kind == RPC:
                try:
                    stmt, params = parse_rpc(data)
                    self.send(result(db.execute(stmt, params)))
                except (sqlite3.Error, ValueError) as ex:
                    self.send(error(str(ex)))
        db.close()


def main():
    parser = argparse.ArgumentParser(description=__doc__.splitlines()[0])
    parser.add_argument("--port", type=int, default=1433)
    parser.add_argument("--db", default="local.db")
    parser.add_argument("--schema", default=os.path.join(os.path.dirname(__file__), "..", "src", "PrimeLocal.sql"))
    args = parser.parse_args()
    if not os.path.exists(args.db):
        with open(args.schema) as f, sqlite3.connect(args.db) as db:
            db.executescript(f.read())
    socketserver.ThreadingTCPServer.allow_reuse_address = True
    server = socketserver.ThreadingTCPServer(("127.0.0.1", args.port), Handler)
    server.daemon_threads = True
    server.db = args.db
    print("SQL Server stand-in on 127.0.0.1:%d, database %s" % (args.port, args.db), flush=True)
    server.serve_forever()


if __name__ == "__main__":
    main()
