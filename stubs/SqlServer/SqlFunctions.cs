// Stand-in for SQL Server written for this project (no SQL Server can be had here).
// T-SQL built-in functions registered on each SQLite connection (GETDATE, LEN, CONVERT/CAST
// helpers, DATEADD/DATEDIFF, '+' on strings, OBJECT_ID ids, INFORMATION_SCHEMA type parts ...).
using System.Globalization;
using System.Text;
using Microsoft.Data.Sqlite;
using SQLitePCL;

namespace SqlServerStandIn;

static class SqlFunctions
{
    static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
    static bool Null(object v) => v == null || v is DBNull;
    static object N(object v) => Null(v) ? null : v;

    public static void Register(SqliteConnection c, Session s)
    {
        c.CreateFunction<object, object, object>("tsql_add", Add, true);
        c.CreateFunction<object, object>("tsql_len", x => Null(x) ? null : (object)(long)SqlType.Str(x).TrimEnd(' ').Length, true);
        c.CreateFunction<object, object, object>("tsql_left", (x, n) => Null(x) || Null(n) ? null : Left(SqlType.Str(x), Convert.ToInt32(n)), true);
        c.CreateFunction<object, object, object>("tsql_right", (x, n) => Null(x) || Null(n) ? null : Right(SqlType.Str(x), Convert.ToInt32(n)), true);
        c.CreateFunction<object, object, object, object>("tsql_cast", (x, t, st) => Cast(N(x), (string)t, Null(st) ? 0 : Convert.ToInt32(st)), true);
        c.CreateFunction<object, object, object, object>("tsql_dateadd", (p, n, d) => DateAdd((string)p, n, d), true);
        c.CreateFunction<object, object, object, object>("tsql_datediff", (p, a, b) => DateDiff((string)p, a, b), true);
        c.CreateFunction<object, object, object>("tsql_datepart", (p, d) => DatePart((string)p, d), true);
        // Gives the part's number as text, so DATENAME(month, ...) yields '1' here where SQL
        // Server yields the month's name such as 'January'.
        c.CreateFunction<object, object, object>("tsql_datename", (p, d) => DatePart((string)p, d) is long l ? l.ToString(Inv) : null, true);
        c.CreateFunction<object, object>("year", d => Date(d)?.Year is int y ? (object)(long)y : null, true);
        c.CreateFunction<object, object>("month", d => Date(d)?.Month is int y ? (object)(long)y : null, true);
        c.CreateFunction<object, object>("day", d => Date(d)?.Day is int y ? (object)(long)y : null, true);
        c.CreateFunction("getdate", () => Dates.ToText(DateTime.Now));
        c.CreateFunction("getutcdate", () => Dates.ToText(DateTime.UtcNow));
        c.CreateFunction("newid", () => Guid.NewGuid().ToString().ToUpperInvariant());
        c.CreateFunction("db_name", () => s.DbName);
        // Gives the fixed login name sa on every connection, unlike SQL Server, where
        // SUSER_SNAME() returns the caller's actual login.
        c.CreateFunction("suser_sname", () => "sa");
        c.CreateFunction("user_name", () => "dbo");
        c.CreateFunction("host_name", () => Environment.MachineName);
        c.CreateFunction("tsql_spid", () => (long)s.Spid);
        c.CreateFunction("tsql_trancount", () => (long)(raw.sqlite3_get_autocommit(c.Handle) == 0 ? Math.Max(1, s.TranDepth) : 0));
        // Every property is a fixed value and unlisted names give null, while SQL Server reports
        // the running instance's real version, edition, machine and collation.
        c.CreateFunction<object, object>("serverproperty", p => ServerProperty(SqlType.Str(N(p)) ?? ""));
        // Any name, whether the object exists or not, hashes to a positive id, unlike SQL Server's
        // OBJECT_ID, which gives null for a missing object and assigns ids instead of deriving
        // them from names.
        c.CreateFunction<object, object>("tsql_objid", n => Null(n) ? null : (object)ObjId((string)n), true);
        c.CreateFunction<object, object, object>("tsql_typepart", (d, k) => TypePart(SqlType.Str(N(d)) ?? "", Convert.ToInt32(k)), true);
        c.CreateFunction<object[], object>("charindex", a => Null(a[0]) || Null(a[1]) ? null : (object)(long)(SqlType.Str(a[1]).IndexOf(SqlType.Str(a[0]), Math.Max(0, (a.Length > 2 && !Null(a[2]) ? Convert.ToInt32(a[2]) : 1) - 1), StringComparison.OrdinalIgnoreCase) + 1), true);
        c.CreateFunction<object, object, object>("replicate", (x, n) => Null(x) || Null(n) ? null : string.Concat(Enumerable.Repeat(SqlType.Str(x), Math.Max(0, Convert.ToInt32(n)))), true);
        c.CreateFunction<object, object>("space", n => Null(n) ? null : new string(' ', Math.Max(0, Convert.ToInt32(n))), true);
        c.CreateFunction<object, object>("reverse", x => Null(x) ? null : new string(SqlType.Str(x).Reverse().ToArray()), true);
        c.CreateFunction<object, object>("ascii", x => Null(x) || SqlType.Str(x).Length == 0 ? null : (object)(long)SqlType.Str(x)[0], true);
        // Strings always count two bytes per character and every number counts eight bytes, unlike
        // SQL Server, where varchar takes one byte per character and int takes four.
        c.CreateFunction<object, object>("datalength", x => x switch { null or DBNull => null, byte[] b => (long)b.Length, string t => (long)t.Length * 2, long or double => 8L, _ => null }, true);
        c.CreateFunction<object, object>("isnumeric", x => (long)(x is long or double || x is string t && double.TryParse(t, NumberStyles.Float, Inv, out _) ? 1 : 0), true);
        c.CreateFunction<object, object>("isdate", x => (long)(Date(x) != null ? 1 : 0), true);
        c.CreateFunction<object, object>("ceiling", x => Null(x) ? null : (object)Math.Ceiling(Convert.ToDouble(x, Inv)), true);
        c.CreateFunction<object, object>("floor", x => Null(x) ? null : (object)Math.Floor(Convert.ToDouble(x, Inv)), true);
        c.CreateFunction<object, object, object>("power", (x, y) => Null(x) || Null(y) ? null : (object)Math.Pow(Convert.ToDouble(x, Inv), Convert.ToDouble(y, Inv)), true);
        c.CreateFunction<object[], object>("concat", a => string.Concat(a.Where(x => !Null(x)).Select(SqlType.Str)), true);
        c.CreateFunction<object[], object>("str", a => Null(a[0]) ? null : Str(Convert.ToDouble(a[0], Inv), a.Length > 1 ? Convert.ToInt32(a[1]) : 10, a.Length > 2 ? Convert.ToInt32(a[2]) : 0), true);
    }

