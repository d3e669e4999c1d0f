// Stand-in for SQL Server written for this project (no SQL Server can be had here).
// TDS wire layer: packet framing, the token writer for responses, the column types sent back
// and the reader for the typed values a client sends (RPC parameters, bulk-load rows).
using System.Buffers.Binary;
using System.Globalization;
using System.Numerics;
using System.Text;

namespace SqlServerStandIn;

/// <summary>Reads whole TDS messages and writes responses split into packets.</summary>
sealed class Packets
{
    readonly Stream _s;
    public int PacketSize = 4096;
    public Packets(Stream s) { _s = s; }

    public (byte Type, byte Status, byte[] Data)? Read()
    {
        var ms = new MemoryStream();
        var hdr = new byte[8];
        byte type = 0, status = 0;
        for (bool first = true; ; first = false)
        {
            if (!ReadExact(hdr, 8)) return null;
            int len = hdr[2] << 8 | hdr[3];
            if (len < 8) return null;
            if (first) { type = hdr[0]; status = hdr[1]; }
            var body = new byte[len - 8];
            if (!ReadExact(body, body.Length)) return null;
            ms.Write(body);
            if ((hdr[1] & 1) != 0) break;
        }
        return (type, status, ms.ToArray());
    }

    bool ReadExact(byte[] b, int n)
    {
        for (int off = 0; off < n;)
        {
            int r = _s.Read(b, off, n - off);
            if (r <= 0) return false;
            off += r;
        }
        return true;
    }

    public void Write(byte type, byte[] data, int len)
    {
        int max = PacketSize - 8, off = 0;
        byte id = 1;
        var pkt = new byte[PacketSize];
        do
        {
            int n = Math.Min(max, len - off);
            pkt[0] = type; pkt[1] = (byte)(off + n >= len ? 1 : 0);
            pkt[2] = (byte)((n + 8) >> 8); pkt[3] = (byte)(n + 8);
            // The SPID field in bytes 4 and 5 holds a constant here. SQL Server puts the session's
            // id there instead.
            pkt[4] = 0; pkt[5] = 0x33; pkt[6] = id++; pkt[7] = 0;
            Buffer.BlockCopy(data, off, pkt, 8, n);
            _s.Write(pkt, 0, n + 8);
            off += n;
        } while (off < len);
        _s.Flush();
    }
}

/// <summary>Little-endian byte builder for response tokens.</summary>
sealed class TokenWriter
{
    public readonly MemoryStream Ms = new();
    public void B(byte v) => Ms.WriteByte(v);
    public void U16(int v) { Span<byte> b = stackalloc byte[2]; BinaryPrimitives.WriteUInt16LittleEndian(b, (ushort)v); Ms.Write(b); }
    public void I32(int v) { Span<byte> b = stackalloc byte[4]; BinaryPrimitives.WriteInt32LittleEndian(b, v); Ms.Write(b); }
    public void U32(uint v) { Span<byte> b = stackalloc byte[4]; BinaryPrimitives.WriteUInt32LittleEndian(b, v); Ms.Write(b); }
    public void I64(long v) { Span<byte> b = stackalloc byte[8]; BinaryPrimitives.WriteInt64LittleEndian(b, v); Ms.Write(b); }
    public void Bytes(byte[] b) => Ms.Write(b);
    public void Ucs2(string s) => Ms.Write(Encoding.Unicode.GetBytes(s));
    public void BVarChar(string s) { s ??= ""; B((byte)s.Length); Ucs2(s); }
    public void UsVarChar(string s) { s ??= ""; U16(s.Length); Ucs2(s); }
    public void Clear() => Ms.SetLength(0);

    /// <summary>Writes a token whose body starts with a USHORT length.</summary>
    public void Sized(byte token, Action<TokenWriter> body)
    {
        var inner = new TokenWriter(); body(inner);
        B(token); U16((int)inner.Ms.Length); inner.Ms.Position = 0; inner.Ms.CopyTo(Ms);
    }
}

