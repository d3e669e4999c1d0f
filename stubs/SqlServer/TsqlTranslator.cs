// Stand-in for SQL Server written for this project (no SQL Server can be had here).
// T-SQL -> SQLite translation: lexer, statement splitter (batches without ';'), name resolution
// (schemas, three-part names of other database files, INFORMATION_SCHEMA/sys views, inline
// table-valued functions), functions, TOP, '+' on strings, date literals and DDL.
using System.Globalization;
using System.Text;

namespace SqlServerStandIn;

enum TT { Ident, QIdent, Str, Num, Param, Var, Op, Blob, Group, Case }

sealed class Tok
{
    public TT T; public string V = ""; public bool N; public List<Tok> Kids;
    public bool Is(string kw) => T == TT.Ident && string.Equals(V, kw, StringComparison.OrdinalIgnoreCase);
    public bool IsOp(string op) => T == TT.Op && V == op;
    public bool IsName => T == TT.Ident || T == TT.QIdent;
    public override string ToString() => TsqlTranslator.ToTsql(new List<Tok> { this });
}

abstract class Stmt { }
sealed class SimpleStmt : Stmt { public List<Tok> Toks; }
sealed class IfStmt : Stmt { public List<Tok> Cond; public List<Stmt> Then = new(), Else = new(); }
sealed class BlockStmt : Stmt { public List<Stmt> Body = new(); }

/// <summary>SQL error with a SQL Server error number.</summary>
sealed class TsqlException : Exception
{
    public int Number;
    public TsqlException(int number, string msg) : base(msg) { Number = number; }
}

/// <summary>What the translator needs to know about the databases of the connection.</summary>
interface IDbContext
{
    bool IsSchema(string name);
    string Alias(string database);                       // "main" or the alias of an attached file
    (string[] Params, string Body)? Function(string alias, string name);
}

/// <summary>Result of translating one statement: SQLite statements plus facts for the meta table.</summary>
sealed class Translation
{
    public List<string> Sql = new();
    public string Db = "main", Object, Schema, Kind;       // created object
    public string Dropped, DroppedKind;                     // dropped object
    public string Table;                                    // created or altered table (date triggers are renewed)
    public List<(string Col, string Type)> Identity = new();
    public (string[] Params, string Body)? Function;
    public bool IfExists;
}

sealed class TsqlTranslator
{
    readonly IDbContext _ctx;
    string _defaultDb;     // alias that unqualified table names refer to (inside a function of another file)
    int _depth;
    public TsqlTranslator(IDbContext ctx) { _ctx = ctx; }

    // ---------------------------------------------------------------- lexer and statement tree

    public static List<Tok> Lex(string s)
    {
        var r = new List<Tok>();
        int i = 0, n = s.Length;
        while (i < n)
        {
            char c = s[i];
            if (char.IsWhiteSpace(c)) { i++; continue; }
            if (c == '-' && i + 1 < n && s[i + 1] == '-') { while (i < n && s[i] != '\n') i++; continue; }
            if (c == '/' && i + 1 < n && s[i + 1] == '*')
            {
                int depth = 0;
                do
                {
                    if (i + 1 < n && s[i] == '/' && s[i + 1] == '*') { depth++; i += 2; }
                    else if (i + 1 < n && s[i] == '*' && s[i + 1] == '/') { depth--; i += 2; }
                    else i++;
                } while (depth > 0 && i < n);
                continue;
            }
            if ((c == 'N' || c == 'n') && i + 1 < n && s[i + 1] == '\'') { i++; r.Add(new Tok { T = TT.Str, V = Quoted(s, ref i, '\''), N = true }); continue; }
            if (c == '\'') { r.Add(new Tok { T = TT.Str, V = Quoted(s, ref i, '\'') }); continue; }
            if (c == '[') { r.Add(new Tok { T = TT.QIdent, V = Quoted(s, ref i, ']') }); continue; }
            if (c == '"') { r.Add(new Tok { T = TT.QIdent, V = Quoted(s, ref i, '"') }); continue; }
            if (c == '@')
            {
                int st = i; bool isVar = i + 1 < n && s[i + 1] == '@'; i += isVar ? 2 : 1;
                while (i < n && IsIdChar(s[i])) i++;
                r.Add(new Tok { T = isVar ? TT.Var : TT.Param, V = s[st..i] });
                continue;
            }
            if (c == '0' && i + 1 < n && (s[i + 1] == 'x' || s[i + 1] == 'X'))
            {
                int st = i += 2; while (i < n && Uri.IsHexDigit(s[i])) i++;
                r.Add(new Tok { T = TT.Blob, V = s[st..i] }); continue;
            }
            if (char.IsDigit(c) || (c == '.' && i + 1 < n && char.IsDigit(s[i + 1])))
            {
                int st = i;
                while (i < n && (char.IsDigit(s[i]) || s[i] == '.')) i++;
                if (i < n && (s[i] == 'e' || s[i] == 'E') && i + 1 < n && (char.IsDigit(s[i + 1]) || ((s[i + 1] == '+' || s[i + 1] == '-') && i + 2 < n && char.IsDigit(s[i + 2]))))
                { i += 2; while (i < n && char.IsDigit(s[i])) i++; }
                r.Add(new Tok { T = TT.Num, V = s[st..i] }); continue;
            }
            if (char.IsLetter(c) || c == '_' || c == '#')
            {
                int st = i; while (i < n && IsIdChar(s[i])) i++;
                r.Add(new Tok { T = TT.Ident, V = s[st..i] }); continue;
            }
            string two = i + 1 < n ? s.Substring(i, 2) : "";
            if (two is "<>" or "!=" or ">=" or "<=" or "!<" or "!>" or "||" or "+=" or "-=" or "*=" or "/=") { r.Add(new Tok { T = TT.Op, V = two }); i += 2; continue; }
            r.Add(new Tok { T = TT.Op, V = c.ToString() }); i++;
        }
        return r;
    }

    static bool IsIdChar(char c) => char.IsLetterOrDigit(c) || c == '_' || c == '#' || c == '$' || c == '@';

    static string Quoted(string s, ref int i, char close)
    {
        var sb = new StringBuilder(); i++;
        while (true)
        {
            if (i >= s.Length) throw new TsqlException(105, $"Unclosed quotation mark after the character string '{sb}'.");
            if (s[i] == close) { if (i + 1 < s.Length && s[i + 1] == close) { sb.Append(close); i += 2; continue; } i++; break; }
            sb.Append(s[i++]);
        }
        return sb.ToString();
    }

    /// <summary>Groups parentheses and CASE..END into nodes.</summary>
    public static List<Tok> Tree(List<Tok> flat)
    {
        int i = 0;
        var r = Level(flat, ref i, null);
        if (i < flat.Count) throw new TsqlException(102, "Incorrect syntax near ')'.");
        return r;
    }