    /// <summary>T-SQL '+': numbers add, strings concatenate, a date plus a number adds days.</summary>
    static object Add(object a, object b)
    {
        if (Null(a) || Null(b)) return null;
        if (a is long la && b is long lb) return la + lb;
        if (a is (long or double) && b is (long or double)) return Convert.ToDouble(a) + Convert.ToDouble(b);
        if (a is string sa && b is string sb) return sa + sb;
        if (a is string ds && Dates.IsStored(ds) && b is (long or double)) return Dates.ToText(Dates.TryParse(ds)!.Value.AddDays(Convert.ToDouble(b)));
        string s = a as string ?? b as string;
        if (s != null && double.TryParse(s, NumberStyles.Float, Inv, out var d))
        {
            object other = a is string ? b : a;
            if (other is long ol && long.TryParse(s, NumberStyles.Integer, Inv, out var sl)) return ol + sl;
            if (other is (long or double)) return Convert.ToDouble(other) + d;
        }
        return SqlType.Str(a) + SqlType.Str(b);
    }

    static string Left(string s, int n) => n <= 0 ? "" : s.Length <= n ? s : s[..n];
    static string Right(string s, int n) => n <= 0 ? "" : s.Length <= n ? s : s[^n..];

    static DateTime? Date(object v) => Null(v) ? null : Dates.Parse(v) as DateTime?;

    static readonly Dictionary<int, string> Styles = new()
    {
        [1] = "MM/dd/yy", [101] = "MM/dd/yyyy", [2] = "yy.MM.dd", [102] = "yyyy.MM.dd", [3] = "dd/MM/yy", [103] = "dd/MM/yyyy",
        [4] = "dd.MM.yy", [104] = "dd.MM.yyyy", [5] = "dd-MM-yy", [105] = "dd-MM-yyyy", [8] = "HH:mm:ss", [108] = "HH:mm:ss",
        [10] = "MM-dd-yy", [110] = "MM-dd-yyyy", [11] = "yy/MM/dd", [111] = "yyyy/MM/dd", [12] = "yyMMdd", [112] = "yyyyMMdd",
        [20] = "yyyy-MM-dd HH:mm:ss", [120] = "yyyy-MM-dd HH:mm:ss", [21] = "yyyy-MM-dd HH:mm:ss.fff", [121] = "yyyy-MM-dd HH:mm:ss.fff",
        [23] = "yyyy-MM-dd", [126] = "yyyy-MM-ddTHH:mm:ss.fff", [127] = "yyyy-MM-ddTHH:mm:ss.fff"
    };

