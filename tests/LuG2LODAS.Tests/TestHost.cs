/*
 * Test helper: a fresh host folder (TORDEREL_HOST_ROOT) per test with the host services of the
 * stand-ins registered in Globals, as the programs' Run does it.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using De.Torderel.CPWS.Framework.Utils;
using Torderel.Framework.ApplicationModel;
using Torderel.Framework.WorkItemModel;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace LuG2LODAS.Tests
{
    public class TestHost : IDisposable
    {
        public string Root { get; }

        public TestHost()
        {
            Root = Path.Combine(Path.GetTempPath(), "l2l-test-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Root);
            Environment.SetEnvironmentVariable("TORDEREL_HOST_ROOT", Root);
            var app = new HostApp();
            app.Run();
            Globals.Init(app.RootWorkItem);
        }

        /// <summary>The host's application frame with the services it registers, and no program.</summary>
        private class HostApp : ApplicationBase<WorkItem>
        {
            protected override void Start()
            {
            }
        }

        /// <summary>
        /// LuG2LODAS's start as its Program does it, without the window: settings, logging, the
        /// work database (created or carried over to this version) opened in Common.AppWorkDb.
        /// </summary>
        public void StartLuG2LODAS()
        {
            Torderel.Custom.Pws.LuG2LODAS.Common.StartUp();
            EnsureWorkDb();
        }

        /// <summary>Program.EnsureWorkDb, the work-database part of the program's start.</summary>
        public static void EnsureWorkDb()
        {
            typeof(Torderel.Custom.Pws.LuG2LODAS.Common).Assembly.GetType("Torderel.Custom.Pws.LuG2LODAS.Program")
                .GetMethod("EnsureWorkDb", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static)
                .Invoke(null, null);
        }

        /// <summary>
        /// The LuG database of sample client 10001 (advisor 1234567) as "Erstbestücken" leaves it:
        /// the empty LUG1060 unpacked into the client's folder and the sample backup loaded into
        /// it through DBMpro and 004's data service. Returns the path of its LUG.MDF.
        /// </summary>
        public string LoadSampleBackup()
        {
            Assert.True(Torderel.Custom.Pws.LuG2LODAS.Common.DatabaseService.UnzipDatabase(Torderel.Custom.Pws.LuG2LODAS.Common.AppDataDirectory,
                Torderel.Custom.Pws.LuG2LODAS.Common.AppConfigDirectory, "1234567", "10001", "1060", null, out var dbDir).OpSucceeded);
            var lugMdf = Path.Combine(dbDir.Replace('\\', '/'), "LUG.MDF");
            var shuttleFile = Path.Combine(Root, "SIHO.dvsdpws");
            File.WriteAllBytes(shuttleFile, Torderel.DBMpro.StandIn.ShuttleFileBuilder.Build(
                Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "RzStore", "1234567", "10001", "Sicherung"), Torderel.DBMpro.StandIn.ShuttleFileBuilder.DefaultPassword));
            using (var lugDb = new De.Torderel.CPWS.Framework.Utils.DB.DBFunctions(De.Torderel.CPWS.Framework.Utils.DB.DBAccess.GetConnectionAdmin(lugMdf, out string _)))
            {
                var written = new LugSicherungLib.ShuttleFile.ShuttleFileDbWriter(Globals.RootWorkItem.Services.Get<Torderel.DBMpro.Interface.IDBMService>(), lugDb.Connection.Connection)
                    .Write(shuttleFile, "Torderel.Pws.LugW32.Dbm", "Torderel.Pws.LugW32.Dbm.Import.Shuttle").ToList();
                Assert.All(written, r => Assert.True(r.Success, r.ToString()));
            }
            System.Data.SqlClient.SqlConnection.ClearAllPools();
            return lugMdf;
        }

        /// <summary>The repository's root folder (where the solution file lies).</summary>
        public static string RepoDir
        {
            get
            {
                var dir = AppDomain.CurrentDomain.BaseDirectory;
                while (!File.Exists(Path.Combine(dir, "LuG2LODAS.slnx"))) dir = Path.GetDirectoryName(dir.TrimEnd('/'));
                return dir;
            }
        }

        /// <summary>Starts a program of this build under Mono as the README does and returns its output.</summary>
        public string RunProgram(string exe, string args, out int exitCode)
        {
            var info = new ProcessStartInfo("mono", "\"" + exe + "\" " + args)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardInput = true
            };
            info.EnvironmentVariables["TORDEREL_HOST_ROOT"] = Root;
            info.EnvironmentVariables["MONO_IOMAP"] = "all";
            using (var process = Process.Start(info))
            {
                process.StandardInput.Close();
                var output = process.StandardOutput.ReadToEnd();
                process.WaitForExit(60000);
                exitCode = process.ExitCode;
                return output;
            }
        }

        public void Dispose()
        {
            // The computing-centre stand-in writes into the host folder after FV has ended (the
            // folder's postprocessing.log, then centre.log): the folder goes only after that.
            var centreLog = Path.Combine(Root, "CC", "centre.log");
            for (int i = 0; i < 600 && File.Exists(centreLog); i++)
            {
                var lines = File.ReadAllLines(centreLog);
                if (lines.Count(l => l.Contains(": starting ")) == lines.Count(l => l.Contains("post-processing task ended")))
                {
                    break;
                }
                System.Threading.Thread.Sleep(100);
            }
            Torderel.Custom.Pws.LuG2LODAS.Common.CloseWorkDb();
            System.Data.SqlClient.SqlConnection.ClearAllPools();
            try { Directory.Delete(Root, true); } catch (IOException) { }
        }
    }
}