    static List<Tok> Level(List<Tok> f, ref int i, string close)
    {
        var r = new List<Tok>();
        while (i < f.Count)
        {
            var t = f[i];
            if (close == ")" && t.IsOp(")")) { i++; return r; }
            if (close == "END" && t.Is("END")) { i++; return r; }
            if (close == null && t.IsOp(")")) return r;
            i++;
            if (t.IsOp("(")) r.Add(new Tok { T = TT.Group, V = "(", Kids = Level(f, ref i, ")") });
            else if (t.Is("CASE")) r.Add(new Tok { T = TT.Case, V = "CASE", Kids = Level(f, ref i, "END") });
            else r.Add(t);
        }
        if (close != null) throw new TsqlException(102, $"Incorrect syntax: missing '{close}'.");
        return r;
    }

    static readonly HashSet<string> StartKw = new(StringComparer.OrdinalIgnoreCase)
    { "SELECT", "INSERT", "UPDATE", "DELETE", "SET", "EXEC", "EXECUTE", "CREATE", "DROP", "ALTER", "TRUNCATE", "IF", "ELSE",
      "DECLARE", "USE", "GRANT", "REVOKE", "DENY", "BEGIN", "COMMIT", "ROLLBACK", "SAVE", "PRINT", "END", "RETURN", "MERGE" };

    /// <summary>Splits a batch into statements (';' or a statement keyword) and builds IF/ELSE and BEGIN..END.</summary>
    public static List<Stmt> Parse(string sql)
    {
        var nodes = Tree(Lex(sql));
        var raw = new List<List<Tok>>();
        var cur = new List<Tok>();
        foreach (var t in nodes)
        {
            if (t.IsOp(";")) { if (cur.Count > 0) raw.Add(cur); cur = new List<Tok>(); continue; }
            if (t.T == TT.Ident && StartKw.Contains(t.V) && cur.Count > 0 && !Continues(cur, t)) { raw.Add(cur); cur = new List<Tok>(); }
            cur.Add(t);
        }
        if (cur.Count > 0) raw.Add(cur);
        int k = 0;
        var list = new List<Stmt>();
        while (k < raw.Count) list.Add(Assemble(raw, ref k));
        return list;
    }

    static bool Continues(List<Tok> cur, Tok t)
    {
        var first = cur[0]; var prev = cur[^1];
        string kw = t.V.ToUpperInvariant();
        if (first.Is("SET") || first.Is("USE") || first.Is("EXEC") || first.Is("EXECUTE")) return false;
        if ((first.Is("GRANT") || first.Is("REVOKE") || first.Is("DENY")) && (prev == first || prev.IsOp(","))) return true;
        if (prev.T == TT.Ident && (prev.Is("ON") || prev.Is("UNION") || prev.Is("ALL") || prev.Is("EXCEPT") || prev.Is("INTERSECT") || prev.Is("AS") || prev.Is("FOR"))) return true;
        if (first.Is("IF") || first.Is("ELSE") || first.Is("BEGIN") || first.Is("END")) return false;
        bool hasSelect = cur.Any(x => x.Is("SELECT"));
        switch (kw)
        {
            case "SELECT": return (first.Is("INSERT") || first.Is("WITH") || first.Is("CREATE") || first.Is("ALTER") || first.Is("DECLARE")) && !hasSelect;
            case "SET": return first.Is("UPDATE") && !cur.Any(x => x.Is("SET"));
            case "DROP": return first.Is("ALTER");
            case "EXEC": case "EXECUTE": return first.Is("INSERT") && !hasSelect;
            case "RETURN": return first.Is("CREATE") || first.Is("ALTER");
        }
        return false;
    }

    static Stmt Assemble(List<List<Tok>> raw, ref int k)
    {
        var s = raw[k++];
        if (s[0].Is("BEGIN") && s.Count == 1)
        {
            var b = new BlockStmt();
            while (k < raw.Count && !(raw[k][0].Is("END") && raw[k].Count == 1)) b.Body.Add(Assemble(raw, ref k));
            k++;
            return b;
        }
        if (s[0].Is("IF"))
        {
            var st = new IfStmt { Cond = s.Skip(1).ToList() };
            if (k < raw.Count) st.Then.Add(Assemble(raw, ref k));
            if (k < raw.Count && raw[k][0].Is("ELSE"))
            {
                var e = raw[k];
                if (e.Count > 1) { raw[k] = e.Skip(1).ToList(); st.Else.Add(Assemble(raw, ref k)); }
                else { k++; if (k < raw.Count) st.Else.Add(Assemble(raw, ref k)); }
            }
            return st;
        }
        return new SimpleStmt { Toks = s };
    }

    /// <summary>Writes tokens back as T-SQL (used to keep function bodies in the meta table).</summary>
    public static string ToTsql(List<Tok> toks)
    {
        var sb = new StringBuilder();
        foreach (var t in toks)
        {
            if (sb.Length > 0) sb.Append(' ');
            switch (t.T)
            {
                case TT.Str: sb.Append(t.N ? "N'" : "'").Append(t.V.Replace("'", "''")).Append('\''); break;
                case TT.QIdent: sb.Append('[').Append(t.V.Replace("]", "]]")).Append(']'); break;
                case TT.Blob: sb.Append("0x").Append(t.V); break;
                case TT.Group: sb.Append('(').Append(ToTsql(t.Kids)).Append(')'); break;
                case TT.Case: sb.Append("CASE ").Append(ToTsql(t.Kids)).Append(" END"); break;
                default: sb.Append(t.V); break;
            }
        }
        return sb.ToString();
    }

    public static List<List<Tok>> SplitCommas(List<Tok> toks)
    {
        var r = new List<List<Tok>> { new() };
        foreach (var t in toks) { if (t.IsOp(",")) r.Add(new List<Tok>()); else r[^1].Add(t); }
        if (r.Count == 1 && r[0].Count == 0) r.Clear();
        return r;
    }

    public static string Q(string name) => "\"" + name.Replace("\"", "\"\"") + "\"";
    public static string Lit(string s) => s == null ? "NULL" : "'" + s.Replace("'", "''") + "'";

    // ---------------------------------------------------------------- expressions

    enum PK { Operand, Arith, Cmp, Kw, Comma, Other }
    readonly record struct Piece(string S, PK K, string Up = null);