enum TK { Int, Bit, Float, Decimal, DateTime, NVarChar, VarBinary, Guid }

/// <summary>A result column type as sent in COLMETADATA, with the conversion of stored values.</summary>
sealed class SqlType
{
    public static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 }; // Latin1_General_CI_AS
    public TK Kind;
    public int Size;          // bytes for Int/Float, characters for NVarChar/VarBinary (-1 = max)
    public byte Prec, Scale;
    public bool Fixed;        // NOT NULL column: integers, bit, float and datetime go as fixed-length types (as SQL Server does)
    bool IsFixed => Fixed && Kind is TK.Int or TK.Bit or TK.Float or TK.DateTime;
    public SqlType(TK k, int size = 0, byte prec = 0, byte scale = 0) { Kind = k; Size = size; Prec = prec; Scale = scale; }
    bool Plp => (Kind == TK.NVarChar && (Size < 0 || Size > 4000)) || (Kind == TK.VarBinary && (Size < 0 || Size > 8000));

    /// <summary>Maps a declared T-SQL column type (as kept by SQLite) to a wire type; null if unknown.</summary>
    public static SqlType FromDecl(string decl)
    {
        if (string.IsNullOrWhiteSpace(decl)) return null;
        var (name, a, b) = SplitDecl(decl);
        switch (name)
        {
            case "int": case "integer": return new SqlType(TK.Int, 4);
            case "bigint": return new SqlType(TK.Int, 8);
            case "smallint": return new SqlType(TK.Int, 2);
            case "tinyint": return new SqlType(TK.Int, 1);
            case "bit": case "boolean": return new SqlType(TK.Bit, 1);
            case "float": case "double": return new SqlType(TK.Float, 8);
            case "real": return new SqlType(TK.Float, 4);
            case "decimal": case "numeric":
                int p = a ?? 18, s = b ?? 0;
                return new SqlType(TK.Decimal, 17, (byte)Math.Clamp(p, 1, 38), (byte)Math.Clamp(s, 0, p));
            // money and smallmoney go out as decimal(19,4) and decimal(10,4). SQL Server sends
            // them with its own money types instead.
            case "money": return new SqlType(TK.Decimal, 17, 19, 4);
            case "smallmoney": return new SqlType(TK.Decimal, 17, 10, 4);
            // All these date types go out as an 8-byte datetime. SQL Server instead sends date,
            // datetime2 and datetimeoffset with their own wire types to clients that support them.
            case "datetime": case "smalldatetime": case "date": case "datetime2": case "datetimeoffset": case "timestamp_text":
                return new SqlType(TK.DateTime, 8);
            // char and varchar go out as nvarchar, and so does time. SQL Server sends varchar as
            // single-byte text and time as its own type.
            case "char": case "varchar": case "nchar": case "nvarchar": case "sysname": case "time":
                int n = a ?? (name == "sysname" ? 128 : 4000);
                return new SqlType(TK.NVarChar, n < 0 || n > 4000 ? -1 : Math.Max(n, 1));
            case "text": case "ntext": case "xml": case "clob": return new SqlType(TK.NVarChar, -1);
            case "binary": case "varbinary": int m = a ?? 8000; return new SqlType(TK.VarBinary, m < 0 || m > 8000 ? -1 : Math.Max(m, 1));
            case "image": case "blob": return new SqlType(TK.VarBinary, -1);
            case "uniqueidentifier": return new SqlType(TK.Guid, 16);
            // rowversion and timestamp go out as varbinary(8). SQL Server sends them as a fixed
            // 8-byte binary type.
            case "rowversion": case "timestamp": return new SqlType(TK.VarBinary, 8);
        }
        return null;
    }

    /// <summary>"nvarchar(50)" -> ("nvarchar", 50, null); "decimal(18, 2)" -> ("decimal", 18, 2).</summary>
    public static (string Name, int? A, int? B) SplitDecl(string decl)
    {
        decl = decl.Trim().Trim('[', ']', '"').ToLowerInvariant();
        int i = decl.IndexOf('(');
        string name = (i < 0 ? decl : decl[..i]).Trim().Trim('[', ']', '"').Trim();
        int? a = null, b = null;
        if (i >= 0)
        {
            var args = decl[(i + 1)..].TrimEnd(')', ' ').Split(',');
            if (args[0].Trim() == "max") a = -1; else if (int.TryParse(args[0].Trim(), out var x)) a = x;
            if (args.Length > 1 && int.TryParse(args[1].Trim(), out var y)) b = y;
        }
        return (name, a, b);
    }

    public void WriteTypeInfo(TokenWriter w)
    {
        if (IsFixed)
        {
            w.B(Kind switch { TK.Bit => 0x32, TK.DateTime => 0x3D, TK.Float => Size == 4 ? (byte)0x3B : (byte)0x3E, _ => Size switch { 1 => 0x30, 2 => 0x34, 4 => 0x38, _ => 0x7F } });
            return;
        }
        switch (Kind)
        {
            case TK.Int: w.B(0x26); w.B((byte)Size); break;
            case TK.Bit: w.B(0x68); w.B(1); break;
            case TK.Float: w.B(0x6D); w.B((byte)Size); break;
            // A decimal always goes with length 17, whatever its precision. SQL Server sends 5, 9,
            // 13 or 17 bytes depending on the precision.
            case TK.Decimal: w.B(0x6A); w.B(17); w.B(Prec); w.B(Scale); break;
            case TK.DateTime: w.B(0x6F); w.B(8); break;
            case TK.Guid: w.B(0x24); w.B(16); break;
            case TK.NVarChar: w.B(0xE7); w.U16(Plp ? 0xFFFF : Size * 2); w.Bytes(Collation); break;
            case TK.VarBinary: w.B(0xA5); w.U16(Plp ? 0xFFFF : Size); break;
        }
    }

    /// <summary>Converts a stored SQLite value (long, double, string, byte[] or null) to this type; null if it does not fit.</summary>
    public object Coerce(object v)
    {
        if (v == null || v is DBNull) return null;
        try
        {
            switch (Kind)
            {
                case TK.Int:
                    long l = v switch { long x => x, double d => (long)Math.Round(d), bool bb => bb ? 1 : 0, _ => long.Parse(Str(v).Trim(), CultureInfo.InvariantCulture) };
                    return l;
                case TK.Bit:
                    return v switch { long x => x != 0, double d => d != 0, _ => Str(v).Trim() is var s && (s == "1" || s.Equals("true", StringComparison.OrdinalIgnoreCase)) };
                case TK.Float:
                    return v switch { long x => (double)x, double d => d, _ => double.Parse(Str(v), CultureInfo.InvariantCulture) };
                case TK.Decimal:
                    decimal m = v switch { long x => x, double d => (decimal)d, _ => decimal.Parse(Str(v), NumberStyles.Float, CultureInfo.InvariantCulture) };
                    return Math.Round(m, Scale, MidpointRounding.AwayFromZero);
                case TK.DateTime: return Dates.Parse(v);
                case TK.Guid: return v is byte[] g && g.Length == 16 ? new Guid(g) : Guid.Parse(Str(v));
                case TK.VarBinary: return v is byte[] bytes ? bytes : Encoding.UTF8.GetBytes(Str(v));
                default: return Str(v);
            }
        }
        catch (Exception e) when (e is FormatException || e is OverflowException) { return null; }
    }

    public static string Str(object v) => v switch
    {
        null => null,
        string s => s,
        double d => d == Math.Floor(d) && Math.Abs(d) < 1e15 ? ((long)d).ToString(CultureInfo.InvariantCulture) : d.ToString("R", CultureInfo.InvariantCulture),
        byte[] b => "0x" + Convert.ToHexString(b),
        IFormattable f => f.ToString(null, CultureInfo.InvariantCulture),
        _ => v.ToString()
    };

    /// <summary>Writes an already coerced value (or null) in this type's row format.</summary>
    public void WriteValue(TokenWriter w, object v)
    {
        bool len = !IsFixed;   // fixed-length types have no length byte
        switch (Kind)
        {
            case TK.Int:
                if (v == null) { w.B(0); break; }
                long l = (long)v; if (len) w.B((byte)Size);
                if (Size == 1) w.B((byte)l); else if (Size == 2) w.U16((ushort)(short)l); else if (Size == 4) w.I32((int)l); else w.I64(l);
                break;
            case TK.Bit: if (v == null) w.B(0); else { if (len) w.B(1); w.B((bool)v ? (byte)1 : (byte)0); } break;
            case TK.Float:
                if (v == null) { w.B(0); break; }
                if (Size == 4) { if (len) w.B(4); w.I32(BitConverter.SingleToInt32Bits((float)(double)v)); }
                else { if (len) w.B(8); w.I64(BitConverter.DoubleToInt64Bits((double)v)); }
                break;
            case TK.Decimal:
                if (v == null) { w.B(0); break; }
                var dec = (decimal)v;
                var mant = BigInteger.Abs(new BigInteger(dec * Pow10(Scale)));
                var bytes = mant.ToByteArray(isUnsigned: true, isBigEndian: false);
                w.B(17); w.B(dec < 0 ? (byte)0 : (byte)1);
                var buf = new byte[16]; Array.Copy(bytes, buf, Math.Min(16, bytes.Length)); w.Bytes(buf);
                break;
            case TK.DateTime:
                if (v == null) { w.B(0); break; }
                var dt = (DateTime)v;
                if (len) w.B(8); w.I32((dt.Date - new DateTime(1900, 1, 1)).Days);
                w.U32((uint)Math.Round(dt.TimeOfDay.Ticks * 300.0 / TimeSpan.TicksPerSecond));
                break;
            case TK.Guid: if (v == null) w.B(0); else { w.B(16); w.Bytes(((Guid)v).ToByteArray()); } break;
            case TK.NVarChar: WriteVar(w, v == null ? null : Encoding.Unicode.GetBytes((string)v)); break;
            case TK.VarBinary: WriteVar(w, (byte[])v); break;
        }
    }

    static decimal Pow10(int n) { decimal r = 1; for (int i = 0; i < n; i++) r *= 10; return r; }

    void WriteVar(TokenWriter w, byte[] b)
    {
        if (!Plp) { if (b == null) w.U16(0xFFFF); else { w.U16(b.Length); w.Bytes(b); } return; }
        if (b == null) { w.I64(-1); return; }
        w.I64(b.Length);
        if (b.Length > 0) { w.I32(b.Length); w.Bytes(b); }
        w.I32(0);
    }

    /// <summary>Type of a computed column, chosen from the values it returned.</summary>
    public static SqlType Infer(IEnumerable<object> values)
    {
        bool anyInt = false, big = false, anyDbl = false, anyStr = false, anyBlob = false, allDates = true;
        int maxLen = 1;
        foreach (var v in values)
        {
            switch (v)
            {
                case long l: anyInt = true; if (l > int.MaxValue || l < int.MinValue) big = true; break;
                case double: anyDbl = true; break;
                case string s: anyStr = true; maxLen = Math.Max(maxLen, s.Length); if (allDates && !Dates.IsStored(s)) allDates = false; break;
                case byte[] b: anyBlob = true; maxLen = Math.Max(maxLen, b.Length); break;
            }
        }
        if (anyStr && !anyInt && !anyDbl && !anyBlob && allDates) return new SqlType(TK.DateTime, 8);
        if (anyStr || (anyBlob && (anyInt || anyDbl))) return new SqlType(TK.NVarChar, maxLen > 4000 ? -1 : 4000);
        if (anyBlob) return new SqlType(TK.VarBinary, maxLen > 8000 ? -1 : 8000);
        if (anyDbl) return new SqlType(TK.Float, 8);
        return new SqlType(TK.Int, big ? 8 : 4);
    }
}

