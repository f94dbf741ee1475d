#!/usr/bin/env python3
# Stand-in for Microsoft SQL Server, for the WordFrame installer and preset library (System.Data.SqlClient).
# A TDS 7.4 server on 127.0.0.1 (no TLS); each database is one SQLite file, and master.mdf in the data folder
# keeps the databases (sysdatabases), the logins (syslogins) and the sp_configure options (sysconfigures).
# It answers, for real, the statements that code sends and returns a SQL error for any other. The sample
# WordFrame databases are made from sample-core.sql when missing.
# Start: python3 sqlserver.py [--port 14330] [--sa-password WordFrame#1] [--data $WF_SCRATCH/sql, default /tmp/wf-scratch/sql]
import argparse, datetime, os, re, shutil, socketserver, sqlite3, struct, threading, uuid, zlib

LOCK = threading.RLock()
COLL = b'\x09\x04\xd0\x00\x34'  # Latin1_General_CI_AS
EPOCH = datetime.datetime(1900, 1, 1)
O = None  # start options
SYSTAB = '''CREATE TABLE __files(LogicalName nvarchar(128), PhysicalName nvarchar(260), Type nvarchar(1), FileId bigint);
CREATE TABLE __users(name nvarchar(128) COLLATE NOCASE, login nvarchar(128) COLLATE NOCASE, role nvarchar(128));
CREATE TABLE __procs(name nvarchar(128) PRIMARY KEY COLLATE NOCASE, sql "nvarchar(max)");
'''
MASTER = '''CREATE TABLE sysdatabases(dbid INTEGER PRIMARY KEY, name nvarchar(128) UNIQUE COLLATE NOCASE,
 filename nvarchar(260), logfile nvarchar(260), dlname nvarchar(128), llname nvarchar(128), recovery nvarchar(60) DEFAULT 'FULL');
CREATE TABLE syslogins(name nvarchar(128) PRIMARY KEY COLLATE NOCASE, password nvarchar(128), dbname nvarchar(128),
 sysadmin bit);
CREATE TABLE sysconfigures(name nvarchar(35) PRIMARY KEY COLLATE NOCASE, value int, value_in_use int, advanced bit);
INSERT INTO sysconfigures VALUES ('show advanced options', 0, 0, 0), ('xp_cmdshell', 0, 0, 1),
 ('Ole Automation Procedures', 0, 0, 1);
CREATE VIEW sys_databases AS SELECT name, dbid AS database_id, recovery AS recovery_model_desc FROM sysdatabases;
CREATE VIEW sys_master_files AS SELECT dbid AS database_id, 1 AS file_id, 0 AS type, dlname AS name,
 filename AS physical_name FROM sysdatabases UNION ALL SELECT dbid, 2, 1, llname, logfile FROM sysdatabases;
INSERT INTO __files VALUES ('master', '', 'D', 1), ('mastlog', '', 'L', 2);
'''
NAME = r"\[(?:[^\]]|\]\])*\]|\w+"
STR = r"N?'(?:[^']|'')*'"
ARGS = {'sp_addlogin': 'loginame passwd defdb', 'sp_addsrvrolemember': 'loginame rolename', 'xp_fileexist': 'filename',
        'sp_adduser': 'loginame name_in_db grpname', 'sp_change_users_login': 'action usernamepattern loginname',
        'sp_configure': 'configname configvalue', 'xp_cmdshell': 'command'}
TYPES = {'uniqueidentifier': 'guid', 'bit': 'bit', 'tinyint': 1, 'smallint': 2, 'int': 4, 'integer': 4, 'bigint': 8,
         'datetime': 'dt', 'float': 'fl', 'real': 'fl', 'varbinary': 'bin', 'binary': 'bin', 'image': 'bin'}


class Err(Exception):
    """A SQL Server error: (number, message[, class]) for each message, the last one is @@ERROR."""
    def __init__(self, *m):
        super().__init__(m)
        self.m = m


def P(path):
    return path.replace('\\', '/')


def Q(sql, a=()):
    """Runs one statement on master and returns its rows."""
    c = sqlite3.connect(os.path.join(O.data, 'master.mdf'), timeout=30)
    try:
        r = c.execute(sql, a).fetchall()
        c.commit()
        return r
    finally:
        c.close()


def dbrow(name):
    r = Q('SELECT name, filename, dbid FROM sysdatabases WHERE name = ?', (name,))
    if not r:
        raise Err((911, "Database '%s' does not exist. Make sure that the name is entered correctly." % name))
    return r[0]


def register(name, f, log):
    """Records in master the database kept in the SQLite file f, with its logical names read from the file."""
    c = sqlite3.connect(f)
    c.execute("UPDATE __files SET PhysicalName = CASE Type WHEN 'D' THEN ? ELSE ? END", (f, log))
    dl, ll = [c.execute('SELECT LogicalName FROM __files WHERE Type = ?', (t,)).fetchone()[0] for t in 'DL']
    c.commit()
    c.close()
    Q('INSERT INTO sysdatabases(name, filename, logfile, dlname, llname) VALUES (?, ?, ?, ?, ?)', (name, f, log, dl, ll))