    static readonly HashSet<string> Reserved = new(StringComparer.OrdinalIgnoreCase)
    {
        "SELECT","FROM","WHERE","AND","OR","NOT","ON","AS","WHEN","THEN","ELSE","END","CASE","IS","IN","LIKE","BETWEEN","GROUP","ORDER",
        "BY","HAVING","UNION","ALL","EXCEPT","INTERSECT","JOIN","INNER","LEFT","RIGHT","OUTER","FULL","CROSS","DISTINCT","TOP","INTO",
        "VALUES","SET","UPDATE","DELETE","INSERT","ASC","DESC","WITH","EXISTS","ESCAPE","COLLATE","CREATE","TABLE","VIEW","DROP",
        "ALTER","ADD","COLUMN","PRIMARY","KEY","FOREIGN","REFERENCES","DEFAULT","CONSTRAINT","UNIQUE","CHECK","INDEX","IF","RETURN",
        "TRUNCATE","EXEC","EXECUTE","OVER","PARTITION","PERCENT","TIES","FOR","APPLY","CASCADE","ANY","SOME","PIVOT","UNPIVOT"
    };
    static readonly HashSet<string> Bare = new(StringComparer.OrdinalIgnoreCase) { "NULL", "CURRENT_TIMESTAMP", "CURRENT_DATE", "CURRENT_TIME" };
    static readonly HashSet<string> Hints = new(StringComparer.OrdinalIgnoreCase)
    { "NOLOCK", "READUNCOMMITTED", "TABLOCK", "TABLOCKX", "ROWLOCK", "UPDLOCK", "HOLDLOCK", "PAGLOCK", "XLOCK", "NOWAIT", "READPAST", "READCOMMITTED", "SERIALIZABLE", "REPEATABLEREAD", "INDEX", "FASTFIRSTROW" };

    /// <summary>Translates an expression level (a statement or the inside of parentheses) to SQLite text.</summary>
    public string Expr(List<Tok> lv)
    {
        var ps = new List<Piece>();
        bool inFrom = false, between = false;
        for (int i = 0; i < lv.Count; i++)
        {
            var t = lv[i];
            Tok next = i + 1 < lv.Count ? lv[i + 1] : null;
            switch (t.T)
            {
                case TT.Ident when Reserved.Contains(t.V) && !((t.Is("LEFT") || t.Is("RIGHT")) && next?.T == TT.Group):
                    {
                        string u = t.V.ToUpperInvariant();
                        // Table hints such as NOLOCK, TABLOCK or UPDLOCK are skipped together with
                        // their parentheses, so they have no locking effect here, unlike SQL
                        // Server, which applies them.
                        if (u == "WITH" && next?.T == TT.Group && next.Kids.Count > 0 && next.Kids[0].T == TT.Ident && Hints.Contains(next.Kids[0].V)) { i++; continue; }
                        if (u == "COLLATE" && next != null) { ps.Add(new Piece("COLLATE " + Collation(next.V), PK.Kw, u)); i++; continue; }
                        if (u == "FROM") inFrom = true;
                        else if (u is "WHERE" or "GROUP" or "ORDER" or "HAVING" or "UNION" or "ON" or "SET" or "SELECT" or "EXCEPT" or "INTERSECT") inFrom = false;
                        if (u == "BETWEEN") between = true; else if (u == "AND" && between) { ps.Add(new Piece("AND", PK.Kw, "BETWEEN-AND")); between = false; continue; }
                        ps.Add(new Piece(u, PK.Kw, u));
                        continue;
                    }
                case TT.Ident when Bare.Contains(t.V) && next?.T != TT.Group:
                    ps.Add(new Piece(t.V.ToUpperInvariant() == "NULL" ? "NULL" : "getdate()", PK.Operand)); continue;
                case TT.Ident:
                case TT.QIdent:
                    {
                        var parts = new List<string> { t.V }; int j = i; bool star = false;
                        while (j + 1 < lv.Count && lv[j + 1].IsOp("."))
                        {
                            var a = j + 2 < lv.Count ? lv[j + 2] : null;
                            if (a != null && a.IsName) { parts.Add(a.V); j += 2; }
                            else if (a != null && a.IsOp(".")) { parts.Add(""); j += 1; }
                            else if (a != null && a.IsOp("*")) { star = true; j += 2; break; }
                            else break;
                        }
                        i = j; next = i + 1 < lv.Count ? lv[i + 1] : null;
                        var prev = ps.Count > 0 ? ps[^1] : default;
                        bool tablePos = prev.K == PK.Kw && prev.Up is "FROM" or "JOIN" or "INTO" or "UPDATE" or "TABLE" or "APPLY"
                                        || (prev.K == PK.Comma && inFrom);
                        if (next?.T == TT.Group && !star)
                        {
                            ps.Add(new Piece(Call(parts, t.T == TT.QIdent, next, lv, i + 2, tablePos), PK.Operand)); i++;
                            continue;
                        }
                        ps.Add(new Piece(Name(parts, tablePos) + (star ? ".*" : ""), PK.Operand));
                        continue;
                    }
                case TT.Str:
                    {
                        var prev = ps.Count > 0 ? ps[^1] : default;
                        bool cmp = prev.K == PK.Cmp || prev.Up is "BETWEEN" or "BETWEEN-AND" || (next?.T == TT.Op && next.V is "=" or "<>" or "!=" or "<" or ">" or "<=" or ">=");
                        ps.Add(new Piece(Lit(Dates.Normalise(t.V, cmp) ?? t.V), PK.Operand));
                        continue;
                    }
                case TT.Num: ps.Add(new Piece(t.V, PK.Operand)); continue;
                case TT.Blob: ps.Add(new Piece("X'" + (t.V.Length % 2 == 1 ? "0" : "") + t.V + "'", PK.Operand)); continue;
                case TT.Param: ps.Add(new Piece(t.V, PK.Operand)); continue;
                case TT.Var: ps.Add(new Piece(SysVar(t.V), PK.Operand)); continue;
                case TT.Group: ps.Add(new Piece("(" + Expr(t.Kids) + ")", PK.Operand)); continue;
                case TT.Case: ps.Add(new Piece("CASE " + Expr(t.Kids) + " END", PK.Operand)); continue;
                case TT.Op:
                    if (t.V == ",") ps.Add(new Piece(",", PK.Comma));
                    else if (t.V == ";") { }
                    else if (t.V is "+" or "-" or "*" or "/" or "%" or "&" or "|" or "^" or "~") ps.Add(new Piece(t.V, PK.Arith));
                    else if (t.V is "=" or "<>" or "!=" or "<" or ">" or "<=" or ">=") ps.Add(new Piece(t.V, PK.Cmp));
                    else if (t.V == "!<") ps.Add(new Piece(">=", PK.Cmp));
                    else if (t.V == "!>") ps.Add(new Piece("<=", PK.Cmp));
                    else ps.Add(new Piece(t.V, PK.Other));
                    continue;
            }
        }
        // TOP n -> LIMIT n at the end of this level
        string limit = null;
        for (int k = 0; k < ps.Count; k++)
        {
            if (ps[k].K != PK.Kw || ps[k].Up != "TOP" || k + 1 >= ps.Count) continue;
            string n = ps[k + 1].S; int cut = 2;
            // TOP n PERCENT is removed with no LIMIT at all, so every row comes back, unlike SQL
            // Server, which returns only that share of the rows. WITH TIES is dropped as well, so
            // rows that tie with the last row are not added as SQL Server adds them.
            bool percent = k + 2 < ps.Count && ps[k + 2].Up == "PERCENT";
            if (percent) cut++;
            if (k + cut + 1 < ps.Count && ps[k + cut].Up == "WITH" && ps[k + cut + 1].Up == "TIES") cut += 2;
            ps.RemoveRange(k, cut);
            if (!percent) limit = n;
            k--;
        }
        var outp = PlusPass(ps);
        var sb = new StringBuilder();
        foreach (var p in outp) { if (sb.Length > 0) sb.Append(' '); sb.Append(p.S); }
        if (limit != null) sb.Append(" LIMIT ").Append(limit);
        return sb.ToString();
    }