/// <summary>Date text as stored in SQLite ("yyyy-MM-dd HH:mm:ss.fff") and lenient parsing of other forms.</summary>
static class Dates
{
    public const string Format = "yyyy-MM-dd HH:mm:ss.fff";
    static readonly string[] Formats = {
        "yyyy-MM-dd HH:mm:ss.fff", "yyyy-MM-dd HH:mm:ss", "yyyy-MM-dd HH:mm", "yyyy-MM-dd", "yyyy-MM-ddTHH:mm:ss.FFFFFFF", "yyyy-MM-ddTHH:mm:ss",
        "yyyy-MM-dd HH:mm:ss.FFFFFFF", "dd.MM.yyyy HH:mm:ss", "dd.MM.yyyy HH:mm", "dd.MM.yyyy", "d.M.yyyy H:mm:ss", "d.M.yyyy", "yyyyMMdd", "yyyyMMdd HH:mm:ss",
        "yyyy.MM.dd", "yyyy.MM.dd HH:mm:ss", "yyyy/MM/dd", "yyyy/MM/dd HH:mm:ss", "MM/dd/yyyy HH:mm:ss", "MM/dd/yyyy", "M/d/yyyy h:mm:ss tt", "M/d/yyyy", "yyyy-MM-ddTHH:mm:ss.FFFFFFFK" };

