// Stand-in for SQL Server for this project's tests and local runs (SQL Server cannot run here).
// This file speaks TDS 7.4 with System.Data.SqlClient: PRELOGIN (no encryption), LOGIN7, SQL batches,
// RPC sp_executesql with typed parameters, transaction manager requests, attention; and writes the
// response tokens (ENVCHANGE, LOGINACK, COLMETADATA, ROW, DONE, ERROR, RETURNSTATUS).
using System.Buffers.Binary;
using System.Net.Sockets;
using System.Numerics;
using System.Text;

namespace SqlServerStandIn;

enum CT { Int, Bit, Float, Decimal, DateTime, NVarChar, VarBinary }

sealed record OutCol(string Name, CT Type);

/// <summary>Builds the token stream of one response.</summary>
sealed class TokenWriter
{
    public const ushort DoneMore = 0x1, DoneError = 0x2, DoneCount = 0x10, DoneAttn = 0x20;
    static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 }; // SQL_Latin1_General_CP1_CI_AS
    static readonly DateTime Epoch = new(1900, 1, 1);

    readonly MemoryStream ms = new();
    readonly BinaryWriter b;

    public TokenWriter() { b = new BinaryWriter(ms, Encoding.Unicode); }

    public byte[] ToArray() => ms.ToArray();

    void BVarChar(string s) { b.Write((byte)s.Length); b.Write(Encoding.Unicode.GetBytes(s)); }

    public void Done(bool inProc, ushort status, ushort cmd, long count) => Done(inProc ? (byte)0xFF : (byte)0xFD, status, cmd, count);

    public void Done(byte token, ushort status, ushort cmd, long count)
    {
        b.Write(token); b.Write(status); b.Write(cmd); b.Write(count);
    }

    public void Error(int number, string message)
    {
        if (message.Length > 4000) message = message[..4000];
        string server = Environment.MachineName;
        b.Write((byte)0xAA);
        b.Write((ushort)(4 + 1 + 1 + 2 + message.Length * 2 + 1 + server.Length * 2 + 1 + 4));
        // State is always 1, class 16, procedure name empty and line number 1, whatever SQL Server
        // would report for the error.
        b.Write(number); b.Write((byte)1); b.Write((byte)16);
        b.Write((ushort)message.Length); b.Write(Encoding.Unicode.GetBytes(message));
        BVarChar(server); BVarChar(""); b.Write(1);
    }

    public void EnvChange(byte type, string newValue, string oldValue)
    {
        b.Write((byte)0xE3); b.Write((ushort)(3 + 2 * (newValue.Length + oldValue.Length)));
        b.Write(type); BVarChar(newValue); BVarChar(oldValue);
    }

    public void EnvChange(byte type, byte[] newValue, byte[] oldValue)
    {
        b.Write((byte)0xE3); b.Write((ushort)(3 + newValue.Length + oldValue.Length));
        b.Write(type); b.Write((byte)newValue.Length); b.Write(newValue); b.Write((byte)oldValue.Length); b.Write(oldValue);
    }

    public void LoginAck()
    {
        const string prog = "Microsoft SQL Server";
        b.Write((byte)0xAD); b.Write((ushort)(1 + 4 + 1 + prog.Length * 2 + 4));
        // Always acknowledges TDS 7.4 and server version 12.0.2000, whatever the client asked for.
        b.Write((byte)1); b.Write(new byte[] { 0x74, 0x00, 0x00, 0x04 });
        BVarChar(prog); b.Write(new byte[] { 12, 0, 0x07, 0xD0 });
    }

    public void ReturnStatus(int value) { b.Write((byte)0x79); b.Write(value); }

    /// <summary>
    /// All time types map to CT.DateTime, so date, time, datetime2 and datetimeoffset values go out
    /// as DATETIME with 1/300-second precision, and offsets are dropped. long goes out as a 4-byte
    /// INT rather than bigint.
    /// </summary>
    public static CT Classify(Type t) =>
        t == typeof(int) || t == typeof(long) || t == typeof(short) || t == typeof(byte) ? CT.Int
        : t == typeof(bool) ? CT.Bit
        : t == typeof(double) || t == typeof(float) ? CT.Float
        : t == typeof(decimal) ? CT.Decimal
        : t == typeof(DateTime) || t == typeof(DateOnly) || t == typeof(DateTimeOffset) || t == typeof(TimeSpan) || t == typeof(TimeOnly) ? CT.DateTime
        : t == typeof(byte[]) ? CT.VarBinary
        : CT.NVarChar;

    static DateTime AsDateTime(object v) => v switch
    {
        DateTime d => d,
        DateOnly d => d.ToDateTime(TimeOnly.MinValue),
        DateTimeOffset d => d.DateTime,
        TimeSpan t => Epoch.Add(t),
        TimeOnly t => Epoch.Add(t.ToTimeSpan()),
        _ => Convert.ToDateTime(v)
    };

    static string AsString(object v) => v switch
    {
        string s => s,
        DateTime d => d.ToString("yyyy-MM-dd HH:mm:ss.fff"),
        _ => Convert.ToString(v, System.Globalization.CultureInfo.InvariantCulture) ?? ""
    };

    /// <summary>COLMETADATA and one ROW per row. Strings and binaries longer than 4000 chars / 8000 bytes go as (max) types.</summary>
    public void Result(OutCol[] cols, List<object?[]> rows)
    {
        int n = cols.Length;
        var max = new bool[n];
        var scale = new byte[n];
        for (int i = 0; i < n; i++)
            foreach (var row in rows)
            {
                var v = row[i];
                if (v == null) continue;
                if (cols[i].Type == CT.NVarChar && AsString(v).Length > 4000) max[i] = true;
                if (cols[i].Type == CT.VarBinary && ((byte[])v).Length > 8000) max[i] = true;
                if (cols[i].Type == CT.Decimal) scale[i] = Math.Max(scale[i], ((decimal)v).Scale);
            }
        b.Write((byte)0x81); b.Write((ushort)n);
        for (int i = 0; i < n; i++)
        {
            b.Write(0); b.Write((ushort)0x0001);
            switch (cols[i].Type)
            {
                case CT.Int: b.Write((byte)0x26); b.Write((byte)4); break;
                case CT.Bit: b.Write((byte)0x68); b.Write((byte)1); break;
                case CT.Float: b.Write((byte)0x6D); b.Write((byte)8); break;
                // Precision is always reported as 38, and scale as the largest scale found in the
                // column's values, not the declared precision and scale SQL Server would send.
                case CT.Decimal: b.Write((byte)0x6C); b.Write((byte)17); b.Write((byte)38); b.Write(scale[i]); break;
                case CT.DateTime: b.Write((byte)0x6F); b.Write((byte)8); break;
                // Text columns are always NVARCHAR(4000) or NVARCHAR(max) with this fixed
                // collation, and binary ones VARBINARY(8000) or VARBINARY(max), not the declared
                // column types.
                case CT.NVarChar: b.Write((byte)0xE7); b.Write(max[i] ? (ushort)0xFFFF : (ushort)8000); b.Write(Collation); break;
                case CT.VarBinary: b.Write((byte)0xA5); b.Write(max[i] ? (ushort)0xFFFF : (ushort)8000); break;
            }
            string name = cols[i].Name.Length > 128 ? cols[i].Name[..128] : cols[i].Name;
            BVarChar(name);
        }
        foreach (var row in rows)
        {
            b.Write((byte)0xD1);
            for (int i = 0; i < n; i++) Value(cols[i].Type, max[i], scale[i], row[i]);
        }
    }

    void Value(CT type, bool max, byte scale, object? v)
    {
        switch (type)
        {
            case CT.Int:
                if (v == null) { b.Write((byte)0); break; }
                b.Write((byte)4); b.Write(unchecked((int)Convert.ToInt64(v))); break;
            case CT.Bit:
                if (v == null) { b.Write((byte)0); break; }
                b.Write((byte)1); b.Write((byte)((bool)v ? 1 : 0)); break;
            case CT.Float:
                if (v == null) { b.Write((byte)0); break; }
                b.Write((byte)8); b.Write(Convert.ToDouble(v)); break;
            case CT.Decimal:
            {
                if (v == null) { b.Write((byte)0); break; }
                decimal m = (decimal)v;
                int[] bits = decimal.GetBits(m);
                var mant = new BigInteger((uint)bits[0]) | new BigInteger((uint)bits[1]) << 32 | new BigInteger((uint)bits[2]) << 64;
                mant *= BigInteger.Pow(10, scale - ((bits[3] >> 16) & 0xFF));
                var bytes = new byte[16];
                mant.ToByteArray(isUnsigned: true).CopyTo(bytes, 0);
                b.Write((byte)17); b.Write((byte)(m < 0 ? 0 : 1)); b.Write(bytes); break;
            }
            case CT.DateTime:
            {
                if (v == null) { b.Write((byte)0); break; }
                var d = AsDateTime(v);
                int days = (d.Date - Epoch).Days;
                long ticks = (long)Math.Round(d.TimeOfDay.Ticks / 10000.0 * 0.3);
                if (ticks >= 25920000) { days++; ticks = 0; }
                b.Write((byte)8); b.Write(days); b.Write((uint)ticks); break;
            }
            case CT.NVarChar:
            case CT.VarBinary:
            {
                byte[]? data = v == null ? null : type == CT.VarBinary ? (byte[])v : Encoding.Unicode.GetBytes(AsString(v));
                if (!max) { b.Write(data == null ? (ushort)0xFFFF : (ushort)data.Length); if (data != null) b.Write(data); break; }
                if (data == null) { b.Write(ulong.MaxValue); break; }
                b.Write((ulong)data.Length);
                if (data.Length > 0) { b.Write(data.Length); b.Write(data); }
                b.Write(0);
                break;
            }
        }
    }
}

