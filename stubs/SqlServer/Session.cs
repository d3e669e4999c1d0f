// Stand-in for SQL Server written for this project (no SQL Server can be had here).
// One session per TDS connection: opens the database file with SQLite, runs batches statement
// by statement (translated by TsqlTranslator), and writes results, counts and errors as tokens.
using System.Text;
using Microsoft.Data.Sqlite;
using SQLitePCL;

namespace SqlServerStandIn;

/// <summary>Collects the response tokens of one request; DONE tokens get the MORE bit when more follow.</summary>
sealed class Output
{
    public readonly TokenWriter W = new();
    readonly bool _rpc;
    (int St, int Cmd, long Cnt)? _pending;
    public bool Failed;
    public Output(bool rpc) { _rpc = rpc; }

    void Flush() { if (_pending is { } p) { DoneToken(W, _rpc ? (byte)0xFF : (byte)0xFD, p.St | 1, p.Cmd, p.Cnt); _pending = null; } }
    public TokenWriter Begin() { Flush(); return W; }
    public void Done(int status, int cmd, long count) { Flush(); _pending = (status, cmd, count); }

    public void Error(int number, string msg, byte cls = 16)
    {
        Flush(); Failed = true;
        if (msg.Length > 4000) msg = msg[..4000];
        W.Sized(0xAA, x => { x.I32(number); x.B(1); x.B(cls); x.UsVarChar(msg); x.BVarChar("localhost"); x.BVarChar(""); x.I32(1); });
        _pending = (2, 0, 0);
    }

    public void EnvChange(byte type, byte[] newValue, byte[] oldValue)
    {
        Flush();
        W.Sized(0xE3, x => { x.B(type); x.B((byte)newValue.Length); x.Bytes(newValue); x.B((byte)oldValue.Length); x.Bytes(oldValue); });
    }

    public static void DoneToken(TokenWriter w, byte token, int status, int cmd, long count) { w.B(token); w.U16(status); w.U16(cmd); w.I64(count); }

    public void Finish(bool more = false)
    {
        if (_rpc)
        {
            Flush();
            // RETURNSTATUS always carries 0 because no procedure body runs here, while SQL Server
            // sends the procedure's return value.
            W.B(0x79); W.I32(0);
            DoneToken(W, 0xFE, (Failed ? 2 : 0) | (more ? 1 : 0), 0, 0);
        }
        else
        {
            var p = _pending ?? (0, 0, 0); _pending = null;
            DoneToken(W, 0xFD, p.St | (Failed ? 2 : 0) | (more ? 1 : 0), p.Cmd, p.Cnt);
        }
    }
}

sealed class Col
{
    public string Name, Table, Origin, Db, Schema;
    public SqlType Type;
    public bool Nullable = true, Identity, Key;
}

sealed class Session : IDbContext, IDisposable
{
    public static bool Verbose;
    public static string DataDir = Environment.GetEnvironmentVariable("TORDEREL_SQL_DATA") ?? Directory.GetCurrentDirectory();
    static int _spids = 50;
    public readonly int Spid = Interlocked.Increment(ref _spids);
    public string DbName = "master";
    public bool NoCount, FmtOnly, Browse;
    public int TranDepth;
    SqliteConnection _conn;
    sqlite3 _db;
    TsqlTranslator _tr;
    string _mainPath;
    readonly Dictionary<string, string> _attached = new(StringComparer.Ordinal);
    readonly HashSet<string> _schemas = new(StringComparer.OrdinalIgnoreCase) { "dbo", "TORDEREL", "guest" };
    string _bulkTable;
    long _tranId;
    byte[] _tranDesc = new byte[8];

    static void Log(string s) { if (Verbose) Console.Error.WriteLine(s); }

    /// <summary>Maps a database name from LOGIN7 or a three-part name to a file; null = in-memory.</summary>
    public static string DbPath(string database)
    {
        if (string.IsNullOrWhiteSpace(database)) return null;
        var d = database.Trim();
        // master and tempdb open as a private in-memory SQLite database for each session, so what
        // is written there is lost with the connection and never seen by another session, unlike
        // SQL Server, where both are databases shared by the whole server.
        if (d.Equals("master", StringComparison.OrdinalIgnoreCase) || d.Equals("tempdb", StringComparison.OrdinalIgnoreCase)) return null;
        if (Path.DirectorySeparatorChar == '/' && d.Contains('\\') && !d.Contains('/')) d = d.Replace('\\', '/');
        if (!d.Contains('/') && !d.Contains('\\')) d = Path.Combine(DataDir, d + ".mdf");
        return Path.GetFullPath(d);
    }

