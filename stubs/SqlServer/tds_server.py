#!/usr/bin/env python3
"""Stand-in for Microsoft SQL Server, which no machine here has.

A small server on loopback that speaks the part of TDS 7.4 that the SqlClient of Mono sends:
pre-login, login, SQL batches, procedure calls with input and output parameters (sp_executesql
among them), result sets, return status and errors. It does no work of its own: every statement
and every procedure call goes to PostgreSQL.

- A SQL batch is run as it is.
- sp_executesql runs its statement with the @names turned into query parameters.
- A procedure call [schema.]name runs the PostgreSQL routine of that schema and name (dbo is
  public). A function is called with SELECT * FROM and its rows come back as a result set. A
  procedure is called with CALL: its INOUT parameters come back as the output parameters of the
  same name, an INOUT parameter named return_value as the return status, and each INOUT of type
  refcursor, opened by the procedure, as a result set.
- The parameter discovery of SqlCommandBuilder.DeriveParameters (sp_procedure_params_100_managed)
  is answered from PostgreSQL's catalogue of the routine's parameters.

usage: tds_server.py --port 1433 --dsn "host=127.0.0.1 port=5433 dbname=brimebex user=postgres"
"""
import argparse
import datetime
import decimal
import re
import socket
import socketserver
import struct
import threading
import uuid

import psycopg2
import psycopg2.extensions

COLLATION = bytes([0x09, 0x04, 0xD0, 0x00, 0x34])  # Latin1_General_CI_AS
MAX = 0xFFFF
PLP_NULL = 0xFFFFFFFFFFFFFFFF

# SqlDbType values and OLE DB type codes for the parameter discovery, by PostgreSQL type
SQL_TYPES = {
    'integer': (8, 3, 'int'), 'smallint': (16, 2, 'smallint'), 'bigint': (0, 20, 'bigint'),
    'boolean': (2, 11, 'bit'), 'numeric': (5, 131, 'decimal'), 'double precision': (6, 5, 'float'),
    'real': (13, 4, 'real'), 'text': (12, 130, 'nvarchar'), 'character varying': (22, 129, 'varchar'),
    'character': (3, 129, 'char'), 'timestamp without time zone': (4, 135, 'datetime'),
    'timestamp with time zone': (4, 135, 'datetime'), 'date': (31, 133, 'date'),
    'bytea': (21, 128, 'varbinary'), 'uuid': (14, 72, 'uniqueidentifier'), 'xml': (25, 141, 'xml'),
}


class TdsError(Exception):
    pass


# ---------------------------------------------------------------- encoding helpers

def b_varchar(text):
    return bytes([len(text)]) + text.encode('utf-16-le')


def us_varchar(text):
    return struct.pack('<H', len(text)) + text.encode('utf-16-le')


def done(token, status, count=None, select=False):
    if count is not None:
        status |= 0x10
    return struct.pack('<BHHQ', token, status, 0xC1 if select else 0, count or 0)


def error_token(message, number=50000):
    body = struct.pack('<iBB', number, 1, 16) + us_varchar(message) + b_varchar('brimebex') + b_varchar('') + struct.pack('<i', 1)
    return struct.pack('<BH', 0xAA, len(body)) + body


def envchange(kind, new, old):
    body = bytes([kind]) + new + old
    return struct.pack('<BH', 0xE3, len(body)) + body


def plp(data):
    if data is None:
        return struct.pack('<Q', PLP_NULL)
    out = struct.pack('<Q', len(data))
    if data:
        out += struct.pack('<I', len(data)) + data
    return out + struct.pack('<I', 0)


def datetime2_bytes(value, scale=7):
    if isinstance(value, datetime.datetime):
        if value.tzinfo is not None:
            value = value.astimezone(datetime.timezone.utc).replace(tzinfo=None)
        date, time = value.date(), value.time()
    else:
        date, time = value, datetime.time()
    ticks = ((time.hour * 60 + time.minute) * 60 + time.second) * 10 ** 7 + time.microsecond * 10
    ticks //= 10 ** (7 - scale)
    size = 3 if scale <= 2 else 4 if scale <= 4 else 5
    days = (date - datetime.date(1, 1, 1)).days
    return ticks.to_bytes(size, 'little') + days.to_bytes(3, 'little')