/// <summary>One client connection.</summary>
sealed class TdsConnection
{
    readonly NetworkStream s;
    readonly string pgConnectionString;
    readonly Schema schema;
    Session? session;
    int packetSize = 4096;
    byte packetId;

    public TdsConnection(TcpClient client, string pgConnectionString, Schema schema)
    {
        s = client.GetStream();
        this.pgConnectionString = pgConnectionString;
        this.schema = schema;
    }

    public void Run()
    {
        try
        {
            while (true)
            {
                var (type, status, data) = Read();
                if (type < 0) break;
                if (!Handle(type, status, data)) break;
            }
        }
        catch (IOException) { }
        catch (Exception e) { Console.Error.WriteLine("connection failed: " + e); }
        finally { session?.Dispose(); s.Dispose(); }
    }

    (int Type, int Status, byte[] Data) Read()
    {
        var body = new MemoryStream();
        var head = new byte[8];
        int type = -1, status = 0;
        while (true)
        {
            if (!Fill(head)) return (-1, 0, Array.Empty<byte>());
            if (type < 0) { type = head[0]; status = head[1]; }
            var part = new byte[BinaryPrimitives.ReadUInt16BigEndian(head.AsSpan(2)) - 8];
            if (!Fill(part)) return (-1, 0, Array.Empty<byte>());
            body.Write(part);
            if ((head[1] & 1) != 0) return (type, status, body.ToArray());
        }
    }

