#!/usr/bin/env python3
"""Stand-in for the Talvalix ERP database, used for local runs and tests: a MySQL-protocol proxy on loopback
in front of MariaDB. It relays every byte unchanged, except that it clears CLIENT_SSL/CLIENT_COMPRESS in the
server's first handshake (plain text on loopback) and rewrites the SQL text of the client's COM_QUERY and
COM_STMT_PREPARE packets, turning the four SQL Anywhere constructs the program uses into MariaDB SQL:
  1. SELECT NEW_RECORD.c FROM (INSERT ...) REFERENCING (FINAL AS NEW_RECORD)  ->  INSERT ... RETURNING c
  2. SELECT TOP n ...                       ->  SELECT ... LIMIT n (inside its parentheses, or at the end)
  3. a select-list alias, defined as "(SELECT ...) AS A" or "'...' AS A", used elsewhere in the
     same statement                         ->  the aliased expression in its place
  4. key join "JOIN p.Adresse" without ON   ->  "JOIN p.Adresse ON LOrt.LoAdrId = Adresse.AdrId"
Text inside '...' literals is never touched.

Usage: proxy.py LISTEN_PORT MARIADB_PORT   (both on 127.0.0.1; TALVALIX_PROXY_LOG=1 prints each rewrite)
Standard library only.
"""
import os
import re
import socket
import sys
import threading

HOST = "127.0.0.1"
LOG = os.environ.get("TALVALIX_PROXY_LOG") == "1"

# Key joins: table joined without ON -> join condition (foreign key). Extend as needed.
KEY_JOINS = {"Adresse": "LOrt.LoAdrId = Adresse.AdrId"}

FLAGS = re.I | re.S | re.A
LITERAL = re.compile(r"'(?:[^'\\]|''|\\.)*'", re.S)
PLACEHOLDER = re.compile(r"\x00(\d+)\x00")
RETURNING = re.compile(r"^\s*SELECT\s+NEW_RECORD\.(\w+)\s+FROM\s*\((.*)\)\s*"
                       r"REFERENCING\s*\(\s*FINAL\s+AS\s+NEW_RECORD\s*\)\s*;?\s*$", FLAGS)
TOP = re.compile(r"\bSELECT\s+TOP\s+(\d+)\s+", FLAGS)
ALIAS = re.compile(r"\bAS\s+(\w+)", FLAGS)


def matching(s, i, step):
    """Index of the parenthesis matching the one at s[i]; step +1 searches forward, -1 backward."""
    depth = 0
    while 0 <= i < len(s):
        depth += {"(": step, ")": -step}.get(s[i], 0)
        if depth == 0:
            return i
        i += step
    raise ValueError("unbalanced parentheses")


def rewrite_returning(s):
    return RETURNING.sub(lambda m: m.group(2).strip() + " RETURNING " + m.group(1), s)


def rewrite_top(s):
    while m := TOP.search(s):
        n, head = m.group(1), s[:m.start()].rstrip()
        s = s[:m.start()] + "SELECT " + s[m.end():]
        if head.endswith("("):
            close = matching(s, len(head) - 1, 1)
            s = s[:close] + " LIMIT " + n + s[close:]
        else:
            body = s.rstrip()
            end = ";" if body.endswith(";") else ""
            s = body[:len(body) - len(end)].rstrip() + " LIMIT " + n + end
    return s


def rewrite_aliases(s):
    definitions = {}
    for m in ALIAS.finditer(s):
        head = s[:m.start()].rstrip()
        if head.endswith(")"):
            expr = head[matching(head, len(head) - 1, -1):]
            if not re.match(r"\(\s*SELECT\b", expr, FLAGS):
                continue
        elif lit := re.search(r"\x00\d+\x00$", head):
            expr = lit.group(0)
        else:
            continue
        definitions.setdefault(m.group(1), expr)

    for name, expr in definitions.items():
        def inline(m):
            if re.search(r"\bAS\s*$", s[:m.start()], FLAGS):
                return m.group(0)  # the definition itself
            return expr
        s = re.sub(r"(?<![\w.])" + re.escape(name) + r"(?![\w.])", inline, s, flags=FLAGS)
    return s