    public void Open(string database)
    {
        _mainPath = DbPath(database);
        if (_mainPath != null) Directory.CreateDirectory(Path.GetDirectoryName(_mainPath)!);
        var csb = new SqliteConnectionStringBuilder { DataSource = _mainPath ?? ":memory:", Pooling = false, Mode = SqliteOpenMode.ReadWriteCreate };
        _conn = new SqliteConnection(csb.ToString());
        _conn.Open();
        _db = _conn.Handle;
        // Waits up to 60 seconds for another connection's lock before SQLite reports busy, which
        // Map turns into error 1222, whereas SQL Server by default waits without a time limit.
        raw.sqlite3_busy_timeout(_db, 60000);
        DbName = string.IsNullOrWhiteSpace(database) ? "master" : database;
        SqlFunctions.Register(_conn, this);
        Exec("CREATE TABLE IF NOT EXISTS main.__tsql_meta (kind TEXT NOT NULL, name TEXT NOT NULL COLLATE NOCASE, schema TEXT, info TEXT, body TEXT, PRIMARY KEY (kind, name))");
        // sqlite_sequence must exist for TRUNCATE TABLE, also in a database without IDENTITY columns
        Exec("CREATE TABLE IF NOT EXISTS main.__tsql_seq (x INTEGER PRIMARY KEY AUTOINCREMENT)");
        foreach (var v in MetaViews) Exec(v);
        using (var c = Cmd("SELECT name FROM main.__tsql_meta WHERE kind = 'SCHEMA' UNION SELECT DISTINCT schema FROM main.__tsql_meta WHERE schema IS NOT NULL"))
        using (var r = c.ExecuteReader()) while (r.Read()) _schemas.Add(r.GetString(0));
        _tr = new TsqlTranslator(this);
    }

    static readonly string[] MetaViews =
    {
        @"CREATE TEMP VIEW tsql_is_tables AS SELECT db_name() AS TABLE_CATALOG,
            ifnull((SELECT x.schema FROM main.__tsql_meta x WHERE x.kind = 'OBJ' AND x.name = m.name), 'dbo') AS TABLE_SCHEMA,
            m.name AS TABLE_NAME, CASE m.type WHEN 'table' THEN 'BASE TABLE' ELSE 'VIEW' END AS TABLE_TYPE
          FROM main.sqlite_master m WHERE m.type IN ('table', 'view') AND m.name NOT LIKE 'sqlite!_%' ESCAPE '!' AND m.name NOT LIKE '!_!_tsql!_%' ESCAPE '!'",
        @"CREATE TEMP VIEW tsql_is_columns AS SELECT TABLE_CATALOG, TABLE_SCHEMA, TABLE_NAME, COLUMN_NAME, ORDINAL_POSITION, COLUMN_DEFAULT, IS_NULLABLE,
            tsql_typepart(decl, 0) AS DATA_TYPE, tsql_typepart(decl, 1) AS CHARACTER_MAXIMUM_LENGTH, tsql_typepart(decl, 5) AS CHARACTER_OCTET_LENGTH,
            tsql_typepart(decl, 2) AS NUMERIC_PRECISION, tsql_typepart(decl, 6) AS NUMERIC_PRECISION_RADIX, tsql_typepart(decl, 3) AS NUMERIC_SCALE,
            tsql_typepart(decl, 4) AS DATETIME_PRECISION, tsql_typepart(decl, 7) AS COLLATION_NAME
          FROM (SELECT t.TABLE_CATALOG, t.TABLE_SCHEMA, t.TABLE_NAME, p.name AS COLUMN_NAME, p.cid + 1 AS ORDINAL_POSITION, p.dflt_value AS COLUMN_DEFAULT,
                  CASE WHEN p.""notnull"" = 1 OR p.pk > 0 THEN 'NO' ELSE 'YES' END AS IS_NULLABLE,
                  ifnull((SELECT x.info FROM main.__tsql_meta x WHERE x.kind = 'IDENT' AND x.name = t.TABLE_NAME || '.' || p.name), p.type) AS decl
                FROM tsql_is_tables t JOIN pragma_table_info(t.TABLE_NAME) p)",
        @"CREATE TEMP VIEW tsql_is_kcu AS SELECT t.TABLE_CATALOG AS CONSTRAINT_CATALOG, t.TABLE_SCHEMA AS CONSTRAINT_SCHEMA, 'PK_' || t.TABLE_NAME AS CONSTRAINT_NAME,
            t.TABLE_CATALOG, t.TABLE_SCHEMA, t.TABLE_NAME, p.name AS COLUMN_NAME, p.pk AS ORDINAL_POSITION
          FROM tsql_is_tables t JOIN pragma_table_info(t.TABLE_NAME) p WHERE p.pk > 0 AND t.TABLE_TYPE = 'BASE TABLE'",
        @"CREATE TEMP VIEW tsql_sys_objects AS SELECT TABLE_NAME AS name, tsql_objid(TABLE_NAME) AS object_id, CASE TABLE_TYPE WHEN 'VIEW' THEN 'V' ELSE 'U' END AS type,
            CASE TABLE_TYPE WHEN 'VIEW' THEN 'VIEW' ELSE 'USER_TABLE' END AS type_desc, 1 AS schema_id, 0 AS parent_object_id, 0 AS is_ms_shipped
          FROM tsql_is_tables
          UNION ALL SELECT name, tsql_objid(name), 'IF', 'SQL_INLINE_TABLE_VALUED_FUNCTION', 1, 0, 0 FROM main.__tsql_meta WHERE kind = 'FN'"
    };

    SqliteCommand Cmd(string sql, params (string, object)[] ps)
    {
        var c = _conn.CreateCommand(); c.CommandText = sql;
        foreach (var (n, v) in ps) c.Parameters.AddWithValue(n, v ?? DBNull.Value);
        return c;
    }
    void Exec(string sql, params (string, object)[] ps) { using var c = Cmd(sql, ps); c.ExecuteNonQuery(); }