    bool Fill(byte[] buf)
    {
        int got = 0;
        while (got < buf.Length)
        {
            int n = s.Read(buf, got, buf.Length - got);
            if (n <= 0) return false;
            got += n;
        }
        return true;
    }

    void Send(byte type, byte[] data)
    {
        int max = packetSize - 8, pos = 0;
        do
        {
            int len = Math.Min(max, data.Length - pos);
            var pkt = new byte[len + 8];
            pkt[0] = type;
            pkt[1] = (byte)(pos + len >= data.Length ? 1 : 0);
            BinaryPrimitives.WriteUInt16BigEndian(pkt.AsSpan(2), (ushort)(len + 8));
            // The SPID field is always 51, where SQL Server sends the session's own id.
            BinaryPrimitives.WriteUInt16BigEndian(pkt.AsSpan(4), 51);
            pkt[6] = ++packetId;
            Array.Copy(data, pos, pkt, 8, len);
            s.Write(pkt);
            pos += len;
        } while (pos < data.Length);
    }

    static string Ucs2(byte[] d, int offset, int chars) => Encoding.Unicode.GetString(d, offset, chars * 2);

    bool Handle(int type, int status, byte[] d)
    {
        var w = new TokenWriter();
        if ((status & 0x18) != 0) session?.Reset();
        switch (type)
        {
            case 0x12: // PRELOGIN: version 12.0.2000, encryption not supported, no MARS
                Send(0x04, new byte[] { 0, 0, 26, 0, 6, 1, 0, 32, 0, 1, 2, 0, 33, 0, 1, 3, 0, 34, 0, 0, 4, 0, 34, 0, 1, 0xFF,
                    12, 0, 0x07, 0xD0, 0, 0, 2, 0, 0 });
                return true;
            case 0x10: // LOGIN7
            {
                // User name and password are never read, so any login is accepted, and the
                // database name is echoed back unchecked, unlike SQL Server.
                int requested = BitConverter.ToInt32(d, 8);
                string Field(int k) => Ucs2(d, BitConverter.ToUInt16(d, 36 + 4 * k), BitConverter.ToUInt16(d, 38 + 4 * k));
                string db = Field(8);
                try { session = new Session(pgConnectionString, schema) { HostName = Field(0) }; }
                catch (Exception e)
                {
                    w.Error(18456, "Login failed: the stand-in cannot reach PostgreSQL: " + e.Message);
                    w.Done(0xFD, TokenWriter.DoneError, 0, 0);
                    Send(0x04, w.ToArray());
                    return false;
                }
                int size = requested is >= 512 and <= 32767 ? requested : 4096;
                w.EnvChange(1, db.Length > 0 ? db : "master", "master");
                w.EnvChange(7, new byte[] { 0x09, 0x04, 0xD0, 0x00, 0x34 }, Array.Empty<byte>());
                w.EnvChange(2, "us_english", "");
                w.EnvChange(4, size.ToString(), "4096");
                w.LoginAck();
                w.Done(0xFD, 0, 0, 0);
                Send(0x04, w.ToArray());
                packetSize = size;
                return true;
            }
            case 0x01: // SQL batch
            {
                int pos = BitConverter.ToInt32(d, 0);
                bool ok = session!.Run(Ucs2(d, pos, (d.Length - pos) / 2), new(StringComparer.OrdinalIgnoreCase), w, false);
                w.Done(0xFD, ok ? (ushort)0 : TokenWriter.DoneError, 0, 0);
                break;
            }
            case 0x03: // RPC
                Rpc(d, w);
                break;
            case 0x0E: // transaction manager request
            {
                int pos = BitConverter.ToInt32(d, 0);
                bool ok = session!.Transaction(BitConverter.ToUInt16(d, pos), w);
                w.Done(0xFD, ok ? (ushort)0 : TokenWriter.DoneError, 0, 0);
                break;
            }
            case 0x06: // attention: nothing runs in the background, so acknowledge at once
                w.Done(0xFD, TokenWriter.DoneAttn, 0, 0);
                break;
            default:
                w.Error(50000, $"TDS message type {type} is not supported by the stand-in.");
                w.Done(0xFD, TokenWriter.DoneError, 0, 0);
                break;
        }
        Send(0x04, w.ToArray());
        return true;
    }

