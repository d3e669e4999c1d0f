/*
 * Tests of LuG2LODAS's start and first steps as the program joins its classes: the work
 * database and its version carry-over, the permission checks, the RZ status of the entered
 * clients, the backup fetch through the computing centre and FV, and the backup import.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using De.Torderel.CPWS.Framework.Utils;
using De.Torderel.CPWS.Framework.Utils.DB;
using LugSicherungLib;
using LugSicherungLib.ShuttleFile;
using LugSicherungLib.SIIN;
using Torderel.Custom.Pws.LuG2LODAS;
using Torderel.Custom.Pws.LuG2LODAS.Business;
using Torderel.Custom.Pws.LuG2LODAS.Business.Enums;
using Torderel.Custom.Pws.LuG2LODAS.Business.Rz;
using Torderel.Custom.Pws.LuG2LODAS.Business.Xml;
using Torderel.Custom.Pws.LuG2LODAS.Data.IV;
using Torderel.Custom.Pws.LuG2LODAS.Data.LugToLodas;
using Torderel.Custom.Pws.LuG2LODAS.Presentation;
using Torderel.DBMpro.Interface;
using Xunit;

namespace LuG2LODAS.Tests
{
    /// <summary>
    /// xUnit builds a new instance for each test, so each test runs against a freshly started
    /// program on its own host.
    /// </summary>
    public class LuG2LODASTests : IDisposable
    {
        private readonly TestHost _host = new TestHost();

        public LuG2LODASTests()
        {
            _host.StartLuG2LODAS();
        }

        public void Dispose()
        {
            _host.Dispose();
        }

        /// <summary>A grid row as GetConsultClientMetaData makes it: accounting from 10/2024.</summary>
        private static MetaData Row(int mandant)
        {
            // Consultant 1234567 matches the parameters of the backup info fetch and the fetch
            // driver; MandantLODASSpec -1 is the value the closing test replaces with 20001 for a
            // stored row.
            return new MetaData
            {
                BeraterLODAS = 1234567,
                MandantLODAS = mandant,
                MandantLODASSpec = -1,
                ApplyLA = true,
                DateFrom = new DateTime(2024, 1, 1),
                DateTo = new DateTime(2024, 9, 30)
            };
        }

        private static void Execute(string tag, MetaData metaData)
        {
            // Fills the named XML query template from metaData and runs it on the work database;
            // the tag is the assertion message, so a failing template names itself.
            new XmlQueryProvider().GetSqlQueryFromXmlDoc(XmlFileEnum.Current, tag, metaData, out var sql);
            Assert.True(new LuGToLodasDbRepository().ExecuteQuery(sql.ToString()).OpSucceeded, tag);
        }

        /// <summary>"RZ Status abrufen" for the entered rows, as the main form does it.</summary>
        private static void RzStatusAbrufen(params int[] mandanten)
        {
            var repository = new LuGToLodasDbRepository();
            // Earlier entries are cleared so that only the given clients are sent for status.
            repository.DeleteAllFromDbTableMandantenuebernahme();
            foreach (var mandant in mandanten)
            {
                Execute("insert_Anwendung_Berater_Mandantenuebernahme", Row(mandant).CopyMetaDataObject(true));
            }
            // The driver asks the computing centre for the backup information of consultant
            // 1234567, and its XML reply is deserialized into one record per client.
            var driver = new LugSicherungInfoDialogDriver(Globals.RootWorkItem, RzTests.SiinParams(1234567));
            var result = LugSicherungInfoResultXmlDeserializer.Deserialize(driver.FetchSicherungsInformation());
            // Old records are deleted before each returned record is inserted in its string form.
            repository.DeleteExistingOBs();
            foreach (var data in result.LugSicherungInfoDataCollection)
            {
                repository.InsertSicherungsdataToDb(data.ToString());
            }
            // The two status updates run only after all records are stored, in the order the main
            // form uses.
            repository.UpdateStatusOpen();
            repository.UpdateStatusOldVersion();
        }

        [Fact]
        public void TheWorkDatabaseKeepsItsRowsWhenTheApplicationVersionChanges()
        {
            Execute("insert_Anwendung_Berater_Mandantenuebernahme", Row(10001));
            // The stored version is set older than the running one and the work database is
            // closed, so EnsureWorkDb meets a version mismatch and must carry the rows over.
            Assert.True(Common.AppWorkDb.ExecuteStmt("UPDATE TORDEREL.LuG_tbl_AppDBVersion SET AppVersion = '0.9.0.0'").OpSucceeded);
            Common.CloseWorkDb();

            TestHost.EnsureWorkDb();

            // After reopening, the entered client is still there, the version row holds the
            // current version and the status table has five entries.
            Assert.Equal(new[] { "10001" }, Common.AppWorkDb.GetResultColumn("SELECT Mandantennummer FROM TORDEREL.LuG_tbl_Anwendung_Berater_Mandantenuebernahme"));
            Assert.Equal(new[] { Common.AppVersion }, Common.AppWorkDb.GetResultColumn("SELECT AppVersion FROM TORDEREL.LuG_tbl_AppDBVersion"));
            Assert.Equal(5, Common.AppWorkDb.GetResultColumn("SELECT StatusID FROM TORDEREL.LuG_tbl_STATUS").Length);
        }

        [Fact]
        public void PermissionsFollowTheAuthorizationSettings()
        {
            var security = new Security();

            Assert.True(security.CheckProgL2L());
            Assert.True(security.CheckProgLod());
            Assert.True(ControlsValidator.CheckNukoConfiguration(1234567, 10001));
            // a deny entry beats the allow entry that covers every client
            Assert.False(ControlsValidator.CheckNukoConfiguration(1234567, 99999));
            // The same client number is allowed for another consultant, so the deny entry only
            // applies to consultant 1234567.
            Assert.True(ControlsValidator.CheckNukoConfiguration(7654321, 99999));
        }

        [Fact]
        public void RzStatusNamesTheClientsWithAndWithoutBackup()
        {
            // Client 10001 has a backup in the computing centre data and 10003 has none.
            RzStatusAbrufen(10001, 10003);

            // Each row maps a client number to its backup message code; a second row for the same
            // client would make ToDictionary throw.
            var hints = new LuGToLodasDbRepository().GetHinweismeldungDataTable().Rows.Cast<System.Data.DataRow>()
                .ToDictionary(r => (int)r["Mandantennummer"], r => (int)r["Sicherungsdatum"]);
            Assert.Equal((int)PresentationSettings.SicherungsdatumMeldung.SicherungVorhanden, hints[10001]);
            Assert.Equal((int)PresentationSettings.SicherungsdatumMeldung.KeineSicherungVorhanden, hints[10003]);
            // The client name is taken from the fetched backup information.
            Assert.Equal(new[] { "Bäckerei Müller GmbH" }, Common.AppWorkDb.GetResultColumn(
                "SELECT Mandantenname FROM TORDEREL.LuG_tbl_Anwendung_Berater_Mandantenuebernahme WHERE Mandantennummer = 10001"));
            // Fetching the status leaves the client in the initial state.
            Assert.Equal((int)MetaDataState.Initial, new LuGToLodasDbRepository().GetBeraterMandantCurrentState(Row(10001)));
        }

        [Fact]
        public void ClosingGivesTheLodasNumberToRowsStoredByTheRzStatusAndStoresNoOtherRow()
        {
            RzStatusAbrufen(10001);
            var stored = Row(10001);
            stored.MandantLODASSpec = 20001;

            // the closing handler's template for each grid row; 10002 was entered but never sent
            Execute("update_Anwendung_Berater_Mandantenuebernahme_MandantennummerSpec", stored);
            Execute("update_Anwendung_Berater_Mandantenuebernahme_MandantennummerSpec", Row(10002));

            // Only client 10001 remains, so the update template adds no row for a client that was
            // entered but never stored.
            Assert.Equal(new[] { "10001" }, Common.AppWorkDb.GetResultColumn("SELECT Mandantennummer FROM TORDEREL.LuG_tbl_Anwendung_Berater_Mandantenuebernahme"));
            Assert.Equal(new[] { "20001" }, Common.AppWorkDb.GetResultColumn("SELECT MandantennummerSpec FROM TORDEREL.LuG_tbl_Anwendung_Berater_Mandantenuebernahme"));
        }

        [Fact]
        public void TheFetchStoresTheBackupThroughFvAndEndsSuccessful()
        {
            RzStatusAbrufen(10001);
            // The event fires on the fetch thread, so states are kept in a concurrent queue and
            // the end is signalled through an event.
            var states = new System.Collections.Concurrent.ConcurrentQueue<LugSicherungState>();
            var done = new ManualResetEventSlim();
            var driver = new LugSicherungHolenDriver("1234567", "10001");
            driver.ReceiveRzDataInfo += (progress, message, errorId, state) =>
            {
                states.Enqueue(state);
                if (state == LugSicherungState.Successful || state == LugSicherungState.Canceled) done.Set();
            };

            // A background thread does not keep the test process alive if the fetch hangs.
            var fetch = new Thread(() => driver.RequestSiho(new LuGToLodasDbRepository())) { IsBackground = true };
            fetch.Start();

            // First waits up to 90 seconds for an end state, then up to 30 seconds for the thread,
            // since the polling can still run after the reply has come in.
            Assert.True(done.Wait(TimeSpan.FromSeconds(90)), "no end state");
            Assert.True(fetch.Join(TimeSpan.FromSeconds(30)), "polling does not end");
            Assert.Contains(LugSicherungState.Successful, states);
            Assert.DoesNotContain(LugSicherungState.Canceled, states);
            // the polling, which ends after the reply, reports no state over the reply's
            Assert.Equal(LugSicherungState.Successful, states.Last());
            var sihoDir = Common.DirectoryPaths.SIHOResponseDirectory;
            // FV stores the backup in a directory named consultant_client, and exactly one receive
            // file is left in the response directory.
            Assert.True(File.Exists(Path.Combine(sihoDir, "1234567_10001", "SIHO.dvsdpws")));
            Assert.Single(Directory.GetFiles(sihoDir, "receive_*.cpws"));
        }

        [Fact]
        public void TheBackupIsImportedIntoTheClientsLuGDatabaseWithItsInstitutions()
        {
            RzStatusAbrufen(10001);
            var metadata = Row(10001);
            // the fetched backup, as FV stores it
            var siho = Path.Combine(Common.DirectoryPaths.SIHOResponseDirectory, "1234567_10001", "SIHO.dvsdpws");
            Directory.CreateDirectory(Path.GetDirectoryName(siho));
            // The backup file is built from the computing centre's stored backup directory for
            // client 10001.
            File.WriteAllBytes(siho, Torderel.DBMpro.StandIn.ShuttleFileBuilder.Build(
                Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "RzStore", "1234567", "10001", "Sicherung"), "LUG2LODAS"));

            // the steps of the main form's Verarbeitung
            var repository = new LuGToLodasDbRepository();
            // The LuG version from the repository selects what is unpacked, and dbDirectory
            // returns where LUG.MDF lies.
            Assert.True(Common.DatabaseService.UnzipDatabase(Common.AppDataDirectory, Common.AppConfigDirectory, "1234567", "10001",
                repository.GetLuGVersion(metadata), null, out var dbDirectory).OpSucceeded);
            var lugMdf = Path.Combine(dbDirectory, "LUG.MDF");
            // The admin connection hands out the key that UpdateStatusWorking takes below.
            using (var lugDb = new DBFunctions(DBAccess.GetConnectionAdmin(lugMdf, out var key)))
            {
                // Writes the backup's content into the LUG database through the DBM service over
                // the open connection.
                new ShuttleFileDbWriter(Globals.RootWorkItem.Services.Get<IDBMService>(), lugDb.Connection.Connection)
                    .Write(siho, "Torderel.Pws.LugW32.Dbm", "Torderel.Pws.LugW32.Dbm.Import.Shuttle");
                // The version mapping is set on metadata before UpdateInstitutionen reads it.
                metadata.LuGVersion = repository.GetLuGVersionMapping(metadata);
                using (var iv = new InstitutionsDataManager())
                {
                    Assert.True(iv.UpdateInstitutionen(dbDirectory, metadata).OpSucceeded);
                }
                // Records the database key and file for the client, which moves its state to open
                // with LuG in work.
                repository.UpdateStatusWorking(metadata, key, lugMdf);

                var csv = File.ReadAllLines(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "RzStore", "1234567", "10001", "Sicherung", "TORDEREL.k714.csv"));
                // The CSV has a header line, so the k714 row count is its line count minus one.
                Assert.Equal((csv.Length - 1).ToString(), lugDb.GetResultColumn("SELECT COUNT(*) FROM TORDEREL.k714")[0]);
                Assert.True(int.Parse(lugDb.GetResultColumn("SELECT COUNT(*) FROM TORDEREL.ZIKK")[0]) > 0);
                Assert.Equal("900000", lugDb.GetResultColumn("SELECT MIN(OBJECTID) FROM TORDEREL.ZIBV")[0]);
            }
            Assert.Equal((int)MetaDataState.StatusOpenWithLuGInWork, repository.GetBeraterMandantCurrentState(metadata));
        }
    }
}
