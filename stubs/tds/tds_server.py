#!/usr/bin/env python3
"""Stand-in for Microsoft SQL Server, for the injector's SQLWrapper and SQLServerManager.

A small TDS 7.4 server (PRELOGIN, LOGIN7 without encryption, SQL batches, transaction manager
requests, bulk load) on localhost:1433 over an in-memory catalog of logins, databases, schemas,
tables (columns, identity, indexes, constraints, rows), views, procedures, functions, triggers,
user types, rules and defaults. It is not a general SQL engine: it recognises the statement
shapes the wrapper sends (catalog queries, USE, CREATE ..., SqlBulkCopy's metadata query and
`insert bulk`) plus CREATE LOGIN, ALTER AUTHORIZATION and INSERT ... VALUES for seed scripts,
and answers them from the catalog with SQL Server's error numbers. Computed columns read as NULL;
CHECK and FOREIGN KEY constraints are kept for scripts but not enforced.

Usage: python3 tds_server.py [seed.sql ...]   (scripts run as sa, batches split on GO lines;
port from TDS_PORT, default 1433)
"""
import datetime as dt, os, re, socket, socketserver, struct, sys, threading, uuid
from decimal import Decimal

COLL = bytes([0x09, 0x04, 0xD0, 0x00, 0x34])        # SQL_Latin1_General_CP1_CI_AS
COLL_NAME = 'SQL_Latin1_General_CP1_CI_AS'
SA_SID = b'\x01'
LOCK = threading.RLock()


class SqlErr(Exception):
    def __init__(self, num, msg, cls=16, state=1):
        Exception.__init__(self, msg)
        self.num, self.msg, self.cls, self.state = num, msg, cls, state


# ---------------------------------------------------------------- names and literals
ID = r'(?:\[(?:[^\]]|\]\])*\]|"[^"]*"|[\w@#$]+)'
NAME = r'((?:%s?\.){0,3}%s)' % (ID, ID)
LIT = r"(N?'(?:[^']|'')*')"


def P(pat):
    """Statement pattern: a blank is any whitespace, '~' optional whitespace."""
    return re.compile(pat.replace('{N}', NAME).replace('{L}', LIT).replace(' ~', '~').replace('~ ', '~').replace(' ', r'\s+').replace('~', r'\s*'), re.I | re.S)


def parts(name):
    out = []
    for m in re.finditer(r'\[((?:[^\]]|\]\])*)\]|"([^"]*)"|([\w@#$]+)|(\.)', name):
        if m.group(4):
            out.append(None)
        else:
            if out and out[-1] is None:
                out.pop()
            elif out:
                continue
            out.append(m.group(1).replace(']]', ']') if m.group(1) is not None else m.group(2) or m.group(3))
    return [p or '' for p in out]


def unq(lit):
    return lit[lit.index("'") + 1:-1].replace("''", "'")


def ci(a, b):
    return a is not None and b is not None and a.lower() == b.lower()


def split_top(s, sep=','):
    """Splits on sep outside parentheses, brackets and strings."""
    out, depth, cur, i = [], 0, 0, 0
    while i < len(s):
        c = s[i]
        if c in "'[\"":
            i = skip_quoted(s, i)
            continue
        depth += (c == '(') - (c == ')')
        if c == sep and depth == 0:
            out.append(s[cur:i])
            cur = i + 1
        i += 1
    out.append(s[cur:])
    return [x.strip() for x in out if x.strip()]


def skip_quoted(s, i):
    close = {'[': ']'}.get(s[i], s[i])
    j = i + 1
    while j < len(s):
        if s[j] == close:
            if s[j + 1:j + 2] == close:
                j += 2
                continue
            return j + 1
        j += 1
    return j


def paren(s, i):
    """Returns the end of the parenthesized text starting at s[i] == '('."""
    depth = 0
    while i < len(s):
        if s[i] in "'[\"":
            i = skip_quoted(s, i)
            continue
        depth += (s[i] == '(') - (s[i] == ')')
        i += 1
        if depth == 0:
            return i
    return i


def lit(tok):
    """A literal of a VALUES list or a default definition as a Python value."""
    t = tok.strip()
    while t.startswith('(') and paren(t, 0) == len(t):
        t = t[1:-1].strip()
    low = t.lower()
    if low == 'null':
        return None
    if t[:1] in ("'", 'N', 'n') and t.endswith("'"):
        return unq(t)
    if low.startswith('0x'):
        return bytes.fromhex(t[2:])
    if low in ('getdate()', 'sysdatetime()', 'current_timestamp', 'getutcdate()'):
        return dt.datetime.now()
    if low in ('newid()', 'newsequentialid()'):
        return uuid.uuid4()
    if re.fullmatch(r'[-+]?\d+', t):
        return int(t)
    try:
        return Decimal(t)
    except Exception:
        raise SqlErr(128, "The name \"%s\" is not permitted in this context." % t, 15)


# ---------------------------------------------------------------- types
FIX = {'tinyint': (0x26, 1), 'smallint': (0x26, 2), 'int': (0x26, 4), 'bigint': (0x26, 8), 'bit': (0x68, 1),
       'real': (0x6D, 4), 'float': (0x6D, 8), 'smallmoney': (0x6E, 4), 'money': (0x6E, 8),
       'smalldatetime': (0x6F, 4), 'datetime': (0x6F, 8), 'uniqueidentifier': (0x24, 16)}
FIX_BACK = {v: k for k, v in FIX.items()}
# non-nullable columns of these types go out as fixed-length types, as SqlClient expects
NOTNULL = {'tinyint': 0x30, 'smallint': 0x34, 'int': 0x38, 'bigint': 0x7F, 'bit': 0x32, 'real': 0x3B, 'float': 0x3E,
           'money': 0x3C, 'smallmoney': 0x7A, 'datetime': 0x3D, 'smalldatetime': 0x3A}
NOTNULL_BACK = {v: k for k, v in NOTNULL.items()}
VAR = {'varchar': 0xA7, 'char': 0xAF, 'nvarchar': 0xE7, 'nchar': 0xEF, 'varbinary': 0xA5, 'binary': 0xAD}
VAR_BACK = {v: k for k, v in VAR.items()}
DT = {'date': 0x28, 'time': 0x29, 'datetime2': 0x2A, 'datetimeoffset': 0x2B}
DT_BACK = {v: k for k, v in DT.items()}
PREC = {'tinyint': 3, 'smallint': 5, 'int': 10, 'bigint': 19, 'bit': 1, 'real': 24, 'float': 53, 'money': 19,
        'smallmoney': 10, 'datetime': 23, 'smalldatetime': 16, 'date': 10, 'uniqueidentifier': 0}
D1900, D0001 = dt.date(1900, 1, 1), dt.date(1, 1, 1)


class Col:
    def __init__(self, name, typ='nvarchar', length=128, prec=0, scale=0, null=True):
        self.name, self.typ, self.length, self.prec, self.scale, self.null = name, typ, length, prec, scale, null
        self.id, self.ident, self.computed, self.collation, self.utype, self.default = 0, None, None, None, None, None
        self.rowversion = False

    def text(self):
        return self.typ in ('char', 'varchar', 'nchar', 'nvarchar')


def timelen(scale):
    return 3 if scale < 3 else 4 if scale < 5 else 5


def type_info(c):
    t = c.typ
    if t in FIX:
        return bytes([NOTNULL[t]]) if not c.null and t in NOTNULL else bytes(FIX[t])
    if t in ('decimal', 'numeric'):
        return bytes([0x6A if t == 'decimal' else 0x6C, 17, c.prec, c.scale])   # SqlClient writes 17-byte decimals
    if t in DT:
        return bytes([DT[t]]) + (bytes([c.scale]) if t != 'date' else b'')
    ml = 0xFFFF if c.length < 0 else c.length * (2 if t[0] == 'n' else 1)
    return bytes([VAR[t]]) + struct.pack('<H', ml) + (COLL if c.text() else b'')