    /// <summary>Rewrites binary '+' to tsql_add(a, b), which adds numbers and concatenates strings.</summary>
    static List<Piece> PlusPass(List<Piece> ps)
    {
        var outp = new List<Piece>();
        int i = 0;
        while (i < ps.Count)
        {
            if (ps[i].K != PK.Operand && ps[i].K != PK.Arith) { outp.Add(ps[i++]); continue; }
            var run = new List<Piece>(); bool expectOperand = true; int j = i;
            while (j < ps.Count)
            {
                var p = ps[j];
                if (expectOperand)
                {
                    if (p.K == PK.Arith && p.S is "-" or "+" or "~") { run.Add(p); j++; continue; }
                    if (p.K == PK.Operand) { run.Add(p); j++; expectOperand = false; continue; }
                    break;
                }
                if (p.K == PK.Arith) { run.Add(p); j++; expectOperand = true; continue; }
                break;
            }
            if (run.Count == 0) { outp.Add(ps[i++]); continue; }
            i = j;
            // split into terms at binary + and -
            var terms = new List<string>(); var ops = new List<string>();
            var cur = new StringBuilder(); bool lastOperand = false;
            foreach (var p in run)
            {
                if (p.K == PK.Arith && lastOperand && p.S is "+" or "-") { terms.Add(cur.ToString()); ops.Add(p.S); cur.Clear(); lastOperand = false; continue; }
                if (cur.Length > 0) cur.Append(' ');
                cur.Append(p.S); lastOperand = p.K == PK.Operand;
            }
            terms.Add(cur.ToString());
            if (!ops.Contains("+")) { outp.Add(new Piece(string.Join(" ", run.Select(p => p.S)), PK.Operand)); continue; }
            string acc = terms[0];
            for (int k = 0; k < ops.Count; k++) acc = ops[k] == "+" ? $"tsql_add({acc}, {terms[k + 1]})" : $"{acc} - {terms[k + 1]}";
            outp.Add(new Piece(acc, PK.Operand));
        }
        return outp;
    }

    static string Collation(string name) => name.Contains("_CS_", StringComparison.OrdinalIgnoreCase) || name.Equals("binary", StringComparison.OrdinalIgnoreCase) || name.EndsWith("_BIN", StringComparison.OrdinalIgnoreCase) || name.EndsWith("_BIN2", StringComparison.OrdinalIgnoreCase) ? "BINARY" : "NOCASE";

    static string SysVar(string v) => v.ToUpperInvariant() switch
    {
        "@@IDENTITY" => "last_insert_rowid()",
        "@@ROWCOUNT" => "changes()",
        "@@TRANCOUNT" => "tsql_trancount()",
        "@@VERSION" => "('Microsoft SQL Server 2012 - 11.0.7001.0 (stand-in on SQLite ' || sqlite_version() || ')')",
        "@@SPID" => "tsql_spid()",
        "@@SERVERNAME" => "'localhost'",
        "@@ERROR" => "0",
        "@@LANGUAGE" => "'us_english'",
        "@@DATEFIRST" => "7",
        "@@MAX_PRECISION" => "38",
        "@@OPTIONS" => "0",
        _ => throw new TsqlException(137, $"Must declare the scalar variable \"{v}\".")
    };

    /// <summary>Resolves a dotted name: schemas are dropped, a database part becomes the alias of its attached file.</summary>
    string Name(List<string> p, bool tablePos)
    {
        // Schema parts are dropped whenever the first part is a schema, so dbo.T and another
        // schema's T resolve to the same SQLite table, whereas SQL Server keeps them apart.
        string db = null, obj;
        switch (p.Count)
        {
            case 1:
                if (!tablePos) return Q(p[0]);
                obj = p[0]; db = _defaultDb; break;
            case 2:
                if (Special(p[0], p[1]) is { } sp) return sp;
                if (!_ctx.IsSchema(p[0])) return Q(p[0]) + "." + Q(p[1]);
                obj = p[1]; db = _defaultDb; break;
            case 3:
                if (Special(p[1], p[2]) is { } sp3) return sp3;
                if (p[1] == "" || _ctx.IsSchema(p[1]) && !_ctx.IsSchema(p[0])) { db = _ctx.Alias(p[0]); obj = p[2]; break; }
                if (_ctx.IsSchema(p[0])) return Q(p[1]) + "." + Q(p[2]);
                return string.Join(".", p.Select(Q));
            default:
                db = _ctx.Alias(p[0]);
                return (db == "main" ? "" : Q(db) + ".") + string.Join(".", p.Skip(2).Select(Q));
        }
        return (db == null || db == "main" ? "" : Q(db) + ".") + Q(obj);
    }

    /// <summary>
    /// Only TABLES, COLUMNS, KEY_COLUMN_USAGE, VIEWS and SCHEMATA of INFORMATION_SCHEMA, and
    /// objects, all_objects, sysobjects, tables and views of sys, exist here. Any other view of
    /// these schemas gives error 208, although SQL Server provides many more.
    /// </summary>
    static string Special(string schema, string name)
    {
        if (schema.Equals("INFORMATION_SCHEMA", StringComparison.OrdinalIgnoreCase))
            return name.ToUpperInvariant() switch
            {
                "TABLES" => "temp.tsql_is_tables",
                "COLUMNS" => "temp.tsql_is_columns",
                "KEY_COLUMN_USAGE" => "temp.tsql_is_kcu",
                "VIEWS" => "(SELECT * FROM temp.tsql_is_tables WHERE TABLE_TYPE = 'VIEW')",
                "SCHEMATA" => "(SELECT DISTINCT TABLE_CATALOG AS CATALOG_NAME, TABLE_SCHEMA AS SCHEMA_NAME FROM temp.tsql_is_tables)",
                _ => throw new TsqlException(208, $"Invalid object name 'INFORMATION_SCHEMA.{name}'.")
            };
        if (schema.Equals("sys", StringComparison.OrdinalIgnoreCase))
            return name.ToLowerInvariant() switch
            {
                "objects" or "all_objects" or "sysobjects" => "temp.tsql_sys_objects",
                "tables" => "(SELECT * FROM temp.tsql_sys_objects WHERE type = 'U')",
                "views" => "(SELECT * FROM temp.tsql_sys_objects WHERE type = 'V')",
                _ => throw new TsqlException(208, $"Invalid object name 'sys.{name}'.")
            };
        return null;
    }