def rewrite_key_joins(s):
    for table, condition in KEY_JOINS.items():
        s = re.sub(r"(\bJOIN\s+(?:\w+\.)?" + table + r")\b(?!\s*(?:ON|AS)\b)",
                   lambda m: m.group(1) + " ON " + condition, s, flags=FLAGS)
    return s


def rewrite(sql):
    literals = []

    def hide(m):
        literals.append(m.group(0))
        return "\x00%d\x00" % (len(literals) - 1)

    s = LITERAL.sub(hide, sql)
    s = rewrite_returning(s)
    s = rewrite_top(s)
    s = rewrite_aliases(s)
    s = rewrite_key_joins(s)
    return PLACEHOLDER.sub(lambda m: literals[int(m.group(1))], s)


def read_exact(sock, n):
    data = b""
    while len(data) < n:
        chunk = sock.recv(n - len(data))
        if not chunk:
            return None
        data += chunk
    return data


def read_packet(sock):
    header = read_exact(sock, 4)
    if header is None:
        return None, None
    body = read_exact(sock, int.from_bytes(header[:3], "little"))
    return (header, body) if body is not None else (None, None)


def client_to_server(client, server):
    while True:
        header, body = read_packet(client)
        if header is None:
            return
        # A command starts with sequence number 0; 0x03 = COM_QUERY, 0x16 = COM_STMT_PREPARE.
        if header[3] == 0 and body and body[0] in (0x03, 0x16) and len(body) < 0xFFFFFF:
            sql = body[1:].decode("latin-1")  # byte-exact round trip whatever the charset
            try:
                new = rewrite(sql)
            except ValueError:  # unbalanced parentheses: let MariaDB report the error
                new = sql
            if new != sql:
                if LOG:
                    print("rewrote: %s\n   into: %s" % (sql, new), file=sys.stderr, flush=True)
                body = body[:1] + new.encode("latin-1")
                header = len(body).to_bytes(3, "little") + b"\x00"
        server.sendall(header + body)


def server_to_client(server, client):
    header, body = read_packet(server)
    if header is None:
        return
    if body and body[0] == 10:  # protocol 10 handshake: clear CLIENT_SSL (0x800) and CLIENT_COMPRESS (0x20)
        at = body.index(b"\x00", 1) + 1 + 4 + 8 + 1
        caps = int.from_bytes(body[at:at + 2], "little") & ~0x0820
        body = body[:at] + caps.to_bytes(2, "little") + body[at + 2:]
    client.sendall(header + body)
    while chunk := server.recv(65536):
        client.sendall(chunk)


def pipe(direction, a, b):
    try:
        direction(a, b)
    except (OSError, ValueError) as e:
        print("connection error: %s" % e, file=sys.stderr, flush=True)
    finally:
        for sock in (a, b):
            try:
                sock.shutdown(socket.SHUT_RDWR)
            except OSError:
                pass


def serve(client, db_port):
    try:
        server = socket.create_connection((HOST, db_port))
    except OSError as e:
        print("cannot reach MariaDB on port %d: %s" % (db_port, e), file=sys.stderr, flush=True)
        client.close()
        return
    for sock in (client, server):
        sock.setsockopt(socket.IPPROTO_TCP, socket.TCP_NODELAY, 1)
    back = threading.Thread(target=pipe, args=(server_to_client, server, client), daemon=True)
    back.start()
    pipe(client_to_server, client, server)
    back.join()
    client.close()
    server.close()


def main():
    listen_port, db_port = int(sys.argv[1]), int(sys.argv[2])
    listener = socket.socket(socket.AF_INET, socket.SOCK_STREAM)
    listener.setsockopt(socket.SOL_SOCKET, socket.SO_REUSEADDR, 1)
    listener.bind((HOST, listen_port))
    listener.listen(64)
    print("talvalix proxy: %s:%d -> %s:%d" % (HOST, listen_port, HOST, db_port), file=sys.stderr, flush=True)
    while True:
        client, _ = listener.accept()
        threading.Thread(target=serve, args=(client, db_port), daemon=True).start()


if __name__ == "__main__":
    main()