    public void Dispose()
    {
        try { _conn?.Close(); _conn?.Dispose(); } catch { }
        _conn = null;
    }

    /// <summary>After each request: other database files are detached again (outside a transaction) so no file stays pinned.</summary>
    public void EndRequest()
    {
        if (_attached.Count == 0 || _conn == null || raw.sqlite3_get_autocommit(_db) == 0) return;
        foreach (var a in _attached.Values) try { Exec($"DETACH DATABASE {a}"); } catch (SqliteException) { }
        _attached.Clear();
    }

    /// <summary>RESETCONNECTION: a pooled connection is handed to a new user.</summary>
    public void Reset()
    {
        NoCount = FmtOnly = Browse = false; _bulkTable = null;
        if (TranDepth > 0 || raw.sqlite3_get_autocommit(_db) == 0) { try { Exec("ROLLBACK"); } catch { } TranDepth = 0; }
    }

    // ---------------------------------------------------------------- IDbContext

    public bool IsSchema(string name) => _schemas.Contains(name);

    public string Alias(string database)
    {
        if (string.IsNullOrEmpty(database) || database.Equals(DbName, StringComparison.OrdinalIgnoreCase)) return "main";
        var path = DbPath(database);
        if (path == null || path == _mainPath) return "main";
        if (_attached.TryGetValue(path, out var a)) return a;
        if (!File.Exists(path)) throw new TsqlException(911, $"Database '{database}' does not exist. Make sure that the name is entered correctly.");
        a = "db" + (_attached.Count + 1);
        Exec($"ATTACH DATABASE @p AS {a}", ("@p", path));
        _attached[path] = a;
        return a;
    }

    public (string[] Params, string Body)? Function(string alias, string name)
    {
        try
        {
            using var c = Cmd($"SELECT info, body FROM {TsqlTranslator.Q(alias)}.__tsql_meta WHERE kind = 'FN' AND name = @n", ("@n", name));
            using var r = c.ExecuteReader();
            if (!r.Read()) return null;
            var info = r.GetString(0);
            return (info.Length == 0 ? Array.Empty<string>() : info.Split(','), r.GetString(1));
        }
        catch (SqliteException) { return null; }
    }

    // ---------------------------------------------------------------- batches

    public void ExecuteBatch(string sql, Dictionary<string, object> prms, Output o)
    {
        Log($"[{Spid}] batch: {sql}" + (prms is { Count: > 0 } ? "  params: " + string.Join(", ", prms.Select(p => p.Key + "=" + (p.Value ?? "NULL"))) : ""));
        try
        {
            foreach (var s in TsqlTranslator.Parse(sql)) Run(s, prms, o);
        }
        catch (TsqlException e) { Log($"[{Spid}] error {e.Number}: {e.Message}"); o.Error(e.Number, e.Message); }
        catch (SqliteException e) { var m = Map(e.Message); Log($"[{Spid}] error {m.Number}: {m.Message}"); o.Error(m.Number, m.Message); }
        catch (NotSupportedException e) { o.Error(50000, e.Message); }
    }

    void Run(Stmt s, Dictionary<string, object> prms, Output o)
    {
        switch (s)
        {
            case BlockStmt b: foreach (var x in b.Body) Run(x, prms, o); break;
            case IfStmt f:
                var cond = "SELECT CASE WHEN " + _tr.Expr(f.Cond) + " THEN 1 ELSE 0 END";
                bool yes = Scalar(cond, prms) is long l && l == 1;
                foreach (var x in yes ? f.Then : f.Else) Run(x, prms, o);
                break;
            case SimpleStmt ss: Simple(ss.Toks, prms, o); break;
        }
    }

    static string U(List<Tok> t, int i) => i < t.Count && t[i].T == TT.Ident ? t[i].V.ToUpperInvariant() : "";