def create(name, script):
    f = os.path.join(O.data, name + '.mdf')
    c = sqlite3.connect(f)
    c.executescript(SYSTAB + (script if name == 'master' else "INSERT INTO __files VALUES ('%s', '', 'D', 1), "
                              "('%s_log', '', 'L', 2);\n%s" % (name, name, script)))
    c.close()
    register(name, f, f[:-4] + '_log.ldf')


def bv(s):
    return bytes([len(s)]) + s.encode('utf-16le')


def us(s):
    return struct.pack('<H', len(s)) + s.encode('utf-16le')


def msg(tok, n, text, cls):
    b = struct.pack('<iBB', n, 1, cls) + us(text) + bv('localhost') + bv('') + struct.pack('<i', 1)
    return bytes([tok]) + struct.pack('<H', len(b)) + b


def info(n, text):
    return msg(0xAB, n, text, 0)


def errs(e):
    return b''.join(msg(0xAA, m[0], m[1], m[2] if len(m) > 2 else 16) for m in e.m)


def done(st, n, tok):
    return struct.pack('<BHHQ', tok, st | (0x10 if n is not None else 0), 0, n or 0)


def env(t, new, old=''):
    b = bytes([t, len(new)]) + new + b'\0' if t == 7 else bytes([t]) + bv(new) + bv(old)
    return b'\xe3' + struct.pack('<H', len(b)) + b


def tkey(decl):
    """(kind, is max) for a declared SQL type; kind None when nothing is declared."""
    m = re.match(r'\s*(\w+)\s*(\(\s*max)?', decl or '', re.I)
    return (TYPES.get(m.group(1).lower(), 'str') if m else None), bool(m and m.group(2))


def enc(k, v):
    if k == 'str':
        return (v.decode('utf-8', 'replace') if isinstance(v, bytes) else str(v)).encode('utf-16le')
    return v if isinstance(v, bytes) else str(v).encode()


def tinfo(k, mx):
    if k in ('str', 'bin'):
        return (b'\xe7' if k == 'str' else b'\xa5') + struct.pack('<H', 0xFFFF if mx else 8000) + (COLL if k == 'str' else b'')
    return {'guid': b'\x24\x10', 'bit': b'\x68\x01', 'dt': b'\x6f\x08', 'fl': b'\x6d\x08'}.get(k) or b'\x26' + bytes([k])


def value(k, mx, v):
    if k in ('str', 'bin'):
        if v is None:
            return b'\xff' * (8 if mx else 2)
        d = enc(k, v)
        if not mx:
            return struct.pack('<H', len(d)) + d
        return struct.pack('<Q', len(d)) + (struct.pack('<I', len(d)) + d if d else b'') + b'\0\0\0\0'
    if v is None:
        return b'\0'
    if k == 'guid':
        return b'\x10' + uuid.UUID(str(v)).bytes_le
    if k == 'bit':
        return b'\x01' + bytes([1 if int(v) else 0])
    if k == 'fl':
        return b'\x08' + struct.pack('<d', float(v))
    if k == 'dt':
        t = datetime.datetime.fromisoformat(str(v)) - EPOCH
        return b'\x08' + struct.pack('<iI', t.days, round((t.seconds + t.microseconds / 1e6) * 300))
    return bytes([k]) + int(v).to_bytes(k, 'little', signed=k != 1)


def lit(t, prm={}):
    """The value of a T-SQL literal, [name], bare word or @parameter."""
    if t[0] == '@':
        if t[1:] not in prm:
            raise Err((137, 'Must declare the scalar variable "%s".' % t))
        return prm[t[1:]]
    if t[-1] == "'":
        return t[t.index("'") + 1:-1].replace("''", "'")
    if t[0] == '[':
        return t[1:-1].replace(']]', ']')
    return None if t.upper() == 'NULL' else int(t) if re.match(r'[-+]?\d+$', t) else t


def sqlerr(e):
    t = str(e)
    for rx, n, f in ((r'no such table: (?:\w+\.)?(\S+)', 208, "Invalid object name '%s'."),
                     (r'no such column: (?:\w+\.)?(\S+)', 207, "Invalid column name '%s'."),
                     (r'near "(.*?)": syntax error', 102, "Incorrect syntax near '%s'."),
                     (r'.*binding parameter :?(\w+)', 137, 'Must declare the scalar variable "@%s".'),
                     (r'UNIQUE constraint failed: (\w+)', 2627,
                      "Violation of PRIMARY KEY constraint. Cannot insert duplicate key in object '%s'.")):
        m = re.match(rx, t)
        if m:
            return Err((n, f % m.group(1)))
    return Err((50000, t))