    /// <summary>A name followed by parentheses: a function call, CAST/CONVERT, or an inline table-valued function.</summary>
    string Call(List<string> parts, bool quoted, Tok group, List<Tok> lv, int after, bool tablePos)
    {
        var args = SplitCommas(group.Kids);
        string name = parts[^1], u = name.ToUpperInvariant();
        if (parts.Count == 1 && !quoted)
        {
            switch (u)
            {
                case "ISNULL": return "ifnull(" + Args(args) + ")";
                case "LEN": return "tsql_len(" + Args(args) + ")";
                case "LEFT": return "tsql_left(" + Args(args) + ")";
                case "RIGHT": return "tsql_right(" + Args(args) + ")";
                case "SUBSTRING": return "substr(" + Args(args) + ")";
                case "COUNT_BIG": return "count(" + Args(args) + ")";
                case "SCOPE_IDENTITY": return "last_insert_rowid()";
                case "GETDATE": case "SYSDATETIME": case "CURRENT_TIMESTAMP": return "getdate()";
                case "OBJECT_ID": return "(SELECT o.object_id FROM temp.tsql_sys_objects o WHERE o.object_id = tsql_objid(" + Expr(args[0]) + "))";
                case "CAST":
                    {
                        int asAt = group.Kids.FindLastIndex(k => k.Is("AS"));
                        if (asAt < 0) throw new TsqlException(102, "Incorrect syntax near 'CAST'.");
                        return Cast(Expr(group.Kids.Take(asAt).ToList()), group.Kids.Skip(asAt + 1).ToList(), null);
                    }
                // TRY_CAST, and TRY_CONVERT below, are translated exactly like CAST and CONVERT.
                // SQL Server's difference, NULL instead of an error when the conversion fails, is
                // not made by this translation.
                case "TRY_CAST":
                    {
                        int asAt = group.Kids.FindLastIndex(k => k.Is("AS"));
                        return Cast(Expr(group.Kids.Take(asAt).ToList()), group.Kids.Skip(asAt + 1).ToList(), null);
                    }
                case "CONVERT": case "TRY_CONVERT":
                    if (args.Count < 2) throw new TsqlException(102, "Incorrect syntax near 'CONVERT'.");
                    return Cast(Expr(args[1]), args[0], args.Count > 2 ? Expr(args[2]) : null);
                case "DATEADD": case "DATEDIFF": case "DATEPART": case "DATENAME":
                    return "tsql_" + u.ToLowerInvariant() + "(" + Lit(args[0].Count == 1 ? args[0][0].V : Expr(args[0])) + (args.Count > 1 ? ", " + Args(args.Skip(1).ToList()) : "") + ")";
            }
        }
        // inline table-valued function?
        string db = parts.Count >= 3 ? _ctx.Alias(parts[0]) : _defaultDb;
        if (parts.Count == 1 || parts.Count == 2 && _ctx.IsSchema(parts[0]) || parts.Count == 3)
        {
            var fn = _ctx.Function(db ?? "main", name);
            if (fn != null) return Inline(fn.Value, args, name, db, lv, after);
        }
        if (parts.Count > 1 || quoted || tablePos) return Name(parts, tablePos) + " (" + Args(args) + ")";
        return name + "(" + Args(args) + ")";
    }

    string Args(List<List<Tok>> args) => string.Join(", ", args.Select(Expr));

    string Inline((string[] Params, string Body) fn, List<List<Tok>> args, string name, string db, List<Tok> lv, int after)
    {
        if (++_depth > 16) throw new TsqlException(217, "Maximum function nesting level exceeded.");
        try
        {
            var body = Tree(Lex(fn.Body));
            body = Substitute(body, fn.Params, args);
            var saved = _defaultDb; _defaultDb = db == "main" ? null : db;
            string inner;
            try { inner = Expr(body); } finally { _defaultDb = saved; }
            var follow = after < lv.Count ? lv[after] : null;
            bool hasAlias = follow != null && (follow.Is("AS") || (follow.IsName && !(follow.T == TT.Ident && Reserved.Contains(follow.V))));
            return "(" + inner + ")" + (hasAlias ? "" : " AS " + Q(name));
        }
        finally { _depth--; }
    }

    static List<Tok> Substitute(List<Tok> toks, string[] ps, List<List<Tok>> args)
    {
        var r = new List<Tok>();
        foreach (var t in toks)
        {
            if (t.T == TT.Param)
            {
                int k = Array.FindIndex(ps, p => p.Equals(t.V, StringComparison.OrdinalIgnoreCase));
                if (k >= 0) { r.Add(new Tok { T = TT.Group, V = "(", Kids = k < args.Count ? args[k] : new List<Tok> { new() { T = TT.Ident, V = "NULL" } } }); continue; }
            }
            if (t.Kids != null) r.Add(new Tok { T = t.T, V = t.V, Kids = Substitute(t.Kids, ps, args) });
            else r.Add(t);
        }
        return r;
    }

    /// <summary>CAST/CONVERT: integers and floats use SQLite's CAST, everything else tsql_cast (dates, decimals, bits, strings with styles).</summary>
    static string Cast(string expr, List<Tok> type, string style)
    {
        string decl = TypeText(type);
        var (name, _, _) = SqlType.SplitDecl(decl);
        switch (name)
        {
            case "int": case "integer": case "bigint": case "smallint": case "tinyint": return $"CAST({expr} AS INTEGER)";
            case "float": case "real": return $"CAST({expr} AS REAL)";
        }
        return $"tsql_cast({expr}, {Lit(decl)}, {style ?? "NULL"})";
    }