    void Simple(List<Tok> t, Dictionary<string, object> prms, Output o)
    {
        string k0 = U(t, 0), k1 = U(t, 1);
        switch (k0)
        {
            case "SET": SetOption(t); return;
            // These statements are dropped without effect and without a DONE token. USE does not
            // switch the database and PRINT sends no message, unlike SQL Server.
            case "USE": case "PRINT": case "GRANT": case "REVOKE": case "DENY": case "RETURN": return;
            // Users, logins, roles, authorizations and statistics are not kept. These statements
            // succeed silently where SQL Server would create, alter or drop the object.
            case "CREATE" or "ALTER" or "DROP" when k1 is "USER" or "LOGIN" or "ROLE" or "AUTHORIZATION" or "STATISTICS":
                return;
            case "CREATE" when k1 == "SCHEMA":
                _schemas.Add(t[2].V);
                Exec("INSERT OR REPLACE INTO main.__tsql_meta (kind, name) VALUES ('SCHEMA', @n)", ("@n", t[2].V));
                return;
            // DROP SCHEMA does nothing, so the name stays in _schemas and in __tsql_meta. SQL
            // Server removes the schema, or fails while it still holds objects.
            case "DROP" when k1 == "SCHEMA": return;
            case "BEGIN" when k1 is "TRAN" or "TRANSACTION" or "DISTRIBUTED": Begin(o); return;
            case "COMMIT": Commit(o); return;
            case "ROLLBACK": Rollback(o); return;
            // SAVE TRANSACTION sets no savepoint. Because Rollback always ends the whole
            // transaction, a ROLLBACK to a savepoint name undoes everything, whereas SQL Server
            // rolls back only to the savepoint.
            case "SAVE": return;
            case "EXEC": case "EXECUTE": Exec(t, prms, o); return;
            case "INSERT" when k1 == "BULK":
                var (db, _, name, _) = _tr.Chain(t, 2);
                _bulkTable = TsqlTranslator.Obj(db, name);
                o.Done(0, 0, 0);
                return;
            // DECLARE and MERGE fail with error 50000, though SQL Server supports both. SetOption
            // refuses SET of local variables the same way.
            case "DECLARE": throw new TsqlException(50000, "DECLARE (local variables) is not supported by the SQLite stand-in.");
            case "MERGE": throw new TsqlException(50000, "MERGE is not supported by the SQLite stand-in.");
        }
        if (FmtOnly && k0 != "SELECT" && k0 != "WITH") return;
        var tr = _tr.Translate(t);
        string q = tr.Db == "main" ? "main" : TsqlTranslator.Q(tr.Db);
        if (tr.Function != null)
        {
            bool replace = k0 == "ALTER" || k1 == "OR";
            if (!replace && Function(tr.Db, tr.Object) != null) throw new TsqlException(2714, $"There is already an object named '{tr.Object}' in the database.");
            Exec($"INSERT OR REPLACE INTO {q}.__tsql_meta (kind, name, schema, info, body) VALUES ('FN', @n, @s, @i, @b)",
                ("@n", tr.Object), ("@s", tr.Schema), ("@i", string.Join(",", tr.Function.Value.Params)), ("@b", tr.Function.Value.Body));
            o.Done(0, 0, 0);
            return;
        }
        if (tr.DroppedKind == "FUNCTION")
        {
            using var c = Cmd($"DELETE FROM {q}.__tsql_meta WHERE kind = 'FN' AND name = @n", ("@n", tr.Dropped));
            if (c.ExecuteNonQuery() == 0 && !tr.IfExists) throw new TsqlException(3701, $"Cannot drop the function '{tr.Dropped}', because it does not exist or you do not have permission.");
            o.Done(0, 0, 0);
            return;
        }
        int cmd = k0 switch { "INSERT" => 0xC3, "UPDATE" => 0xC5, "DELETE" => 0xC4, _ => 0 };
        try
        {
            foreach (var sql in tr.Sql) RunSql(sql, prms, o, cmd);
        }
        catch (SqliteException e) when (tr.Dropped != null && e.Message.StartsWith("no such"))
        {
            throw new TsqlException(3701, $"Cannot drop the {tr.DroppedKind.ToLowerInvariant()} '{tr.Dropped}', because it does not exist or you do not have permission.");
        }
        if (tr.Table != null) DateTriggers(tr.Db, tr.Table);
        if (tr.Object != null)
        {
            Exec($"INSERT OR REPLACE INTO {q}.__tsql_meta (kind, name, schema) VALUES ('OBJ', @n, @s)", ("@n", tr.Object), ("@s", tr.Schema));
            _schemas.Add(tr.Schema);
            foreach (var (c, ty) in tr.Identity)
                Exec($"INSERT OR REPLACE INTO {q}.__tsql_meta (kind, name, info) VALUES ('IDENT', @n, @t)", ("@n", tr.Object + "." + c), ("@t", ty));
        }
        if (tr.Dropped != null)
            Exec($"DELETE FROM {q}.__tsql_meta WHERE (kind = 'OBJ' AND name = @n) OR (kind = 'IDENT' AND name LIKE @p ESCAPE '!')", ("@n", tr.Dropped), ("@p", tr.Dropped.Replace("!", "!!").Replace("_", "!_").Replace("%", "!%") + ".%"));
    }

    /// <summary>Triggers that bring every value written to a date column into the stored text form (SQLite keeps any value).</summary>
    void DateTriggers(string db, string table)
    {
        string q = db == "main" ? "" : TsqlTranslator.Q(db) + ".", tq = TsqlTranslator.Q(table);
        var cols = new List<(string Name, string Type)>();
        using (var c = Cmd($"SELECT name, type FROM {TsqlTranslator.Q(db)}.pragma_table_info(@t)", ("@t", table)))
        using (var r = c.ExecuteReader())
            while (r.Read()) if (SqlType.FromDecl(r.GetString(1))?.Kind == TK.DateTime) cols.Add((TsqlTranslator.Q(r.GetString(0)), SqlType.SplitDecl(r.GetString(1)).Name));
        Exec($"DROP TRIGGER IF EXISTS {q}{TsqlTranslator.Q("tsql_dt_i_" + table)}");
        Exec($"DROP TRIGGER IF EXISTS {q}{TsqlTranslator.Q("tsql_dt_u_" + table)}");
        if (cols.Count == 0) return;
        string when = string.Join(" OR ", cols.Select(c => $"(NEW.{c.Name} IS NOT NULL AND (typeof(NEW.{c.Name}) <> 'text' OR length(NEW.{c.Name}) <> 23 OR NEW.{c.Name} NOT GLOB '[0-9][0-9][0-9][0-9]-[0-9][0-9]-[0-9][0-9] [0-9][0-9]:[0-9][0-9]:[0-9][0-9].[0-9][0-9][0-9]'))"));
        string body = $"BEGIN UPDATE {tq} SET {string.Join(", ", cols.Select(c => $"{c.Name} = tsql_cast({c.Name}, '{c.Type}', NULL)"))} WHERE rowid = NEW.rowid; END";
        Exec($"CREATE TRIGGER {q}{TsqlTranslator.Q("tsql_dt_i_" + table)} AFTER INSERT ON {tq} FOR EACH ROW WHEN {when} {body}");
        Exec($"CREATE TRIGGER {q}{TsqlTranslator.Q("tsql_dt_u_" + table)} AFTER UPDATE OF {string.Join(", ", cols.Select(c => c.Name))} ON {tq} FOR EACH ROW WHEN {when} {body}");
    }

