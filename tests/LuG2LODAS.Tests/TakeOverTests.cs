/*
 * Tests of the take-over: the sample backup of client 10001 is staged in the work database
 * as the program does it (work database from the schema and the mapping script, LuG database
 * unpacked and filled from the shuttle file, LuG functions into TBL_TMP_*), then converted into
 * LODAS tables, written as LODAS import files and read by the LODAS import interface (stand-in).
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using De.Torderel.CPWS.Framework.Utils;
using De.Torderel.CPWS.Framework.Utils.DB;
using LugSicherungLib.ShuttleFile;
using Torderel.Custom.Pws.LuG2LODAS;
using Torderel.Custom.Pws.LuG2LODAS.Business;
using Torderel.Custom.Pws.LuG2LODAS.Business.LodasImport;
using Torderel.Custom.Pws.LuG2LODAS.Business.MappingLuGDataToLodasData;
using Torderel.Custom.Pws.LuG2LODAS.Business.MappingLuGDataToLodasData.TVF;
using Torderel.DBMpro.Interface;
using Torderel.DBMpro.StandIn;
using Xunit;

namespace LuG2LODAS.Tests
{
    /// <summary>The staged sample client (advisor 1234567, client 10001), once for all tests of the class.</summary>
    public class StagedSampleClient : IDisposable
    {
        /// <summary>
        /// The field initializer runs before the constructor body, so the host folder and its
        /// registered services exist before StartLuG2LODAS uses them.
        /// </summary>
        public TestHost Host { get; } = new TestHost();

        /// <summary>
        /// One MetaData is shared by every test of the class. The period from January 1 to October
        /// 31, 2024 spans ten months, which is why the tests expect months 1 to 10 and ten import
        /// files.
        /// </summary>
        public MetaData MetaData { get; } = new MetaData
        {
            BeraterLODAS = 1234567, MandantLODAS = 10001, BeraterLuG = 1234567, MandantLuG = 10001,
            DateFrom = new DateTime(2024, 1, 1), DateTo = new DateTime(2024, 10, 31), ApplyLA = true
        };

        /// <summary>
        /// The order matters: the program start opens Common.AppWorkDb, the backup load returns the
        /// LUG.MDF path, and only then can the LuG data be copied into the work database and the
        /// mapping rows be inserted.
        /// </summary>
        public StagedSampleClient()
        {
            Host.StartLuG2LODAS();

            var lugMdf = Host.LoadSampleBackup();
            // This fills the TBL_TMP_* tables of the work database. The conversion tests read
            // them, and one test edits TBL_TMP_PSD_MITARBEITER directly.
            new LuGTVFDataManager(MetaData, lugMdf).InsertLuGDataToL2LDb();

            // LODAS numbers as the mapping dialog's grids store them
            Execute("INSERT INTO TORDEREL.LuG_map_KK (LuGBerater, LuGMandant, KK_Betriebsnummer, KK_Gesch_stellen_Nr, LodasNummer) VALUES (1234567, 10001, 87800010, 87800028, 11), (1234567, 10001, 15000011, 15000011, 12)");
            // The advisor and client numbers must equal those of MetaData so that the rows apply.
            // The LODAS numbers 11, 12, 2000, 9100 and 3 are the values the conversion test
            // expects for employees 1001 and 1002.
            Execute("INSERT INTO TORDEREL.LuG_map_LA (LuGBerater, LuGMandant, LuGLANummer, LuGLAName, LodasLANummer) VALUES (1234567, 10001, 200, N'Gehalt', 2000), (1234567, 10001, 210, N'Stundenlohn', 2100)");
            Execute("INSERT INTO TORDEREL.LuG_map_NBA (LuGBerater, LuGMandant, LuGNBANummer, LuGNBAName, LodasNBANummer) VALUES (1234567, 10001, 8100, N'VWL-Überweisung', 9100)");
            Execute("INSERT INTO TORDEREL.LuG_map_BAV (LuGBerater, LuGMandant, BAVName, Vertragsart, BAVNummer) VALUES (1234567, 10001, N'Direktversicherung', 1, 3)");
        }

        /// <summary>
        /// Runs on Common.AppWorkDb, so it works only after StartLuG2LODAS has opened it. A failed
        /// statement fails the calling test and shows the database's error text.
        /// </summary>
        public static void Execute(string sql)
        {
            var result = Common.AppWorkDb.ExecuteStmt(sql);
            Assert.True(result.OpSucceeded, result.ErrorMessage);
        }

        /// <summary>The staged data converted into LODAS tables.</summary>
        public List<DataTable> Convert()
        {
            // A new controller is built on each call and reads the staged tables afresh. A change
            // a test makes to the work database therefore shows up in that test's conversion.
            var controller = new MappingController(MetaData);
            Assert.True(controller.GetLuGDataTableList(out var luGTables).OpSucceeded);
            var converted = controller.ConvertLuGDataTablesToLodasDataTables(luGTables, out var lodasTables);
            Assert.True(converted.OpSucceeded, converted.ErrorMessage);
            return lodasTables;
        }

        /// <summary>
        /// Closes the work database before the host deletes its folder, since an open database
        /// would hold files inside it.
        /// </summary>
        public void Dispose()
        {
            Common.CloseWorkDb();
            Host.Dispose();
        }
    }

    /// <summary>
    /// xUnit builds StagedSampleClient once for all tests here, so any test that changes staged
    /// data must put it back.
    /// </summary>
    public class TakeOverTests : IClassFixture<StagedSampleClient>
    {
        private readonly StagedSampleClient _client;

        public TakeOverTests(StagedSampleClient client)
        {
            _client = client;
        }

        /// <summary>
        /// Searches every table with the given name and requires exactly one row with that
        /// personnel number. Single throws if there is none or more than one, so this helper cannot
        /// serve tables such as the wage accounts, which hold one row per month.
        /// </summary>
        private static DataRow Row(List<DataTable> tables, string table, int pnr)
        {
            return tables.Where(t => t.TableName == table).SelectMany(t => t.Rows.Cast<DataRow>()).Single(r => System.Convert.ToInt32(r["pnr#psd"]) == pnr);
        }

        private string WriteFiles(List<DataTable> tables)
        {
            // A fresh GUID folder under LODASImport gives each call an empty output directory, so
            // a directory listing sees only the files of this call. OutputDir stays set on the
            // shared MetaData afterwards.
            _client.MetaData.OutputDir = Path.Combine(Common.AppDataDirectory, "LODASImport", Guid.NewGuid().ToString("N"));
            Assert.True(new LodasImportFileWriter().WriteLodasImportFiles(tables, _client.MetaData).OpSucceeded);
            return _client.MetaData.OutputDir;
        }

        [Fact]
        public void StagedSampleDataIsConvertedIntoLodasTablesWithTheLodasNumbersOfTheMapping()
        {
            var tables = _client.Convert();

            var employee = Row(tables, "u_lod_psd_mitarbeiter", 1001);
            Assert.Equal("Schmid", employee["nachname"]);
            Assert.Equal("W", employee["geschlecht"]);
            Assert.Equal(new DateTime(2015, 4, 1), employee["eintritt"]);
            // The sample backup holds five employees.
            Assert.Equal(5, tables.Single(t => t.TableName == "u_lod_psd_mitarbeiter").Rows.Count);
            // Employee 1001 is expected to map to LODAS health insurer 11 and employee 1002 to
            // insurer 12, as the mapping rows in the fixture set.
            Assert.Equal(11, Row(tables, "u_lod_psd_sozialversicherung", 1001)["lodas_kk_nr"]);
            Assert.Equal(12, Row(tables, "u_lod_psd_sozialversicherung", 1002)["lodas_kk_nr"]);
            Assert.Equal(2000, Row(tables, "u_lod_psd_entlohnung_fb", 1001)["lodas_la_nr"]);
            Assert.Equal(2800m, Row(tables, "u_lod_psd_entlohnung_fb", 1001)["betrag"]);
            Assert.Equal(9100, Row(tables, "u_lod_psd_entlohnung_netto", 1001)["lodas_nba_nr"]);
            Assert.Equal(3, Row(tables, "u_lod_psd_bav_dv", 1001)["lodas_bav_nr"]);
            // wage accounts: one row per employee and month, the month as its number
            var steuer = tables.Where(t => t.TableName == "u_lod_psd_lk_steuer" && t.Columns.Contains("lst_lfd")).Single();
            // Several tables share the name u_lod_psd_lk_steuer; the lst_lfd column picks one of
            // them. Its months, sorted and distinct, must be exactly 1 to 10.
            Assert.Equal(Enumerable.Range(1, 10), steuer.Rows.Cast<DataRow>().Select(r => (int)r["datum_mm#lk"]).Distinct().OrderBy(m => m));
        }

        [Fact]
        public void AValueThatDoesNotFitItsLodasFieldIsListedAsConversionProblem()
        {
            // Gives employee 1002 a remaining holiday of 1234.5, a value the test expects not to
            // fit its LODAS field.
            StagedSampleClient.Execute("UPDATE TORDEREL.TBL_TMP_PSD_MITARBEITER SET Resturlaub = 1234.5 WHERE PNr = 1002");
            try
            {
                var tables = _client.Convert();

                // The value that does not fit comes out as 0, while employee 1001 keeps a valid
                // 6.5.
                Assert.Equal(0m, Row(tables, "u_lod_psd_mitarbeiter", 1002)["resturlaub"]);
                Assert.Equal(6.5m, Row(tables, "u_lod_psd_mitarbeiter", 1001)["resturlaub"]);
                // Assert.Single means that with the sample data, this value is the only conversion
                // problem recorded.
                var problems = Common.AppWorkDb.GetDataTable("SELECT Personalnummer, Lohnkontomonat, Feld, Wert FROM TORDEREL.LuG_tbl_Konvertierungsproblem");
                var problem = Assert.Single(problems.Rows.Cast<DataRow>());
                Assert.Equal("1002", problem["Personalnummer"]);
                Assert.Equal("Resturlaub", problem["Feld"]);
                Assert.StartsWith("1234", problem["Wert"].ToString());
            }
            finally
            {
                // Restores the staged value of 12.00 even if an assertion failed, because the
                // fixture is shared with the other tests.
                StagedSampleClient.Execute("UPDATE TORDEREL.TBL_TMP_PSD_MITARBEITER SET Resturlaub = 12.00 WHERE PNr = 1002");
            }
        }

        [Fact]
        public void ImportFilesAreWrittenOnePerMonthWithHeaderRecordDescriptionsAndEmployees()
        {
            var dir = WriteFiles(_client.Convert());

            var files = Directory.GetFiles(dir).Select(Path.GetFileName).OrderBy(f => f).ToList();
            // Names are built from advisor, client, year and two-digit month, for example
            // LuG2LodasImport_1234567_10001_202401.txt through _202410.txt. Sorting by name puts
            // them in month order.
            Assert.Equal(Enumerable.Range(1, 10).Select(m => $"LuG2LodasImport_1234567_10001_2024{m:00}.txt"), files);
            var text = File.ReadAllText(Path.Combine(dir, files[0]), Encoding.GetEncoding(1252));
            // Splits on both CRLF and LF and trims each line, so the checks hold whichever line
            // end the writer uses.
            var lines = text.Split(new[] { "\r\n", "\n" }, StringSplitOptions.None).Select(l => l.Trim()).ToList();
            Assert.Equal("[ALLGEMEIN]", lines[0]);
            Assert.Contains("Ziel=LODAS", lines);
            Assert.Contains("BeraterNr=1234567", lines);
            Assert.Contains("MandantenNr=10001", lines);
            Assert.Contains("Feldtrennzeichen=;", lines);
            Assert.True(lines.IndexOf("[SATZBESCHREIBUNG]") < lines.IndexOf("[STAMMDATEN]"));
            var mitarbeiter = lines.Single(l => l.Contains(";u_lod_psd_mitarbeiter;"));
            Assert.EndsWith(";u_lod_psd_mitarbeiter;pnr#psd;nachname;vorname;geburtsdatum;geschlecht;strasse;hausnummer;plz;ort;staatsangehoerigkeit;eintritt;austritt;resturlaub;", mitarbeiter);
            // The first field of a record description line is its id, and each data line of that
            // record starts with the same id.
            var id = mitarbeiter.Split(';')[0];
            // decimals with the comma that the header declares
            Assert.Contains("Zahlenkomma=,", lines);
            // Text values are in single quotes, dates are dd.MM.yyyy, the empty exit date leaves
            // two semicolons side by side, and 6.5 is written as 6,50.
            Assert.Equal(id + ";1001;'Schmid';'Anna';14.03.1985;'W';'Am Brixener Hof';'3';'93047';'Regensburg';'000';01.04.2015;;6,50;", lines.Single(l => l.StartsWith(id + ";1001;")));
            var sv = lines.Single(l => l.Contains(";u_lod_psd_sozialversicherung;")).Split(';');
            // Employee 1001's social insurance line ends with the mapped insurer number 11.
            Assert.Contains(lines, l => l.StartsWith(sv[0] + ";1001;") && l.EndsWith(";11;"));
            // a month's file holds the month's wage account rows only
            var march = File.ReadAllText(Path.Combine(dir, files[2]), Encoding.GetEncoding(1252));
            // files[2] is the March file. It has 1001's month-3 rows but no month-1 rows, and it
            // does not carry the name line found in the January file.
            Assert.Contains(";1001;3;", march);
            Assert.DoesNotContain(";1001;1;", march);
            Assert.DoesNotContain("'Schmid'", march);
        }

        [Fact]
        public void TheLodasImportInterfaceAcceptsAWrittenFileAndRejectsABrokenOneWithItsProtocol()
        {
            var dir = WriteFiles(_client.Convert());
            // The first file by name is January's.
            var good = Directory.GetFiles(dir).OrderBy(f => f).First();
            var bad = Path.Combine(dir, "kaputt.txt");
            var lines = File.ReadAllLines(good, Encoding.GetEncoding(1252)).ToList();
            var employeeLine = lines.FindIndex(l => l.Contains(";'Schmid';"));
            // LastIndexOf from Length-2 skips the trailing semicolon and finds the one before the
            // last value, so that value is cut off. For example, ";;6,50;" becomes ";;", which
            // turns 13 values into 12 against a 13-field description.
            lines[employeeLine] = lines[employeeLine].Substring(0, lines[employeeLine].LastIndexOf(';', lines[employeeLine].Length - 2) + 1);
            // Leaving out the [ALLGEMEIN] line adds a second fault, a missing header section.
            File.WriteAllLines(bad, lines.Where(l => l != "[ALLGEMEIN]"), Encoding.GetEncoding(1252));

            using (var importer = new LodasImporter(1))
            {
                importer.ImportFile(good);
                // The broken file is expected to throw a single Exception whose message names both
                // faults and says the file was not taken over.
                var error = Assert.Throws<Exception>(() => importer.ImportFile(bad));
                Assert.Contains("Abschnitt [ALLGEMEIN] fehlt", error.Message);
                Assert.Contains("hat 12 Werte, die Satzbeschreibung 13 Felder", error.Message);
                Assert.Contains("nicht übernommen", error.Message);
            }
        }

        [Fact]
        public void TheWarningsOfTheSampleClientListTheChecksItTrips()
        {
            // Warnings are computed from the shared MetaData, and WriteWarningFiles returns its
            // HTML in SuccessMsg, which the assertions search.
            var warnings = new Warnings(_client.MetaData);

            var sections = warnings.GetWarningTableList();
            var html = warnings.WriteWarningFiles(sections, "Bäckerei Müller GmbH").SuccessMsg;

            // cost centre 400 without name, the change of the wage-tax filing period, the
            // employee registered for "Arbeitnehmer online"
            Assert.True(sections.Count >= 2);
            Assert.Contains("Kostenstellenbezeichnung fehlt", html);
            Assert.Contains("Schmid", html);
            // With no sections, the empty variant still writes a file whose text says there are no
            // warnings.
            Assert.Contains("keine Warn- bzw. Hinweismeldungen", warnings.WriteEmptyWarningFiles("Bäckerei Müller GmbH").SuccessMsg);
        }
    }
}
