// Stand-in for SQL Server written for this project (no SQL Server can be had here).
// One TDS connection: PRELOGIN (no encryption), LOGIN7 (database = file path), SQL batches,
// RPC (sp_executesql, procedures), bulk load, transaction manager requests and attention.
using System.Net.Sockets;
using System.Text;

namespace SqlServerStandIn;

sealed class TdsConnection
{
    readonly TcpClient _client;
    Packets _p;
    Session _s;
    public TdsConnection(TcpClient c) { _client = c; }

    public void Run()
    {
        try
        {
            _client.NoDelay = true;
            _p = new Packets(_client.GetStream());
            while (_p.Read() is { } m)
            {
                var (type, status, data) = m;
                if ((status & 0x08) != 0) _s?.Reset();
                switch (type)
                {
                    case 0x12: PreLogin(); break;
                    case 0x10: if (!Login(data)) return; break;
                    case 0x01: Batch(data); break;
                    case 0x03: Rpc(data); break;
                    case 0x07: Respond(o => _s.BulkLoad(data, o), false); break;
                    case 0x0E: Respond(o => Tm(data, o), false); break;
                    case 0x06: var w = new TokenWriter(); Output.DoneToken(w, 0xFD, 0x20, 0, 0); Send(w); break;
                    default: Respond(o => o.Error(50000, $"TDS message type 0x{type:X2} is not supported by the stand-in."), false); break;
                }
            }
        }
        catch (IOException) { }
        catch (ObjectDisposedException) { }
        catch (Exception e) { Console.Error.WriteLine($"connection error: {e}"); }
        finally { _s?.Dispose(); _client.Dispose(); }
    }

    void Send(TokenWriter w) { _s?.EndRequest(); _p.Write(0x04, w.Ms.GetBuffer(), (int)w.Ms.Length); }

    void Respond(Action<Output> body, bool rpc)
    {
        var o = new Output(rpc);
        try { body(o); }
        catch (TsqlException e) { o.Error(e.Number, e.Message); }
        catch (Exception e) { o.Error(50000, e.Message); Console.Error.WriteLine(e); }
        o.Finish();
        Send(o.W);
    }

    void PreLogin()
    {
        // options: VERSION, ENCRYPTION (NOT_SUP), INSTOPT, THREADID, MARS; then the data
        var w = new TokenWriter();
        // Encryption is answered as not supported, so the session stays unencrypted. SQL Server
        // can offer TLS at this step.
        byte[][] data = { new byte[] { 11, 0, 0x1B, 0x59, 0, 0 }, new byte[] { 2 }, new byte[] { 0 }, Array.Empty<byte>(), new byte[] { 0 } };
        int off = data.Length * 5 + 1;
        for (int i = 0; i < data.Length; i++) { w.B((byte)i); w.B((byte)(off >> 8)); w.B((byte)off); w.B(0); w.B((byte)data[i].Length); off += data[i].Length; }
        w.B(0xFF);
        foreach (var d in data) w.Bytes(d);
        Send(w);
    }