    public static string ToText(DateTime d) => d.ToString(Format, CultureInfo.InvariantCulture);
    public static bool IsStored(string s) => s.Length == 23 && s[4] == '-' && s[7] == '-' && s[10] == ' ' && s[13] == ':' && s[19] == '.' && char.IsDigit(s[0]);

    public static DateTime? TryParse(string s, int style = 0)
    {
        if (s == null) return null;
        s = s.Trim();
        if (style == 103 || style == 3) { if (DateTime.TryParseExact(s, new[] { "dd/MM/yyyy", "dd/MM/yyyy HH:mm:ss", "dd/MM/yy" }, CultureInfo.InvariantCulture, DateTimeStyles.None, out var d1)) return d1; }
        if (DateTime.TryParseExact(s, Formats, CultureInfo.InvariantCulture, DateTimeStyles.AllowWhiteSpaces, out var d)) return d;
        return null;
    }

    public static object Parse(object v) => v switch
    {
        DateTime d => d,
        long l when l >= 17530101 && l <= 99991231 => TryParse(l.ToString(CultureInfo.InvariantCulture)),
        string s => TryParse(s),
        _ => null
    };

    /// <summary>Is this string literal a date in one of the forms the project writes (for normalising literals)?</summary>
    public static string Normalise(string s, bool allowCompact)
    {
        if (s.Length < 8 || s.Length > 27 || !char.IsDigit(s[0])) return null;
        bool compact = s.Length == 8 && s.All(char.IsDigit);
        if (compact && !allowCompact) return null;
        if (!compact && !(s.Length >= 10 && (s[2] == '.' && s[5] == '.' || s[4] == '-' && s[7] == '-'))) return null;
        var d = TryParse(s);
        return d == null || d.Value.Year < 1753 ? null : ToText(d.Value);
    }
}