class Column:
    """How a value of one TDS type is described and written."""

    def __init__(self, kind, size=0, precision=38, scale=0):
        self.kind, self.size, self.precision, self.scale = kind, size, precision, scale
        self.ansi = False
        self._type_info = None

    @staticmethod
    def for_pg(type_code, values):
        name = psycopg2.extensions.string_types.get(type_code)
        name = name.name if name else ''
        if name in ('INTEGER', 'LONGINTEGER'):
            if type_code == 21:
                return Column('int', 2)
            return Column('int', 8 if type_code == 20 else 4)
        if name == 'BOOLEAN':
            return Column('bit', 1)
        if name == 'FLOAT':
            return Column('float', 4 if type_code == 700 else 8)
        if name == 'DECIMAL':
            scale = max([-v.as_tuple().exponent for v in values if isinstance(v, decimal.Decimal) and v.is_finite()] + [0])
            return Column('decimal', 17, 38, min(scale, 38))
        if name in ('DATETIME', 'DATETIMETZ', 'DATE'):
            return Column('datetime2', scale=7)
        if name == 'BINARY':
            return Column('binary', MAX)
        return Column('text', MAX)

    def type_info(self):
        if self._type_info is not None:
            return self._type_info
        if self.kind == 'int':
            return bytes([0x26, self.size])
        if self.kind == 'bit':
            return bytes([0x68, 1])
        if self.kind == 'float':
            return bytes([0x6D, self.size])
        if self.kind == 'decimal':
            return bytes([0x6A, 17, self.precision, self.scale])
        if self.kind == 'datetime2':
            return bytes([0x2A, self.scale])
        if self.kind == 'binary':
            return bytes([0xA5]) + struct.pack('<H', MAX)
        return bytes([0xE7]) + struct.pack('<H', MAX) + COLLATION

    def value(self, value):
        """A value as this column's TDS type writes it; parameters echo the type they came with."""
        kind = self.kind
        if kind in ('int', 'bit', 'float', 'decimal', 'datetime2', 'datetime', 'date', 'guid'):
            if value is None:
                return b'\x00'
            if kind == 'int':
                return bytes([self.size]) + int(value).to_bytes(self.size, 'little', signed=True)
            if kind == 'bit':
                return b'\x01' + (b'\x01' if value else b'\x00')
            if kind == 'float':
                return bytes([self.size]) + struct.pack('<f' if self.size == 4 else '<d', float(value))
            if kind == 'decimal':
                scaled = int((decimal.Decimal(value) * (decimal.Decimal(10) ** self.scale)).to_integral_value())
                magnitude = abs(scaled).to_bytes(16, 'little')
                return bytes([17, 0 if scaled < 0 else 1]) + magnitude
            if kind == 'datetime2':
                data = datetime2_bytes(value, self.scale)
                return bytes([len(data)]) + data
            if kind == 'date':
                return b'\x03' + (value - datetime.date(1, 1, 1)).days.to_bytes(3, 'little')
            if kind == 'guid':
                return b'\x10' + uuid.UUID(str(value)).bytes_le
            if isinstance(value, datetime.date) and not isinstance(value, datetime.datetime):
                value = datetime.datetime.combine(value, datetime.time())
            if self.size == 4:
                minutes = int((value - datetime.datetime(1900, 1, 1)).total_seconds() // 60)
                return b'\x04' + struct.pack('<HH', minutes // 1440, minutes % 1440)
            delta = value - datetime.datetime(1900, 1, 1)
            ticks = round((delta.seconds + delta.microseconds / 10 ** 6) * 300)
            return b'\x08' + struct.pack('<iI', delta.days, ticks)
        if kind in ('text', 'binary'):
            if value is not None:
                if kind == 'binary':
                    value = bytes(value)
                else:
                    value = str(value).encode('latin-1' if self.ansi else 'utf-16-le')
            if self.size == MAX:
                return plp(value)
            if value is None:
                return struct.pack('<H', MAX)
            return struct.pack('<H', len(value)) + value
        raise TdsError('cannot write a value of type ' + kind)


# ---------------------------------------------------------------- reading requests

class Reader:
    def __init__(self, data):
        self.data, self.pos = data, 0

    def take(self, count):
        chunk = self.data[self.pos:self.pos + count]
        self.pos += count
        return chunk

    def unpack(self, fmt):
        values = struct.unpack_from(fmt, self.data, self.pos)
        self.pos += struct.calcsize(fmt)
        return values if len(values) > 1 else values[0]

    def b_varchar(self):
        return self.take(self.unpack('<B') * 2).decode('utf-16-le')

    def us_varchar(self):
        return self.take(self.unpack('<H') * 2).decode('utf-16-le')

    def skip_all_headers(self):
        total = self.unpack('<I')
        self.pos += total - 4

    def plp(self):
        total = self.unpack('<Q')
        if total == PLP_NULL:
            return None
        data = b''
        while True:
            size = self.unpack('<I')
            if size == 0:
                return data
            data += self.take(size)

    def parameter_type(self):
        """TYPE_INFO of an RPC parameter, as a Column that can also write an output value."""
        start = self.pos
        code = self.unpack('<B')
        if code in (0x26, 0x68, 0x6D, 0x6F, 0x6E, 0x24):
            size = self.unpack('<B')
            kind = {0x26: 'int', 0x68: 'bit', 0x6D: 'float', 0x6F: 'datetime', 0x6E: 'money', 0x24: 'guid'}[code]
            column = Column(kind, size)
        elif code in (0x6A, 0x6C):
            self.unpack('<B')
            column = Column('decimal', 17, *self.unpack('<BB'))
        elif code in (0x2A, 0x29, 0x2B):
            column = Column('datetime2', 0, 0, self.unpack('<B'))
        elif code == 0x28:
            column = Column('date')
        elif code in (0xA7, 0xAF, 0xE7, 0xEF):
            size = self.unpack('<H')
            self.take(5)
            column = Column('text', size)
            column.ansi = code in (0xA7, 0xAF)
        elif code in (0xA5, 0xAD):
            column = Column('binary', self.unpack('<H'))
        elif code in (0x23, 0x63, 0x22):
            self.unpack('<i')
            if code != 0x22:
                self.take(5)
            column = Column('binary' if code == 0x22 else 'text', 'long')
            column.ansi = code == 0x23
        elif code == 0xF1:
            if self.unpack('<B'):
                self.b_varchar(), self.b_varchar(), self.us_varchar()
            column = Column('text', MAX)
        else:
            raise TdsError('unsupported parameter type 0x%02x' % code)
        column.code = code
        column._type_info = self.data[start:self.pos]
        return column

    def parameter_value(self, column):
        kind = column.kind
        if kind in ('int', 'bit', 'float', 'decimal', 'datetime2', 'datetime', 'date', 'guid', 'money'):
            size = self.unpack('<B')
            if size == 0:
                return None
            raw = self.take(size)
            if kind == 'int':
                return int.from_bytes(raw, 'little', signed=True)
            if kind == 'bit':
                return raw[0] != 0
            if kind == 'float':
                return struct.unpack('<f' if size == 4 else '<d', raw)[0]
            if kind == 'guid':
                return str(uuid.UUID(bytes_le=raw))
            if kind == 'money':
                units = int.from_bytes(raw[4:] + raw[:4], 'little', signed=True) if size == 8 else int.from_bytes(raw, 'little', signed=True)
                return decimal.Decimal(units) / 10000
            if kind == 'decimal':
                units = int.from_bytes(raw[1:], 'little')
                return (decimal.Decimal(units if raw[0] else -units)) / (decimal.Decimal(10) ** column.scale)
            if kind == 'datetime':
                if size == 4:
                    days, minutes = struct.unpack('<HH', raw)
                    return datetime.datetime(1900, 1, 1) + datetime.timedelta(days=days, minutes=minutes)
                days, ticks = struct.unpack('<iI', raw)
                # kept in 1/300 s, and read as SqlClient reads it: to the nearest millisecond
                return datetime.datetime(1900, 1, 1) + datetime.timedelta(days=days, milliseconds=(ticks * 20 + 3) // 6)
            days = int.from_bytes(raw[-3:], 'little')
            date = datetime.date(1, 1, 1) + datetime.timedelta(days=days)
            if kind == 'date':
                return date
            ticks = int.from_bytes(raw[:-3], 'little') * 10 ** (7 - column.scale)
            return datetime.datetime.combine(date, datetime.time()) + datetime.timedelta(microseconds=ticks // 10)
        if column.size == MAX:
            raw = self.plp()
        elif column.size == 'long':
            size = self.unpack('<i')
            raw = None if size == -1 else self.take(size)
        else:
            size = self.unpack('<H')
            raw = None if size == MAX else self.take(size)
        if raw is None or kind == 'binary':
            return raw
        return raw.decode('latin-1' if column.ansi else 'utf-16-le')


# ---------------------------------------------------------------- the session

class Session(socketserver.BaseRequestHandler):
    dsn = None

    def setup(self):
        self.packet_size = 4096
        self.database = None

    def handle(self):
        try:
            while True:
                kind, payload = self.read_message()
                if kind is None:
                    return
                if kind == 0x12:
                    self.send(self.prelogin())
                elif kind == 0x10:
                    self.send(self.login(payload))
                elif kind == 0x01:
                    self.send(self.batch(payload))
                elif kind == 0x03:
                    self.send(self.rpc(payload))
                elif kind == 0x06:
                    self.send(done(0xFD, 0x20))
                elif kind == 0x0E:
                    self.send(done(0xFD, 0))
                else:
                    self.send(error_token('unsupported request %d' % kind) + done(0xFD, 0x02))
        except (ConnectionError, OSError):
            pass
        finally:
            if self.database is not None:
                self.database.close()

    def read_message(self):
        kind, payload = None, b''
        while True:
            header = self.receive(8)
            if header is None:
                return None, None
            kind, status, length = struct.unpack('>BBH', header[:4])
            payload += self.receive(length - 8) or b''
            if status & 0x01:
                return kind, payload

    def receive(self, count):
        data = b''
        while len(data) < count:
            chunk = self.request.recv(count - len(data))
            if not chunk:
                return None
            data += chunk
        return data

    def send(self, data):
        size = self.packet_size - 8
        chunks = [data[i:i + size] for i in range(0, len(data), size)] or [b'']
        for number, chunk in enumerate(chunks):
            last = number == len(chunks) - 1
            self.request.sendall(struct.pack('>BBHHBB', 0x04, 1 if last else 0, len(chunk) + 8, 0, (number + 1) % 256, 0) + chunk)

    def prelogin(self):
        options = [(0, bytes([15, 0, 7, 208, 0, 0])), (1, b'\x02'), (2, b'\x00'), (3, b''), (4, b'\x00')]
        offset = len(options) * 5 + 1
        head, body = b'', b''
        for token, value in options:
            head += struct.pack('>BHH', token, offset + len(body), len(value))
            body += value
        return head + b'\xff' + body

    def login(self, payload):
        self.packet_size = struct.unpack_from('<I', payload, 8)[0] or 4096
        self.database = psycopg2.connect(self.dsn)
        ack = b'\x01' + bytes([0x74, 0, 0, 4]) + b_varchar('Microsoft SQL Server') + bytes([15, 0, 7, 208])
        return (envchange(1, b_varchar('brimebex'), b_varchar('master'))
                + envchange(7, b'\x05' + COLLATION, b'\x00')
                + envchange(4, b_varchar(str(self.packet_size)), b_varchar('4096'))
                + struct.pack('<BH', 0xAD, len(ack)) + ack
                + done(0xFD, 0))

    # -------------------------------------------------------------- work for PostgreSQL

    def run(self, work):
        """Runs work(cursor) in one transaction; a PostgreSQL error becomes a TDS error."""
        try:
            with self.database.cursor() as cursor:
                result = work(cursor)
            self.database.commit()
            return result
        except (psycopg2.Error, TdsError) as e:
            print('error:', e, flush=True)
            self.database.rollback()
            message = getattr(e, 'pgerror', None) or str(e)
            return error_token(message.strip()) + done(0xFD, 0x02)

    def result_set(self, cursor, rows=None):
        if rows is None:
            rows = cursor.fetchall()
        columns = [Column.for_pg(d.type_code, [r[i] for r in rows]) for i, d in enumerate(cursor.description)]
        out = struct.pack('<BH', 0x81, len(columns))
        for column, description in zip(columns, cursor.description):
            out += struct.pack('<IH', 0, 0x0009) + column.type_info() + b_varchar(description.name)
        for row in rows:
            out += b'\xd1' + b''.join(c.value(v) for c, v in zip(columns, row))
        return out, len(rows)

    def batch(self, payload):
        reader = Reader(payload)
        reader.skip_all_headers()
        sql = payload[reader.pos:].decode('utf-16-le')
        return self.run(lambda cursor: self.statement(cursor, sql, None, 0xFD))

    def statement(self, cursor, sql, parameters, token):
        if re.match(r'\s*set\s', sql, re.I) and not re.match(r'\s*set\s+(session|local|role|search_path)', sql, re.I):
            return done(token, 0)
        cursor.execute(sql, parameters)
        if cursor.description is None:
            return done(token, 0, cursor.rowcount if cursor.rowcount >= 0 else None)
        data, count = self.result_set(cursor)
        return data + done(token, 0, count, True)

    def rpc(self, payload):
        reader = Reader(payload)
        reader.skip_all_headers()
        length = reader.unpack('<H')
        name = {10: 'sp_executesql'}.get(reader.unpack('<H'), '?') if length == MAX else reader.take(length * 2).decode('utf-16-le')
        reader.unpack('<H')
        parameters = []
        while reader.pos < len(reader.data) and reader.data[reader.pos] not in (0x80, 0xFF, 0xFE):
            parameter_name = reader.b_varchar()
            status = reader.unpack('<B')
            column = reader.parameter_type()
            parameters.append((parameter_name, status, column, reader.parameter_value(column)))
        parts = [p.strip('[]"') for p in name.split('.')]
        routine = parts[-1].lower()
        if routine == 'sp_executesql':
            return self.run(lambda cursor: self.execute_sql(cursor, parameters))
        if routine.startswith('sp_procedure_params'):
            return self.run(lambda cursor: self.discover(cursor, parameters))
        schema = parts[-2].lower() if len(parts) > 1 and parts[-2].lower() != 'dbo' else 'public'
        return self.run(lambda cursor: self.call(cursor, schema, routine, parameters))

    def execute_sql(self, cursor, parameters):
        sql = parameters[0][3].replace('%', '%%')
        values = {p[0].lstrip('@').lower(): p[3] for p in parameters[2:]}
        sql = re.sub(r"('[^']*')|@(\w+)", lambda m: m.group(1) or '%%(%s)s' % m.group(2).lower(), sql)
        return self.statement(cursor, sql, values, 0xFF) + struct.pack('<Bi', 0x79, 0) + done(0xFE, 0)

    def routine(self, cursor, schema, name):
        cursor.execute(
            "SELECT p.prokind, coalesce(p.proargnames, '{}'::text[]), p.proargmodes::text[], "
            "coalesce(p.proallargtypes, p.proargtypes::oid[])::int[], format_type(p.prorettype, NULL) "
            "FROM pg_proc p JOIN pg_namespace n ON n.oid = p.pronamespace "
            "WHERE lower(n.nspname) = %s AND lower(p.proname) = %s", (schema, name))
        found = cursor.fetchone()
        if found is None:
            raise TdsError("Could not find stored procedure '%s.%s'." % (schema, name))
        kind, names, modes, types, returns = found
        arguments = []
        for position, type_oid in enumerate(types):
            cursor.execute('SELECT format_type(%s, NULL)', (type_oid,))
            arguments.append((names[position] if position < len(names) else '',
                              modes[position] if modes else 'i', cursor.fetchone()[0]))
        return kind, arguments, returns

    def call(self, cursor, schema, name, parameters):
        kind, arguments, returns = self.routine(cursor, schema, name)
        given = {p[0].lstrip('@').lower(): p for p in parameters}
        names, values = [], []
        for argument, mode, type_name in arguments:
            if mode == 't' or (kind == 'f' and mode == 'o'):
                continue
            if type_name == 'refcursor':
                value = 'cursor_' + argument
            else:
                value = given[argument.lower()][3] if argument.lower() in given else None
            names.append('"%s" => %%s::%s' % (argument, type_name))
            values.append(value)
        target = '"%s"."%s"(%s)' % (schema, name, ', '.join(names))
        out = b''
        status = 0
        outputs = {}
        if kind == 'p':
            cursor.execute('CALL ' + target, values)
            row = cursor.fetchone() if cursor.description else ()
            returned = [a for a in arguments if a[1] in ('b', 'o')]
            for (argument, mode, type_name), value in zip(returned, row):
                if type_name == 'refcursor':
                    if value is not None:
                        cursor.execute('FETCH ALL FROM "%s"' % value)
                        data, count = self.result_set(cursor)
                        out += data + done(0xFF, 0x01, count, True)
                elif argument.lower() == 'return_value':
                    status = value or 0
                else:
                    outputs[argument.lower()] = value
        else:
            cursor.execute('SELECT * FROM ' + target, values)
            if returns != 'void':
                data, count = self.result_set(cursor)
                out += data + done(0xFF, 0x01, count, True)
        out += struct.pack('<Bi', 0x79, status)
        for ordinal, (parameter_name, flags, column, value) in enumerate(parameters):
            if flags & 0x01:
                value = outputs.get(parameter_name.lstrip('@').lower(), value)
                body = struct.pack('<H', ordinal) + b_varchar(parameter_name) + b'\x01' + struct.pack('<IH', 0, 0x0009)
                out += b'\xac' + body + column.type_info() + column.value(value)
        return out + done(0xFE, 0)

    def discover(self, cursor, parameters):
        given = {p[0].lstrip('@').lower(): p[3] for p in parameters}
        name = given['procedure_name'].strip('[]"').lower()
        schema = (given.get('procedure_schema') or 'public').strip('[]"').lower()
        kind, arguments, returns = self.routine(cursor, 'public' if schema == 'dbo' else schema, name)
        rows = [('@RETURN_VALUE', 4, 8, None, 10, 0, None, 3, 'int')]
        for argument, mode, type_name in arguments:
            if mode == 't' or type_name == 'refcursor' or argument.lower() == 'return_value' or (kind == 'f' and mode == 'o'):
                continue
            managed, ole_db, sql_name = SQL_TYPES.get(type_name, (12, 130, 'nvarchar'))
            precision, scale = (38, 8) if sql_name == 'decimal' else (None, None)
            rows.append(('@' + argument, {'i': 1, 'b': 2, 'o': 3}[mode], managed,
                         0 if managed in (12, 22, 21) else None, precision, scale,
                         7 if managed in (4, 31) else None, ole_db, sql_name))
        columns = [('PARAMETER_NAME', 'text'), ('PARAMETER_TYPE', 'smallint'), ('MANAGED_DATA_TYPE', 'smallint'),
                   ('CHARACTER_MAXIMUM_LENGTH', 'int'), ('NUMERIC_PRECISION', 'smallint'), ('NUMERIC_SCALE', 'smallint'),
                   ('SS_DATETIME_PRECISION', 'smallint'), ('DATA_TYPE', 'smallint'), ('TYPE_NAME', 'text')]
        out = struct.pack('<BH', 0x81, len(columns))
        writers = []
        for column_name, type_name in columns:
            column = Column('text', MAX) if type_name == 'text' else Column('int', 2 if type_name == 'smallint' else 4)
            writers.append(column)
            out += struct.pack('<IH', 0, 0x0009) + column.type_info() + b_varchar(column_name)
        for row in rows:
            out += b'\xd1' + b''.join(w.value(v) for w, v in zip(writers, row))
        return out + done(0xFF, 0x01, len(rows), True) + struct.pack('<Bi', 0x79, 0) + done(0xFE, 0)


class Server(socketserver.ThreadingTCPServer):
    allow_reuse_address = True
    daemon_threads = True


def main():
    parser = argparse.ArgumentParser(description=__doc__.splitlines()[0])
    parser.add_argument('--host', default='127.0.0.1')
    parser.add_argument('--port', type=int, default=1433)
    parser.add_argument('--dsn', required=True)
    options = parser.parse_args()
    Session.dsn = options.dsn
    with Server((options.host, options.port), Session) as server:
        server.serve_forever()


if __name__ == '__main__':
    main()