    /// <summary>CAST/CONVERT to the types SQLite's own CAST cannot express.</summary>
    static object Cast(object x, string decl, int style)
    {
        if (x == null) return null;
        var (name, a, b) = SqlType.SplitDecl(decl);
        switch (name)
        {
            case "datetime": case "smalldatetime": case "datetime2": case "date": case "datetimeoffset":
                {
                    DateTime? d = x is string s ? Dates.TryParse(s, style) : Dates.Parse(x) as DateTime?;
                    if (d == null) throw new InvalidOperationException("Conversion failed when converting date and/or time from character string.");
                    return Dates.ToText(name == "date" ? d.Value.Date : d.Value);
                }
            case "char": case "varchar": case "nchar": case "nvarchar": case "text": case "ntext": case "sysname":
                {
                    string s = x is string t && style != 0 && Dates.IsStored(t) && Styles.TryGetValue(style, out var f) ? Dates.TryParse(t)!.Value.ToString(f, Inv) : SqlType.Str(x);
                    int n = a ?? (name is "text" or "ntext" ? -1 : 30);
                    return n > 0 && s.Length > n ? s[..n] : s;
                }
            case "decimal": case "numeric": case "money": case "smallmoney":
                return Math.Round(ToDouble(x), name.EndsWith("money") ? 4 : b ?? 0, MidpointRounding.AwayFromZero);
            case "bit":
                if (x is string bs) return bs.Trim().Equals("true", StringComparison.OrdinalIgnoreCase) ? 1L : bs.Trim().Equals("false", StringComparison.OrdinalIgnoreCase) ? 0L : ToDouble(bs) != 0 ? 1L : 0L;
                return ToDouble(x) != 0 ? 1L : 0L;
            case "uniqueidentifier": return SqlType.Str(x).ToUpperInvariant();
            case "varbinary": case "binary": case "image": return x is byte[] ? x : Encoding.Unicode.GetBytes(SqlType.Str(x));
            default: return x;
        }
    }

    static double ToDouble(object x) => x switch
    {
        long l => l,
        double d => d,
        string s when double.TryParse(s.Trim(), NumberStyles.Float, Inv, out var v) => v,
        _ => throw new InvalidOperationException($"Error converting data type varchar to numeric ('{SqlType.Str(x)}').")
    };

    static string Part(string p) => p.ToLowerInvariant() switch
    {
        "year" or "yy" or "yyyy" => "y", "quarter" or "qq" or "q" => "q", "month" or "mm" or "m" => "m",
        "dayofyear" or "dy" or "y" => "dy", "day" or "dd" or "d" => "d", "week" or "wk" or "ww" => "wk", "weekday" or "dw" or "w" => "dw",
        "hour" or "hh" => "h", "minute" or "mi" or "n" => "mi", "second" or "ss" or "s" => "s", "millisecond" or "ms" => "ms",
        _ => throw new InvalidOperationException($"'{p}' is not a recognized datepart option.")
    };

    static object DateAdd(string p, object n, object d)
    {
        var dt = Date(d); if (dt == null || Null(n)) return null;
        double k = Convert.ToDouble(n, Inv); var v = dt.Value;
        v = Part(p) switch
        {
            "y" => v.AddYears((int)k), "q" => v.AddMonths(3 * (int)k), "m" => v.AddMonths((int)k), "wk" => v.AddDays(7 * k),
            "h" => v.AddHours(k), "mi" => v.AddMinutes(k), "s" => v.AddSeconds(k), "ms" => v.AddMilliseconds(k), _ => v.AddDays(k)
        };
        return Dates.ToText(v);
    }