/// <summary>Type of a value the client sends (RPC parameter or bulk-load column).</summary>
sealed class WireType
{
    public byte Tds; public int Len; public byte Prec, Scale; public bool Plp, LongLen, Unicode;
}

/// <summary>Reader over a request payload.</summary>
sealed class TdsReader
{
    readonly byte[] _b; public int Pos;
    public TdsReader(byte[] b, int pos = 0) { _b = b; Pos = pos; }
    public bool Eof => Pos >= _b.Length;
    public byte B() => _b[Pos++];
    public int U16() { int v = BinaryPrimitives.ReadUInt16LittleEndian(_b.AsSpan(Pos)); Pos += 2; return v; }
    public int I32() { int v = BinaryPrimitives.ReadInt32LittleEndian(_b.AsSpan(Pos)); Pos += 4; return v; }
    public uint U32() { uint v = BinaryPrimitives.ReadUInt32LittleEndian(_b.AsSpan(Pos)); Pos += 4; return v; }
    public long I64() { long v = BinaryPrimitives.ReadInt64LittleEndian(_b.AsSpan(Pos)); Pos += 8; return v; }
    public byte[] Bytes(int n) { var r = _b.AsSpan(Pos, n).ToArray(); Pos += n; return r; }
    public string Ucs2(int chars) { var s = Encoding.Unicode.GetString(_b, Pos, chars * 2); Pos += chars * 2; return s; }
    public string BVarChar() => Ucs2(B());
    public string UsVarChar() => Ucs2(U16());
    public void SkipAllHeaders() { if (_b.Length - Pos >= 4) { int total = BinaryPrimitives.ReadInt32LittleEndian(_b.AsSpan(Pos)); if (total >= 4 && total <= _b.Length - Pos) Pos += total; } }