class Session(socketserver.BaseRequestHandler):
    """One client connection: TDS packets in and out, and the statements of its requests."""

    def rd(self, n):
        b = b''
        while len(b) < n:
            x = self.request.recv(n - len(b))
            if not x:
                raise EOFError
            b += x
        return b

    def recv(self):
        data, st = b'', 0
        while True:
            h = self.rd(8)
            st |= h[1]
            data += self.rd(struct.unpack('>H', h[2:4])[0] - 8)
            if h[1] & 1:
                return h[0], st, data

    def send(self, data):
        n = self.ps - 8
        c = [data[i:i + n] for i in range(0, len(data), n)] or [b'']
        self.request.sendall(b''.join(struct.pack('>BBHHBB', 4, int(k == len(c) - 1), len(x) + 8, 0, (k + 1) % 256, 0)
                                      + x for k, x in enumerate(c)))

    def handle(self):
        self.ps, self.db, self.user, self.dk = 4096, None, None, 0xFD
        try:
            while True:
                t, st, d = self.recv()
                if t == 0x12:
                    opts = [(0, b'\x0f\x00\x07\xd0\x00\x00'), (1, b'\x02'), (2, b'\x00'), (3, b''), (4, b'\x00')]
                    h, b = b'', b''
                    for k, v in opts:
                        h += struct.pack('>BHH', k, 5 * len(opts) + 1 + len(b), len(v))
                        b += v
                    self.send(h + b'\xff' + b)
                elif t == 0x10:
                    with LOCK:
                        out, ps = self.login(d)
                    self.send(out)
                    self.ps = ps
                elif t == 6:
                    self.send(done(0x20, None, 0xFD))
                elif self.user is None or t not in (1, 3):
                    return
                else:
                    pre = b''
                    if st & 0x18:
                        pre = b'\xe3\x03\x00\x12\x00\x00' + (env(1, self.db0, self.db) if self.db != self.db0 else b'')
                        self.db = self.db0
                    with LOCK:
                        self.send(pre + (self.batch(d) if t == 1 else self.rpc(d)))
        except (EOFError, ConnectionError):
            pass

    def login(self, d):
        ps = struct.unpack_from('<I', d, 8)[0] or 4096
        f = lambda o: d[struct.unpack_from('<H', d, o)[0]:][:2 * struct.unpack_from('<H', d, o + 2)[0]]
        user, db = f(40).decode('utf-16le'), f(68).decode('utf-16le')
        pw = bytes((((b ^ 0xA5) & 15) << 4) | ((b ^ 0xA5) >> 4) for b in f(44)).decode('utf-16le')
        r = Q('SELECT password, dbname FROM syslogins WHERE name = ?', (user,))
        e = [(18456, "Login failed for user '%s'." % user, 14)]
        if r and r[0][0] == pw:
            self.user = user
            try:
                out = self.use(db or r[0][1])[0]
                self.db0 = self.db
                ack = b'\x01\x74\x00\x00\x04' + bv('Microsoft SQL Server') + b'\x0f\x00\x07\xd0'
                return out + env(7, COLL) + b'\xad' + struct.pack('<H', len(ack)) + ack + \
                    env(4, str(ps), '4096') + done(0, None, 0xFD), ps
            except Err:
                e.insert(0, (4060, 'Cannot open database "%s" requested by the login. The login failed.'
                             % (db or r[0][1]), 11))
            self.user = None
        return errs(Err(*e)) + done(2, None, 0xFD), self.ps

    def batch(self, d):
        self.dk = 0xFD
        try:
            toks, n = self.run(d[struct.unpack_from('<I', d)[0]:].decode('utf-16le'), {})
            return toks + done(0, n, 0xFD)
        except Exception as e:
            return errs(e if isinstance(e, Err) else Err((50000, str(e)))) + done(2, None, 0xFD)

    def rpc(self, d):
        i = struct.unpack_from('<I', d)[0]
        n = struct.unpack_from('<H', d, i)[0]
        if n == 0xFFFF:
            name, i = {10: 'sp_executesql'}.get(struct.unpack_from('<H', d, i + 2)[0], '#'), i + 6
        else:
            name, i = d[i + 2:i + 2 + 2 * n].decode('utf-16le'), i + 4 + 2 * n
        ps = []
        self.dk = 0xFF
        try:
            while i < len(d) and d[i] not in (0x80, 0xFE, 0xFF):
                pn = d[i + 1:i + 1 + 2 * d[i]].decode('utf-16le')
                v, i = self.param(d, i + 2 + 2 * d[i])
                ps.append((pn.lstrip('@'), v))
            if name.lower() == 'sp_executesql':
                toks, n = self.run(ps[0][1], dict(ps[2:]))
            else:
                toks, n = self.call(name, dict(ps))
            return toks + (done(0, n, 0xFF) if n is not None else b'') + b'\x79\0\0\0\0' + done(0, None, 0xFE)
        except Exception as e:
            return errs(e if isinstance(e, Err) else Err((50000, str(e)))) + done(2, None, 0xFE)

    @staticmethod
    def param(d, i):
        """Decodes one RPC parameter value (TYPE_INFO and data) at i; returns it and the next offset."""
        t = d[i]
        if t in (0x26, 0x24, 0x68, 0x6F, 0x6D):
            l = d[i + 2]
            b, i = d[i + 3:i + 3 + l], i + 3 + l
            if not l:
                return None, i
            if t == 0x26:
                return int.from_bytes(b, 'little', signed=l > 1), i
            if t == 0x24:
                return str(uuid.UUID(bytes_le=b)).upper(), i
            if t == 0x68:
                return b[0], i
            if t == 0x6D:
                return struct.unpack('<d' if l == 8 else '<f', b)[0], i
            days, ticks = struct.unpack('<iI', b)
            return str(EPOCH + datetime.timedelta(days=days, milliseconds=ticks * 10 / 3)), i
        if t not in (0xE7, 0xEF, 0xA7, 0xAF, 0xA5, 0xAD):
            raise Err((8016, 'The incoming tabular data stream (TDS) remote procedure call (RPC) protocol stream is '
                             'incorrect. Data type 0x%02X is unknown.' % t))
        mx = struct.unpack_from('<H', d, i + 1)[0]
        i += 3 if t in (0xA5, 0xAD) else 8
        if mx == 0xFFFF:
            if struct.unpack_from('<Q', d, i)[0] == 2 ** 64 - 1:
                return None, i + 8
            b, i = b'', i + 8
            while True:
                cl, i = struct.unpack_from('<I', d, i)[0], i + 4
                if not cl:
                    break
                b, i = b + d[i:i + cl], i + cl
        else:
            l = struct.unpack_from('<H', d, i)[0]
            if l == 0xFFFF:
                return None, i + 2
            b, i = d[i + 2:i + 2 + l], i + 2 + l
        return (b.decode('utf-16le') if t in (0xE7, 0xEF) else b.decode('cp1252') if t in (0xA7, 0xAF) else b), i

    def rs(self, cols, rows):
        """COLMETADATA and ROW tokens for cols [(name, kind, is max)], then the statement's DONE."""
        b = b'\x81' + struct.pack('<H', len(cols))
        for n, k, mx in cols:
            b += struct.pack('<IH', 0, 1) + tinfo(k, mx) + bv(n if re.match(r'[\w ]*$', n) else '')
        for r in rows:
            b += b'\xd1' + b''.join(value(k, mx, v) for (n, k, mx), v in zip(cols, r))
        return b + done(0x01, len(rows), self.dk)

    def connect(self, name):
        return sqlite3.connect(dbrow(name)[1], timeout=30)

    def use(self, name):
        n = dbrow(name)[0]
        old, self.db = self.db, n
        return env(1, n, old or ''), None

    def query(self, c, s, prm):
        """Runs SQLite SQL s on c: (columns, rows) for a query, else (None, rows affected)."""
        try:
            cur = c.execute(s, prm)
            if not cur.description:
                c.commit()
                return None, cur.rowcount
            rows, decl = cur.fetchall(), {}
            for t in re.findall(r'\b(?:FROM|JOIN)\s+\[?(\w+)', s, re.I):
                for r in c.execute('PRAGMA table_info(%s)' % t):
                    decl.setdefault(r[1].lower(), r[2])
        except sqlite3.Error as e:
            raise sqlerr(e)
        cols = []
        for i, d in enumerate(cur.description):
            k, mx = tkey(decl.get(d[0].lower()))
            vals = [r[i] for r in rows if r[i] is not None]
            if k is None:
                v = vals[0] if vals else ''
                k = 'bin' if isinstance(v, bytes) else 'fl' if isinstance(v, float) else 'str' if not isinstance(v, int) \
                    else 8 if any(not -2 ** 31 <= x < 2 ** 31 for x in vals) else 4
            cols.append((d[0], k, mx or k in ('str', 'bin') and any(len(enc(k, v)) > 8000 for v in vals)))
        return cols, rows

    def sql(self, s, prm):
        """SELECT/INSERT/UPDATE/DELETE: runs in SQLite, master..x and sys.x on master's tables and views."""
        db = self.db
        if re.search(r'\bmaster\.\w*\.|\bsys\.', s, re.I):
            db = 'master'
            s = re.sub(r'\bsys\.(\w+)', r'sys_\1', re.sub(r'\bmaster\.\w*\.(\w+)', r'\1', s, flags=re.I), flags=re.I)
        s = re.sub(r'\bDB_NAME\s*\(\s*\)', "'%s'" % self.db.replace("'", "''"), s, flags=re.I)
        s = re.sub(r'\bDB_ID\s*\(', '(SELECT dbid FROM sysdatabases WHERE name = ', s, flags=re.I)
        s = re.sub(r'\bLen\s*\(', 'length(', re.sub(r"(?<![\w'])N'", "'", s), flags=re.I)
        c = self.connect(db)
        try:
            return self.query(c, s, prm)
        finally:
            c.close()

    def plain(self, m, prm):
        cols, rows = self.sql(m.group(0), prm)
        return (b'', rows) if cols is None else (self.rs(cols, rows), None)

    def run(self, sql, prm):
        """Answers one request's SQL text: (tokens, rows affected or None); a SQL error raises Err."""
        s = re.sub(r"--[^'\n]*$", '', sql, flags=re.M).strip().rstrip(';').strip()
        for rx, fn in RULES:
            m = re.match(rx + r'\s*$', s, re.I | re.S)
            if m:
                return fn(self, m, prm)
        raise Err((102, "Incorrect syntax near '%s'." % re.match(r"\S*", s).group(0)))

    def execp(self, m, prm):
        a, names = {}, ARGS.get(m.group(1).split('.')[-1].strip('[]').lower(), '').split()
        for k, (n, v) in enumerate(re.findall(r"(?:@(\w+)\s*=\s*)?(%s|@\w+|[-+\w.]+)\s*(?:,|$)" % STR, m.group(2))):
            a[n or (names[k] if k < len(names) else str(k))] = lit(v, prm)
        return self.call(m.group(1), a)

    def call(self, name, a):
        """Runs a stored procedure: the system ones below, or one kept in the current database's __procs."""
        p = name.split('.')[-1].strip('[]').lower()
        a = {k.lower(): v for k, v in a.items()}
        if p in ARGS:
            return getattr(self, 'p_' + p)(a)
        c = self.connect(self.db)
        try:
            r = c.execute('SELECT sql FROM __procs WHERE name = ?', (p,)).fetchone()
            if not r:
                raise Err((2812, "Could not find stored procedure '%s'." % name))
            for n in re.findall(r':(\w+)', r[0]):
                if n not in a:
                    raise Err((201, "Procedure or function '%s' expects parameter '@%s', which was not supplied." % (p, n)))
            cols, rows = self.query(c, r[0], a)
        finally:
            c.close()
        return (b'', rows) if cols is None else (self.rs(cols, rows), None)

    def p_sp_configure(self, a):
        n = a.get('configname')
        r = Q('SELECT name, value, advanced FROM sysconfigures WHERE name = ?', (n,))
        if not r or r[0][2] and not Q("SELECT value_in_use FROM sysconfigures WHERE name = 'show advanced options'")[0][0]:
            raise Err((15123, "The configuration option '%s' does not exist, or it may be an advanced option." % n))
        Q('UPDATE sysconfigures SET value = ? WHERE name = ?', (int(a.get('configvalue')), n))
        return info(15457, "Configuration option '%s' changed from %d to %d. Run the RECONFIGURE statement to install."
                    % (r[0][0], r[0][1], int(a.get('configvalue')))), None

    def p_xp_cmdshell(self, a):
        if not Q("SELECT value_in_use FROM sysconfigures WHERE name = 'xp_cmdshell'")[0][0]:
            raise Err((15281, "SQL Server blocked access to procedure 'sys.xp_cmdshell' of component 'xp_cmdshell' because "
                              "this component is turned off as part of the security configuration for this server."))
        cmd = a.get('command') or ''
        m = re.match(r'\s*(md|mkdir|rd|rmdir)\s+((?:/[sq]\s+)*)"?([^"]*?)"?\s*$', cmd, re.I)
        if not m:
            out = ["'%s' is not recognized as an internal or external command," % (cmd.split() or [''])[0],
                   'operable program or batch file.']
        else:
            d, out = P(m.group(3)), []
            try:
                if m.group(1).lower() in ('md', 'mkdir'):
                    if os.path.exists(d):
                        out = ['A subdirectory or file %s already exists.' % m.group(3)]
                    else:
                        os.makedirs(d)
                elif not os.path.isdir(d):
                    out = ['The system cannot find the file specified.']
                elif '/s' in m.group(2).lower():
                    shutil.rmtree(d)
                elif os.listdir(d):
                    out = ['The directory is not empty.']
                else:
                    os.rmdir(d)
            except OSError as e:
                out = [e.strerror]
        return self.rs([('output', 'str', False)], [(l,) for l in out] + [(None,)]), None

    def p_xp_fileexist(self, a):
        f = P(a.get('filename') or '')
        return self.rs([(n, 1, False) for n in ('File Exists', 'File is a Directory', 'Parent Directory Exists')],
                       [(int(os.path.isfile(f)), int(os.path.isdir(f)),
                         int(os.path.isdir(os.path.dirname(f.rstrip('/')) or '/')))]), None

    def p_sp_addlogin(self, a):
        n = a.get('loginame')
        if Q('SELECT 1 FROM syslogins WHERE name = ?', (n,)):
            raise Err((15025, "The server principal '%s' already exists." % n))
        Q('INSERT INTO syslogins VALUES (?, ?, ?, 0)', (n, a.get('passwd') or '', dbrow(a.get('defdb') or 'master')[0]))
        return b'', None

    def p_sp_addsrvrolemember(self, a):
        n = a.get('loginame')
        if not Q('SELECT 1 FROM syslogins WHERE name = ?', (n,)):
            raise Err((15007, "'%s' is not a valid login or you do not have permission." % n))
        Q('UPDATE syslogins SET sysadmin = 1 WHERE name = ?', (n,))
        return b'', None

    def p_sp_adduser(self, a):
        l = a.get('loginame')
        u = a.get('name_in_db') or l
        if not Q('SELECT 1 FROM syslogins WHERE name = ?', (l,)):
            raise Err((15007, "'%s' is not a valid login or you do not have permission." % l))
        c = self.connect(self.db)
        try:
            if c.execute('SELECT 1 FROM __users WHERE login = ?', (l,)).fetchone():
                raise Err((15063, 'The login already has an account under a different user name.'))
            if c.execute('SELECT 1 FROM __users WHERE name = ?', (u,)).fetchone():
                raise Err((15023, "User, group, or role '%s' already exists in the current database." % u))
            c.execute('INSERT INTO __users VALUES (?, ?, ?)', (u, l, a.get('grpname')))
            c.commit()
        finally:
            c.close()
        return b'', None

    def p_sp_change_users_login(self, a):
        u, l = a.get('usernamepattern'), a.get('loginname')
        c = self.connect(self.db)
        try:
            for what, v, ok in (('User', u, c.execute('SELECT 1 FROM __users WHERE name = ?', (u,)).fetchone()),
                                ('Login', l, Q('SELECT 1 FROM syslogins WHERE name = ?', (l,)))):
                if not ok:
                    raise Err((15291, "Terminating this procedure. The %s name '%s' is absent or invalid." % (what, v)))
            c.execute('UPDATE __users SET login = ? WHERE name = ?', (l, u))
            c.commit()
        finally:
            c.close()
        return b'', None

    def reconfigure(self, m, prm):
        Q('UPDATE sysconfigures SET value_in_use = value')
        return b'', None

    def recovery(self, m, prm):
        n = dbrow(lit(m.group(1)))[0]
        Q('UPDATE sysdatabases SET recovery = ? WHERE name = ?', (m.group(2).upper(), n))
        return b'', None

    def shrink(self, m, prm):
        """The log shrink batch: DECLARE @v; SELECT @v = <expr> FROM ...; DBCC SHRINKFILE (@v, TRUNCATEONLY)."""
        rows = self.sql('SELECT ' + m.group(2), prm)[1]
        n = rows[0][0] if rows else None
        f = Q('SELECT database_id, file_id, physical_name FROM sys_master_files WHERE database_id = ? AND name = ?',
              (dbrow(self.db)[2], n))
        if not f:
            raise Err((8985, "Could not locate file '%s' for database '%s' in sys.database_files. The file either does not "
                             "exist, or was dropped." % (n, self.db)))
        pg = os.path.getsize(f[0][2]) // 8192 if os.path.exists(f[0][2]) else 0
        return self.rs([(k, 4, 0) for k in ('DbId', 'FileId', 'CurrentSize', 'MinimumSize', 'UsedPages', 'EstimatedPages')],
                       [(f[0][0], f[0][1], pg, 0, pg, pg)]), None

    def checkdb(self, m, prm):
        c = self.connect(lit(m.group(1)))
        bad = [r[0] for r in c.execute('PRAGMA integrity_check')]
        c.close()
        if bad == ['ok']:
            return b'', None
        return self.rs([('Error', 4, 0), ('Level', 4, 0), ('State', 4, 0), ('MessageText', 'str', 0), ('Status', 4, 0)],
                       [(8939, 16, 98, t, 0) for t in bad]), None

    def regread(self, m, prm):
        reg = {('hkey_local_machine', 'software\\microsoft\\mssqlserver\\mssqlserver', 'backupdirectory'):
               os.path.join(O.data, 'Backup')}
        return self.rs([('', 'str', False)], [(reg.get(tuple(lit(x).lower() for x in m.group(2, 3, 4))),)]), None

    def rename(self, m, prm):
        """The restore's rename script: renames the database when it exists."""
        toks = self.use(lit(m.group(1)))[0]
        old, new = lit(m.group(3)), lit(m.group(4))
        if Q('SELECT 1 FROM sysdatabases WHERE name = ?', (lit(m.group(2)),)):
            if Q('SELECT 1 FROM sysdatabases WHERE name = ?', (new,)):
                raise Err((1801, "Database '%s' already exists. Choose a different database name." % new))
            Q('UPDATE sysdatabases SET name = ? WHERE name = ?', (new, dbrow(old)[0]))
            toks += info(5022, "The database name '%s' has been set." % new)
        return toks, None

    @staticmethod
    def dsum(c):
        return zlib.crc32('\n'.join(l for l in c.iterdump() if '__backup' not in l).encode())

    def backup(self, m, prm):
        n, f, w = lit(m.group(1)), P(lit(m.group(2), prm)), (m.group(3) or '').upper()
        end = (3013, 'BACKUP DATABASE is terminating abnormally.')
        try:
            row = dbrow(n)
        except Err as e:
            raise Err(*e.m, end)
        if not os.path.isdir(os.path.dirname(f) or '.'):
            raise Err((3201, "Cannot open backup device '%s'. Operating system error 3(The system cannot find the path "
                             "specified.)." % f), end)
        if os.path.exists(f):
            os.remove(f)
        src, dst = sqlite3.connect(row[1]), sqlite3.connect(f)
        src.backup(dst)
        src.close()
        ck = self.dsum(dst) if re.search(r'\bCHECKSUM\b', w) else None
        bn = re.search(r'\bNAME\s*=\s*(%s)' % STR, m.group(3) or '', re.I)
        dst.execute('CREATE TABLE __backup(BackupName nvarchar(128), DatabaseName nvarchar(128), BackupStartDate datetime, '
                    'HasBackupChecksums bit, checksum bigint)')
        dst.execute('INSERT INTO __backup VALUES (?, ?, ?, ?, ?)', (bn and lit(bn.group(1)), row[0],
                    datetime.datetime.now().isoformat(' ', 'milliseconds'), ck is not None, ck))
        dst.commit()
        dst.close()
        return info(3014, 'BACKUP DATABASE successfully processed %d pages.' % (os.path.getsize(f) // 8192)), None

    @staticmethod
    def bak(f, what):
        """Opens a backup file: (connection, its __backup row)."""
        end = (3013, '%s is terminating abnormally.' % what)
        if not os.path.isfile(f):
            raise Err((3201, "Cannot open backup device '%s'. Operating system error 2(The system cannot find the file "
                             "specified.)." % f), end)
        c = sqlite3.connect(f)
        try:
            r = c.execute('SELECT BackupName, DatabaseName, BackupStartDate, HasBackupChecksums, checksum '
                          'FROM __backup').fetchone()
        except sqlite3.DatabaseError:
            r = None
        if not r:
            c.close()
            raise Err((3241, "The media family on device '%s' is incorrectly formed. SQL Server cannot process this media "
                             "family." % f), end)
        return c, r

    def restoreonly(self, m, prm):
        kind, f = m.group(1).upper(), P(lit(m.group(2), prm))
        c, r = self.bak(f, 'RESTORE ' + kind)
        try:
            if kind == 'HEADERONLY':
                return self.rs([('BackupName', 'str', 0), ('BackupType', 2, 0), ('Position', 2, 0), ('DatabaseName', 'str', 0),
                                ('BackupSize', 8, 0), ('BackupStartDate', 'dt', 0), ('HasBackupChecksums', 'bit', 0)],
                               [(r[0], 1, 1, r[1], os.path.getsize(f), r[2], r[3])]), None
            if kind == 'FILELISTONLY':
                rows = c.execute('SELECT LogicalName, PhysicalName, Type, FileId FROM __files ORDER BY FileId').fetchall()
                return self.rs([('LogicalName', 'str', 0), ('PhysicalName', 'str', 0), ('Type', 'str', 0),
                                ('FileGroupName', 'str', 0), ('Size', 8, 0), ('FileId', 8, 0)],
                               [(l, p, t, 'PRIMARY' if t == 'D' else None, os.path.getsize(f) if t == 'D' else 0, i)
                                for l, p, t, i in rows]), None
            if c.execute('PRAGMA integrity_check').fetchone()[0] != 'ok' or \
                    re.search(r'\bCHECKSUM\b', m.group(3) or '', re.I) and r[3] and self.dsum(c) != r[4]:
                raise Err((3189, 'Damage to the backup set was detected.'), (3013, 'VERIFY DATABASE is terminating abnormally.'))
            return info(3262, 'The backup set on file 1 is valid.'), None
        finally:
            c.close()

    def restore(self, m, prm):
        n, f, w = lit(m.group(1)), P(lit(m.group(2), prm)), m.group(3) or ''
        end = (3013, 'RESTORE DATABASE is terminating abnormally.')
        c, r = self.bak(f, 'RESTORE DATABASE')
        files = c.execute('SELECT LogicalName, PhysicalName, Type FROM __files').fetchall()
        c.close()
        mv = {lit(a).lower(): P(lit(b)) for a, b in re.findall(r'\bMOVE\s+(%s)\s+TO\s+(%s)' % (STR, STR), w, re.I)}
        bad = set(mv) - {x[0].lower() for x in files}
        if bad:
            raise Err((3234, "Logical file '%s' is not part of database '%s'. Use RESTORE FILELISTONLY to list the logical "
                             "file names." % (bad.pop(), n)), end)
        path = {t: mv.get(l.lower(), p) for l, p, t in files}
        ex = Q('SELECT name, filename FROM sysdatabases WHERE name = ?', (n,))
        used = Q('SELECT name FROM sysdatabases WHERE filename = ? AND name <> ?', (path['D'], n))
        if used:
            raise Err((1834, "The file '%s' cannot be overwritten.  It is being used by database '%s'."
                       % (path['D'], used[0][0])), end)
        if not os.path.isdir(os.path.dirname(path['D'])):
            raise Err((5133, 'Directory lookup for the file "%s" failed with the operating system error 3(The system cannot '
                             'find the path specified.).' % path['D']), end)
        if ex:
            Q('DELETE FROM sysdatabases WHERE name = ?', (n,))
            if os.path.exists(ex[0][1]):
                os.remove(ex[0][1])
        shutil.copyfile(f, path['D'])
        c = sqlite3.connect(path['D'])
        c.execute('DROP TABLE __backup')
        c.commit()
        c.close()
        register(n, path['D'], path['L'])
        return info(3014, 'RESTORE DATABASE successfully processed %d pages.' % (os.path.getsize(f) // 8192)), None

    def trycatch(self, m, prm):
        try:
            return self.run(m.group(1), prm)
        except Err as e:
            return self.rs([('', 4, False)], [(e.m[-1][0],)]), None


RULES = [
    (r'USE\s+(%s)\s+IF\s+EXISTS\s*\(\s*SELECT\s+name\s+FROM\s+sys\.databases\s+WHERE\s+name\s*=\s*(%s)\s*\).*'
     r'ALTER\s+DATABASE\s+(%s)\s+MODIFY\s+NAME\s*=\s*(%s).*END' % (NAME, STR, NAME, NAME), Session.rename),
    (r'USE\s+(%s)' % NAME, lambda s, m, p: s.use(lit(m.group(1)))),
    (r'BEGIN\s+TRY\s+(.*?)\s+END\s+TRY\s+BEGIN\s+CATCH\s+SELECT\s+@@ERROR\s+END\s+CATCH', Session.trycatch),
    (r'DECLARE\s+(@\w+)\s+\w+(?:\(\w+\))?\s*EXEC(?:UTE)?\s+(?:master\.dbo\.)?xp_instance_regread\s+(%s)\s*,\s*(%s)\s*,\s*(%s)'
     r'\s*,\s*@param\s*=\s*\1\s+OUTPUT\s+SELECT\s+\1' % (STR, STR, STR), Session.regread),
    (r'DECLARE\s+(@\w+)\s+\w+(?:\(\w+\))?\s+SELECT\s+\1\s*=\s*(.*?)\s+DBCC\s+SHRINKFILE\s*\(\s*\1\s*,\s*TRUNCATEONLY\s*\)\s*;?',
     Session.shrink),
    (r'EXEC(?:UTE)?\s+((?:\[?\w+\]?\.){0,2}\[?\w+\]?)\s*(.*)', Session.execp),
    (r'RECONFIGURE', Session.reconfigure),
    (r'CHECKPOINT', lambda s, m, p: (b'', None)),
    (r'ALTER\s+DATABASE\s+(%s)\s+SET\s+RECOVERY\s+(SIMPLE|FULL|BULK_LOGGED)' % NAME, Session.recovery),
    (r'DBCC\s+CHECKDB\s*\(\s*(%s|%s)\s*\)(?:\s+WITH\s+[\w\s,]+)?' % (STR, NAME), Session.checkdb),
    (r'BACKUP\s+DATABASE\s+(%s)\s+TO\s+DISK\s*=\s*(%s|@\w+)(?:\s+WITH\s+(.*))?' % (NAME, STR), Session.backup),
    (r'RESTORE\s+(HEADERONLY|FILELISTONLY|VERIFYONLY)\s+FROM\s+DISK\s*=\s*(%s|@\w+)(?:\s+WITH\s+(.*))?' % STR,
     Session.restoreonly),
    (r'RESTORE\s+DATABASE\s+(%s)\s+FROM\s+DISK\s*=\s*(%s|@\w+)(?:\s+WITH\s+(.*))?' % (NAME, STR), Session.restore),
    (r'(?:SELECT|INSERT|UPDATE|DELETE)\b.*', Session.plain),
]


def main():
    global O
    a = argparse.ArgumentParser(description='SQL Server stand-in (TDS 7.4 on 127.0.0.1, databases in SQLite files)')
    a.add_argument('--port', type=int, default=14330)
    a.add_argument('--sa-password', default='WordFrame#1')
    a.add_argument('--data', default=os.path.join(os.environ.get('WF_SCRATCH', '/tmp/wf-scratch'), 'sql'))
    O = a.parse_args()
    O.data = os.path.abspath(O.data)
    os.makedirs(os.path.join(O.data, 'Backup'), exist_ok=True)
    if not os.path.exists(os.path.join(O.data, 'master.mdf')):
        create('master', MASTER)
    Q("INSERT OR REPLACE INTO syslogins VALUES ('sa', ?, 'master', 1)", (O.sa_password,))
    here = os.path.dirname(os.path.abspath(__file__))
    txt = open(os.path.join(here, 'sample-core.sql'), encoding='utf-8').read()
    txt = txt.replace('$PORT$', str(O.port)).replace('$SA_PASSWORD$', O.sa_password.replace("'", "''"))
    parts = re.split(r'^-- database: (\w+)\s*$', txt, flags=re.M)
    for name, script in [('tempdb', '')] + list(zip(parts[1::2], parts[2::2])):
        if not Q('SELECT 1 FROM sysdatabases WHERE name = ?', (name,)):
            create(name, script)
    socketserver.ThreadingTCPServer.allow_reuse_address = True
    socketserver.ThreadingTCPServer.daemon_threads = True
    with socketserver.ThreadingTCPServer(('127.0.0.1', O.port), Session) as srv:
        print('SQL Server stand-in listening on 127.0.0.1,%d (data %s)' % (O.port, O.data), flush=True)
        srv.serve_forever()


if __name__ == '__main__':
    main()