    void SetOption(List<Tok> t)
    {
        if (t.Count > 1 && t[1].T == TT.Param) throw new TsqlException(50000, "SET of local variables is not supported by the SQLite stand-in.");
        var on = t[^1].Is("ON");
        // Only NOCOUNT, FMTONLY and NO_BROWSETABLE change anything, and ON or OFF is read from the
        // last token alone. Every other option is accepted and ignored, where SQL Server would
        // apply it.
        foreach (var x in t.Skip(1))
        {
            if (x.Is("NOCOUNT")) NoCount = on;
            else if (x.Is("FMTONLY")) FmtOnly = on;
            else if (x.Is("NO_BROWSETABLE")) Browse = on;
        }
    }

    // ---------------------------------------------------------------- transactions

    public void Begin(Output o)
    {
        if (TranDepth++ > 0) return;
        // BEGIN IMMEDIATE takes SQLite's write lock on the whole database file. Other sessions'
        // writes then wait, up to the busy timeout, even on unrelated tables, where SQL Server
        // locks rows or pages.
        if (raw.sqlite3_get_autocommit(_db) != 0) Exec("BEGIN IMMEDIATE");
        _tranDesc = BitConverter.GetBytes(((long)Spid << 32) | ++_tranId);
        o?.EnvChange(8, _tranDesc, Array.Empty<byte>());
    }

    public void Commit(Output o)
    {
        if (TranDepth == 0) throw new TsqlException(3902, "The COMMIT TRANSACTION request has no corresponding BEGIN TRANSACTION.");
        if (--TranDepth > 0) return;
        if (raw.sqlite3_get_autocommit(_db) == 0) Exec("COMMIT");
        o?.EnvChange(9, Array.Empty<byte>(), _tranDesc);
    }

    public void Rollback(Output o)
    {
        if (TranDepth == 0) throw new TsqlException(3903, "The ROLLBACK TRANSACTION request has no corresponding BEGIN TRANSACTION.");
        TranDepth = 0;
        if (raw.sqlite3_get_autocommit(_db) == 0) Exec("ROLLBACK");
        o?.EnvChange(10, Array.Empty<byte>(), _tranDesc);
    }

    // ---------------------------------------------------------------- procedures

    void Exec(List<Tok> t, Dictionary<string, object> prms, Output o)
    {
        int i = 1;
        if (i + 1 < t.Count && t[i].T == TT.Param && t[i + 1].IsOp("=")) i += 2;
        var (_, _, name, next) = _tr.Chain(t, i);
        var args = TsqlTranslator.SplitCommas(t.Skip(next).ToList());
        // Only arguments written as a single string literal are passed on. Parameters, numbers and
        // other expressions arrive as null, unlike SQL Server, which evaluates every argument.
        var values = args.Select(a => a.Count == 1 && a[0].T == TT.Str ? a[0].V : (object)null).ToList();
        Procedure(name, values, prms, o);
    }

    /// <summary>The system procedures the client library calls; there are no user procedures.</summary>
    public void Procedure(string name, List<object> args, Dictionary<string, object> prms, Output o)
    {
        switch (name.ToLowerInvariant())
        {
            case "sp_tablecollations_100":
            case "sp_tablecollations_90":
                TableCollations(args.Count > 0 ? args[0] as string : null, o);
                return;
            case "sp_executesql":
                // The statement runs with the parameters of the enclosing request. The declaration
                // argument is never read, so declared parameter types are not applied as SQL
                // Server would apply them.
                ExecuteBatch(args[0] as string ?? "", prms, o);
                return;
            case "sp_reset_connection": Reset(); return;
        }
        throw new TsqlException(2812, $"Could not find stored procedure '{name}'.");
    }

    void TableCollations(string table, Output o)
    {
        var toks = TsqlTranslator.Tree(TsqlTranslator.Lex(table ?? ""));
        var (db, _, name, _) = _tr.Chain(toks, 0);
        var rows = new List<object[]>();
        using (var c = Cmd($"SELECT cid + 1, name, type FROM {(db == "main" ? "main" : TsqlTranslator.Q(db))}.pragma_table_info(@t)", ("@t", name)))
        using (var r = c.ExecuteReader())
            while (r.Read())
            {
                bool text = SqlType.FromDecl(r.GetString(2))?.Kind == TK.NVarChar;
                // Every text column reports Latin1_General_CI_AS whatever it was declared with,
                // where SQL Server reports each column's own collation.
                rows.Add(new object[] { r.GetInt64(0), r.GetString(1), text ? SqlType.Collation : null, text ? "Latin1_General_CI_AS" : null });
            }
        var cols = new List<Col>
        {
            new() { Name = "colid", Type = new SqlType(TK.Int, 4) }, new() { Name = "name", Type = new SqlType(TK.NVarChar, 128) },
            new() { Name = "tds_collation", Type = new SqlType(TK.VarBinary, 5) }, new() { Name = "collation_name", Type = new SqlType(TK.NVarChar, 128) }
        };
        Send(cols, rows, o);
    }