    /// <summary>"[nvarchar](max)" -> "nvarchar(-1)", "decimal (18, 2)" -> "decimal(18,2)".</summary>
    public static string TypeText(List<Tok> type)
    {
        var sb = new StringBuilder();
        foreach (var t in type)
        {
            if (t.T == TT.Group) sb.Append('(').Append(string.Join(",", t.Kids.Where(k => !k.IsOp(",")).Select(k => k.Is("max") ? "-1" : k.V))).Append(')');
            else if (t.IsOp(".")) sb.Clear();
            else sb.Append(sb.Length > 0 ? " " : "").Append(t.V.ToLowerInvariant());
        }
        return sb.ToString();
    }

    // ---------------------------------------------------------------- statements

    /// <summary>Reads a dotted object name at t[i] (db.schema.name, db..name, schema.name, name).</summary>
    public (string Db, string Schema, string Name, int Next) Chain(List<Tok> t, int i)
    {
        var parts = new List<string>();
        while (i < t.Count && t[i].IsOp(".")) { parts.Add(""); i++; }
        while (i < t.Count && t[i].IsName)
        {
            parts.Add(t[i].V); i++;
            if (i < t.Count && t[i].IsOp(".")) { i++; while (i < t.Count && t[i].IsOp(".")) { parts.Add(""); i++; } continue; }
            break;
        }
        if (parts.Count == 0) throw new TsqlException(102, "Incorrect syntax: object name expected" + (i < t.Count ? $" near '{t[i]}'." : "."));
        string name = parts[^1];
        string schema = parts.Count >= 2 && parts[^2] != "" ? parts[^2] : "dbo";
        string db = parts.Count >= 3 ? _ctx.Alias(parts[^3]) : (_defaultDb ?? "main");
        return (db, schema, name, i);
    }

    public static string Obj(string db, string name) => (db == "main" ? "" : Q(db) + ".") + Q(name);

    /// <summary>Translates one statement that runs on SQLite (everything the session does not handle itself).</summary>
    public Translation Translate(List<Tok> t)
    {
        var r = new Translation();
        string k0 = t[0].V.ToUpperInvariant(), k1 = t.Count > 1 ? t[1].V.ToUpperInvariant() : "";
        bool orAlter = k0 == "CREATE" && k1 == "OR" && t.Count > 2 && t[2].Is("ALTER");
        if (orAlter) { t = t.Take(1).Concat(t.Skip(3)).ToList(); k1 = t[1].V.ToUpperInvariant(); }
        switch (k0)
        {
            case "CREATE" when k1 == "TABLE": CreateTable(t, r); return r;
            case "CREATE" when k1 == "VIEW": case "ALTER" when k1 == "VIEW":
                {
                    var (db, schema, name, i) = Chain(t, 2);
                    var rest = t.Skip(i).ToList();
                    string cols = "";
                    if (rest.Count > 0 && rest[0].T == TT.Group) { cols = "(" + string.Join(", ", SplitCommas(rest[0].Kids).Select(c => Q(c[0].V))) + ") "; rest.RemoveAt(0); }
                    // View options after WITH, such as SCHEMABINDING, are discarded. Nothing here
                    // stops the underlying tables from being altered or dropped, as SQL Server
                    // does for a schema-bound view.
                    if (rest.Count > 0 && rest[0].Is("WITH")) rest.RemoveRange(0, Math.Min(2, rest.Count));
                    if (rest.Count == 0 || !rest[0].Is("AS")) throw new TsqlException(156, "Incorrect syntax near the keyword 'VIEW'.");
                    if (k0 == "ALTER" || orAlter) r.Sql.Add("DROP VIEW IF EXISTS " + Obj(db, name));
                    r.Sql.Add("CREATE VIEW " + Obj(db, name) + " " + cols + "AS " + Expr(rest.Skip(1).ToList()));
                    (r.Db, r.Object, r.Schema, r.Kind) = (db, name, schema, "V");
                    return r;
                }
            case "CREATE" when k1 == "FUNCTION": case "ALTER" when k1 == "FUNCTION":
                {
                    var (db, schema, name, i) = Chain(t, 2);
                    if (i >= t.Count || t[i].T != TT.Group) throw new TsqlException(102, $"Incorrect syntax near '{name}'.");
                    var ps = SplitCommas(t[i].Kids).Select(p => p[0].V).ToArray();
                    int ret = t.FindIndex(i, x => x.Is("RETURN"));
                    if (!(i + 2 < t.Count && t[i + 1].Is("RETURNS") && t[i + 2].Is("TABLE")) || ret < 0)
                        throw new TsqlException(50000, "Only inline table-valued functions (RETURNS TABLE AS RETURN ...) are supported by the SQLite stand-in.");
                    var body = t.Skip(ret + 1).ToList();
                    if (body.Count == 1 && body[0].T == TT.Group) body = body[0].Kids;
                    r.Function = (ps, ToTsql(body));
                    (r.Db, r.Object, r.Schema, r.Kind) = (db, name, schema, "IF");
                    Expr(Substitute(body, ps, new List<List<Tok>>()));   // check that it translates now
                    return r;
                }
            case "CREATE" when k1 is "INDEX" or "UNIQUE" or "CLUSTERED" or "NONCLUSTERED":
                {
                    int i = 1; bool unique = false;
                    while (!t[i].Is("INDEX")) { if (t[i].Is("UNIQUE")) unique = true; i++; }
                    string ix = t[i + 1].V;
                    var (db, _, name, j) = Chain(t, i + 3);
                    var cols = SplitCommas(t[j].Kids).Select(c => Q(c[0].V) + (c.Count > 1 && c[1].Is("DESC") ? " DESC" : ""));
                    // The index is built from the key column list only. INCLUDE columns, a WHERE
                    // filter and storage options that SQL Server honours are not carried over, and
                    // CLUSTERED or NONCLUSTERED makes no difference.
                    r.Sql.Add($"CREATE {(unique ? "UNIQUE " : "")}INDEX {(db == "main" ? "" : Q(db) + ".")}{Q(ix)} ON {Q(name)} ({string.Join(", ", cols)})");
                    return r;
                }
            case "ALTER" when k1 == "TABLE": AlterTable(t, r); return r;
            case "DROP" when k1 is "TABLE" or "VIEW" or "FUNCTION":
                {
                    int i = 2;
                    if (t.Count > 3 && t[2].Is("IF") && t[3].Is("EXISTS")) { r.IfExists = true; i = 4; }
                    var (db, _, name, _) = Chain(t, i);
                    (r.Db, r.Dropped, r.DroppedKind) = (db, name, k1);
                    if (k1 != "FUNCTION") r.Sql.Add($"DROP {k1} {(r.IfExists ? "IF EXISTS " : "")}{Obj(db, name)}");
                    return r;
                }
            case "DROP" when k1 == "INDEX":
                {
                    var (db, _, name, i) = Chain(t, 2);
                    if (i < t.Count && t[i].Is("ON")) db = Chain(t, i + 1).Db;
                    r.Sql.Add($"DROP INDEX IF EXISTS {Obj(db, name)}");
                    return r;
                }
            case "TRUNCATE":
                {
                    var (db, _, name, _) = Chain(t, 2);
                    r.Sql.Add("DELETE FROM " + Obj(db, name));
                    r.Sql.Add($"DELETE FROM {(db == "main" ? "" : Q(db) + ".")}sqlite_sequence WHERE name = {Lit(name)} AND EXISTS (SELECT 1 FROM {(db == "main" ? "" : Q(db) + ".")}sqlite_master WHERE name = 'sqlite_sequence')");
                    return r;
                }
            case "INSERT":
                if (!t[1].Is("INTO")) t = t.Take(1).Append(new Tok { T = TT.Ident, V = "INTO" }).Concat(t.Skip(1)).ToList();
                break;
            case "DELETE":
                if (!t[1].Is("FROM")) t = t.Take(1).Append(new Tok { T = TT.Ident, V = "FROM" }).Concat(t.Skip(1)).ToList();
                break;
            case "SELECT":
                {
                    int into = t.FindIndex(x => x.Is("INTO"));
                    if (into > 0)
                    {
                        var (db, _, name, i) = Chain(t, into + 1);
                        r.Sql.Add("CREATE TABLE " + Obj(db, name) + " AS " + Expr(t.Take(into).Concat(t.Skip(i)).ToList()));
                        (r.Db, r.Object, r.Schema, r.Kind) = (db, name, "dbo", "U");
                        return r;
                    }
                    break;
                }
        }
        r.Sql.Add(Expr(t));
        return r;
    }