    bool Login(byte[] d)
    {
        var r = new TdsReader(d);
        r.I32(); uint version = r.U32(); int packetSize = r.I32();
        byte flags3 = d[27];
        string Field(int at) { var f = new TdsReader(d, at); int off = f.U16(), len = f.U16(); return Encoding.Unicode.GetString(d, off, len * 2); }
        // Only the database and application fields are read, with no user name or password check,
        // so any login whose database opens succeeds. SQL Server authenticates the login.
        string database = Field(68), app = Field(48);
        var w = new TokenWriter();
        _s = new Session();
        try { _s.Open(database); }
        catch (Exception e)
        {
            w.Sized(0xAA, x => { x.I32(4060); x.B(1); x.B(11); x.UsVarChar($"Cannot open database \"{database}\" requested by the login. The login failed. ({e.Message})"); x.BVarChar("localhost"); x.BVarChar(""); x.I32(1); });
            Output.DoneToken(w, 0xFD, 2, 0, 0);
            Send(w);
            return false;
        }
        if (Session.Verbose) Console.Error.WriteLine($"[{_s.Spid}] login: database '{database}' app '{app}' tds 0x{version:X8}");
        packetSize = packetSize <= 0 ? 4096 : Math.Clamp(packetSize, 512, 32767);
        void Env(byte type, string nv, string ov) => w.Sized(0xE3, x => { x.B(type); x.BVarChar(nv); x.BVarChar(ov); });
        Env(1, _s.DbName.Length > 128 ? _s.DbName[..128] : _s.DbName, "master");
        w.Sized(0xE3, x => { x.B(7); x.B(5); x.Bytes(SqlType.Collation); x.B(0); });
        Env(2, "us_english", "");
        w.Sized(0xAD, x =>
        {
            // The login acknowledgement echoes the client's TDS version. SQL Server answers with
            // the version it chooses.
            x.B(1); x.B((byte)(version >> 24)); x.B((byte)(version >> 16)); x.B((byte)(version >> 8)); x.B((byte)version);
            x.BVarChar("Microsoft SQL Server"); x.B(11); x.B(0); x.B(0x1B); x.B(0x59);
        });
        Env(4, packetSize.ToString(), "4096");
        // Requested feature extensions get an empty acknowledgement, so none is enabled. SQL
        // Server acknowledges the ones it supports.
        if ((flags3 & 0x10) != 0) { w.B(0xAE); w.B(0xFF); }
        Output.DoneToken(w, 0xFD, 0, 0, 0);
        Send(w);
        _p.PacketSize = packetSize;
        return true;
    }

    void Batch(byte[] data)
    {
        var r = new TdsReader(data);
        r.SkipAllHeaders();
        string sql = Encoding.Unicode.GetString(data, r.Pos, data.Length - r.Pos);
        Respond(o => _s.ExecuteBatch(sql, null, o), false);
    }

    void Rpc(byte[] data)
    {
        var r = new TdsReader(data);
        r.SkipAllHeaders();
        var o = new Output(true);
        while (!r.Eof)
        {
            int nameLen = r.U16();
            string proc = nameLen == 0xFFFF ? r.U16() switch { 10 => "sp_executesql", 11 => "sp_prepare", 12 => "sp_execute", 13 => "sp_prepexec", 15 => "sp_unprepare", var id => "procid " + id } : r.Ucs2(nameLen);
            r.U16();
            var args = new List<object>();
            var named = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            try
            {
                while (!r.Eof)
                {
                    byte b = data[r.Pos];
                    if (b == 0x80 || b == 0xFF || b == 0xFE) { r.B(); break; }
                    string name = r.BVarChar(); r.B();
                    var v = r.Value(r.TypeInfo(), false);
                    args.Add(v);
                    if (name.Length > 0) named[name.StartsWith('@') ? name : "@" + name] = v;
                }
                string bare = proc.Split('.').Last().Trim('[', ']');
                if (Session.Verbose) Console.Error.WriteLine($"[{_s.Spid}] rpc: {proc}");
                if (bare.Equals("sp_executesql", StringComparison.OrdinalIgnoreCase))
                {
                    // @stmt, @params, then the values by name (the first two may come without names)
                    named.Remove("@stmt"); named.Remove("@params");
                    _s.ExecuteBatch(args.Count > 0 ? args[0] as string ?? "" : "", named, o);
                }
                else _s.Procedure(bare, args, named, o);
            }
            catch (TsqlException e) { o.Error(e.Number, e.Message); }
            catch (Exception e) { o.Error(50000, e.Message); Console.Error.WriteLine(e); }
            o.Finish(!r.Eof);
            var fresh = o; o = new Output(true);
            fresh.W.Ms.Position = 0; fresh.W.Ms.CopyTo(o.W.Ms);
        }
        Send(o.W);
    }

    /// <summary>Transaction manager request: begin (5), commit (7), rollback (8), save (9).</summary>
    void Tm(byte[] data, Output o)
    {
        var r = new TdsReader(data);
        r.SkipAllHeaders();
        switch (r.U16())
        {
            case 5: _s.Begin(o); break;
            case 7: _s.Commit(o); break;
            case 8: _s.Rollback(o); break;
            // A savepoint request does nothing here, where SQL Server would set a savepoint.
            case 9: break;
            default: throw new TsqlException(50000, "Distributed transactions are not supported by the stand-in.");
        }
    }
}
