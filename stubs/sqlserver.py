#!/usr/bin/env python3
"""Stand-in for Microsoft SQL Server holding a Dynamics GP system, for the tests and the example.

A small TDS 7.4 server on 127.0.0.1 that runs each statement for real on SQLite: one SQLite file
per database in a temporary folder, DB..TABLE read as DB.TABLE, the login database as main. It
handles only what this project sends: PRELOGIN, LOGIN7, SQL batch, RPC sp_executesql with int and
nvarchar parameters, result sets of int, float, nvarchar and NULL, and errors as ERROR tokens.

Usage: python3 stubs/sqlserver.py PORT [SEED]   (SEED defaults to gp.sql beside this file)
"""
import os, re, socketserver, sqlite3, struct, sys, tempfile

FOLDER = tempfile.mkdtemp()
QUALIFIED = re.compile(r"\[?(\w+)\]?\.\.")
COLLATION = bytes([0x09, 0x04, 0xD0, 0x00, 0x34])
TYPES = {int: b"\x26\x08", float: b"\x6D\x08", str: b"\xE7\x40\x1F" + COLLATION}


def connect(database):
    db = sqlite3.connect(os.path.join(FOLDER, database.lower() + ".db"), isolation_level=None)
    db.execute("pragma automatic_index = off")  # its Bloom filter ignores COLLATE RTRIM in joins
    return db


def run(db, sql, params=()):
    """Attaches each database that the statement names as DB..TABLE, then runs it."""
    attached = {row[1].lower() for row in db.execute("pragma database_list")}
    for name in set(QUALIFIED.findall(sql)):
        if name.lower() not in attached:
            db.execute("attach ? as %s" % name, (os.path.join(FOLDER, name.lower() + ".db"),))
    return db.execute(QUALIFIED.sub(r"[\1].", sql), params)


def b_varchar(text):
    return bytes([len(text)]) + text.encode("utf-16-le")


def token(kind, body):
    return bytes([kind]) + struct.pack("<H", len(body)) + body


def done(kind, status, count):
    return struct.pack("<BHHQ", kind, status, 0xC1, count)


def value(kind, item):
    if item is None:
        return b"\xFF\xFF" if kind is str else b"\x00"
    if kind is int:
        return b"\x08" + struct.pack("<q", item)
    if kind is float:
        return b"\x08" + struct.pack("<d", item)
    text = str(item).encode("utf-16-le")
    return struct.pack("<H", len(text)) + text


def result_set(description, rows):
    """COLMETADATA and ROW tokens; a column takes the type of its first value that is not NULL."""
    kinds = [next((type(row[i]) for row in rows if row[i] is not None), str) for i in range(len(description))]
    out = b"\x81" + struct.pack("<H", len(kinds))
    for column, kind in zip(description, kinds):
        out += struct.pack("<IH", 0, 1) + TYPES[kind] + b_varchar(column[0])
    for row in rows:
        out += b"\xD1" + b"".join(value(kind, item) for kind, item in zip(kinds, row))
    return out


def rpc(data):
    """Reads sp_executesql's parameters: the statement, its declarations, then the values by name."""
    pos = struct.unpack_from("<I", data)[0] + 6  # past ALL_HEADERS, 0xFFFF, the procedure id and the option flags
    values = []
    while pos < len(data):
        length = data[pos]
        name = data[pos + 1:pos + 1 + 2 * length].decode("utf-16-le")
        pos += 2 + 2 * length  # the name and the status byte
        if data[pos] == 0x26:  # INTN
            length, pos = data[pos + 2], pos + 3
            item = int.from_bytes(data[pos:pos + length], "little", signed=True) if length else None
        elif data[pos] == 0xE7:  # NVARCHAR: max length, collation, then the value's length
            length, pos = struct.unpack_from("<H", data, pos + 8)[0], pos + 10
            item = None if length == 0xFFFF else data[pos:pos + length].decode("utf-16-le")
            length = 0 if length == 0xFFFF else length
        else:
            raise ValueError("parameter type 0x%02X is not supported" % data[pos])
        values.append((name.lstrip("@"), item))
        pos += length
    return values[0][1], dict(values[2:])


class Connection(socketserver.StreamRequestHandler):
    def receive(self):
        data = b""
        while True:
            head = self.rfile.read(8)
            if len(head) < 8:
                return None, None
            kind, status, length = struct.unpack(">BBH", head[:4])
            data += self.rfile.read(length - 8)
            if status & 1:
                return kind, data

    def send(self, payload):
        for number, start in enumerate(range(0, len(payload), 4088)):
            chunk = payload[start:start + 4088]
            last = start + 4088 >= len(payload)
            self.wfile.write(struct.pack(">BBHHBB", 4, last, len(chunk) + 8, 0, (number + 1) % 256, 0) + chunk)

    def execute(self, sql, params, is_rpc):
        try:
            cursor = run(self.db, sql, params)
            rows = cursor.fetchall()
            body, status, count = result_set(cursor.description, rows), 0x10, len(rows)
        except Exception as error:
            message = str(error)
            body = token(0xAA, struct.pack("<IBBH", 50000, 1, 16, len(message)) + message.encode("utf-16-le")
                         + b_varchar("sqlserver.py") + b_varchar("") + struct.pack("<I", 1))
            status, count = 0x02, 0
        if is_rpc:
            return body + done(0xFF, status, count) + b"\x79" + bytes(4) + done(0xFE, 0, 0)
        return body + done(0xFD, status, count)

    def handle(self):
        while True:
            kind, data = self.receive()
            if kind is None:
                return
            if kind == 0x12:  # PRELOGIN: VERSION, then ENCRYPTION 2 (not supported)
                self.send(bytes([0, 0, 11, 0, 6, 1, 0, 17, 0, 1, 0xFF, 15, 0, 7, 0xD0, 0, 0, 2]))
            elif kind == 0x10:  # LOGIN7: the database's offset and length stand at byte 68
                offset, length = struct.unpack_from("<HH", data, 68)
                database = data[offset:offset + 2 * length].decode("utf-16-le") or "master"
                self.db = connect(database)
                self.send(token(0xE3, b"\x07\x05" + COLLATION + b"\x00")
                          + token(0xE3, b"\x01" + b_varchar(database) + b_varchar("master"))
                          + token(0xAD, b"\x01\x74\x00\x00\x04" + b_varchar("sqlserver.py") + bytes([15, 0, 0, 0]))
                          + done(0xFD, 0, 0))
            elif kind == 0x01:  # SQL batch
                self.send(self.execute(data[struct.unpack_from("<I", data)[0]:].decode("utf-16-le"), (), False))
            elif kind == 0x03:  # RPC sp_executesql
                self.send(self.execute(*rpc(data), True))


if __name__ == "__main__":
    seed = sys.argv[2] if len(sys.argv) > 2 else os.path.join(os.path.dirname(os.path.abspath(__file__)), "gp.sql")
    db = connect("master")
    with open(seed) as statements:
        for statement in statements.read().split(";"):
            if statement.strip():
                run(db, statement)
    db.close()
    socketserver.ThreadingTCPServer.allow_reuse_address = True
    socketserver.ThreadingTCPServer.daemon_threads = True
    socketserver.ThreadingTCPServer(("127.0.0.1", int(sys.argv[1])), Connection).serve_forever()