    static object DateDiff(string p, object a, object b)
    {
        var x = Date(a); var y = Date(b); if (x == null || y == null) return null;
        DateTime s = x.Value, e = y.Value;
        // Weeks are whole seven-day spans here, unlike SQL Server's DATEDIFF(week), which counts
        // Sunday boundaries crossed, so Saturday to the next Sunday gives 0 here and 1 there.
        return Part(p) switch
        {
            "y" => (long)(e.Year - s.Year), "q" => (long)((e.Year - s.Year) * 4 + (e.Month - 1) / 3 - (s.Month - 1) / 3),
            "m" => (long)((e.Year - s.Year) * 12 + e.Month - s.Month), "wk" => (long)Math.Floor((e.Date - s.Date).TotalDays / 7),
            "h" => (long)(e.Date - s.Date).TotalHours + e.Hour - s.Hour, "mi" => (long)((e.Date - s.Date).TotalMinutes + e.Hour * 60 + e.Minute - s.Hour * 60 - s.Minute),
            "s" => (long)(e - s).TotalSeconds, "ms" => (long)(e - s).TotalMilliseconds, _ => (long)(e.Date - s.Date).TotalDays
        };
    }

    static object DatePart(string p, object d)
    {
        var dt = Date(d); if (dt == null) return null; var v = dt.Value;
        // Week is the ISO week here, whereas SQL Server's DATEPART(week) counts from the week
        // holding January 1 and only iso_week gives the ISO number; weekday ignores SET DATEFIRST
        // and always numbers Sunday as 1.
        return Part(p) switch
        {
            "y" => (long)v.Year, "q" => (long)((v.Month - 1) / 3 + 1), "m" => (long)v.Month, "dy" => (long)v.DayOfYear, "wk" => (long)ISOWeek.GetWeekOfYear(v),
            "dw" => (long)v.DayOfWeek + 1, "h" => (long)v.Hour, "mi" => (long)v.Minute, "s" => (long)v.Second, "ms" => (long)v.Millisecond, _ => (long)v.Day
        };
    }

    static object ServerProperty(string p) => p.ToLowerInvariant() switch
    {
        "productversion" => "11.0.7001.0", "productlevel" => "SP4", "edition" => "Express Edition (64-bit)", "engineedition" => 4L,
        "machinename" or "servername" => Environment.MachineName, "collation" => "Latin1_General_CI_AS", "isintegratedsecurityonly" => 0L,
        "instancename" => null, _ => null
    };

    /// <summary>Stable id of an object name: brackets, quotes and schema/database parts are ignored.</summary>
    public static long ObjId(string name)
    {
        var s = name.Trim();
        int cut = -1; bool br = false;
        for (int i = 0; i < s.Length; i++) { if (s[i] == '[') br = true; else if (s[i] == ']') br = false; else if (s[i] == '.' && !br) cut = i; }
        s = s[(cut + 1)..].Trim().Trim('[', ']', '"').ToLowerInvariant();
        uint h = 2166136261;
        foreach (char ch in s) { h ^= ch; h *= 16777619; }
        return (h & 0x3FFFFFFF) + 1;
    }

    /// <summary>INFORMATION_SCHEMA.COLUMNS parts of a declared type: 0 name, 1 char length, 2 precision, 3 scale, 4 datetime precision, 5 octets, 6 radix, 7 collation.</summary>
    static object TypePart(string decl, int k)
    {
        var (name, a, b) = SqlType.SplitDecl(decl);
        if (name == "integer") name = "int";
        bool chr = name is "char" or "varchar" or "nchar" or "nvarchar" or "text" or "ntext" or "sysname";
        bool bin = name is "binary" or "varbinary" or "image";
        long? len = name switch { "text" => 2147483647, "ntext" => 1073741823, "image" => 2147483647, "sysname" => 128, _ => chr || bin ? (a ?? 1) : null };
        long? prec = name switch { "int" => 10, "bigint" => 19, "smallint" => 5, "tinyint" => 3, "decimal" or "numeric" => a ?? 18, "money" => 19, "smallmoney" => 10, "float" => 53, "real" => 24, _ => null };
        long? scale = name switch { "int" or "bigint" or "smallint" or "tinyint" => 0, "decimal" or "numeric" => b ?? 0, "money" or "smallmoney" => 4, _ => null };
        return k switch
        {
            0 => name == "" ? "sql_variant" : name,
            1 => len,
            2 => prec,
            3 => scale,
            4 => name switch { "datetime" => 3L, "smalldatetime" or "date" => 0L, "datetime2" => (long)(b ?? a ?? 7), _ => null },
            5 => len is long l && l > 0 && name is "nchar" or "nvarchar" or "ntext" ? l * 2 : len,
            6 => prec != null ? (name is "float" or "real" ? 2L : 10L) : null,
            7 => chr ? "Latin1_General_CI_AS" : null,
            _ => null
        };
    }

    static string Str(double v, int len, int dec)
    {
        var s = Math.Round(v, dec).ToString("F" + dec, Inv);
        return s.Length > len ? new string('*', len) : s.PadLeft(len);
    }
}
