/*
 * Tests of the RZ library's reply jobs: a DALM reply that FV stores from the RZ store is read by
 * FvImportAdapter and DatenRZ.SaveData into a database table; the progress watcher reports the
 * progress of a folder in the communication centre; the file watcher reports a reply note.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using De.Torderel.CPWS.Framework.RZ;
using De.Torderel.CPWS.Framework.RZ.DatenRZ;
using De.Torderel.CPWS.Framework.Utils;
using De.Torderel.CPWS.Framework.Utils.ConfigDB;
using De.Torderel.CPWS.Framework.Utils.DB;
using De.Torderel.CPWS.Framework.Utils.Security;
using Xunit;

namespace LuG2LODAS.Tests
{
    /// <summary>
    /// Creates a DALM target database with a key-to-column table and a data table, then tests the
    /// RZ library's reply path. SendeDalmAbruf sends a query to the communication centre, and
    /// WarteAufHinweisdatei polls the SIHOResponse folder for FV's receive_*.cpws note, which names
    /// the query file. A new RzFolderMgr opened on that file finds the reply file, FvImportAdapter
    /// decrypts it with the manager's key, and SaveData writes the rows through the key map. Other
    /// tests write encrypted replies directly with Crypto.EncryptString to check character
    /// handling, a wrong key and the two watchers. All tests share the SIHOResponse folder under
    /// the configured active data directory.
    /// </summary>
    public class RzReplyTests : IDisposable
    {
        /// <summary>DALM query template as a caller writes it: one order, one field per column of the reply.</summary>
        private const string DalmTemplate =
            "<?xml version=\"1.0\" encoding=\"utf-8\"?>" +
            "<root>" +
            "<folder id=\"\" name=\"Lohndaten holen\" description=\"DALM.Abruf\" consultant=\"0\" client=\"0\" year=\"2024\" component-id=\"P0000130\" application-name=\"LuG2LODAS\" application-version=\"1.0\" basis-info=\"DALM\">" +
            "<order id=\"\" name=\"\" version=\"V1\" consultant=\"\" client=\"\" filter=\"\" monthfrom=\"\" monthfrom_currentyear=\"\" monthto=\"\" monthto_currentyear=\"\" year=\"2024\" subsequentcalc=\"false\" responsefilename=\"\" timestamp=\"\" clientbis=\"\" querycmd=\"\">" +
            "<field name=\"Personalnummer\" clrtype=\"System.Int32\" code=\"PNR\" length=\"5\" kzf=\"PNR\" type=\"N\" />" +
            "<field name=\"Name\" clrtype=\"System.String\" code=\"NAM\" length=\"30\" kzf=\"NAM\" type=\"C\" />" +
            "<field name=\"Kostenstelle\" clrtype=\"System.String\" code=\"KST\" length=\"10\" kzf=\"KST\" type=\"C\" />" +
            "</order>" +
            "</folder>" +
            "</root>";

        private readonly TestHost _host = new TestHost();
        private readonly DBFunctions _db;
        /// <summary>
        /// The component id matches the template's component-id attribute.
        /// </summary>
        private readonly ConfigDBNet _config = new ConfigDBNet(new ConfigDBCompSpec("P0000130", "DATA", "1.0"));

        public RzReplyTests()
        {
            // Each test gets its own database file under the host root, so the table holds only
            // the rows that test writes.
            _db = new DBFunctions(Path.Combine(_host.Root, "db", "DALM.MDF"), "D_A_DALM", out _);
            // the key-to-column map and the target table, as a caller of the library creates them
            Assert.True(_db.ExecuteStmt("CREATE SCHEMA TORDEREL").OpSucceeded);
            Assert.True(_db.ExecuteStmt("CREATE TABLE TORDEREL.DALM_Lohn_KZF (KZF nvarchar(10), Spaltenname nvarchar(50), Notwendig int)").OpSucceeded);
            Assert.True(_db.ExecuteStmt("INSERT INTO TORDEREL.DALM_Lohn_KZF VALUES ('PNR', 'Personalnummer', 1); " +
                                        "INSERT INTO TORDEREL.DALM_Lohn_KZF VALUES ('NAM', 'Name', 0); " +
                                        "INSERT INTO TORDEREL.DALM_Lohn_KZF VALUES ('KST', 'Kostenstelle', 0)").OpSucceeded);
            Assert.True(_db.ExecuteStmt("CREATE TABLE TORDEREL.DALM_Lohn (Personalnummer int, Name nvarchar(30), Kostenstelle nvarchar(10))").OpSucceeded);
        }

        public void Dispose()
        {
            _db.Dispose();
            _host.Dispose();
        }

        /// <summary>The program's subclass of DatenRZ for the DALM table (like 005's RzData).</summary>
        private class DalmDaten : DatenRZ
        {
            public DalmDaten(ConfigDBNet config, DBFunctions db, string templateDir)
            {
                TableName = "DALM_Lohn";
                TableNameKZF = "DALM_Lohn_KZF";
                TablePrefixKZF = "";
                DBScheme = "TORDEREL";
                MyConfig = config;
                MyDB = db;
                TemplateDir = templateDir;
                DataRootDir = config.CurrentActiveDataDir + "\\RZDaten";
                QueryXmlFileName = "RZQueryDALM.xml";
                Berater = "Berater";
                Mandant = "Mandant";
            }
        }

        private string SihoResponseDir
        {
            get { return Path.Combine(_config.CurrentActiveDataDir, "SIHOResponse"); }
        }

        /// <summary>Writes the query for advisor 1234567, client 10001 and sends it to the communication centre.</summary>
        private DalmDaten SendeDalmAbruf()
        {
            var templateDir = Path.Combine(_host.Root, "RzQuery");
            Directory.CreateDirectory(templateDir);
            File.WriteAllText(Path.Combine(templateDir, "RZQueryDALM.xml"), DalmTemplate);
            var daten = new DalmDaten(_config, _db, templateDir);

            var rc = daten.GenerateQueryXMLFile("1234567", new[] { "10001" }, out _, 1, true, 12, true, false, false);
            Assert.True(rc.OpSucceeded, rc.ErrorMessage);
            // The target folder is named advisor_client and lies under SIHOResponse. It is set as
            // SIHODestDirectory before sending, so FV stores the reply there.
            var zielDir = Path.Combine(SihoResponseDir, "1234567_10001");
            Directory.CreateDirectory(zielDir);
            daten.RzFldMgr.CurrentRzFolder.CustomProperties["SIHODestDirectory"] = zielDir;

            Assert.True(daten.RzFldMgr.SendRzTaskL2L(Globals.CCManager, daten.RzFldMgr.CreateContext(), 0));
            return daten;
        }

        /// <summary>Waits for FV's note file and returns the query file it names.</summary>
        private string WarteAufHinweisdatei()
        {
            // The loop polls for up to 600 × 100 ms, that is 60 seconds. The length check skips a
            // note that exists but is still empty, and its first line, trimmed, is the query file.
            for (int i = 0; i < 600; i++)
            {
                var note = Directory.GetFiles(SihoResponseDir, "receive_*.cpws").FirstOrDefault();
                if (note != null && new FileInfo(note).Length > 0)
                {
                    return File.ReadAllLines(note)[0].Trim();
                }
                Thread.Sleep(100);
            }
            throw new TimeoutException("FV hat keine Hinweisdatei geschrieben.");
        }

        [Fact]
        public void ADalmReplyStoredByFvIsReadIntoTheTable()
        {
            var daten = SendeDalmAbruf();
            var queryFile = WarteAufHinweisdatei();

            // A new folder manager opened on the query file gives the response file name of the
            // order keyed "DALM_Lohn", the same name as TableName.
            var antwort = new RzFolderMgr();
            Assert.True(antwort.InitRzFolder(queryFile));
            var replyFile = antwort.CurrentRzFolder.Orders["DALM_Lohn"].FqResponseFilename;
            // The manager's StrSafety is passed as the key for decrypting the reply.
            var rawData = new FvImportAdapter().GetRawData(replyFile, antwort.StrSafety);
            var rc = daten.SaveData(rawData);

            Assert.True(rc.OpSucceeded, rc.ErrorMessage);
            var rows = _db.GetDataTable("SELECT Personalnummer, Name, Kostenstelle FROM TORDEREL.DALM_Lohn ORDER BY Personalnummer")
                          .Rows.Cast<DataRow>().Select(r => string.Join("|", r.ItemArray)).ToList();
            // The rows are sorted by Personalnummer and each row is joined with "|", so the
            // comparison does not depend on the order in which they were inserted.
            Assert.Equal(new[] { "1001|Meier|100", "1002|Müller|200", "1003|Schmidt|100" }, rows);
        }

        [Fact]
        public void AnEuroSignThatFvStoresAsEntityIsSavedAsEuroSign()
        {
            // stored as RzFolderMgr.PersistAllOrderResponses stores a reply text: € as &x20AC, ISO-8859-1, DES
            var replyFile = Path.Combine(_host.Root, "antwort.txt");
            // The key comes from a new RzFolderMgr, the same source the import path uses, so
            // GetRawData can decrypt the file.
            var key = new RzFolderMgr().StrSafety;
            Assert.True(Crypto.EncryptString("PNRÿ1001úNAMÿZulage 50 &x20ACý?", replyFile, Encoding.GetEncoding("iso-8859-1"), key).OpSucceeded);
            var daten = new DalmDaten(_config, _db, _host.Root);

            var rc = daten.SaveData(new FvImportAdapter().GetRawData(replyFile, key));

            Assert.True(rc.OpSucceeded, rc.ErrorMessage);
            Assert.Equal(new[] { "1001", "Zulage 50 €" }, _db.GetResultRow("SELECT Personalnummer, Name FROM TORDEREL.DALM_Lohn").Take(2));
        }

        [Fact]
        public void TheBuh1SeparatorHoldsForItsOwnCallOnly()
        {
            var daten = new DalmDaten(_config, _db, _host.Root);
            var win1252 = Encoding.GetEncoding(1252);
            // The first call passes the two true flags and its text ends differently. The second
            // call uses the defaults, and afterwards the table must hold only the second call's
            // row.
            var rc = daten.SaveData(win1252.GetBytes("PNRÿ1001úNAMÿMeierý\x18"), true, true);
            Assert.True(rc.OpSucceeded, rc.ErrorMessage);

            rc = daten.SaveData(win1252.GetBytes("PNRÿ1002úNAMÿMüllerý?"));

            Assert.True(rc.OpSucceeded, rc.ErrorMessage);
            Assert.Equal(new[] { "1002" }, _db.GetResultColumn("SELECT Personalnummer FROM TORDEREL.DALM_Lohn"));
        }

        [Fact]
        public void TheReplyWatcherWatchesTheFolderAboveTheReplyFolderWhoseNameStandsEarlierInThePath()
        {
            // The advisor_client name occurs twice in the path, and the note is written into the
            // SIHOResponse folder directly above zielDir. The watcher must report that folder and
            // not the earlier folder of the same name.
            var zielDir = Path.Combine(_host.Root, "1234567_10001", "SIHOResponse", "1234567_10001");
            Directory.CreateDirectory(zielDir);
            var definition = Path.Combine(_host.Root, "RZQueryDALM.xml");
            File.WriteAllText(definition, DalmTemplate);
            var mgr = new RzFolderMgr();
            Assert.True(mgr.InitRzFolder(definition));
            mgr.CurrentRzFolder.CustomProperties["SIHODestDirectory"] = zielDir;
            var gemeldet = new ManualResetEventSlim();
            mgr.StartFileSystemWatcher((sender, e) => gemeldet.Set());

            File.WriteAllText(Path.Combine(Path.GetDirectoryName(zielDir), "receive_1.cpws"), "x");

            // The event is set from the watcher's callback, and the test waits up to 10 seconds
            // for it.
            Assert.True(gemeldet.Wait(TimeSpan.FromSeconds(10)));
            mgr.StopFileSystemWatcher();
        }

        [Fact]
        public void AReplyFileStoredWithAnotherKeyIsNotImported()
        {
            var replyFile = Path.Combine(_host.Root, "antwort.txt");
            // The file is encrypted with a key other than the manager's, so decrypting it in
            // Import must fail.
            Assert.True(Crypto.EncryptString("PNRÿ1001úNAMÿMeierý?", replyFile, Encoding.GetEncoding("iso-8859-1"), "anders12").OpSucceeded);
            var adapter = new FvImportAdapter();

            var imported = adapter.Import(new RzOrderDefinition(), replyFile, DataTableCreationStyle.instance, new DataTable(),
                                          (char)160, new RzFolderMgr().StrSafety, "DALM");

            Assert.False(imported);
            // After the failed import the reply file no longer exists.
            Assert.False(File.Exists(replyFile));
        }

        [Fact]
        public void TheProgressWatcherReportsTheFolderProgress()
        {
            var daten = SendeDalmAbruf();
            var werte = new List<int>();
            // The callback runs on a thread other than the test's, so every access to werte takes
            // the lock.
            daten.RzFldMgr.StartProgressWatcher(Globals.CCManager, daten.RzFldMgr.CreateContext(), state => { lock (werte) werte.Add((int)state); });

            // The loop waits up to 300 × 100 ms, that is 30 seconds, for the value 100.
            for (int i = 0; i < 300 && !werte.Contains(100); i++)
            {
                Thread.Sleep(100);
            }
            daten.RzFldMgr.StopProgressWatcher();
            // Waiting for the note lets FV finish before the host and database are disposed.
            WarteAufHinweisdatei();

            lock (werte)
            {
                // Zeros are ignored. The other values must be 50 and then 100, and the whole list
                // must never go down.
                Assert.Equal(new[] { 50, 100 }, werte.Where(w => w != 0).Distinct());
                Assert.Equal(werte.OrderBy(w => w), werte);
            }
        }
    }
}