    // ---------------------------------------------------------------- DDL for tables

    static readonly HashSet<string> TextTypes = new(StringComparer.OrdinalIgnoreCase) { "char", "varchar", "nchar", "nvarchar", "text", "ntext", "sysname" };

    void CreateTable(List<Tok> t, Translation r)
    {
        var (db, schema, name, i) = Chain(t, 2);
        if (i >= t.Count || t[i].T != TT.Group) throw new TsqlException(102, $"Incorrect syntax near '{name}'.");
        var items = SplitCommas(t[i].Kids);
        var cols = new List<(string Name, string Type, string Def, bool Identity, bool Pk)>();
        var cons = new List<string>();
        List<string> pk = null;
        foreach (var it in items)
        {
            if (it.Count == 0) continue;
            // a table constraint may follow a column without a comma: "c int NULL CONSTRAINT pk PRIMARY KEY (a)"
            int split = IsConstraint(it) ? 0 : TrailingTableConstraint(it);
            if (split >= 0)
            {
                var (sql, pkCols) = TableConstraint(it.Skip(split).ToList());
                if (pkCols != null) pk = pkCols;
                if (sql != null) cons.Add(sql);
                if (split == 0) continue;
            }
            cols.Add(ColumnDef(split > 0 ? it.Take(split).ToList() : it));
        }
        var ident = cols.FirstOrDefault(c => c.Identity);
        bool identIsPk = ident.Name != null && (ident.Pk || pk != null && pk.Count == 1 && pk[0].Equals(ident.Name, StringComparison.OrdinalIgnoreCase));
        var defs = new List<string>();
        foreach (var c in cols)
        {
            if (c.Identity && identIsPk) defs.Add(Q(c.Name) + " INTEGER PRIMARY KEY AUTOINCREMENT");
            else defs.Add(c.Def);
        }
        foreach (var c in cons) if (!(identIsPk && c.Contains(" PRIMARY KEY "))) defs.Add(c);
        bool temp = name.StartsWith('#');
        r.Sql.Add($"CREATE {(temp ? "TEMP " : "")}TABLE {(temp ? Q(name) : Obj(db, name))} ({string.Join(", ", defs)})");
        if (ident.Name != null)
        {
            r.Identity.Add((ident.Name, ident.Type));
            if (!identIsPk)
            {
                string tn = Obj(db, name), trig = (db == "main" ? "" : Q(db) + ".") + Q("tsql_identity_" + name);
                // This trigger assigns max + 1 of the column, so after the row with the highest
                // value is deleted, that value can be handed out again, which SQL Server's
                // identity does not do.
                r.Sql.Add($"CREATE TRIGGER {trig} AFTER INSERT ON {Q(name)} FOR EACH ROW WHEN NEW.{Q(ident.Name)} IS NULL BEGIN " +
                          $"UPDATE {Q(name)} SET {Q(ident.Name)} = (SELECT ifnull(max({Q(ident.Name)}), 0) + 1 FROM {Q(name)}) WHERE rowid = NEW.rowid; END");
            }
        }
        if (!temp) (r.Db, r.Object, r.Schema, r.Kind, r.Table) = (db, name, schema, "U", name);
    }

    /// <summary>Where a table constraint with a column list starts inside a column definition, else -1.</summary>
    static int TrailingTableConstraint(List<Tok> it)
    {
        for (int j = 1; j < it.Count; j++)
        {
            int k = it[j].Is("CONSTRAINT") ? j + 2 : j;
            if (k >= it.Count || !(it[k].Is("PRIMARY") || it[k].Is("UNIQUE"))) continue;
            int g = k + 1;
            while (g < it.Count && (it[g].Is("KEY") || it[g].Is("CLUSTERED") || it[g].Is("NONCLUSTERED"))) g++;
            if (g < it.Count && it[g].T == TT.Group) return j;
        }
        return -1;
    }

    static bool IsConstraint(List<Tok> it) => it[0].T == TT.Ident && (it[0].Is("CONSTRAINT") || it[0].Is("PRIMARY") || it[0].Is("UNIQUE") || it[0].Is("FOREIGN") || it[0].Is("CHECK") || it[0].Is("INDEX"));

    (string Sql, List<string> Pk) TableConstraint(List<Tok> it)
    {
        int i = 0; string cname = null;
        if (it[0].Is("CONSTRAINT")) { cname = it[1].V; i = 2; }
        string prefix = cname != null ? "CONSTRAINT " + Q(cname) + " " : "";
        if (i >= it.Count) return (null, null);
        var kw = it[i];
        Tok GroupAfter(int from) => it.Skip(from).FirstOrDefault(x => x.T == TT.Group);
        List<string> Names(Tok g) => SplitCommas(g.Kids).Select(c => c[0].V).ToList();
        if (kw.Is("PRIMARY") || kw.Is("UNIQUE"))
        {
            var g = GroupAfter(i); var names = Names(g);
            return (prefix + (kw.Is("PRIMARY") ? " PRIMARY KEY " : "UNIQUE ") + "(" + string.Join(", ", names.Select(Q)) + ")", kw.Is("PRIMARY") ? names : null);
        }
        if (kw.Is("FOREIGN"))
        {
            int refAt = it.FindIndex(x => x.Is("REFERENCES"));
            var (_, _, rt, j) = Chain(it, refAt + 1);
            string refCols = j < it.Count && it[j].T == TT.Group ? "(" + string.Join(", ", Names(it[j]).Select(Q)) + ")" : "";
            string tail = string.Join(" ", it.Skip(j + (refCols.Length > 0 ? 1 : 0)).Where(x => x.T == TT.Ident).Select(x => x.V.ToUpperInvariant())).Replace("NOT FOR REPLICATION", "");
            return (prefix + "FOREIGN KEY (" + string.Join(", ", Names(GroupAfter(i)).Select(Q)) + ") REFERENCES " + Q(rt) + refCols + " " + tail, null);
        }
        if (kw.Is("CHECK")) return (prefix + "CHECK (" + Expr(GroupAfter(i).Kids) + ")", null);
        return (null, null);   // INDEX and unknown table options are dropped
    }