    public WireType TypeInfo()
    {
        var t = new WireType { Tds = B() };
        switch (t.Tds)
        {
            case 0x30: t.Len = 1; break; case 0x32: t.Len = 1; break; case 0x34: t.Len = 2; break; case 0x38: t.Len = 4; break;
            case 0x7F: t.Len = 8; break; case 0x3B: t.Len = 4; break; case 0x3E: t.Len = 8; break; case 0x3A: t.Len = 4; break;
            case 0x3D: t.Len = 8; break; case 0x3C: t.Len = 8; break; case 0x7A: t.Len = 4; break; case 0x1F: t.Len = 0; break;
            case 0x24: case 0x26: case 0x68: case 0x6D: case 0x6E: case 0x6F: case 0x25: case 0x2D: case 0x27: case 0x2F: t.Len = B(); break;
            case 0x37: case 0x3F: case 0x6A: case 0x6C: t.Len = B(); t.Prec = B(); t.Scale = B(); break;
            case 0x28: break;
            case 0x29: case 0x2A: case 0x2B: t.Scale = B(); break;
            case 0xA5: case 0xAD: t.Len = U16(); t.Plp = t.Len == 0xFFFF; break;
            // The five collation bytes are skipped, and these values are later decoded as Latin-1
            // in Text. SQL Server decodes them with the code page of the collation that was sent.
            case 0xA7: case 0xAF: t.Len = U16(); t.Plp = t.Len == 0xFFFF; Pos += 5; break;
            case 0xE7: case 0xEF: t.Len = U16(); t.Plp = t.Len == 0xFFFF; t.Unicode = true; Pos += 5; break;
            case 0x23: case 0x63: t.Len = I32(); t.LongLen = true; t.Unicode = t.Tds == 0x63; Pos += 5; break;
            case 0x22: t.Len = I32(); t.LongLen = true; break;
            case 0xF1: t.Plp = true; t.Unicode = true; if (B() != 0) { BVarChar(); BVarChar(); UsVarChar(); } break;
            default: throw new NotSupportedException($"TDS type 0x{t.Tds:X2} is not supported by the stand-in");
        }
        return t;
    }

