/*
 * Tests of the mapping dialog's jobs, through the project's own classes in the order
 * FrmMapping joins them: the LuG side (LuGDbProvider, LuGToLodasDbRepository, LuGTVFDataManager),
 * the LODAS check (LodasDataProvider), the five grids with saving and loading a mapping
 * (TemplateDataRepository and the DB_Current.xml tags of FrmMapping), then the validation rules
 * of MappingValidation (messages 1001-1018).
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using De.Torderel.CPWS.Framework.Utils;
using De.Torderel.CPWS.Framework.Utils.DB;
using LugSicherungLib.ShuttleFile;
using Torderel.Custom.Pws.LuG2LODAS;
using Torderel.Custom.Pws.LuG2LODAS.Business;
using Torderel.Custom.Pws.LuG2LODAS.Business.Enums;
using Torderel.Custom.Pws.LuG2LODAS.Business.MappingLuGDataToLodasData;
using Torderel.Custom.Pws.LuG2LODAS.Business.MappingLuGDataToLodasData.TVF;
using Torderel.Custom.Pws.LuG2LODAS.Business.Xml;
using Torderel.Custom.Pws.LuG2LODAS.Data.Lodas;
using Torderel.Custom.Pws.LuG2LODAS.Data.LuG;
using Torderel.Custom.Pws.LuG2LODAS.Data.LugToLodas;
using Torderel.Custom.Pws.LuG2LODAS.Presentation.Forms;
using Torderel.Custom.Pws.LuG2LODAS.Presentation.UserControls;
using Torderel.DBMpro.Interface;
using Torderel.DBMpro.StandIn;
using Xunit;

namespace LuG2LODAS.Tests
{
    /// <summary>
    /// Tests the mapping dialog's steps against a started program host, for one client's take-over
    /// row and a LuG database restored from the sample backup. xUnit builds a new instance for each
    /// test, so the constructor gives every test fresh state and Dispose tears it down. LoadLuGSide
    /// fills in the LuG numbers and the wage-tax period on a MetaData and refills the staging
    /// tables. LoadGrids uses that MetaData to get the five grid tables, taking a saved mapping or
    /// the defaults for each table. MappingValidationTests needs only the work database: it builds
    /// small grids in memory, breaks one rule at a time and compares the result with the message
    /// text of that rule.
    /// </summary>
    public class MappingTests : IDisposable
    {
        /// <summary>
        /// The same advisor and client numbers are used on the LODAS side and the LuG side, because
        /// the first test expects GetLuGBeraterMandant to return this pair for the sample database.
        /// </summary>
        private const int Berater = 1234567;
        private const int Mandant = 10001;
        /// <summary>
        /// This is the advisor and client joined by an underscore, the folder name handed to
        /// LuGDbProvider.
        /// </summary>
        private const string DbFolder = "1234567_10001";

        /// <summary>
        /// Each test instance gets its own host, so no work database or file is shared between
        /// tests.
        /// </summary>
        private readonly TestHost _host = new TestHost();
        private readonly string _lugMdf;

        /// <summary>
        /// The program's start (work database from the schema script), the client's take-over row
        /// "in Arbeit" and its LuG database from the empty LUG1060 and the sample backup, as
        /// "Erstbestücken" leaves them before the dialog opens.
        /// </summary>
        public MappingTests()
        {
            // The program must be started first, because Common.AppWorkDb, which the insert below
            // uses, is available only after the start.
            _host.StartLuG2LODAS();
            // The insert is wrapped in Assert.True, so a failed setup stops the test here rather
            // than surfacing later as a wrong row count.
            Assert.True(Common.AppWorkDb.ExecuteStmt("INSERT INTO TORDEREL.LuG_tbl_Anwendung_Berater_Mandantenuebernahme " +
                $"(Beraternummer, Mandantennummer, MandantennummerSpec, Lohnkonto, StatusID) VALUES ({Berater}, {Mandant}, -1, 1, 3)").OpSucceeded);

            // The path returned here is the LuG database file that LuGTVFDataManager later reads.
            _lugMdf = _host.LoadSampleBackup();
        }

        public void Dispose()
        {
            // The work database is closed and the connection pools are cleared before the host is
            // disposed, so no pooled connection still holds the database files.
            Common.CloseWorkDb();
            SqlConnection.ClearAllPools();
            _host.Dispose();
        }

        /// <summary>The client's row as the main form hands it over: abrechnen ab 11/2024.</summary>
        private static MetaData SampleMetaData()
        {
            // The take-over runs from January to October 2024 and ends on 31.10.2024, the day
            // before the LODAS start checked in the LODAS test. State Open makes LoadGrids delete
            // any saved mapping.
            return new MetaData
            {
                BeraterLODAS = Berater, MandantLODAS = Mandant, MandantLODASSpec = -1,
                DateFrom = new DateTime(2024, 1, 1), DateTo = new DateTime(2024, 10, 31), ApplyLA = true,
                MetaDataState = MetaDataStates.Open
            };
        }

        /// <summary>Step 1 of the dialog: LuG advisor/client, wage-tax period, staging tables.</summary>
        private MetaData LoadLuGSide()
        {
            // Each call starts from a fresh MetaData. This lets a test call the method twice and
            // repeat the whole step, as reopening the dialog does.
            var metaData = SampleMetaData();
            using (var provider = new LuGDbProvider(DbFolder))
            {
                Assert.True(provider.GetLuGBeraterMandant(out var beraterLuG, out var mandantLuG).OpSucceeded);
                metaData.BeraterLuG = beraterLuG;
                metaData.MandantLuG = mandantLuG;
                // The take-over row gets the LuG numbers before the period is worked out. The
                // first test reads them back from the table.
                new LuGToLodasDbRepository().UpdateAnwendungBeraterMandantUebernahme(metaData);
                // The method returns the MetaData to keep, so the result is assigned back. For
                // DateTo 31.10.2024 the first test expects LSTDateFrom 01.10.2024 and LSTDateTo
                // 31.10.2024.
                metaData = provider.UpdateMetaDataWithLsDate(metaData);
            }
            // The staging tables are emptied before they are filled. This is why a second run
            // still counts 4 health-insurer rows and not 8.
            Assert.True(new LuGToLodasDbRepository().TruncateTempTables().OpSucceeded);
            // This copies the client's LuG data from the restored database file into the staging
            // tables of the work database.
            new LuGTVFDataManager(metaData, _lugMdf).InsertLuGDataToL2LDb();
            return metaData;
        }

        /// <summary>
        /// Index i of both arrays matches FrmMapping.MappingTables[i] and the order of the selects
        /// in LoadGrids: KK, LA, NBA, BAV, Sonst. A slot stays null when the repository returned no
        /// select for it.
        /// </summary>
        private class Grids
        {
            public readonly SqlDataAdapter[] Adapters = new SqlDataAdapter[5];
            public readonly DataTable[] Tables = new DataTable[5];
        }

        /// <summary>Step 3 of the dialog: map tables, saved mapping or defaults, grid tables.</summary>
        private static Grids LoadGrids(TemplateDataRepository repository, MetaData metaData)
        {
            // All ten commands start as null, so any command that GetLuGTemplateTables leaves
            // unset can be seen. A null select means the grid is skipped.
            SqlCommand sKK = null, sLA = null, sNBA = null, sBAV = null, sSonst = null, uKK = null, uLA = null, uNBA = null, uBAV = null, uSonst = null;
            var result = repository.GetLuGTemplateTables(metaData.MandantLuG, metaData.BeraterLuG,
                ref sKK, ref sLA, ref sNBA, ref sBAV, ref sSonst, ref uKK, ref uLA, ref uNBA, ref uBAV, ref uSonst);
            Assert.True(result.OpSucceeded, result.ErrorMessage);
            // Only a client in state Open loses its saved mapping. State InWork keeps it, so the
            // saved values come back on reopening.
            if (metaData.MetaDataState == MetaDataStates.Open)
            {
                repository.DeleteFromSpeicherungTemplateTables(metaData);
            }
            // The order of both arrays must match FrmMapping.MappingTables, because index i also
            // picks the table name and the XML tags.
            var selects = new[] { sKK, sLA, sNBA, sBAV, sSonst };
            var updates = new[] { uKK, uLA, uNBA, uBAV, uSonst };
            var grids = new Grids();
            for (var i = 0; i < 5; i++)
            {
                if (selects[i] == null) continue;
                var table = FrmMapping.MappingTables[i];
                // The update command is carried on the adapter so that SaveTemplate can write the
                // edited rows back through it.
                grids.Adapters[i] = new SqlDataAdapter(selects[i]) { UpdateCommand = updates[i] };
                // A saved mapping for the table wins. Only when none exists are the defaults tag
                // used.
                var tag = repository.CheckIfTemplateExists(FrmMapping.TagSavedMappingExists(table))
                    ? FrmMapping.TagLoadSavedMapping(table) : FrmMapping.TagLoadDefaults(table);
                grids.Tables[i] = repository.LoadTemplateDataTable(grids.Adapters[i], tag, metaData);
            }
            return grids;
        }

        [Fact]
        public void TheLuGSideGivesTheLuGClientItsWageTaxPeriodAndFillsTheStagingTables()
        {
            var metaData = LoadLuGSide();

            Assert.Equal(Berater, metaData.BeraterLuG);
            Assert.Equal(Mandant, metaData.MandantLuG);
            Assert.Equal(new[] { "1234567", "10001" },
                Common.AppWorkDb.GetResultRow("SELECT LuGBerater, LuGMandant FROM TORDEREL.LuG_tbl_Anwendung_Berater_Mandantenuebernahme").Take(2));
            // quarterly registration (vjhl): the quarter of the month after DateTo
            Assert.Equal(new DateTime(2024, 10, 1), metaData.LSTDateFrom);
            Assert.Equal(new DateTime(2024, 10, 31), metaData.LSTDateTo);
            // The sample client has 4 health insurers in the staging table.
            Assert.Equal(new[] { "4" }, Common.AppWorkDb.GetResultColumn(
                "SELECT COUNT(*) FROM TORDEREL.TBL_TMP_MDT_KRANKENKASSE_GESAMT WHERE temp_berater = 1234567 AND temp_mandant = 10001"));

            // opened a second time ("in Arbeit") the staging rows are not doubled
            LoadLuGSide();
            // This count has no client filter, so it also proves that the second run left no rows
            // for any other client.
            Assert.Equal(new[] { "4" }, Common.AppWorkDb.GetResultColumn("SELECT COUNT(*) FROM TORDEREL.TBL_TMP_MDT_KRANKENKASSE_GESAMT"));
        }

        [Fact]
        public void TheLodasCheckAcceptsTheSampleClientAndRefusesAMissingClientOrALateStart()
        {
            var metaData = SampleMetaData();
            using (var lodas = new LodasDataProvider())
            {
                // The sample client exists in LODAS, and the take-over ending 31.10.2024 fits a
                // LODAS start of 01.11.2024, the date returned in anlageDatum.
                Assert.True(lodas.CheckIfOBExistsInLodas(metaData));
                Assert.True(lodas.CheckIfAnlageDatumIsValid(metaData, out var anlageDatum));
                Assert.Equal(new DateTime(2024, 11, 1), anlageDatum);

                // abrechnen ab 10/2024: the take-over ends 30.09.2024, LODAS starts 01.11.2024
                metaData.DateTo = new DateTime(2024, 9, 30);
                // The take-over now ends 30.09.2024, so October is covered by neither side, and
                // the check fails.
                Assert.False(lodas.CheckIfAnlageDatumIsValid(metaData, out anlageDatum));

                // a LODAS client number that LODAS does not hold
                metaData.MandantLODASSpec = 10003;
                // Changing only MandantLODASSpec makes the client unknown. This shows the check
                // uses the spec number once it is not -1.
                Assert.False(lodas.CheckIfOBExistsInLodas(metaData));
            }
        }

        [Fact]
        public void TheGridsShowTheClientsRowsAndASavedMappingComesBackWhenTheDialogIsOpenedAgain()
        {
            var metaData = LoadLuGSide();
            var repository = new TemplateDataRepository();
            var grids = LoadGrids(repository, metaData);

            // The 4 grid rows match the 4 staging rows counted in the first test.
            Assert.Equal(4, grids.Tables[0].Rows.Count);
            Assert.Equal(new[] { 200, 210, 250, 400 }, grids.Tables[1].AsEnumerable().Select(r => (int)r["LA.-Nr"]));
            Assert.Equal(new[] { "VWL-Überweisung", "Vorschuss Rückzahlung" }, grids.Tables[2].AsEnumerable().Select(r => (string)r["Nettobezug/ -abzug-Bezeichnung"]));
            Assert.Equal("Direktversicherung", grids.Tables[3].Rows[0]["Vertragstyp der Betrieblichen Altersvorsorge"]);
            // Slot 4 is null because LoadGrids got no select for that table.
            Assert.Null(grids.Tables[4]); // the sample client has no working-time account, company car or maternity leave
            // In state Open the sample client has no saved mapping and no defaults, so every LODAS
            // number starts empty.
            Assert.All(grids.Tables[0].AsEnumerable(), r => Assert.True(r.IsNull("KK-Nr. LODAS")));

            // entered and saved ("Speichern")
            var kkNumbers = new[] { 11, 12, 13, 14 };
            for (var i = 0; i < 4; i++) grids.Tables[0].Rows[i]["KK-Nr. LODAS"] = kkNumbers[i];
            grids.Tables[1].Rows[0]["LA-Nr. LODAS"] = 1000;
            grids.Tables[1].Rows[0]["Stammlohnart"] = 200;
            grids.Tables[2].Rows[1]["Nr. LODAS"] = 9200;
            grids.Tables[3].Rows[0]["Nettoabzug LODAS"] = 9100;
            // Only the first four grids are saved, because slot 4 holds no table or adapter.
            for (var i = 0; i < 4; i++)
            {
                var saved = repository.SaveTemplate(grids.Tables[i], grids.Adapters[i], FrmMapping.TagSaveMapping(FrmMapping.MappingTables[i]), metaData);
                Assert.True(saved.OpSucceeded, saved.ErrorMessage);
            }

            // closed with "Abbrechen" and opened again: the client is "in Arbeit"
            metaData.MetaDataState = MetaDataStates.InWork;
            Assert.True(repository.CheckIfTemplateExists(FrmMapping.TagSavedMappingExists("KK")));
            // A new repository is used so the values can only come from the database and not from
            // an earlier repository instance.
            grids = LoadGrids(new TemplateDataRepository(), metaData);
            Assert.Equal(kkNumbers, grids.Tables[0].AsEnumerable().Select(r => (int)r["KK-Nr. LODAS"]));
            Assert.Equal(1000, grids.Tables[1].Rows[0]["LA-Nr. LODAS"]);
            Assert.Equal(200, grids.Tables[1].Rows[0]["Stammlohnart"]);
            // A row that was not edited stays null after saving and loading, so saving does not
            // fill untouched rows.
            Assert.True(grids.Tables[1].Rows[1].IsNull("LA-Nr. LODAS"));
            Assert.Equal(9200, grids.Tables[2].Rows[1]["Nr. LODAS"]);
            Assert.Equal(9100, grids.Tables[3].Rows[0]["Nettoabzug LODAS"]);

            // a new Erstbestückung (Open) drops the client's saved mapping; the advisor's
            // defaults (Vorbelegung) fill in the numbers given before
            metaData.MetaDataState = MetaDataStates.Open;
            grids = LoadGrids(new TemplateDataRepository(), metaData);
            // The check comes after LoadGrids because the delete of the saved mapping happens
            // inside that call.
            Assert.False(repository.CheckIfTemplateExists(FrmMapping.TagSavedMappingExists("KK")));
            // The KK numbers and the BAV number still appear although the saved mapping is gone,
            // so they must come from the defaults tag.
            Assert.Equal(kkNumbers, grids.Tables[0].AsEnumerable().Select(r => (int)r["KK-Nr. LODAS"]));
            Assert.Equal(9100, grids.Tables[3].Rows[0]["Nettoabzug LODAS"]);
        }

    }

    /// <summary>
    /// The rules of MappingValidation on grids as the dialog binds them (column names of the
    /// grid selects of TemplateDataRepository); only the work database is needed.
    /// </summary>
    public class MappingValidationTests : IDisposable
    {
        /// <summary>
        /// Each test gets its own host and work database, which matters for the test that inserts
        /// into the map tables.
        /// </summary>
        private readonly TestHost _host = new TestHost();

        public MappingValidationTests()
        {
            _host.StartLuG2LODAS();
        }

        public void Dispose()
        {
            Common.CloseWorkDb();
            SqlConnection.ClearAllPools();
            _host.Dispose();
        }

        /// <summary>
        /// Every grid starts with an int column "Nr.". A column spec ending in ":s" gives a string
        /// column and any other spec gives an int column. For example, "Bezeichnung:s" becomes a
        /// string column named Bezeichnung.
        /// </summary>
        private static UCDataGridView Grid(params string[] columns)
        {
            var table = new DataTable("GridTable");
            table.Columns.Add("Nr.", typeof(int));
            foreach (var column in columns)
            {
                var parts = column.Split(':');
                table.Columns.Add(parts[0], parts.Length > 1 && parts[1] == "s" ? typeof(string) : typeof(int));
            }
            return new UCDataGridView { DataSource = table };
        }

        private static void Row(UCDataGridView grid, params object[] values)
        {
            var table = (DataTable)grid.DataSource;
            // The row number is the current row count plus one, placed before the given values,
            // and null becomes DBNull. On an empty table the first Row call therefore adds Nr. 1.
            table.Rows.Add(new object[] { table.Rows.Count + 1 }.Concat(values.Select(v => v ?? DBNull.Value)).ToArray());
        }

        /// <summary>
        /// ValidMapping sets these fields, and every test calls it first.
        /// </summary>
        private UCDataGridView _kk, _la, _nba, _bav, _sonst;

        /// <summary>A valid mapping of the sample client; each test breaks one rule.</summary>
        private void ValidMapping()
        {
            // The column names must match the grid selects, because MappingValidation finds values
            // by these names.
            _kk = Grid("Betriebs-Nr. KK", "Geschäftsstelle", "KK. f. Vers.bezug:s", "Bezeichnung:s", "KK-Nr. LODAS");
            Row(_kk, 87800010, 87800028, "N", "AOK", 1);
            Row(_kk, 15000011, 15000011, "N", "TK", 2);
            _la = Grid("LA.-Nr", "Bezeichnung:s", "LA-Nr. LODAS", "Stammlohnart");
            Row(_la, 200, "Gehalt", 1000, 200);
            Row(_la, 210, "Stundenlohn", 1100, 210);
            _nba = Grid("NB/NA-Nummer", "Nettobezug/ -abzug-Bezeichnung:s", "Nr. LODAS");
            Row(_nba, 8100, "VWL-Überweisung", 9100);
            Row(_nba, 8200, "Vorschuss Rückzahlung", 9200);
            _bav = Grid("Vertragstyp der Betrieblichen Altersvorsorge:s", "Nettoabzug LODAS");
            Row(_bav, "Direktversicherung", 9300);
            _sonst = Grid("Bezeichnung:s", "Stammlohnart", "LA- Nr. LODAS");
            Row(_sonst, "Privatfahrten", 873, 2000);
            Row(_sonst, "Whg/Arbeit p. St.", 875, 2001);
        }

        private void Validate(out string errorMessage, out string warningMessage)
        {
            // The repository gives the validation access to the map tables in the work database,
            // which the test of wage-type numbers in both directions fills.
            new MappingValidation(new LuGToLodasDbRepository()).ValidateMappingImport(out errorMessage, out warningMessage, _kk, _la, _nba, _bav, _sonst);
        }

        private static string Message(string id)
        {
            // The tests compare message texts taken from the translator, so they do not depend on
            // the wording of a message.
            return XmlErrorMessageTranslator.GetMessageValue(id);
        }

        [Fact]
        public void AValidMappingPasses()
        {
            ValidMapping();
            Validate(out var errors, out var warnings);
            Assert.Equal("", errors);
            Assert.Equal("", warnings);
        }

        [Theory]
        [InlineData("KK", 0, "KK-Nr. LODAS", null, "1018")]
        [InlineData("KK", 1, "KK-Nr. LODAS", 1, "1017")]
        [InlineData("LA", 0, "LA-Nr. LODAS", null, "1013")]
        [InlineData("LA", 0, "Stammlohnart", null, "1012")]
        [InlineData("LA", 1, "Stammlohnart", 21, "1011")]
        [InlineData("LA", 1, "LA-Nr. LODAS", 1000, "1014")]
        [InlineData("NBA", 0, "Nr. LODAS", null, "1009")]
        [InlineData("NBA", 1, "Nr. LODAS", 9100, "1007")]
        [InlineData("NBA", 1, "Nr. LODAS", 8999, "1008")]
        [InlineData("BAV", 0, "Nettoabzug LODAS", null, "1006")]
        [InlineData("BAV", 0, "Nettoabzug LODAS", 9950, "1004")]
        [InlineData("Sonst", 0, "LA- Nr. LODAS", null, "1001")]
        [InlineData("Sonst", 1, "LA- Nr. LODAS", 2000, "1002")]
        public void AMappingThatBreaksARuleShowsThatRulesMessage(string grid, int row, string column, object value, string messageId)
        {
            ValidMapping();
            // The grid name is turned into its position in the parallel list to pick one of the
            // five grids.
            var target = new[] { _kk, _la, _nba, _bav, _sonst }[new[] { "KK", "LA", "NBA", "BAV", "Sonst" }.ToList().IndexOf(grid)];
            ((DataTable)target.DataSource).Rows[row][column] = value ?? DBNull.Value;

            // Where the value is not null, the cases for KK, LA, NBA and Sonst on row 1 copy row
            // 0's value, which gives a duplicate. The other cases empty a required cell or enter a
            // value the rule refuses.
            Validate(out var errors, out var warnings);

            // Contains is used because a broken row may raise more than one message. Only the
            // expected message is required, and no warning may appear.
            Assert.Contains(Message(messageId), errors);
            Assert.Equal("", warnings);
        }

        [Fact]
        public void AWageTypeNumberStoredForTheOtherWageTypesIsRefusedBothWays()
        {
            ValidMapping();
            // the map tables as the dialog saved them: 1100 is an other wage type, 2001 a wage type
            Assert.True(Common.AppWorkDb.ExecuteStmt("INSERT INTO TORDEREL.LuG_map_LAsonstige (LuGMandant, LuGBerater, LuGLAName, LodasLANummer, LodasLAStamm) VALUES (10001, 1234567, 'Privatfahrten', 1100, 873)").OpSucceeded);
            // The map table gives wage type 210 the number 2001, which the Sonst grid uses for
            // "Whg/Arbeit p. St.". Both directions must be reported, one as 1015 and one as 1003.
            Assert.True(Common.AppWorkDb.ExecuteStmt("INSERT INTO TORDEREL.LuG_map_LA (LuGBerater, LuGMandant, LuGLANummer, LuGLAName, LodasLANummer, LodasLAStamm) VALUES (1234567, 10001, 210, 'Stundenlohn', 2001, 210)").OpSucceeded);

            Validate(out var errors, out _);

            Assert.Contains(Message("1015"), errors);
            Assert.Contains(Message("1003"), errors);
        }

        [Fact]
        public void WageTypesThatMayRepeatOnlyWarn()
        {
            ValidMapping();
            // 3000 and 3010 may share a LODAS number, and so may the net pay items 9840 and 9841
            Row(_la, 3000, "Urlaubsgeld", 1200, 300);
            Row(_la, 3010, "Urlaubsgeld 2", 1200, 301);
            Row(_nba, 9840, "Pfändung", 9500);
            Row(_nba, 9841, "Pfändung 2", 9500);

            Validate(out var errors, out var warnings);

            // The repeated numbers 1200 and 9500 give no error, only the warnings 1016 and 1010.
            Assert.Equal("", errors);
            Assert.Contains(Message("1016"), warnings);
            Assert.Contains(Message("1010"), warnings);
        }

    }
}