    // ---------------------------------------------------------------- running SQLite statements

    object Scalar(string sql, Dictionary<string, object> prms)
    {
        Log($"[{Spid}]   sqlite: {sql}");
        Check(raw.sqlite3_prepare_v2(_db, sql, out sqlite3_stmt st, out _));
        using (st)
        {
            Bind(st, prms);
            int rc = raw.sqlite3_step(st);
            if (rc == raw.SQLITE_ROW) return Value(st, 0);
            if (rc != raw.SQLITE_DONE) Check(rc);
            return null;
        }
    }

    void Check(int rc) { if (rc != raw.SQLITE_OK && rc != raw.SQLITE_DONE && rc != raw.SQLITE_ROW) throw new SqliteException(raw.sqlite3_errmsg(_db).utf8_to_string(), rc); }

    void RunSql(string sql, Dictionary<string, object> prms, Output o, int cmd)
    {
        string rest = sql;
        while (!string.IsNullOrWhiteSpace(rest))
        {
            Log($"[{Spid}]   sqlite: {rest}");
            Check(raw.sqlite3_prepare_v2(_db, rest, out sqlite3_stmt st, out string tail));
            rest = tail;
            if (st == null || st.IsInvalid) continue;
            using (st)
            {
                Bind(st, prms);
                int n = raw.sqlite3_column_count(st);
                if (n > 0) { Select(st, n, o); continue; }
                int rc;
                while ((rc = raw.sqlite3_step(st)) == raw.SQLITE_ROW) { }
                Check(rc);
                if (cmd != 0 && !NoCount) o.Done(0x10, cmd, raw.sqlite3_changes(_db));
                else o.Done(0, 0, 0);
            }
        }
    }

    void Bind(sqlite3_stmt st, Dictionary<string, object> prms)
    {
        int n = raw.sqlite3_bind_parameter_count(st);
        for (int i = 1; i <= n; i++)
        {
            string name = raw.sqlite3_bind_parameter_name(st, i).utf8_to_string();
            if (name == null || prms == null || !prms.TryGetValue(name, out var v))
                throw new TsqlException(137, $"Must declare the scalar variable \"{name}\".");
            BindValue(st, i, v);
        }
    }

    static void BindValue(sqlite3_stmt st, int i, object v)
    {
        switch (v)
        {
            case null: case DBNull: raw.sqlite3_bind_null(st, i); break;
            case bool b: raw.sqlite3_bind_int64(st, i, b ? 1 : 0); break;
            case long or int or short or byte or sbyte or ushort or uint: raw.sqlite3_bind_int64(st, i, Convert.ToInt64(v)); break;
            case ulong ul: raw.sqlite3_bind_int64(st, i, (long)ul); break;
            case float or double or decimal: raw.sqlite3_bind_double(st, i, Convert.ToDouble(v)); break;
            case DateTime d: raw.sqlite3_bind_text(st, i, Dates.ToText(d)); break;
            case DateTimeOffset dto: raw.sqlite3_bind_text(st, i, Dates.ToText(dto.DateTime)); break;
            case TimeSpan ts: raw.sqlite3_bind_text(st, i, ts.ToString("c")); break;
            case Guid g: raw.sqlite3_bind_text(st, i, g.ToString().ToUpperInvariant()); break;
            case byte[] bytes: raw.sqlite3_bind_blob(st, i, bytes); break;
            default: raw.sqlite3_bind_text(st, i, Convert.ToString(v, System.Globalization.CultureInfo.InvariantCulture)); break;
        }
    }

    static object Value(sqlite3_stmt st, int i) => raw.sqlite3_column_type(st, i) switch
    {
        raw.SQLITE_INTEGER => raw.sqlite3_column_int64(st, i),
        raw.SQLITE_FLOAT => raw.sqlite3_column_double(st, i),
        raw.SQLITE_TEXT => raw.sqlite3_column_text(st, i).utf8_to_string(),
        raw.SQLITE_BLOB => raw.sqlite3_column_blob(st, i).ToArray(),
        _ => null
    };

    void Select(sqlite3_stmt st, int n, Output o)
    {
        var cols = Describe(st, n);
        var rows = new List<object[]>();
        if (!FmtOnly)
        {
            int rc;
            while ((rc = raw.sqlite3_step(st)) == raw.SQLITE_ROW)
            {
                var row = new object[n];
                for (int i = 0; i < n; i++) row[i] = Value(st, i);
                rows.Add(row);
            }
            Check(rc);
        }
        Send(cols, rows, o);
    }

    static readonly System.Text.RegularExpressions.Regex ExprName = new(@"^[\w.]+\(|^[\d'""(\-]|""|tsql_|\s[-+*/]\s", System.Text.RegularExpressions.RegexOptions.Compiled);

