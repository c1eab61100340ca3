#!/usr/bin/env python3
"""Stands in for SQL Server here, where none can be had: a small TDS server on 127.0.0.1 that keeps
the Melnora database in SQLite. It speaks only what Mono's System.Data.SqlClient uses for Open,
ExecuteNonQuery and Close: PRELOGIN (no encryption), LOGIN7, and RPC sp_executesql with nvarchar
parameters, run on SQLite with the parameters bound. Every login is taken as it comes.
usage: sqlserver.py PORT SQLITE_FILE"""
import os, socketserver, sqlite3, struct, sys, threading

SCHEMA = os.path.join(os.path.dirname(os.path.abspath(__file__)), "..", "src", "Melnora.sql")
COLLATION = bytes([0x09, 0x04, 0xD0, 0x00, 0x34])  # Latin1 general, case-insensitive, LCID 0x0409
NVARCHAR, SP_EXECUTESQL = 0xE7, 10


def b_varchar(text):
    return bytes([len(text)]) + text.encode("utf-16-le")


def token(kind, body):
    return bytes([kind]) + struct.pack("<H", len(body)) + body


def done(kind, status, count=0):
    return bytes([kind]) + struct.pack("<HHQ", status, 0, count)


def error(message):
    text = message.encode("utf-16-le")
    body = struct.pack("<IBBH", 50000, 1, 16, len(message)) + text + b_varchar("sqlserver.py") + b_varchar("") + struct.pack("<I", 1)
    return token(0xAA, body)


def prelogin():
    version, encryption = bytes([16, 0, 0, 0, 0, 0]), bytes([2])  # 2: encryption not supported
    return bytes([0]) + struct.pack(">HH", 11, 6) + bytes([1]) + struct.pack(">HH", 17, 1) + b"\xff" + version + encryption


def login(data):
    offset, length = struct.unpack_from("<HH", data, 68)
    database = data[offset:offset + 2 * length].decode("utf-16-le") or "master"
    return (token(0xE3, bytes([1]) + b_varchar(database) + b_varchar("master"))
            + token(0xE3, bytes([7, len(COLLATION)]) + COLLATION + bytes([0]))
            + token(0xAD, bytes([1, 0x74, 0, 0, 4]) + b_varchar("Microsoft SQL Server") + bytes([16, 0, 0, 0]))
            + done(0xFD, 0))


def rpc_parameters(data):
    pos = struct.unpack_from("<I", data, 0)[0]  # past ALL_HEADERS
    name_length, proc = struct.unpack_from("<HH", data, pos)
    if name_length != 0xFFFF or proc != SP_EXECUTESQL:
        raise ValueError("only sp_executesql is understood")
    pos += 6  # name length, proc id, option flags
    parameters = []
    while pos < len(data):
        name_length = data[pos]
        name = data[pos + 1:pos + 1 + 2 * name_length].decode("utf-16-le")
        pos += 1 + 2 * name_length + 1  # name, status flags
        if data[pos] != NVARCHAR:
            raise ValueError("only nvarchar parameters are understood")
        size = struct.unpack_from("<H", data, pos + 8)[0]  # past type, max length, collation
        pos += 10
        value = None
        if size != 0xFFFF:
            value = data[pos:pos + size].decode("utf-16-le")
            pos += size
        parameters.append((name, value))
    return parameters


class Handler(socketserver.StreamRequestHandler):
    def read_message(self):
        message = b""
        while True:
            head = self.rfile.read(8)
            if len(head) < 8:
                return None, None
            length = struct.unpack(">H", head[2:4])[0]
            message += self.rfile.read(length - 8)
            if head[1] & 1:  # end of message
                return head[0], message

    def rpc(self, data):
        try:
            parameters = rpc_parameters(data)
            values = {name.lstrip("@"): value for name, value in parameters[2:]}
            with self.server.lock:
                count = self.server.db.execute(parameters[0][1], values).rowcount
                self.server.db.commit()
        except (ValueError, sqlite3.Error) as refused:
            return error(str(refused)) + done(0xFE, 2)
        if count > 0:
            print("tbllogs row:", " | ".join(str(value) for value in values.values()), flush=True)
        return done(0xFF, 0x11, max(count, 0)) + bytes([0x79]) + struct.pack("<i", 0) + done(0xFE, 0)

    def handle(self):
        while True:
            kind, data = self.read_message()
            if kind is None:
                return
            if kind == 0x12:
                reply = prelogin()
            elif kind == 0x10:
                reply = login(data)
            elif kind == 0x03:
                reply = self.rpc(data)
            else:
                reply = error("only PRELOGIN, LOGIN7 and RPC are understood") + done(0xFD, 2)
            self.wfile.write(struct.pack(">BBHHBB", 4, 1, 8 + len(reply), 0, 1, 0) + reply)


def main():
    port, path = int(sys.argv[1]), sys.argv[2]
    db = sqlite3.connect(path, check_same_thread=False)
    if not db.execute("select 1 from sqlite_master where name = 'tbllogs'").fetchone():
        with open(SCHEMA) as schema:
            db.executescript(schema.read())
    socketserver.ThreadingTCPServer.allow_reuse_address = True
    server = socketserver.ThreadingTCPServer(("127.0.0.1", port), Handler)
    server.daemon_threads, server.db, server.lock = True, db, threading.Lock()
    print("listening on 127.0.0.1:%d" % port, flush=True)
    server.serve_forever()


if __name__ == "__main__":
    main()
