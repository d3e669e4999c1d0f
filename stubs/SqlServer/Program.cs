// Stand-in for SQL Server written for this project (no SQL Server can be had here).
// Listens on 127.0.0.1, speaks TDS 7.x without encryption and keeps each database as a SQLite
// file (the database name of the login is the file path). Usage: SqlServerStandIn [--port N] [--verbose]
// or, to make a database file from a SQL file without a server (batches separated by GO lines):
// SqlServerStandIn --script FILE.sql --database FILE.mdf
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;

namespace SqlServerStandIn;

static class Program
{
    static int Main(string[] args)
    {
        int port = 14330;
        string script = null, database = null;
        if (int.TryParse(Environment.GetEnvironmentVariable("TORDEREL_SQL_PORT"), out var envPort)) port = envPort;
        for (int i = 0; i < args.Length; i++)
        {
            if (args[i] == "--port" && i + 1 < args.Length) port = int.Parse(args[++i]);
            else if (args[i] == "--verbose") Session.Verbose = true;
            else if (args[i] == "--script" && i + 1 < args.Length) script = args[++i];
            else if (args[i] == "--database" && i + 1 < args.Length) database = args[++i];
        }
        if (Environment.GetEnvironmentVariable("TORDEREL_SQL_LOG") == "1") Session.Verbose = true;
        SQLitePCL.Batteries_V2.Init();
        if (script != null && database != null) return RunScript(script, database);
        var listener = new TcpListener(IPAddress.Loopback, port);
        listener.Start(100);
        using var term = PosixSignalRegistration.Create(PosixSignal.SIGTERM, c => { c.Cancel = true; listener.Stop(); });
        Console.CancelKeyPress += (_, e) => { e.Cancel = true; listener.Stop(); };
        Console.WriteLine($"listening on 127.0.0.1:{port}");
        while (true)
        {
            TcpClient client;
            try { client = listener.AcceptTcpClient(); }
            catch (Exception) { break; }
            new Thread(new TdsConnection(client).Run) { IsBackground = true }.Start();
        }
        return 0;
    }

    /// <summary>Runs the GO-separated batches of a SQL file against a database file.</summary>
    static int RunScript(string file, string database)
    {
        using var session = new Session();
        session.Open(Path.GetFullPath(database));
        foreach (var batch in Regex.Split(File.ReadAllText(file), @"^\s*GO\s*$", RegexOptions.Multiline | RegexOptions.IgnoreCase))
        {
            if (batch.Trim().Length == 0) continue;
            var output = new Output(false);
            session.ExecuteBatch(batch, null, output);
            if (output.Failed)
            {
                Console.Error.WriteLine("error in batch (run with --verbose for the message):\n" + batch);
                return 1;
            }
        }
        return 0;
    }
}