    List<Col> Describe(sqlite3_stmt st, int n)
    {
        var cols = new List<Col>();
        var infos = new Dictionary<string, Dictionary<string, (string Type, bool NotNull, int Pk, string Ident)>>();
        for (int i = 0; i < n; i++)
        {
            var c = new Col
            {
                Name = raw.sqlite3_column_name(st, i).utf8_to_string() ?? "",
                Table = raw.sqlite3_column_table_name(st, i).utf8_to_string(),
                Origin = raw.sqlite3_column_origin_name(st, i).utf8_to_string(),
                Db = raw.sqlite3_column_database_name(st, i).utf8_to_string()
            };
            string decl = raw.sqlite3_column_decltype(st, i).utf8_to_string();
            if (c.Origin == null && ExprName.IsMatch(c.Name)) c.Name = "";
            if (c.Table != null && c.Origin != null)
            {
                string key = c.Db + "." + c.Table;
                if (!infos.TryGetValue(key, out var info)) infos[key] = info = TableInfo(c.Db, c.Table, out c.Schema);
                else c.Schema = info.TryGetValue("\u0001schema", out var sch) ? sch.Type : "dbo";
                if (info.TryGetValue(c.Origin, out var ci))
                {
                    c.Key = ci.Pk > 0; c.Nullable = !ci.NotNull && ci.Pk == 0;
                    if (ci.Ident != null) { c.Identity = true; decl = ci.Ident; }
                }
            }
            c.Type = SqlType.FromDecl(decl);
            cols.Add(c);
        }
        return cols;
    }

    Dictionary<string, (string Type, bool NotNull, int Pk, string Ident)> TableInfo(string db, string table, out string schema)
    {
        var d = new Dictionary<string, (string, bool, int, string)>(StringComparer.OrdinalIgnoreCase);
        string q = TsqlTranslator.Q(db ?? "main");
        var idents = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        schema = "dbo";
        try
        {
            using (var c = Cmd($"SELECT kind, name, schema, info FROM {q}.__tsql_meta WHERE (kind = 'OBJ' AND name = @t) OR (kind = 'IDENT' AND name LIKE @p)", ("@t", table), ("@p", table + ".%")))
            using (var r = c.ExecuteReader())
                while (r.Read())
                {
                    if (r.GetString(0) == "OBJ") schema = r.IsDBNull(2) ? "dbo" : r.GetString(2);
                    else idents[r.GetString(1)[(table.Length + 1)..]] = r.GetString(3);
                }
        }
        catch (SqliteException) { }
        using (var c = Cmd($"SELECT name, type, \"notnull\", pk FROM {q}.pragma_table_info(@t)", ("@t", table)))
        using (var r = c.ExecuteReader())
            while (r.Read())
            {
                string name = r.GetString(0);
                d[name] = (r.GetString(1), r.GetInt64(2) != 0, (int)r.GetInt64(3), idents.TryGetValue(name, out var it) ? it : null);
            }
        d["\u0001schema"] = (schema, false, 0, null);
        return d;
    }

    /// <summary>Writes COLMETADATA (+ TABNAME/COLINFO in browse mode), the rows and DONE.</summary>
    void Send(List<Col> cols, List<object[]> rows, Output o)
    {
        for (int i = 0; i < cols.Count; i++)
        {
            var c = cols[i];
            c.Type ??= SqlType.Infer(rows.Select(r => r[i]));
            // SQLite keeps any integer in any column, so an int column holding a value beyond its
            // declared size is sent as an 8-byte integer. SQL Server would have refused that value
            // with an overflow error and would send the declared type.
            if (c.Type.Kind == TK.Int && c.Type.Size < 8 && rows.Any(r => c.Type.Coerce(r[i]) is long l && (l > MaxOf(c.Type.Size) || l < -MaxOf(c.Type.Size) - 1 && c.Type.Size > 1))) c.Type = new SqlType(TK.Int, 8);
            // A string longer than the declared length widens the column to nvarchar(4000), or to
            // nvarchar(max) past 4000 characters. SQL Server would have refused such a value when
            // it was written.
            if (c.Type.Kind == TK.NVarChar && c.Type.Size > 0 && rows.Any(r => r[i] is string s && s.Length > c.Type.Size)) c.Type = new SqlType(TK.NVarChar, rows.Max(r => r[i] is string s ? s.Length : 0) > 4000 ? -1 : 4000);
            if (c.Type.Kind == TK.VarBinary && c.Type.Size > 0 && rows.Any(r => r[i] is byte[] b && b.Length > c.Type.Size)) c.Type = new SqlType(TK.VarBinary, -1);
            foreach (var r in rows) { r[i] = c.Type.Coerce(r[i]); if (r[i] == null) c.Nullable = true; }
            c.Type.Fixed = !c.Nullable;
        }
        var w = o.Begin();
        w.B(0x81); w.U16(cols.Count);
        foreach (var c in cols)
        {
            w.U32(0);
            int flags = (c.Nullable ? 1 : 0) | (c.Identity ? 0x10 : 0) | (c.Origin != null && !c.Identity ? 0x08 : 0) | (c.Origin == null ? 0x20 : 0);
            w.U16(flags);
            c.Type.WriteTypeInfo(w);
            w.BVarChar(c.Name);
        }
        if (Browse)
        {
            var tables = cols.Where(c => c.Table != null && c.Origin != null).Select(c => (c.Db, c.Table, c.Schema)).Distinct().ToList();
            w.Sized(0xA4, x => { foreach (var t in tables) { x.B(2); x.UsVarChar(t.Schema ?? "dbo"); x.UsVarChar(t.Table); } });
            w.Sized(0xA5, x =>
            {
                for (int i = 0; i < cols.Count; i++)
                {
                    var c = cols[i];
                    int tn = c.Origin == null ? 0 : tables.IndexOf((c.Db, c.Table, c.Schema)) + 1;
                    bool diff = c.Origin != null && !c.Origin.Equals(c.Name, StringComparison.Ordinal);
                    x.B((byte)(i + 1)); x.B((byte)tn); x.B((byte)((c.Origin == null ? 0x04 : 0) | (c.Key ? 0x08 : 0) | (diff ? 0x20 : 0)));
                    if (diff) x.BVarChar(c.Origin);
                }
            });
        }
        foreach (var r in rows)
        {
            w.B(0xD1);
            for (int i = 0; i < cols.Count; i++) cols[i].Type.WriteValue(w, r[i]);
        }
        o.Done(NoCount ? 0 : 0x10, 0xC1, rows.Count);
    }