    (string Name, string Type, string Def, bool Identity, bool Pk) ColumnDef(List<Tok> it)
    {
        string name = it[0].V; int i = 1;
        if (i < it.Count && it[i].Is("AS"))   // computed column
            return (name, "", Q(name) + " GENERATED ALWAYS AS (" + Expr(it.Skip(i + 1).TakeWhile(x => !x.Is("PERSISTED")).ToList()) + ") VIRTUAL", false, false);
        var typeToks = new List<Tok>();
        while (i < it.Count && (it[i].IsName && !Reserved.Contains(it[i].V) && !it[i].Is("IDENTITY") && !it[i].Is("NULL") && !it[i].Is("NOT") || it[i].IsOp(".") || it[i].T == TT.Group && typeToks.Count > 0 && typeToks[^1].T != TT.Group))
            typeToks.Add(it[i++]);
        string type = TypeText(typeToks);
        if (type == "") type = "sql_variant";
        var sb = new StringBuilder(Q(name) + " " + type);
        bool identity = false, pk = false, collate = false;
        var rest = new List<string>();
        for (; i < it.Count; i++)
        {
            var x = it[i];
            // The seed and increment in IDENTITY(seed, increment) are skipped, so numbering is
            // left to SQLite's AUTOINCREMENT or to the max + 1 trigger. SQL Server starts at the
            // seed and steps by the increment.
            if (x.Is("IDENTITY")) { identity = true; if (i + 1 < it.Count && it[i + 1].T == TT.Group) i++; }
            else if (x.Is("NOT") && i + 1 < it.Count && it[i + 1].Is("NULL")) { rest.Add("NOT NULL"); i++; }
            else if (x.Is("NOT") && i + 2 < it.Count && it[i + 1].Is("FOR")) i += 2;
            else if (x.Is("NULL")) rest.Add("NULL");
            else if (x.Is("CONSTRAINT")) i++;   // constraint names on columns are dropped
            else if (x.Is("DEFAULT"))
            {
                var e = new List<Tok>();
                i++;
                if (i < it.Count && it[i].IsOp("-")) e.Add(it[i++]);
                if (i < it.Count) e.Add(it[i]);
                if (i + 1 < it.Count && it[i].IsName && it[i + 1].T == TT.Group) e.Add(it[++i]);
                rest.Add("DEFAULT (" + Expr(e) + ")");
            }
            else if (x.Is("PRIMARY")) { pk = true; rest.Add("PRIMARY KEY"); i++; }
            else if (x.Is("UNIQUE")) rest.Add("UNIQUE");
            else if (x.Is("CHECK") && i + 1 < it.Count) rest.Add("CHECK (" + Expr(it[++i].Kids) + ")");
            else if (x.Is("COLLATE") && i + 1 < it.Count) { rest.Add("COLLATE " + Collation(it[++i].V)); collate = true; }
            else if (x.Is("REFERENCES")) { var (_, _, rt, j) = Chain(it, i + 1); rest.Add("REFERENCES " + Q(rt) + (j < it.Count && it[j].T == TT.Group ? "(" + string.Join(", ", SplitCommas(it[j].Kids).Select(c => Q(c[0].V))) + ")" : "")); i = j - (j < it.Count && it[j].T == TT.Group ? 0 : 1); }
            else if (x.Is("WITH") || x.Is("ON")) i++;   // index options / filegroup
            // CLUSTERED, NONCLUSTERED, ASC, ROWGUIDCOL, SPARSE ... are dropped
        }
        if (!collate && TextTypes.Contains(SqlType.SplitDecl(type).Name)) rest.Add("COLLATE NOCASE");
        if (identity && !pk) rest.Remove("NOT NULL");
        if (rest.Count > 0) sb.Append(' ').Append(string.Join(" ", rest));
        return (name, type, sb.ToString(), identity, pk);
    }

    void AlterTable(List<Tok> t, Translation r)
    {
        var (db, _, name, i) = Chain(t, 2);
        string tn = Obj(db, name);
        (r.Db, r.Table) = (db, name);
        if (i >= t.Count) return;
        var verb = t[i];
        var rest = t.Skip(i + 1).ToList();
        if (verb.Is("ADD"))
        {
            foreach (var it in SplitCommas(rest))
            {
                // Constraints added with ALTER TABLE ... ADD are skipped, and NOT NULL is stripped
                // from added columns, so neither is enforced here as it would be in SQL Server.
                if (it.Count == 0 || IsConstraint(it)) continue;     // SQLite cannot add constraints later; ignored
                var c = ColumnDef(it[0].Is("COLUMN") ? it.Skip(1).ToList() : it);
                r.Sql.Add($"ALTER TABLE {tn} ADD COLUMN {c.Def.Replace(" NOT NULL", "")}");
            }
        }
        else if (verb.Is("DROP"))
        {
            // DROP CONSTRAINT does nothing here, so the constraint stays in force in SQLite,
            // unlike SQL Server, which removes it.
            if (rest.Count > 0 && rest[0].Is("CONSTRAINT")) return;
            if (rest.Count > 0 && rest[0].Is("COLUMN")) rest.RemoveAt(0);
            if (rest.Count > 1 && rest[0].Is("IF") && rest[1].Is("EXISTS")) rest.RemoveRange(0, 2);
            foreach (var it in SplitCommas(rest)) r.Sql.Add($"ALTER TABLE {tn} DROP COLUMN {Q(it[0].V)}");
        }
        else if (verb.Is("ALTER") || verb.Is("WITH") || verb.Is("NOCHECK") || verb.Is("CHECK") || verb.Is("SET")) { /* column type changes and constraint checks: SQLite keeps any value; ignored */ }
        else throw new TsqlException(102, $"Incorrect syntax near '{verb.V}'.");
    }
}
