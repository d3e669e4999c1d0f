/*
 * Tests of the FV start and of the 001 helpers it rests on: configuration paths, file logging,
 * files, crypto and the SQL text builders.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using De.Torderel.CPWS.Framework.Utils.ConfigDB;
using De.Torderel.CPWS.Framework.Utils.DB;
using De.Torderel.CPWS.Framework.Utils.Files;
using De.Torderel.CPWS.Framework.Utils.Logging;
using De.Torderel.CPWS.Framework.Utils.Security;
using Xunit;

namespace LuG2LODAS.Tests
{
    public class UtilsTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new class instance per test, so each test gets its own host folder and
        /// its own TORDEREL_HOST_ROOT.
        /// </summary>
        private readonly TestHost _host = new TestHost();

        public void Dispose()
        {
            // LoggingService is used through static calls, so loggers set up by one test would
            // stay for the next unless they are removed before the host folder is deleted.
            LoggingService.RemoveAllLoggers();
            _host.Dispose();
        }

        [Fact]
        public void FvStartWritesItsLogInTheConfiguredLogDirectory()
        {
            var exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "De.Torderel.CPWS.Framework.FV.exe");
            // RunProgram starts the exe under Mono with this host's root in the environment and
            // waits for it to exit.
            _host.RunProgram(exe, "", out var exitCode);

            Assert.Equal(0, exitCode);
            var logDir = Path.Combine(_host.Root, "Log", "CPWS0000", "CPWSFV");
            // Single requires exactly one CPWSFV log file in Log/CPWS0000/CPWSFV under the host
            // root.
            var log = Directory.GetFiles(logDir, "CPWSFV_*.log").Single();
            Assert.Contains("[Info] entering Start", File.ReadAllText(log));
            Assert.True(Directory.Exists(Path.Combine(_host.Root, "Daten", "P0000130")));
        }

        [Fact]
        public void ConfigDBNetResolvesTheComponentsDirectoriesAndSubComponent()
        {
            var cfg = new ConfigDBNet(new ConfigDBCompSpec("CPWS0000", "Data", "1.0", "M1"));

            // The expected paths add "\M1" with a backslash whatever the platform's separator,
            // since the expected text is built with a literal backslash.
            Assert.Equal(Path.Combine(_host.Root, "Log", "CPWS0000") + "\\M1", cfg.LogDir);
            Assert.Equal(Path.Combine(_host.Root, "Konfig", "CPWS0000") + "\\M1", cfg.KonfigDir);
            // the category Data.M1 is not configured: the data folder is empty, not an error
            Assert.Equal(string.Empty, cfg.CurrentActiveDataDir);
            Assert.Equal("1.0", cfg.Version);
            // An unknown property raises ConfigException; it does not return an empty value.
            Assert.Throws<ConfigException>(() => cfg.GetProperty("NichtVorhanden"));
        }

        [Fact]
        public void FileLoggingFiltersByLevelAndKeepsOnlyTheNewestFiles()
        {
            var logDir = Path.Combine(_host.Root, "logs");
            Directory.CreateDirectory(Path.Combine(logDir, "APP"));
            for (int i = 0; i < 3; i++)
            {
                // Three old log files APP_20000100 to APP_20000102 stand in the folder before
                // logging is set up.
                File.WriteAllText(Path.Combine(logDir, "APP", "APP_2000010" + i + "_000000.log"), "alt");
            }

            // With level Warning and a keep count of 2, three old files plus the new one shrink to
            // two files. The Error and LOG_WARN messages are written and the Debug one is dropped.
            var result = LoggingService.SetupFileLogging(logDir, "APP", LogLevelEnum.Warning, TimeSpan.FromHours(1), 2);
            LoggingService.Log(LogLevelEnum.Error, "schwer");
            LoggingService.Log(LogLevelEnum.LOG_WARN, "warnung");
            LoggingService.Log(LogLevelEnum.Debug, "detail");

            Assert.True(result.OpSucceeded);
            var files = Directory.GetFiles(Path.Combine(logDir, "APP")).OrderBy(f => f).ToArray();
            Assert.Equal(2, files.Length);
            // The test expects the new log to sort after the old files, so files[1] is the one
            // just written.
            var text = File.ReadAllText(files[1]);
            Assert.Contains("[Error] schwer", text);
            Assert.Contains("[Warning] warnung", text);
            Assert.DoesNotContain("detail", text);
        }

        [Fact]
        public void FileLoggingOnAFolderThatCannotBeMadeFails()
        {
            var blocker = Path.Combine(_host.Root, "datei");
            // A plain file at the log path makes the folder impossible to create. Setup is
            // expected to report this in its result and not throw.
            File.WriteAllText(blocker, "");

            var result = LoggingService.SetupFileLogging(blocker, "APP", LogLevelEnum.Debug, TimeSpan.FromHours(1), 5);

            Assert.False(result.OpSucceeded);
            Assert.NotEmpty(result.ErrorMessage);
        }

        [Fact]
        public void EnsureDirectoryExistsCreatesNestedFoldersAndCopyDirectoryCopiesThem()
        {
            var source = Path.Combine(_host.Root, "a", "b");
            Assert.True(FileIO.EnsureDirectoryExists(source).OpSucceeded);
            File.WriteAllText(Path.Combine(source, "x.txt"), "inhalt");

            var target = Path.Combine(_host.Root, "c");
            // The copy includes the nested folder b and its file.
            Assert.True(FileIO.CopyDirectory(Path.Combine(_host.Root, "a"), target, false).OpSucceeded);

            Assert.Equal("inhalt", File.ReadAllText(Path.Combine(target, "b", "x.txt")));
        }

        [Fact]
        public void EncryptedTextDecryptsWithTheSameKeyOnly()
        {
            var file = Path.Combine(_host.Root, "antwort.txt");
            var enc = Encoding.GetEncoding(1252);

            // Text in code page 1252 with non-ASCII letters must round-trip with the same key.
            Assert.True(Crypto.EncryptString("Grüße ý ú ÿ", file, enc, "L2L-Key8").OpSucceeded);

            Assert.Equal("Grüße ý ú ÿ", Crypto.DecryptFile(file, enc, "L2L-Key8"));
            // A wrong key is expected to return different text, not to throw.
            Assert.NotEqual("Grüße ý ú ÿ", Crypto.DecryptFile(file, enc, "Anderer8"));
        }

        [Fact]
        public void CreateTableSqlNamesColumnsTypesAndPrimaryKeys()
        {
            var table = new DataTable();
            table.Columns.Add("Nr", typeof(int));
            table.Columns.Add("Name", typeof(string));
            table.Columns.Add("Umsatz", typeof(decimal));

            // Index 0 marks Nr as the primary key, and a decimal column becomes DECIMAL(18,2).
            var sql = DBSQLStatements.GetCreateTableSQL("Kunde", table, new[] { 0 });

            Assert.StartsWith("CREATE TABLE ", sql);
            Assert.Contains("[Nr] ", sql);
            Assert.Contains("[Name] ", sql);
            Assert.Contains("[Umsatz] DECIMAL(18,2)", sql);
            Assert.Contains("PRIMARY KEY CLUSTERED ([Nr])", sql);
        }

        [Fact]
        public void InsertSqlLeavesOutFieldsWithoutValue()
        {
            // The null value is dropped together with its column name. String values are passed in
            // already quoted, and the expected statement ends with a space.
            var sql = DBSQLStatements.GetInsertRowsSQL("Kunde", "TORDEREL", new[] { "Nr", "Name", "Ort" }, new object[] { 1, null, "'Köln'" });

            Assert.Equal("INSERT INTO [TORDEREL].[Kunde] (Nr, Ort) VALUES (1, 'Köln') ", sql);
        }
    }
}