    static long MaxOf(int size) => size switch { 1 => 255, 2 => short.MaxValue, 4 => int.MaxValue, _ => long.MaxValue };

    /// <summary>SQLite error text -> SQL Server error number and message (the SQLite text is kept).</summary>
    static TsqlException Map(string m)
    {
        string After(string p) => m[(m.IndexOf(p, StringComparison.Ordinal) + p.Length)..].Trim();
        // Only these SQLite messages get a SQL Server error number; all others become 50000 "SQL
        // error.". Each message also carries the SQLite text, so it reads differently from SQL
        // Server's own message.
        var (num, text) =
            m.Contains("no such table:") ? (208, $"Invalid object name '{After("no such table:")}'.") :
            m.Contains("no such view:") ? (208, $"Invalid object name '{After("no such view:")}'.") :
            m.Contains("no such column:") ? (207, $"Invalid column name '{After("no such column:")}'.") :
            m.Contains("no such function:") ? (195, $"'{After("no such function:")}' is not a recognized built-in function name.") :
            m.Contains("already exists") ? (2714, "There is already an object with this name in the database.") :
            m.Contains("UNIQUE constraint failed") ? (2627, $"Violation of PRIMARY KEY or UNIQUE KEY constraint. Cannot insert duplicate key ({After("failed:")}).") :
            m.Contains("NOT NULL constraint failed") ? (515, $"Cannot insert the value NULL into column '{After("failed:")}'; column does not allow nulls.") :
            m.Contains("syntax error") || m.StartsWith("near ") ? (102, "Incorrect syntax.") :
            m.Contains("database is locked") || m.Contains("busy") ? (1222, "Lock request time out period exceeded.") :
            (50000, "SQL error.");
        return new TsqlException(num, $"{text} [SQLite: {m}]");
    }

    // ---------------------------------------------------------------- bulk load

    /// <summary>BULKLOAD message after "insert bulk": COLMETADATA, ROW tokens, DONE; rows go into the target table.</summary>
    public void BulkLoad(byte[] data, Output o)
    {
        try
        {
            if (_bulkTable == null) throw new TsqlException(4804, "Bulk load data was received without a preceding INSERT BULK statement.");
            var r = new TdsReader(data);
            if (r.B() != 0x81) throw new TsqlException(4804, "Bulk load data does not start with column metadata.");
            int n = r.U16();
            var names = new List<string>(); var types = new List<WireType>();
            for (int i = 0; i < n; i++)
            {
                r.U32(); r.U16();
                var wt = r.TypeInfo();
                if (wt.LongLen) { int parts = r.B(); for (int k = 0; k < parts; k++) r.UsVarChar(); }
                types.Add(wt); names.Add(r.BVarChar());
            }
            string sql = $"INSERT INTO {_bulkTable} ({string.Join(", ", names.Select(TsqlTranslator.Q))}) VALUES ({string.Join(", ", names.Select((_, i) => "?" + (i + 1)))})";
            Log($"[{Spid}]   bulk: {sql}");
            bool own = raw.sqlite3_get_autocommit(_db) != 0;
            if (own) Exec("BEGIN IMMEDIATE");
            long count = 0;
            try
            {
                Check(raw.sqlite3_prepare_v2(_db, sql, out sqlite3_stmt st, out _));
                using (st)
                    while (!r.Eof)
                    {
                        byte tok = r.B();
                        if (tok != 0xD1) break;
                        raw.sqlite3_reset(st);
                        for (int i = 0; i < n; i++) BindValue(st, i + 1, r.Value(types[i], true));
                        Check(raw.sqlite3_step(st));
                        count++;
                    }
                if (own) Exec("COMMIT");
            }
            catch { if (own) try { Exec("ROLLBACK"); } catch { } throw; }
            o.Done(0x10, 0, count);
        }
        catch (TsqlException e) { o.Error(e.Number, e.Message); }
        catch (SqliteException e) { var m = Map(e.Message); o.Error(m.Number, m.Message); }
        finally { _bulkTable = null; }
    }
}