    void Rpc(byte[] d, TokenWriter w)
    {
        var rd = new ParamReader(d, BitConverter.ToInt32(d, 0));
        string proc;
        int nameLen = rd.U16();
        // Of the numbered procedure ids only 10, sp_executesql, runs here; SQL Server's other
        // built-in ids, such as sp_prepare or sp_execute, end in error 2812 here.
        if (nameLen == 0xFFFF) { int id = rd.U16(); proc = id == 10 ? "sp_executesql" : "#" + id; }
        else proc = rd.Chars(nameLen);
        rd.U16(); // option flags
        var list = new List<Param>();
        bool ok = false;
        try { while (rd.More) list.Add(rd.Param()); }
        catch (SqlError e) { w.Error(e.Number, e.Message); proc = ""; }
        if (proc == "") { }
        else if (!proc.Equals("sp_executesql", StringComparison.OrdinalIgnoreCase))
            w.Error(2812, $"Could not find stored procedure '{proc}'.");
        else if (list.Count < 1 || list[0].Value is not string sql)
            w.Error(214, "Procedure expects parameter '@statement' of type 'ntext/nchar/nvarchar'.");
        else
        {
            string decl = list.Count > 1 ? list[1].Value as string ?? "" : "";
            var missing = list.Skip(2).FirstOrDefault(p => p.IsDefault);
            if (missing != null)
                w.Error(8178, $"The parameterized query '({decl}){sql}' expects the parameter '{missing.Name}', which was not supplied.");
            else
            {
                var prms = new Dictionary<string, Param>(StringComparer.OrdinalIgnoreCase);
                foreach (var p in list.Skip(2)) prms[p.Name] = p;
                ok = session!.Run(sql, prms, w, true);
            }
        }
        w.ReturnStatus(ok ? 0 : 1);
        w.Done(0xFE, ok ? (ushort)0 : TokenWriter.DoneError, 0xE0, 0);
    }
}