def ticks(v, scale):
    us = ((v.hour * 60 + v.minute) * 60 + v.second) * 10 ** 6 + v.microsecond
    return (us * 10 ** scale // 10 ** 6).to_bytes(timelen(scale), 'little')


def encode(c, v):
    t = c.typ
    if t in FIX:
        if v is None:
            return b'\0'
        b = fixed(t, v)
        return b if not c.null and t in NOTNULL else bytes([len(b)]) + b
    if t in ('decimal', 'numeric'):
        if v is None:
            return b'\0'
        i = int((Decimal(v) * 10 ** c.scale).to_integral_value())
        return bytes([17, 1 if i >= 0 else 0]) + abs(i).to_bytes(16, 'little')
    if t in DT:
        if v is None:
            return b'\0'
        if t == 'date':
            return b'\3' + (v - D0001).days.to_bytes(3, 'little')
        if t == 'time':
            return bytes([timelen(c.scale)]) + ticks(v, c.scale)
        off = 0
        if t == 'datetimeoffset':
            off = int(v.utcoffset().total_seconds() // 60)
            v = (v - v.utcoffset()).replace(tzinfo=None)
        b = ticks(v, c.scale) + (v.date() - D0001).days.to_bytes(3, 'little')
        if t == 'datetimeoffset':
            b += struct.pack('<h', off)
        return bytes([len(b)]) + b
    if c.length < 0:
        if v is None:
            return b'\xff' * 8
        data = tobytes(c, v)
        return struct.pack('<Q', len(data)) + (struct.pack('<I', len(data)) + data if data else b'') + b'\0\0\0\0'
    if v is None:
        return b'\xff\xff'
    data = tobytes(c, v)
    return struct.pack('<H', len(data)) + data


def fixed(t, v):
    code, n = FIX[t]
    if code == 0x26:
        return int(v).to_bytes(n, 'little', signed=t != 'tinyint')
    if code == 0x68:
        return bytes([1 if v else 0])
    if code == 0x6D:
        return struct.pack('<f' if n == 4 else '<d', float(v))
    if code == 0x6E:
        m = int((Decimal(v) * 10000).to_integral_value())
        return struct.pack('<i', m) if n == 4 else struct.pack('<iI', m >> 32, m & 0xFFFFFFFF)
    if code == 0x6F:
        days, secs = (v.date() - D1900).days, v.hour * 3600 + v.minute * 60 + v.second
        return struct.pack('<HH', days, secs // 60) if n == 4 else struct.pack('<iI', days, (secs * 1000000 + v.microsecond) * 300 // 1000000)
    return v.bytes_le


def tobytes(c, v):
    if c.typ[0] == 'n':
        return v.encode('utf-16-le')
    return v.encode('cp1252', 'replace') if c.text() else bytes(v)


def read_type(b, p):
    """TYPE_INFO as sent by the client in a bulk load's COLMETADATA; returns (Col, end)."""
    code = b[p]
    p += 1
    if code in NOTNULL_BACK:
        return Col('', NOTNULL_BACK[code], null=False), p
    if code in (0x26, 0x68, 0x6D, 0x6E, 0x6F, 0x24):
        return Col('', FIX_BACK[(code, b[p])]), p + 1
    if code in (0x6A, 0x6C):
        return Col('', 'decimal' if code == 0x6A else 'numeric', 0, b[p + 1], b[p + 2]), p + 3
    if code in DT_BACK:
        t = DT_BACK[code]
        return (Col('', t), p) if t == 'date' else (Col('', t, 0, 0, b[p]), p + 1)
    if code in VAR_BACK:
        t = VAR_BACK[code]
        ml = struct.unpack_from('<H', b, p)[0]
        c = Col('', t, -1 if ml == 0xFFFF else ml // (2 if t[0] == 'n' else 1))
        return c, p + 2 + (5 if c.text() else 0)
    raise SqlErr(4815, 'Received an invalid column length from the bcp client.')


def decode(c, b, p):
    t = c.typ
    if c.length < 0 and t in VAR:
        total = struct.unpack_from('<Q', b, p)[0]
        p += 8
        if total == 0xFFFFFFFFFFFFFFFF:
            return None, p
        data = b''
        while True:
            n = struct.unpack_from('<I', b, p)[0]
            p += 4
            if n == 0:
                break
            data += b[p:p + n]
            p += n
        return frombytes(c, data), p
    if t in VAR:
        n = struct.unpack_from('<H', b, p)[0]
        p += 2
        return (None, p) if n == 0xFFFF else (frombytes(c, b[p:p + n]), p + n)
    if not c.null and t in NOTNULL:
        n = FIX[t][1]
    else:
        n = b[p]
        p += 1
        if n == 0:
            return None, p
    d, p2 = b[p:p + n], p + n
    if t in FIX:
        code = FIX[t][0]
        if code == 0x26:
            return int.from_bytes(d, 'little', signed=t != 'tinyint'), p2
        if code == 0x68:
            return d[0] != 0, p2
        if code == 0x6D:
            return struct.unpack('<f' if n == 4 else '<d', d)[0], p2
        if code == 0x6E:
            m = struct.unpack('<i', d)[0] if n == 4 else (struct.unpack('<i', d[:4])[0] << 32) + struct.unpack('<I', d[4:])[0]
            return Decimal(m) / 10000, p2
        if code == 0x6F:
            if n == 4:
                days, mins = struct.unpack('<HH', d)
                return dt.datetime.combine(D1900 + dt.timedelta(days), dt.time()) + dt.timedelta(minutes=mins), p2
            days, tk = struct.unpack('<iI', d)
            return dt.datetime.combine(D1900 + dt.timedelta(days), dt.time()) + dt.timedelta(microseconds=round(tk * 1000000 / 300 / 1000) * 1000), p2
        return uuid.UUID(bytes_le=bytes(d)), p2
    if t in ('decimal', 'numeric'):
        i = int.from_bytes(d[1:], 'little')
        return Decimal(i if d[0] else -i).scaleb(-c.scale), p2
    if t == 'date':
        return D0001 + dt.timedelta(int.from_bytes(d, 'little')), p2
    tl = timelen(c.scale)
    us = dt.timedelta(microseconds=int.from_bytes(d[:tl], 'little') * 10 ** 6 // 10 ** c.scale)
    if t == 'time':
        return (dt.datetime.min + us).time(), p2
    v = dt.datetime.combine(D0001 + dt.timedelta(int.from_bytes(d[tl:tl + 3], 'little')), dt.time()) + us
    if t == 'datetimeoffset':
        tz = dt.timezone(dt.timedelta(minutes=struct.unpack('<h', d[tl + 3:tl + 5])[0]))
        v = (v.replace(tzinfo=dt.timezone.utc)).astimezone(tz)
    return v, p2


def frombytes(c, data):
    if c.typ[0] == 'n':
        return data.decode('utf-16-le')
    return data.decode('cp1252') if c.text() else bytes(data)


DATE_FORMATS = ('%Y-%m-%d %H:%M:%S.%f', '%Y-%m-%dT%H:%M:%S.%f', '%Y-%m-%d %H:%M:%S', '%Y-%m-%dT%H:%M:%S',
                '%Y-%m-%d %H:%M', '%Y-%m-%d', '%Y%m%d', '%Y%m%d %H:%M:%S')


def conv(c, v):
    """Converts a value to the column's type, with SQL Server's conversion errors."""
    if v is None:
        return None
    t = c.typ
    try:
        if t in ('tinyint', 'smallint', 'int', 'bigint'):
            i = int(v.strip()) if isinstance(v, str) else int(v)
            lim = {'tinyint': (0, 255), 'smallint': (-2 ** 15, 2 ** 15 - 1), 'int': (-2 ** 31, 2 ** 31 - 1)}.get(t, (-2 ** 63, 2 ** 63 - 1))
            if not lim[0] <= i <= lim[1]:
                raise SqlErr(8115, 'Arithmetic overflow error converting expression to data type %s.' % t)
            return i
        if t == 'bit':
            if isinstance(v, str):
                v = {'true': 1, 'false': 0}.get(v.strip().lower(), v)
            return int(v) != 0
        if t in ('decimal', 'numeric', 'money', 'smallmoney'):
            d = Decimal(str(v).strip()).quantize(Decimal(1).scaleb(-(4 if 'money' in t else c.scale)))
            if t in ('decimal', 'numeric') and len(d.as_tuple().digits) > c.prec and d != 0:
                raise SqlErr(8115, 'Arithmetic overflow error converting %s to data type numeric.' % type(v).__name__)
            return d
        if t in ('real', 'float'):
            return float(v)
        if t in VAR:
            if c.text():
                s = v if isinstance(v, str) else (v.decode('cp1252') if isinstance(v, bytes) else
                                                  str(v).upper() if isinstance(v, uuid.UUID) else str(v))
                size = len(s.encode('utf-16-le')) // 2 if t[0] == 'n' else len(s)
            else:
                s = v if isinstance(v, bytes) else bytes.fromhex(v[2:]) if isinstance(v, str) and v[:2].lower() == '0x' else str(v).encode()
                size = len(s)
            if 0 <= c.length < size:
                raise SqlErr(8152, 'String or binary data would be truncated.')
            if t in ('char', 'nchar'):
                s = s.ljust(c.length)
            elif t == 'binary':
                s = s.ljust(c.length, b'\0')
            return s
        if t == 'uniqueidentifier':
            return v if isinstance(v, uuid.UUID) else uuid.UUID(str(v).strip())
        if t in ('datetime', 'smalldatetime', 'datetime2', 'date', 'time', 'datetimeoffset'):
            if isinstance(v, str):
                s = v.strip()
                if t == 'datetimeoffset':
                    v = dt.datetime.fromisoformat(s.replace(' +', '+').replace(' -', '-'))
                elif t == 'time':
                    v = dt.time.fromisoformat(s[:15])
                else:
                    for f in DATE_FORMATS:
                        try:
                            v = dt.datetime.strptime(s, f)
                            break
                        except ValueError:
                            pass
                    else:
                        raise ValueError(s)
            if t == 'date':
                return v.date() if isinstance(v, dt.datetime) else v
            if t == 'time':
                return v.time() if isinstance(v, dt.datetime) else v
            if isinstance(v, dt.date) and not isinstance(v, dt.datetime):
                v = dt.datetime.combine(v, dt.time())
            if t == 'datetimeoffset' and v.tzinfo is None:
                v = v.replace(tzinfo=dt.timezone.utc)
            return v
    except SqlErr:
        raise
    except Exception:
        pass
    raise SqlErr(245, "Conversion failed when converting the value '%s' to data type %s." % (v, t))


def parse_type(db, spec):
    """A column's data type from its DDL text: (base Col, user type or None)."""
    m = re.fullmatch(NAME + r'\s*(?:\(\s*(max|\d+)\s*(?:,\s*(\d+)\s*)?\))?', spec.strip(), re.I)
    if not m:
        raise SqlErr(102, "Incorrect syntax near '%s'." % spec, 15)
    p = parts(m.group(1))
    t, a, b = p[-1].lower(), m.group(2), m.group(3)
    t = {'sysname': 'nvarchar', 'rowversion': 'binary', 'timestamp': 'binary'}.get(t, t)
    if len(p) == 1 and (t in FIX or t in VAR or t in DT or t in ('decimal', 'numeric')):
        c = Col('', t, 0, PREC.get(t, 0))
        c.rowversion = p[-1].lower() in ('rowversion', 'timestamp')
        if t in VAR:
            c.length = -1 if a and a.lower() == 'max' else int(a) if a else 128 if p[-1].lower() == 'sysname' else 8 if c.rowversion else 1
        elif t in ('decimal', 'numeric'):
            c.prec, c.scale = int(a or 18), int(b or 0)
        elif t in ('time', 'datetime2', 'datetimeoffset'):
            c.scale = int(a) if a else 7
        elif t == 'float' and a:
            c.typ = 'real' if int(a) <= 24 else 'float'
        return c, None
    ut = db.find_type(p[-2] if len(p) > 1 else 'dbo', p[-1])
    if not ut:
        raise SqlErr(2715, "Column, parameter, or variable #1: Cannot find data type %s." % p[-1])
    return ut.base, ut


# ---------------------------------------------------------------- catalog
class Login:
    def __init__(self, name, password, sid, default_db='master'):
        self.name, self.password, self.sid, self.default_db = name, password, sid, default_db


class Obj:
    def __init__(self, db, name, sch, typ, parent=0, definition=None):
        db.next_id += 1
        self.id, self.name, self.sch, self.type, self.parent, self.definition = db.next_id, name, sch, typ, parent, definition
        self.cols, self.rows, self.idx, self.colid, self.fk, self.last = [], [], [], 0, None, None
        db.objs[self.id] = self

    def col(self, name):
        for c in self.cols:
            if ci(c.name, name):
                return c
        raise SqlErr(207, "Invalid column name '%s'." % name)


class UType:
    pass


class Db:
    def __init__(self, name, dbid, owner):
        self.name, self.id, self.owner = name, dbid, owner
        self.schemas = {'dbo': 1, 'guest': 2, 'INFORMATION_SCHEMA': 3, 'sys': 4}
        self.objs, self.types, self.next_id, self.next_type = {}, {}, 1000, 256

    def schema_id(self, name, must=True):
        for k, v in self.schemas.items():
            if ci(k, name):
                return v
        if must:
            raise SqlErr(2760, 'The specified schema name "%s" either does not exist or you do not have permission to use it.' % name)

    def schema_name(self, sid):
        return next((k for k, v in self.schemas.items() if v == sid), None)

    def find(self, schema, name, types=None):
        sid = self.schema_id(schema or 'dbo', False)
        for o in self.objs.values():
            if o.sch == sid and ci(o.name, name) and (types is None or o.type in types):
                return o

    def find_type(self, schema, name):
        sid = self.schema_id(schema, False)
        return next((t for t in self.types.values() if t.sch == sid and ci(t.name, name)), None)


class Server:
    def __init__(self):
        self.logins, self.dbs = {}, {}
        for i, n in enumerate(('master', 'tempdb', 'model', 'msdb')):
            self.dbs[n] = Db(n, i + 1, SA_SID)

    def db(self, name, num=911):
        for k, v in self.dbs.items():
            if ci(k, name):
                return v
        if num == 911:
            raise SqlErr(911, "Database '%s' does not exist. Make sure that the name is entered correctly." % name)


SERVER = Server()


# ---------------------------------------------------------------- output tokens
class Out:
    def __init__(self):
        self.b, self.last_done, self.errors = bytearray(), None, []

    @staticmethod
    def bvar(s):
        return bytes([len(s)]) + s.encode('utf-16-le')

    @staticmethod
    def usvar(s):
        return struct.pack('<H', len(s)) + s.encode('utf-16-le')

    def env(self, typ, new, old):
        body = bytes([typ]) + new + old
        self.b += b'\xE3' + struct.pack('<H', len(body)) + body

    def message(self, e, token=0xAA):
        self.errors.append(e.msg)
        body = struct.pack('<iBB', e.num, e.state, e.cls) + self.usvar(e.msg) + self.bvar('localhost') + self.bvar('') + struct.pack('<i', 1)
        self.b += bytes([token]) + struct.pack('<H', len(body)) + body

    def fail(self, e):
        """The error and a DONE that marks the request as failed."""
        self.message(e)
        self.done(2)

    def done(self, status=0, count=0, cmd=0, token=0xFD):
        self.last_done = len(self.b) + 1
        self.b += bytes([token]) + struct.pack('<HHQ', status | 1, cmd, count)

    def result(self, cols, rows, fmtonly=False):
        self.b += b'\x81' + struct.pack('<H', len(cols))
        for c in cols:
            # updatability 2 (unknown) for plain columns: SqlClient masks the flags with 0x0b; a
            # rowversion column is read-only and has the user type 80 (timestamp)
            f = (1 if c.null else 0) | (0x10 if c.ident else 0x20 if c.computed else 0 if c.rowversion else 8)
            self.b += struct.pack('<IH', 80 if c.rowversion else 0, f) + type_info(c) + self.bvar(c.name)
        if fmtonly:
            rows = []
        for r in rows:
            self.b += b'\xD1' + b''.join(encode(c, v) for c, v in zip(cols, r))
        self.done(0 if fmtonly else 0x10, len(rows), 0xC1)

    def finish(self):
        if self.last_done is None:
            self.done()
        self.b[self.last_done] &= 0xFE
        return bytes(self.b)


# ---------------------------------------------------------------- session and statements
class Session:
    def __init__(self, login, db):
        self.login, self.db, self.home, self.tran, self.undo, self.fmtonly, self.bulk = login, db, db, None, [], False, None

    def resolve(self, name, types=None, must=True):
        return resolve(self.db, name, types, must)

    def target(self, name):
        """(db, schema id, name) for a new object, checking the schema and the name."""
        p = parts(name)
        db = SERVER.db(p[-3]) if len(p) > 2 and p[-3] else self.db
        sid = db.schema_id(p[-2] if len(p) > 1 and p[-2] else 'dbo')
        if db.find(db.schema_name(sid), p[-1]):
            raise SqlErr(2714, "There is already an object named '%s' in the database." % p[-1])
        return db, sid, p[-1]


def resolve(db, name, types=None, must=True):
    """(db, object) of a name of up to three parts; a name without a database is in db."""
    p = parts(name)
    db = SERVER.db(p[-3]) if len(p) > 2 and p[-3] else db
    o = db.find(p[-2] if len(p) > 1 and p[-2] else 'dbo', p[-1], types)
    if o is None and must:
        raise SqlErr(208, "Invalid object name '%s'." % '.'.join(x for x in p if x))
    return db, o


def rowsource(db, name):
    db, o = resolve(db, name, ('U', 'V'))
    if o.type == 'U':
        return o.cols, o.rows
    m = P(r"CREATE VIEW {N}(?: ~\([^)]*\))?(?: WITH \w+)? AS ~SELECT (?:TOP ~\(?(\d+)\)? )?(.*?) FROM {N}(?: (?:AS )?(?!WHERE)\w+)?(?: WHERE (.*?))?~;?~").fullmatch(o.definition.strip())
    if not m:
        raise SqlErr(4413, "Could not use view or function '%s' because of binding errors." % o.name)
    src_cols, src_rows = rowsource(db, m.group(4))
    names = [c.name.lower() for c in src_cols]
    rows = [r for r in src_rows if where(dict(zip(names, r)), m.group(5))]
    cols, pick = [], []
    for item in split_top(m.group(3)):
        if item == '*' or item.endswith('.*'):
            cols += src_cols
            pick += range(len(src_cols))
            continue
        im = P(r"{N}(?: (?:AS )?{N})?").fullmatch(item)
        if not im:
            raise SqlErr(4413, "Could not use view or function '%s' because of binding errors." % o.name)
        src = src_cols[names.index(parts(im.group(1))[-1].lower())]
        c = Col(parts(im.group(2))[-1] if im.group(2) else src.name, src.typ, src.length, src.prec, src.scale, src.null)
        cols.append(c)
        pick.append(names.index(src.name.lower()))
    rows = [[r[i] for i in pick] for r in rows]
    return cols, rows[:int(m.group(2))] if m.group(2) else rows


PRED = re.compile(r"\s*(?:and\s+)?((?:\[?\w+\]?\.)?\[?\w+\]?)\s*(<>|!=|>=|<=|=|>|<|in\b|is\s+not\b|is\b)\s*(\((?:[^()']|'(?:[^']|'')*')*\)|N?'(?:[^']|'')*'|0x[0-9a-f]+|[-+]?[\d.]+|null)", re.I)


def where(row, text):
    """Evaluates a conjunction of simple predicates (column op literal) over a row dict."""
    pos, text = 0, (text or '').strip()
    while pos < len(text):
        m = PRED.match(text, pos)
        if not m:
            raise SqlErr(102, "Incorrect syntax near '%s'." % text[pos:pos + 20], 15)
        pos = m.end()
        col, op, val = m.group(1).lower().replace('[', '').replace(']', ''), m.group(2).lower().split()[0], m.group(3)
        key = 'schema_name' if col in ('s.name', 's1.name') else col.split('.')[-1]
        v = row.get(key)
        if op == 'is':
            ok = (v is None) != ('not' in m.group(2).lower())
        elif op == 'in':
            ok = any(cmp(v, lit(x)) == 0 for x in split_top(val[1:-1]))
        else:
            r = cmp(v, lit(val))
            ok = r is not None and {'=': r == 0, '<>': r != 0, '!=': r != 0, '>': r > 0, '<': r < 0, '>=': r >= 0, '<=': r <= 0}[op]
        if not ok:
            return False
    return True


def cmp(a, b):
    if a is None or b is None:
        return None
    if isinstance(a, str) or isinstance(b, str):
        a, b = str(a).rstrip().lower(), str(b).rstrip().lower()
    return (a > b) - (a < b)


def sysview(db, name):
    name = name.lower()
    kinds = {'sys.tables': 'U', 'sys.views': 'V', 'sys.procedures': 'P', 'sys.foreign_keys': 'F',
             'sys.default_constraints': 'D', 'sys.check_constraints': 'C'}
    if name == 'sys.types':
        return [dict(user_type_id=t.id, name=t.name, schema_id=t.sch, schema_name=db.schema_name(t.sch), is_user_defined=1)
                for t in db.types.values()]
    if name not in kinds and name not in ('sys.objects', 'sys.all_objects'):
        raise SqlErr(208, "Invalid object name '%s'." % name)
    return [dict(object_id=o.id, name=o.name, schema_id=o.sch, schema_name=db.schema_name(o.sch), type=o.type,
                 parent_object_id=o.parent, is_filetable=0)
            for o in sorted(db.objs.values(), key=lambda o: o.id)
            if name not in kinds or (o.type == kinds[name] and (name != 'sys.default_constraints' or o.parent))]


def obj_by_id(sess, oid):
    return sess.db.objs.get(int(oid))


def colname(t, colid):
    return next((c.name for c in t.cols if c.id == colid), None) if t else None


I, B, S, MAXS = (lambda n: Col(n, 'int')), (lambda n: Col(n, 'bit')), (lambda n: Col(n)), (lambda n: Col(n, 'nvarchar', -1))


def q_dbs(sess, m):
    rows = [(d.id, d.name) for d in sorted(SERVER.dbs.values(), key=lambda d: d.id)
            if d.owner != SA_SID and (not m.group(1) or ci(d.name, unq(m.group(1))))]
    return [I('database_id'), S('name')], rows


def q_list(sess, m):
    key = m.group(1).split('.')[-1].lower()
    rows = [(r[key], r['name'], r['schema_name']) for r in sysview(sess.db, m.group(2)) if where(r, m.group(3))]
    return [I(key), S('name'), S('name')], rows


def q_syscount(sess, m):
    return [I('')], [(sum(1 for r in sysview(sess.db, m.group(1)) if where(r, m.group(2))),)]


def q_count(sess, m):
    return [I('')], [(len(rowsource(sess.db, m.group(1))[1]),)]


def q_rows(sess, m):
    db, o = sess.resolve(unq(m.group(1)), ('U',), False)
    return [I('')], [(len(o.rows),)] if o else []


def q_page(sess, m):
    cols, rows = rowsource(sess.db, m.group(2))
    num = Col('_ROW_NUM_', 'bigint', null=False)
    num.computed = 'ROW_NUMBER()'
    skip = int(m.group(3))
    return [num] + cols, [[i + 1] + list(r) for i, r in enumerate(rows)][skip:skip + int(m.group(1))]


def q_star(sess, m):
    cols, rows = rowsource(sess.db, m.group(2))
    return cols, rows[:int(m.group(1))] if m.group(1) else rows


def q_ident(sess, m):
    db, o = sess.resolve(unq(m.group(1)), ('U',), False)
    c = next((c for c in o.cols if c.ident), None) if o else None
    num = lambda n: Col(n, 'numeric', 0, 38, 0)
    return [num('Seed'), num('IncrementStep')], [(c.ident[0], c.ident[1]) if c else (None, None)]


def q_exists(sess, m):
    db, schema, name = sess.db, unq(m.group(1)), unq(m.group(2))
    found = [(o.name, db.schema_name(o.sch)) for o in db.objs.values()] + [(t.name, db.schema_name(t.sch)) for t in db.types.values()]
    return [S('ObjectName'), S('SchemaName')], [r for r in found if ci(r[1], schema) and r[0].lower() == name]


def q_utype(sess, m):
    t = sess.db.types.get(int(m.group(1)))
    if not t:
        return [S('name')], []
    b = t.base
    prec = b.length if b.typ in VAR else b.prec
    cols = [S('name'), S('schemaname'), S('typename'), Col('prec', 'smallint'), Col('scale', 'tinyint'), B('allownulls')]
    return cols, [(t.name, sess.db.schema_name(t.sch), b.typ, prec, b.scale, b.null)]


def q_fk(sess, m):
    o = obj_by_id(sess, m.group(1))
    if not o or o.type != 'F':
        return [S('foreign_key_name')], []
    db, t, r = sess.db, sess.db.objs[o.parent], sess.db.objs[o.fk[0]]
    cols = [S('foreign_key_name'), S('schemaname'), S('table_name'), S('constraint_column_name'), S('referenced_object'),
            S('referenced_object_schema'), S('referenced_column_name'), B('is_disabled'),
            S('delete_referential_action_desc'), S('update_referential_action_desc')]
    return cols, [(o.name, db.schema_name(o.sch), t.name, a, r.name, db.schema_name(r.sch), b, False, o.fk[3], o.fk[4])
                  for a, b in zip(o.fk[1], o.fk[2])]


def q_def(sess, m):
    o = obj_by_id(sess, m.group(1))
    return [MAXS('')], [(o.definition if o else None,)]


def q_idx(sess, m):
    t = obj_by_id(sess, m.group(1))
    rows = [(x['id'], x['name'], c, x['type'], x['unique'], x['pk'], x['uq']) for x in sorted(t.idx if t else [], key=lambda x: x['id']) for c in x['cols']]
    return [I('index_id'), S('indexName'), S('columnName'), S('type_desc'), B('is_unique'), B('is_primary_key'), B('is_unique_constraint')], rows


def q_cons(sess, m):
    t = obj_by_id(sess, m.group(2))
    kind = 'D' if m.group(1).lower() == 'dc' else 'C'
    rows = [(o.parent, o.name, 'DEFAULT_CONSTRAINT' if kind == 'D' else 'CHECK_CONSTRAINT', o.definition, colname(t, o.colid))
            for o in sorted(sess.db.objs.values(), key=lambda o: o.id) if o.type == kind and o.parent == int(m.group(2))
            and (kind == 'C' or o.colid)]
    return [I('parent_object_id'), S('name'), S('type_desc'), MAXS('definition'), S('columnName')], rows


def q_ctu(sess, m):
    t = obj_by_id(sess, m.group(1))
    rows = [(t.id, c.name, c.utype.name, sess.db.schema_name(c.utype.sch)) for c in (t.cols if t else []) if c.utype]
    return [I('object_id'), S('ColumnName'), S('UserTypeName'), S('SchemaName')], rows


def q_comp(sess, m):
    t = obj_by_id(sess, m.group(1))
    return [I('column_id'), S('name'), MAXS('definition')], [(c.id, c.name, c.computed) for c in (t.cols if t else []) if c.computed]


def q_coll(sess, m):
    t = obj_by_id(sess, m.group(1))
    return [S('name'), S('collation_name')], [(c.name, c.collation or COLL_NAME) for c in (t.cols if t else []) if c.text()]


def q_tran(sess, m):
    return [I('')], [(1 if sess.tran else 0,)]


def q_tablecoll(sess, m):
    db, o = resolve(SERVER.db(parts(m.group(1))[-1]) if m.group(1) else sess.db, unq(m.group(2)), ('U',))
    cols = [I('colid'), S('name'), Col('tds_collation', 'binary', 5), S('collation_name')]
    return cols, [(c.id, c.name, COLL if c.text() else None, (c.collation or COLL_NAME) if c.text() else None) for c in o.cols]


SELECTS = [(P(p), f) for p, f in [
    (r"SELECT database_id, ~name FROM sys\.databases WHERE (?:name = {L} and )?owner_sid <> 0x01 and state = 0", q_dbs),
    (r"SELECT ([\w.]+), ~i\.name, ~s\.name FROM (sys\.\w+) i left join sys\.schemas s on i\.schema_id = s\.schema_id WHERE (.*)", q_list),
    (r"SELECT count\(\*\) FROM (sys\.\w+)(?: WHERE (.*))?", q_syscount),
    (r"SELECT count\(\*\) FROM {N}", q_count),
    (r"SELECT CONVERT\(int, ~rows\) FROM sysindexes WHERE id = OBJECT_ID\({L}\) AND indid < 2", q_rows),
    (r"select top (\d+) \* from ~\( ~select ROW_NUMBER\(\) OVER ~\(ORDER BY ~\(SELECT 1\)\) AS _ROW_NUM_, ~\* FROM {N} ~\) ~x WHERE _ROW_NUM_ > (\d+)", q_page),
    (r"select (?:top (\d+) )?\* from {N}", q_star),
    (r"SELECT IDENT_SEED\({L}\) AS Seed, ~IDENT_INCR\({L}\) AS IncrementStep", q_ident),
    (r"Select \* from ~\(SELECT i\.name as ObjectName.*\) z WHERE z\.SchemaName = {L} and LOWER\(z\.ObjectName\) = {L}", q_exists),
    (r"SELECT name, ~SCHEMA_NAME\(uid\) as schemaname, .* FROM sys\.systypes s1 WHERE s1\.xusertype = '(\d+)'", q_utype),
    (r"SELECT f\.name AS foreign_key_name .* WHERE f\.object_id ~= ~(\d+)", q_fk),
    (r"SELECT OBJECT_DEFINITION\('?(\d+)'?\)", q_def),
    (r"select ic\.index_id, ~i\.name as indexName, .* where ic\.object_id = (\d+) order by ic\.index_id, ~ic\.is_included_column, ~ic\.key_ordinal", q_idx),
    (r"SELECT (dc|cc)\.parent_object_id, .* WHERE \w+\.parent_object_id = (\d+)", q_cons),
    (r"select ctu\.object_id, .* WHERE ctu\.object_id ~= ~(\d+)", q_ctu),
    (r"SELECT column_id, ~name, ~definition FROM sys\.computed_columns WHERE object_id = (\d+)", q_comp),
    (r"select name, ~collation_name from sys\.columns where object_id = (\d+) and collation_name is not null", q_coll),
    (r"select @@trancount", q_tran),
    (r"exec(?:ute)? (\S*?)\.\.sp_tablecollations_\d+ {L}", q_tablecoll),
]]


def s_use(sess, m, out):
    db = SERVER.db(parts(m.group(1))[-1])
    out.env(1, out.bvar(db.name), out.bvar(sess.db.name))
    sess.db = db


def s_set(sess, m, out):
    if m.group(1).lower() == 'fmtonly':
        sess.fmtonly = m.groups()[-1].lower() == 'on'


def s_createdb(sess, m, out):
    name = parts(m.group(1))[-1]
    if SERVER.db(name, 0):
        raise SqlErr(1801, "Database '%s' already exists. Choose a different database name." % name)
    SERVER.dbs[name] = Db(name, max(d.id for d in SERVER.dbs.values()) + 1, sess.login.sid)
    out.done()


def s_login(sess, m, out):
    name = parts(m.group(1))[-1]
    if any(ci(k, name) for k in SERVER.logins):
        raise SqlErr(15025, "The server principal '%s' already exists." % name)
    SERVER.logins[name] = Login(name, unq(m.group(2)), os.urandom(16), parts(m.group(3))[-1] if m.group(3) else 'master')
    out.done()


def s_auth(sess, m, out):
    login = next((l for k, l in SERVER.logins.items() if ci(k, parts(m.group(2))[-1])), None)
    if not login:
        raise SqlErr(15151, "Cannot find the principal '%s', because it does not exist or you do not have permission." % m.group(2))
    SERVER.db(parts(m.group(1))[-1]).owner = login.sid
    out.done()


def s_schema(sess, m, out):
    name = parts(m.group(1))[-1]
    if sess.db.schema_id(name, False):
        raise SqlErr(2714, "There is already an object named '%s' in the database." % name)
    sess.db.schemas[name] = max(sess.db.schemas.values()) + 1 if max(sess.db.schemas.values()) > 4 else 5
    out.done()


COLDEF = P(r"{N} ~(?:AS (.*)|({N}(?:~\(~(?:max|\d+)~(?:,~\d+~)?\))?)(.*))")
CONS = P(r"(?:CONSTRAINT {N} )?(?:(PRIMARY KEY|UNIQUE)(?: (CLUSTERED|NONCLUSTERED))? ~(\(.*?\))|(CHECK)(?: NOT FOR REPLICATION)? ~(\(.*\))|"
         r"FOREIGN KEY ~(\(.*?\)) ~REFERENCES {N} ~(\(.*?\))|DEFAULT ~(.*?) FOR {N})(.*)")


def s_table(sess, m, out):
    db, sid, name = sess.target(m.group(1))
    t = Obj(db, name, sid, 'U')
    try:
        for item in split_top(m.group(2)):
            if re.match(r'(CONSTRAINT|PRIMARY|UNIQUE|CHECK|FOREIGN)\b', item, re.I):
                add_constraint(db, t, item)
            else:
                add_column(db, t, item)
    except SqlErr:
        drop(db, t)
        raise
    out.done()


def drop(db, t):
    for o in list(db.objs.values()):
        if o is t or o.parent == t.id:
            del db.objs[o.id]


def add_column(db, t, item):
    m = COLDEF.fullmatch(item)
    if not m:
        raise SqlErr(102, "Incorrect syntax near '%s'." % item[:30], 15)
    name = parts(m.group(1))[-1]
    if any(ci(c.name, name) for c in t.cols):
        raise SqlErr(2705, "Column names in each table must be unique. Column name '%s' in table '%s' is specified more than once." % (name, t.name))
    if m.group(2):
        c = Col(name, 'int')
        c.computed = m.group(2).strip()
    else:
        base, ut = parse_type(db, m.group(3))
        c = Col(name, base.typ, base.length, base.prec, base.scale, base.null if ut else not base.rowversion)
        c.utype, c.rowversion, rest = ut, base.rowversion, m.group(5) or ''
        im = P(r"IDENTITY(?: ~\( ~([-+]?\d+) ~, ~([-+]?\d+) ~\))?").search(rest)
        if im:
            c.ident, c.null = [int(im.group(1) or 1), int(im.group(2) or 1)], False
        cm = re.search(r'COLLATE\s+(\w+)', rest, re.I)
        c.collation = cm.group(1) if cm else None
        if re.search(r'\bNOT\s+NULL\b', rest, re.I):
            c.null = False
        elif re.search(r'\bNULL\b', rest, re.I):
            c.null = True
    c.id = len(t.cols) + 1
    t.cols.append(c)
    rest = m.group(5) or ''
    dm = P(r"(?:CONSTRAINT {N} )?DEFAULT ~").search(rest)
    if dm:
        end = paren(rest, dm.end()) if rest[dm.end():dm.end() + 1] == '(' else dm.end() + len(rest[dm.end():].split()[0])
        add_constraint(db, t, '%sDEFAULT %s FOR [%s]' % ('CONSTRAINT [%s] ' % parts(dm.group(1))[-1] if dm.group(1) else '',
                                                         rest[dm.end():end], name.replace(']', ']]')))
    km = P(r"(?:CONSTRAINT {N} )?(PRIMARY KEY|UNIQUE)(?: (CLUSTERED|NONCLUSTERED))?").search(rest)
    if km:
        add_constraint(db, t, '%s%s %s ([%s])' % ('CONSTRAINT [%s] ' % parts(km.group(1))[-1] if km.group(1) else '', km.group(2),
                                                   km.group(3) or '', name.replace(']', ']]')))


def col_list(t, text):
    names = [parts(P(r"{N}(?: (?:ASC|DESC))?").fullmatch(x).group(1))[-1] for x in split_top(text.strip()[1:-1])]
    for n in names:
        if not any(ci(c.name, n) for c in t.cols):
            raise SqlErr(1911, "Column name '%s' does not exist in the target table or view." % n)
    return [t.col(n).name for n in names]


def add_index(t, name, cols, kind, unique, pk=False, uq=False):
    t.idx.append(dict(id=1 if kind == 'CLUSTERED' else max([1] + [x['id'] for x in t.idx]) + 1, name=name, cols=cols,
                      type=kind, unique=unique, pk=pk, uq=uq))


def add_constraint(db, t, item):
    m = CONS.fullmatch(item.strip())
    if not m:
        raise SqlErr(102, "Incorrect syntax near '%s'." % item[:30], 15)
    kind = 'PK' if m.group(2) and m.group(2).upper().startswith('P') else 'UQ' if m.group(2) else 'C' if m.group(5) else 'F' if m.group(7) else 'D'
    name = parts(m.group(1))[-1] if m.group(1) else '%s__%s__%X' % (kind, t.name[:8], db.next_id + 1)
    if db.find(db.schema_name(t.sch), name):
        raise SqlErr(2714, "There is already an object named '%s' in the database." % name)
    fk = column = None
    if kind in ('PK', 'UQ'):
        if kind == 'PK' and any(x['pk'] for x in t.idx):
            raise SqlErr(1779, "Table '%s' already has a primary key defined on it." % t.name)
        cols = col_list(t, m.group(4))
        clustered = (m.group(3) or ('CLUSTERED' if kind == 'PK' and not any(x['id'] == 1 for x in t.idx) else 'NONCLUSTERED')).upper()
        for c in t.cols:
            if kind == 'PK' and c.name in cols:
                c.null = False
        add_index(t, name, cols, clustered, True, kind == 'PK', kind == 'UQ')
    elif kind == 'F':
        ref = resolve(db, m.group(8), ('U',))[1]
        acts = dict((k.upper(), re.sub(r'\s+', '_', v.upper())) for k, v in
                    re.findall(r'ON\s+(DELETE|UPDATE)\s+(NO\s+ACTION|CASCADE|SET\s+NULL|SET\s+DEFAULT)', m.group(12), re.I))
        fk = (ref.id, col_list(t, m.group(7)), col_list(ref, m.group(9)), acts.get('DELETE', 'NO_ACTION'), acts.get('UPDATE', 'NO_ACTION'))
    elif kind == 'D':
        column = t.col(parts(m.group(11))[-1])
        if column.default:
            raise SqlErr(1781, "Column already has a DEFAULT bound to it.")
    # The object is made once every check has passed: a refused constraint leaves none behind.
    o = Obj(db, name, t.sch, kind, t.id, m.group(6) if kind == 'C' else m.group(10).strip() if kind == 'D' else None)
    o.fk = fk
    if column:
        o.colid, column.default = column.id, o


def s_alter(sess, m, out):
    db, t = sess.resolve(m.group(1), ('U',))
    for item in split_top(m.group(2)):
        if re.match(r'(CONSTRAINT|PRIMARY|UNIQUE|CHECK|FOREIGN|DEFAULT)\b', item, re.I):
            add_constraint(db, t, re.sub(r'\s+ON\s+\[?PRIMARY\]?\s*$', '', item, flags=re.I))
        else:
            add_column(db, t, item)
    out.done()


def s_index(sess, m, out):
    db, t = sess.resolve(m.group(5), ('U', 'V'))
    name = parts(m.group(4))[-1]
    if any(ci(x['name'], name) for x in t.idx):
        raise SqlErr(1913, "The operation failed because an index or statistics with name '%s' already exists on table '%s.%s'."
                     % (name, db.schema_name(t.sch), t.name))
    kind = 'XML' if m.group(3) else (m.group(2) or 'NONCLUSTERED').upper()
    add_index(t, name, col_list(t, '(' + m.group(6) + ')'), kind, bool(m.group(1)))
    out.done()


def s_type(sess, m, out):
    p = parts(m.group(1))
    db, sid = sess.db, sess.db.schema_id(p[-2] if len(p) > 1 else 'dbo')
    if db.find_type(db.schema_name(sid), p[-1]):
        raise SqlErr(219, "The type '%s' already exists, or you do not have permission to create it." % p[-1])
    t = UType()
    t.base, _ = parse_type(db, m.group(2))
    t.base.null = not (m.group(3) or '').upper().startswith('NOT')
    db.next_type += 1
    t.id, t.name, t.sch = db.next_type, p[-1], sid
    db.types[t.id] = t
    out.done()


MODULES = {'VIEW': 'V', 'PROC': 'P', 'PROCEDURE': 'P', 'TRIGGER': 'TR', 'RULE': 'R', 'DEFAULT': 'D'}


def s_module(sess, m, out, text):
    kind = MODULES.get(m.group(1).upper())
    if not kind:
        kind = 'TF' if re.search(r'RETURNS\s+@\w+\s+TABLE', m.group(3), re.I) else 'IF' if re.search(r'RETURNS\s+TABLE', m.group(3), re.I) else 'FN'
    db, sid, name = sess.target(m.group(2))
    parent = 0
    if kind == 'TR':
        parent = resolve(db, P(r"ON {N}").search(m.group(3)).group(1), ('U', 'V'))[1].id
    Obj(db, name, sid, kind, parent, text.strip())
    out.done()


def s_insert(sess, m, out):
    db, t = sess.resolve(m.group(1), ('U',))
    names = [parts(x)[-1] for x in split_top(m.group(2))]
    tuples, rest = [], m.group(3).strip()
    while rest:
        end = paren(rest, 0)
        tuples.append([lit(x) for x in split_top(rest[1:end - 1])])
        rest = rest[end:].strip().lstrip(',').strip()
    out.done(0x10, insert(sess, db, t, names, tuples), 0xC3)


def s_bulk(sess, m, out):
    db, t = sess.resolve(m.group(1), ('U',))
    sess.bulk = (db, t, [parts(P(r"{N} (.*)").fullmatch(x).group(1))[-1] for x in split_top(m.group(2))])
    out.done()


def insert(sess, db, t, names, tuples):
    cols = [t.col(n) for n in names]
    new = []
    last = t.last
    ident = next((c for c in t.cols if c.ident), None)
    for vals in tuples:
        if len(vals) != len(cols):
            raise SqlErr(110, 'There are fewer columns in the INSERT statement than values specified in the VALUES clause.', 15)
        row = [None] * len(t.cols)
        for c, v in zip(cols, vals):
            if c.computed:
                raise SqlErr(271, "The column \"%s\" cannot be modified because it is either a computed column or is the result of a UNION operator." % c.name)
            row[c.id - 1] = conv(c, v)
        for c in t.cols:
            if c in cols or c.computed:
                continue
            if c.ident:
                row[c.id - 1] = c.ident[0] if last is None else last + c.ident[1]
            elif c.default:
                row[c.id - 1] = conv(c, lit(c.default.definition))
            elif c.rowversion:
                row[c.id - 1] = os.urandom(8)
            if c.null is False and row[c.id - 1] is None:
                raise SqlErr(515, "Cannot insert the value NULL into column '%s', table '%s.%s.%s'; column does not allow nulls. INSERT fails."
                             % (c.name, db.name, db.schema_name(t.sch), t.name))
        for c in cols:
            if not c.null and row[c.id - 1] is None:
                raise SqlErr(515, "Cannot insert the value NULL into column '%s', table '%s.%s.%s'; column does not allow nulls. INSERT fails."
                             % (c.name, db.name, db.schema_name(t.sch), t.name))
        if ident is not None and row[ident.id - 1] is not None:
            v = row[ident.id - 1]
            last = v if last is None else (max(last, v) if ident.ident[1] > 0 else min(last, v))
        new.append(row)
    for x in t.idx:
        if not x['unique']:
            continue
        pos = [t.col(n).id - 1 for n in x['cols']]
        seen = set()
        for r in t.rows + new:
            k = tuple(v.lower().rstrip() if isinstance(v, str) else v for v in (r[i] for i in pos))
            if k in seen:
                if x['pk'] or x['uq']:
                    raise SqlErr(2627, "Violation of %s constraint '%s'. Cannot insert duplicate key in object '%s.%s'. The duplicate key value is (%s)."
                                 % ('PRIMARY KEY' if x['pk'] else 'UNIQUE KEY', x['name'], db.schema_name(t.sch), t.name, ', '.join(map(str, k))), 14)
                raise SqlErr(2601, "Cannot insert duplicate key row in object '%s.%s' with unique index '%s'. The duplicate key value is (%s)."
                             % (db.schema_name(t.sch), t.name, x['name'], ', '.join(map(str, k))), 14)
            seen.add(k)
    t.rows.extend(new)
    t.last = last
    if sess.tran:
        sess.undo += [(t, r) for r in new]
    return len(new)


STATEMENTS = [(P(p), f) for p, f in [
    (r"USE {N}", s_use),
    (r"SET (FMTONLY|NO_BROWSETABLE|NOCOUNT|ANSI_\w+|QUOTED_IDENTIFIER|ARITHABORT|XACT_ABORT|CONCAT_NULL_YIELDS_NULL|IDENTITY_INSERT {N}) (ON|OFF)", s_set),
    (r"CREATE DATABASE {N}(?: ON .*)?", s_createdb),
    (r"CREATE LOGIN {N} WITH PASSWORD ~= ~{L}(?: ~, ~DEFAULT_DATABASE ~= ~{N})?", s_login),
    (r"ALTER AUTHORIZATION ON DATABASE ~:: ~{N} TO {N}", s_auth),
    (r"CREATE SCHEMA {N}(?: AUTHORIZATION {N})?", s_schema),
    (r"CREATE TABLE {N} ~\((.*)\)(?: ~ON ~\S+)?(?: ~TEXTIMAGE_ON ~\S+)?", s_table),
    (r"ALTER TABLE {N}(?: WITH (?:NO)?CHECK)? ADD (.*)", s_alter),
    (r"CREATE (UNIQUE )?(?:(CLUSTERED|NONCLUSTERED) )?(PRIMARY XML )?INDEX {N} ON {N} ~\((.*?)\).*", s_index),
    (r"CREATE TYPE {N} FROM (.*?)(?: (NOT NULL|NULL))?", s_type),
    (r"INSERT (?:INTO )?{N} ~\((.*?)\) ~VALUES ~(\(.*)", s_insert),
    (r"insert bulk {N} ~\((.*?)\)(?: with ~\([^()]*\))?", s_bulk),
]]
MODULE = P(r"CREATE (VIEW|PROC|PROCEDURE|FUNCTION|TRIGGER|RULE|DEFAULT) {N}(.*)")
KEYWORDS = re.compile(r'(CREATE|ALTER|INSERT|USE|SET|SELECT|EXEC|EXECUTE|DROP)\b', re.I)


def split_statements(sql):
    """Splits a batch where a statement keyword starts at nesting level 0; a module (view,
    procedure, ...) takes the rest of the batch."""
    out, start, depth, i, module = [], 0, 0, 0, False
    while i < len(sql) and not module:
        c = sql[i]
        if c in "'[\"":
            i = skip_quoted(sql, i)
            continue
        if sql.startswith('--', i):
            i = sql.find('\n', i) if '\n' in sql[i:] else len(sql)
            continue
        if sql.startswith('/*', i):
            i = sql.find('*/', i) + 2 if '*/' in sql[i:] else len(sql)
            continue
        depth += (c == '(') - (c == ')')
        if depth == 0 and c == ';':
            out.append(sql[start:i])
            start = i + 1
        elif depth == 0 and c.isalpha() and (i == 0 or not (sql[i - 1].isalnum() or sql[i - 1] in '_@#$.')):
            m = KEYWORDS.match(sql, i)
            if m:
                out.append(sql[start:i])
                start = i
                module = bool(MODULE.match(sql, i))
                i = m.end()
                continue
            while i < len(sql) and (sql[i].isalnum() or sql[i] == '_'):
                i += 1
            continue
        i += 1
    out.append(sql[start:])
    out = [re.sub(r'^(?:\s+|--[^\n]*|/\*.*?\*/)*', '', s, flags=re.S).strip() for s in out]
    return [s for s in out if s]


def run_batch(sess, sql, out):
    for stmt in split_statements(sql):
        try:
            run_statement(sess, stmt, out)
        except SqlErr as e:
            out.fail(e)
            return


def run_statement(sess, stmt, out):
    m = MODULE.match(stmt)
    if m:
        return s_module(sess, m, out, stmt)
    for pat, f in STATEMENTS:
        m = pat.fullmatch(stmt)
        if m:
            return f(sess, m, out)
    for pat, f in SELECTS:
        m = pat.fullmatch(stmt)
        if m:
            cols, rows = f(sess, m)
            return out.result(cols, rows, sess.fmtonly)
    raise SqlErr(102, "Incorrect syntax near '%s'." % stmt[:40], 15)


# ---------------------------------------------------------------- bulk load and transactions
def bulk_load(sess, data, out):
    if not sess.bulk:
        raise SqlErr(4804, 'While reading current row from host, a premature end-of-message was encountered.')
    db, t, names = sess.bulk
    sess.bulk = None
    if data[0] != 0x81:
        raise SqlErr(4804, 'While reading current row from host, a premature end-of-message was encountered.')
    n, p, cols = struct.unpack_from('<H', data, 1)[0], 3, []
    for _ in range(n):
        c, p = read_type(data, p + 6)
        c.name = data[p + 1:p + 1 + 2 * data[p]].decode('utf-16-le')
        p += 1 + 2 * data[p]
        cols.append(c)
    rows = []
    while p < len(data) and data[p] == 0xD1:
        p += 1
        row = []
        for c in cols:
            v, p = decode(c, data, p)
            row.append(v)
        rows.append(row)
    if data[p:p + 1] != b'\xfd':
        raise SqlErr(4804, 'While reading current row from host, a premature end-of-message was encountered.')
    count = insert(sess, db, t, names[:len(cols)], rows)
    out.done(0x10, count, 0xF0)


def rollback(sess):
    """Takes out the rows that the open transaction inserted."""
    gone = set(id(r) for t, r in sess.undo)
    for t in set(t for t, r in sess.undo):
        t.rows = [r for r in t.rows if id(r) not in gone]


def tran_request(sess, data, out):
    p = struct.unpack_from('<I', data, 0)[0]
    req = struct.unpack_from('<H', data, p)[0]
    if req == 5:
        if not sess.tran:
            sess.tran, sess.undo = os.urandom(8), []
        out.env(8, b'\x08' + sess.tran, b'\0')
    elif req in (7, 8):
        old = sess.tran or b'\0' * 8
        if req == 8:
            rollback(sess)
        sess.tran, sess.undo = None, []
        out.env(9 if req == 7 else 10, b'\0', b'\x08' + old)
    out.done()


# ---------------------------------------------------------------- connection
def login7(data):
    u16 = lambda o: struct.unpack_from('<H', data, o)[0]
    text = lambda o: data[u16(o):u16(o) + 2 * u16(o + 2)]
    pw = bytes(((b ^ 0xA5) << 4 & 0xF0) | ((b ^ 0xA5) >> 4) for b in text(44))
    return (text(40).decode('utf-16-le'), pw.decode('utf-16-le'), text(68).decode('utf-16-le'),
            struct.unpack_from('<I', data, 8)[0], data[25] & 0x80)


class Handler(socketserver.BaseRequestHandler):
    def packet(self):
        head = self.recv(8)
        body = self.recv(struct.unpack('>H', head[2:4])[0] - 8)
        return head[0], head[1], body

    def recv(self, n):
        b = b''
        while len(b) < n:
            chunk = self.request.recv(n - len(b))
            if not chunk:
                raise EOFError
            b += chunk
        return b

    def message(self):
        typ, status, data = self.packet()
        first = status
        while not status & 1:
            t2, status, more = self.packet()
            if t2 == 6:
                return 6, status, b''
            data += more
        return typ, first, data

    def send(self, payload):
        size = self.size - 8
        for i in range(0, max(len(payload), 1), size):
            chunk = payload[i:i + size]
            last = i + size >= len(payload)
            self.request.sendall(struct.pack('>BBHHBB', 4, 1 if last else 0, len(chunk) + 8, 51, 1, 0) + chunk)

    def handle(self):
        self.size = 4096
        try:
            typ, _, data = self.message()
            if typ == 0x12:
                opts = [(0, b'\x0b\x00\x08\x34\x00\x00'), (1, b'\x02'), (2, b'\x00'), (3, b''), (4, b'\x00')]
                off, head, body = 5 * len(opts) + 1, b'', b''
                for tok, val in opts:
                    head += struct.pack('>BHH', tok, off + len(body), len(val))
                    body += val
                self.send(head + b'\xff' + body)
                typ, _, data = self.message()
            sess = self.login(data) if typ == 0x10 else None
            while sess:
                typ, status, data = self.message()
                out = Out()
                with LOCK:
                    if status & 0x08:
                        rollback(sess)
                        sess.db, sess.fmtonly, sess.bulk, sess.tran, sess.undo = sess.home, False, None, None, []
                        out.env(18, b'\0', b'\0')
                    try:
                        if typ == 1:
                            run_batch(sess, data[struct.unpack_from('<I', data)[0]:].decode('utf-16-le'), out)
                        elif typ == 7:
                            bulk_load(sess, data, out)
                        elif typ == 0x0E:
                            tran_request(sess, data, out)
                        elif typ == 6:
                            out.done(0x20)
                        else:
                            raise SqlErr(102, 'Unsupported request type %d.' % typ, 15)
                    except SqlErr as e:
                        out.fail(e)
                self.send(out.finish())
        except (EOFError, ConnectionError):
            pass

    def login(self, data):
        user, pw, dbname, size, integrated = login7(data)
        out = Out()
        with LOCK:
            login = next((l for k, l in SERVER.logins.items() if ci(k, user)), None)
            try:
                if integrated:
                    raise SqlErr(18452, 'Login failed. The login is from an untrusted domain and cannot be used with Windows authentication.', 14)
                if not login or login.password != pw:
                    raise SqlErr(18456, "Login failed for user '%s'." % user, 14)
                db = SERVER.db(dbname or login.default_db, 0)
                if not db:
                    out.message(SqlErr(4060, 'Cannot open database "%s" requested by the login. The login failed.' % dbname, 11))
                    raise SqlErr(18456, "Login failed for user '%s'." % user, 14)
            except SqlErr as e:
                out.fail(e)
                self.send(out.finish())
                return None
        self.size = min(max(size, 512), 32767)
        out.env(1, out.bvar(db.name), out.bvar('master'))
        out.env(7, b'\x05' + COLL, b'\0')
        out.env(2, out.bvar('us_english'), out.bvar(''))
        prog = 'Microsoft SQL Server'
        body = b'\x01\x74\x00\x00\x04' + out.bvar(prog) + b'\x0b\x00\x08\x34'
        out.b += b'\xAD' + struct.pack('<H', len(body)) + body
        out.env(4, out.bvar(str(self.size)), out.bvar('4096'))
        self.send(out.finish())
        return Session(login, db)


def run_script(path):
    sess = Session(Login('sa', None, SA_SID), SERVER.dbs['master'])
    with open(path, encoding='utf-8-sig') as f:
        for batch in re.split(r'^\s*GO\s*$', f.read(), flags=re.M | re.I):
            out = Out()
            run_batch(sess, batch, out)
            if out.errors:
                raise SystemExit('%s: %s' % (path, out.errors[0]))


class Server4(socketserver.ThreadingTCPServer):
    allow_reuse_address, daemon_threads = True, True


class Server6(Server4):
    address_family = socket.AF_INET6


def main():
    for path in sys.argv[1:]:
        run_script(path)
    port = int(os.environ.get('TDS_PORT', '1433'))
    servers = [Server4(('127.0.0.1', port), Handler)]
    try:
        servers.append(Server6(('::1', port), Handler))
    except OSError:
        pass
    for s in servers[1:]:
        threading.Thread(target=s.serve_forever, daemon=True).start()
    print('listening on localhost:%d' % port, flush=True)
    servers[0].serve_forever()


if __name__ == '__main__':
    main()