    /// <summary>Reads one value; bulkRow = true for ROW data of a bulk load (text types carry a text pointer there).</summary>
    public object Value(WireType t, bool bulkRow)
    {
        if (t.Plp)
        {
            long total = I64();
            if (total == -1) return null;
            var ms = new MemoryStream();
            for (int n; (n = I32()) != 0;) ms.Write(Bytes(n));
            return Text(t, ms.ToArray());
        }
        if (t.LongLen)
        {
            if (bulkRow) { int tp = B(); if (tp == 0) return null; Pos += tp + 8; }
            int n = I32();
            return n < 0 ? null : Text(t, Bytes(n));
        }
        int len;
        switch (t.Tds)
        {
            case 0xA5: case 0xAD: case 0xA7: case 0xAF: case 0xE7: case 0xEF:
                len = U16(); return len == 0xFFFF ? null : Text(t, Bytes(len));
            case 0x30: case 0x32: case 0x34: case 0x38: case 0x7F: case 0x3B: case 0x3E: case 0x3A: case 0x3D: case 0x3C: case 0x7A:
                len = t.Len; break;
            case 0x1F: return null;
            default: len = B(); break;
        }
        if (len == 0) return null;
        var s = _b.AsSpan(Pos, len); Pos += len;
        switch (t.Tds)
        {
            case 0x30: case 0x34: case 0x38: case 0x7F: case 0x26:
                return len switch { 1 => (long)s[0], 2 => BinaryPrimitives.ReadInt16LittleEndian(s), 4 => BinaryPrimitives.ReadInt32LittleEndian(s), _ => BinaryPrimitives.ReadInt64LittleEndian(s) };
            case 0x32: case 0x68: return s[0] != 0;
            case 0x3B: case 0x3E: case 0x6D: return len == 4 ? BitConverter.Int32BitsToSingle(BinaryPrimitives.ReadInt32LittleEndian(s)) : BitConverter.Int64BitsToDouble(BinaryPrimitives.ReadInt64LittleEndian(s));
            case 0x3C: case 0x7A: case 0x6E:
                long money = len == 4 ? BinaryPrimitives.ReadInt32LittleEndian(s) : ((long)BinaryPrimitives.ReadInt32LittleEndian(s) << 32) | BinaryPrimitives.ReadUInt32LittleEndian(s[4..]);
                return money / 10000m;
            case 0x3A: case 0x3D: case 0x6F:
                if (len == 4) return new DateTime(1900, 1, 1).AddDays(BinaryPrimitives.ReadUInt16LittleEndian(s)).AddMinutes(BinaryPrimitives.ReadUInt16LittleEndian(s[2..]));
                return new DateTime(1900, 1, 1).AddDays(BinaryPrimitives.ReadInt32LittleEndian(s)).AddTicks((long)Math.Round(BinaryPrimitives.ReadUInt32LittleEndian(s[4..]) * (TimeSpan.TicksPerSecond / 300.0)));
            case 0x37: case 0x3F: case 0x6A: case 0x6C:
                var mag = new BigInteger(s[1..], isUnsigned: true, isBigEndian: false);
                var d = (decimal)mag; for (int i = 0; i < t.Scale; i++) d /= 10;
                return s[0] == 0 ? -d : d;
            case 0x24: return new Guid(s);
            case 0x28: return new DateTime(1, 1, 1).AddDays(Int24(s));
            case 0x29: return new TimeSpan(TimeTicks(s, t.Scale));
            case 0x2A: case 0x2B:
                int tl = len - 3 - (t.Tds == 0x2B ? 2 : 0);
                var dt = new DateTime(1, 1, 1).AddDays(Int24(s.Slice(tl, 3))).AddTicks(TimeTicks(s[..tl], t.Scale));
                if (t.Tds == 0x2B) dt = dt.AddMinutes(BinaryPrimitives.ReadInt16LittleEndian(s[(tl + 3)..]));
                return dt;
            default: return Text(t, s.ToArray());
        }
    }

    static int Int24(ReadOnlySpan<byte> s) => s[0] | s[1] << 8 | s[2] << 16;
    static long TimeTicks(ReadOnlySpan<byte> s, int scale)
    {
        long v = 0; for (int i = s.Length - 1; i >= 0; i--) v = v << 8 | s[i];
        for (int i = scale; i < 7; i++) v *= 10;
        return v;
    }

    static object Text(WireType t, byte[] b) => t.Tds switch
    {
        0xE7 or 0xEF or 0x63 or 0xF1 => Encoding.Unicode.GetString(b),
        0xA7 or 0xAF or 0x23 or 0x27 or 0x2F => Encoding.Latin1.GetString(b),
        _ => b
    };
}