/// <summary>Reads RPC parameters: name, status, TYPE_INFO and value.</summary>
sealed class ParamReader
{
    readonly byte[] d;
    int p;
    static readonly DateTime Epoch = new(1900, 1, 1);

    public ParamReader(byte[] data, int pos) { d = data; p = pos; }
    public bool More => p < d.Length && d[p] != 0xFF && d[p] != 0x80;
    public int U8() => d[p++];
    public int U16() { int v = BitConverter.ToUInt16(d, p); p += 2; return v; }
    public string Chars(int n) { var s = Encoding.Unicode.GetString(d, p, n * 2); p += n * 2; return s; }
    byte[] Bytes(int n) { var r = d.AsSpan(p, n).ToArray(); p += n; return r; }

    static long Le(byte[] b)
    {
        long v = 0;
        for (int i = b.Length - 1; i >= 0; i--) v = v << 8 | b[i];
        return v;
    }

    public Param Param()
    {
        var prm = new Param { Name = Chars(U8()) };
        // Only the default bit of the status is used; the output bit is ignored and no output
        // parameter values are sent back, unlike SQL Server.
        prm.IsDefault = (U8() & 0x02) != 0;
        int type = U8();
        object? v;
        switch (type)
        {
            case 0x26: // INTN
            {
                U8(); int n = U8();
                if (n == 0) { v = null; break; }
                var b = Bytes(n);
                v = n switch { 1 => (long)b[0], 2 => (long)BitConverter.ToInt16(b), 4 => (long)BitConverter.ToInt32(b), _ => BitConverter.ToInt64(b) };
                break;
            }
            case 0x68: U8(); v = U8() == 0 ? null : U8() != 0; break; // BITN
            case 0x6D: // FLTN
            {
                U8(); int n = U8();
                v = n == 0 ? null : n == 4 ? (double)BitConverter.ToSingle(Bytes(4)) : BitConverter.ToDouble(Bytes(8));
                break;
            }
            case 0x6E: // MONEYN
            {
                U8(); int n = U8();
                if (n == 0) { v = null; break; }
                long raw = n == 4 ? BitConverter.ToInt32(Bytes(4)) : ((long)BitConverter.ToInt32(Bytes(4)) << 32) | BitConverter.ToUInt32(Bytes(4));
                v = raw / 10000m;
                break;
            }
            case 0x6A:
            case 0x6C: // DECIMALN / NUMERICN
            {
                U8(); U8(); int scale = U8(); int n = U8();
                if (n == 0) { v = null; break; }
                bool negative = U8() == 0;
                var m = new byte[16];
                Bytes(n - 1).CopyTo(m, 0);
                v = new decimal(BitConverter.ToInt32(m, 0), BitConverter.ToInt32(m, 4), BitConverter.ToInt32(m, 8), negative, (byte)scale);
                break;
            }
            case 0x6F: // DATETIMN
            {
                U8(); int n = U8();
                if (n == 0) { v = null; break; }
                if (n == 4) { int days = U16(); int mins = U16(); v = Epoch.AddDays(days).AddMinutes(mins); break; }
                int dd = BitConverter.ToInt32(Bytes(4));
                uint ticks = BitConverter.ToUInt32(Bytes(4));
                v = Epoch.AddDays(dd).AddTicks((long)Math.Round(ticks * 10000000.0 / 300));
                break;
            }
            case 0x28: // DATEN
                v = U8() == 0 ? null : DateTime.MinValue.AddDays(Le(Bytes(3)));
                break;
            case 0x29: // TIMEN
            {
                int scale = U8(), n = U8();
                v = n == 0 ? null : TimeSpan.FromTicks(Le(Bytes(n)) * (long)Math.Pow(10, 7 - scale));
                break;
            }
            case 0x2A:
            case 0x2B: // DATETIME2N / DATETIMEOFFSETN
            {
                int scale = U8(), n = U8();
                if (n == 0) { v = null; break; }
                int tlen = n - 3 - (type == 0x2B ? 2 : 0);
                long time = Le(Bytes(tlen)) * (long)Math.Pow(10, 7 - scale);
                var dt = DateTime.MinValue.AddDays(Le(Bytes(3))).AddTicks(time);
                if (type == 0x2B) dt = dt.AddMinutes(BitConverter.ToInt16(Bytes(2)));
                v = dt;
                break;
            }
            case 0x24: U8(); { int n = U8(); v = n == 0 ? null : new Guid(Bytes(16)); } break; // GUID
            case 0xE7:
            case 0xEF:
            case 0xA7:
            case 0xAF:
            case 0xA5:
            case 0xAD: // N/VARCHAR, N/CHAR, VARBINARY, BINARY
            {
                int max = U16();
                bool text = type != 0xA5 && type != 0xAD;
                if (text) Bytes(5);
                byte[]? data;
                if (max == 0xFFFF) data = Plp();
                else { int n = U16(); data = n == 0xFFFF ? null : Bytes(n); }
                // VARCHAR and CHAR are decoded as Latin1 whatever the skipped collation says,
                // where SQL Server would use the collation's code page.
                v = data == null ? null : !text ? data : type is 0xE7 or 0xEF ? Encoding.Unicode.GetString(data) : Encoding.Latin1.GetString(data);
                break;
            }
            default:
                // Types not listed, such as xml, table-valued or sql_variant, give this error
                // here, though SQL Server accepts them.
                throw new SqlError(8016, $"The stand-in does not read parameter type 0x{type:X2} ({prm.Name}).");
        }
        prm.Value = v;
        return prm;
    }

    byte[]? Plp()
    {
        ulong total = BitConverter.ToUInt64(d, p);
        p += 8;
        if (total == ulong.MaxValue) return null;
        var ms = new MemoryStream();
        while (true)
        {
            int n = BitConverter.ToInt32(d, p);
            p += 4;
            if (n == 0) return ms.ToArray();
            ms.Write(d, p, n);
            p += n;
        }
    }
}
