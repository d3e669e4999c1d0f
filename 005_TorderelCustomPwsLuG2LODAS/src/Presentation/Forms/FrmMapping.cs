/*
 * The mapping dialog of one client. On Load it drives the business classes in the order the older
 * DataLug shows: the LuG side first (LuGDbProvider gives the LuG advisor and client, which are
 * stored with the take-over row, and the wage-tax registration period; LuGTVFDataManager fills the
 * staging tables TBL_TMP_* from the client's LUG.MDF), then the LODAS check (LodasDataProvider),
 * then the five mapping grids (health insurers, wage types, net pay items, pension contracts,
 * other wage types) from TemplateDataRepository, with the client's saved mapping or, without one,
 * the advisor's defaults entered. "Speichern" writes the grids back through SaveTemplate;
 * "Übernahme starten" saves, validates with MappingValidation (errors stop, warnings ask) and
 * calls StartTakeOver. "Abbrechen" closes the dialog and leaves the client "in Arbeit" (status 3):
 * the main form re-reads the status and cleans up.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Data.SqlClient;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using De.Torderel.CPWS.Framework.Utils.Logging;
using Torderel.Custom.Pws.LuG2LODAS.Business;
using Torderel.Custom.Pws.LuG2LODAS.Business.Enums;
using Torderel.Custom.Pws.LuG2LODAS.Business.LodasImport;
using Torderel.Custom.Pws.LuG2LODAS.Business.MappingLuGDataToLodasData;
using Torderel.Custom.Pws.LuG2LODAS.Business.MappingLuGDataToLodasData.TVF;
using Torderel.Custom.Pws.LuG2LODAS.Business.Xml;
using Torderel.Custom.Pws.LuG2LODAS.Data.Lodas;
using Torderel.Custom.Pws.LuG2LODAS.Data.LuG;
using Torderel.Custom.Pws.LuG2LODAS.Data.LugToLodas;
using Torderel.Custom.Pws.LuG2LODAS.Presentation.UserControls;

namespace Torderel.Custom.Pws.LuG2LODAS.Presentation.Forms
{
    public class FrmMapping : Form
    {
        #region DB_Current.xml tags

        /// <summary>
        /// The tags of one mapping table (T = KK, LA, NBA, BAV, LAsonstige) in DB_Current.xml:
        /// CheckIfTemplateExists asks select_T_Speicherung_Mandant (no placeholders) whether the
        /// client whose rows stand in LuG_map_T has a saved mapping; LoadTemplateDataTable runs
        /// update_T_aus_Speicherung or update_T_aus_Vorbelegung before the grid is filled;
        /// SaveTemplate runs the statements of save_T_Speicherung.
        /// </summary>
        public static string TagSavedMappingExists(string table) { return $"select_{table}_Speicherung_Mandant"; }
        public static string TagLoadSavedMapping(string table) { return $"update_{table}_aus_Speicherung"; }
        public static string TagLoadDefaults(string table) { return $"update_{table}_aus_Vorbelegung"; }
        public static string TagSaveMapping(string table) { return $"save_{table}_Speicherung"; }

        public static readonly string[] MappingTables = { "KK", "LA", "NBA", "BAV", "LAsonstige" };

        #endregion

        #region class instance variables

        private MetaData _metaData;
        private readonly TemplateDataRepository _templateDataRepository = new TemplateDataRepository();
        private readonly LuGToLodasDbRepository _luGToLodasDbRepository = new LuGToLodasDbRepository();

        private readonly TabControl tabGrids;
        private readonly Label lblMandant;
        private readonly Label lblLodasPruefung;
        private readonly Button btnSpeichern;
        private readonly Button btnUebernahme;

        /// <summary>One grid per mapping table, in the order of MappingTables.</summary>
        private readonly UCDataGridView[] _grids = new UCDataGridView[5];
        private readonly SqlDataAdapter[] _adapters = new SqlDataAdapter[5];

        /// <summary>Set when the LuG side cannot be read; the dialog shows it and closes.</summary>
        private string _startError;
        /// <summary>Set when the LODAS check fails; the take-over cannot start.</summary>
        private string _lodasError;

        #endregion

        #region constructor

        public FrmMapping(MetaData metaData)
        {
            _metaData = metaData;

            Text = "TORDEREL Datenübernahme nach LODAS - Zuordnung";
            StartPosition = FormStartPosition.CenterScreen;
            ClientSize = new Size(820, 580);
            MinimizeBox = false;
            MaximizeBox = false;
            FormBorderStyle = FormBorderStyle.FixedDialog;

            lblMandant = new Label
            {
                Location = new Point(10, 10),
                Size = new Size(800, 20),
                Text = $"Berater {metaData.BeraterLODAS}, Mandant {metaData.MandantLODAS}"
            };
            lblLodasPruefung = new Label
            {
                Location = new Point(10, 32),
                Size = new Size(800, 32),
                ForeColor = Color.DarkRed
            };
            tabGrids = new TabControl { Location = new Point(10, 66), Size = new Size(800, 464) };

            btnSpeichern = new Button { Text = "Speichern", Location = new Point(445, 542), Size = new Size(100, 26) };
            btnSpeichern.Click += ButtonSpeichern_Click;
            // The place of the take-over: validates, then StartTakeOver.
            btnUebernahme = new Button { Text = "Übernahme starten", Location = new Point(555, 542), Size = new Size(140, 26) };
            btnUebernahme.Click += ButtonUebernahme_Click;
            var btnAbbrechen = new Button { Text = "Abbrechen", Location = new Point(705, 542), Size = new Size(105, 26), DialogResult = DialogResult.Cancel };

            Controls.Add(lblMandant);
            Controls.Add(lblLodasPruefung);
            Controls.Add(tabGrids);
            Controls.Add(btnSpeichern);
            Controls.Add(btnUebernahme);
            Controls.Add(btnAbbrechen);
            CancelButton = btnAbbrechen;

            AddGridPage(0, "Krankenkassen", "KK-Nr. LODAS");
            AddGridPage(1, "Lohnarten", "LA-Nr. LODAS", "Stammlohnart");
            AddGridPage(2, "Nettobezüge/-abzüge", "Nr. LODAS");
            AddGridPage(3, "Betriebliche Altersvorsorge", "Nettoabzug LODAS");
            AddGridPage(4, "Sonstige Lohnarten", "LA- Nr. LODAS");

            Load += FrmMapping_Load;
            Shown += FrmMapping_Shown;
        }

        #endregion

        #region events

        /// <summary>
        /// LuG side, LODAS check, grids: in this order, since the grids read the staging tables and
        /// the LuG advisor and client.
        /// </summary>
        private void FrmMapping_Load(object sender, EventArgs e)
        {
            Cursor = Cursors.WaitCursor;
            try
            {
                if (!LoadLuGData())
                {
                    return;
                }
                CheckLodas();
                LoadGrids();
                lblMandant.Text = $"Berater {_metaData.BeraterLODAS}, Mandant {_metaData.MandantLODAS} " +
                                  $"(Lohn und Gehalt: Berater {_metaData.BeraterLuG}, Mandant {_metaData.MandantLuG}), " +
                                  $"Übernahmezeitraum {_metaData.DateFrom:dd.MM.yyyy} - {_metaData.DateTo:dd.MM.yyyy}";
            }
            catch (Exception ex)
            {
                LoggingService.Log(LogLevelEnum.Error, "FrmMapping.FrmMapping_Load(...) failed : " + ex);
                _startError = XmlErrorMessageTranslator.GetMessageValue("027") + "\r\n" + ex.Message;
            }
            finally
            {
                Cursor = Cursors.Default;
            }
        }

        /// <summary>
        /// Messages of the start come once the dialog is on screen: a failed LuG side closes it, a
        /// failed LODAS check leaves the grids editable but the take-over disabled.
        /// </summary>
        private void FrmMapping_Shown(object sender, EventArgs e)
        {
            if (_startError != null)
            {
                MessageBox.Show(this, _startError, XmlErrorMessageTranslator.GetMessageCaption("027"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                DialogResult = DialogResult.Cancel;
                Close();
                return;
            }
            if (_lodasError != null)
            {
                MessageBox.Show(this, _lodasError, "LuG2LODAS - Hinweis", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        private void ButtonSpeichern_Click(object sender, EventArgs e)
        {
            if (SaveMappingShowingErrors())
            {
                MessageBox.Show(this, "Die Zuordnung wurde gespeichert.", "LuG2LODAS - Hinweis", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
        }

        /// <summary>
        /// Saves first, so that the checks across two tables see the numbers of the grids, then
        /// validates: errors stop, warnings ask. Only then StartTakeOver. (After a failed LODAS
        /// check the button is disabled.)
        /// </summary>
        private void ButtonUebernahme_Click(object sender, EventArgs e)
        {
            if (!SaveMappingShowingErrors())
            {
                return;
            }

            string errorMessage;
            string warningMessage;
            new MappingValidation(_luGToLodasDbRepository).ValidateMappingImport(out errorMessage, out warningMessage,
                _grids[0], _grids[1], _grids[2], _grids[3], _grids[4]);

            if (!string.IsNullOrEmpty(errorMessage))
            {
                MessageBox.Show(this, "Die Zuordnung ist nicht vollständig oder nicht zulässig:\r\n" + errorMessage,
                    "LuG2LODAS - Fehler", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            if (!string.IsNullOrEmpty(warningMessage))
            {
                if (MessageBox.Show(this, warningMessage + "\r\nMöchten Sie die Übernahme trotzdem starten?",
                        "LuG2LODAS - Hinweis", MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
                {
                    return;
                }
            }

            StartTakeOver();
        }

        /// <summary>
        /// An emptied LODAS cell becomes DBNull (Mono's grid would otherwise fail to parse "").
        /// </summary>
        private static void Grid_CellParsing(object sender, DataGridViewCellParsingEventArgs e)
        {
            if (e.Value is string text && text.Trim().Length == 0)
            {
                e.Value = DBNull.Value;
                e.ParsingApplied = true;
            }
        }

        /// <summary>
        /// A value that is not a number (e.g. pasted text or a number too large) is refused in
        /// the cell instead of raising the grid's error dialog.
        /// </summary>
        private void Grid_DataError(object sender, DataGridViewDataErrorEventArgs e)
        {
            e.ThrowException = false;
            var grid = (DataGridView)sender;
            // Mono's grid does not use CellParsing for "": an emptied cell is written as DBNull
            // here, without a message, and the edit ends (the focus may leave the grid).
            if (e.RowIndex >= 0 && e.ColumnIndex >= 0
                && Convert.ToString(grid[e.ColumnIndex, e.RowIndex].EditedFormattedValue).Trim().Length == 0
                && grid.Rows[e.RowIndex].DataBoundItem is DataRowView rowView)
            {
                rowView.Row[grid.Columns[e.ColumnIndex].DataPropertyName] = DBNull.Value;
                e.Cancel = false;
                return;
            }
            e.Cancel = true;
            MessageBox.Show(this, XmlErrorMessageTranslator.GetMessageValue("004"), XmlErrorMessageTranslator.GetMessageCaption("004"),
                MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        #endregion

        #region private methods

        /// <summary>
        /// The take-over of the validated mapping, in the order the older DataLug shows: the staged
        /// LuG tables converted into LODAS tables (MappingController), one LODAS import file per
        /// month written and imported into LODAS (LodasImporter), the warnings collected when the
        /// wage account is taken over and stored as the client's take-over protocol, the client
        /// complete (status 4) and its saved mapping removed; then the protocol is shown and the
        /// dialog closes (the main form removes the client's LuG database).
        /// </summary>
        private void StartTakeOver()
        {
            Cursor = Cursors.WaitCursor;
            try
            {
                var mappingController = new MappingController(_metaData);
                List<DataTable> lodasDataTableList = null;
                var result = mappingController.GetLuGDataTableList(out var luGDataTableList);
                if (result.OpSucceeded)
                {
                    result = mappingController.ConvertLuGDataTablesToLodasDataTables(luGDataTableList, out lodasDataTableList);
                }
                if (!result.OpSucceeded)
                {
                    throw new Exception("Die Lohn und Gehalt Daten konnten nicht umgesetzt werden.\r\n" + result.ErrorMessage);
                }

                _metaData.OutputDir = Path.Combine(Common.AppDataDirectory, "LODASImport", $"{_metaData.BeraterLODAS:0000000}_{_metaData.MandantLODAS:00000}");
                if (Directory.Exists(_metaData.OutputDir))
                {
                    Directory.Delete(_metaData.OutputDir, true);
                }
                result = new LodasImportFileWriter().WriteLodasImportFiles(lodasDataTableList, _metaData);
                if (!result.OpSucceeded)
                {
                    throw new Exception("Die LODAS Importdateien konnten nicht geschrieben werden.\r\n" + result.ErrorMessage);
                }
                using (var lodasImporter = new LodasImporter(1))
                {
                    foreach (var importFile in Directory.GetFiles(_metaData.OutputDir, _metaData.OutputFile + "_*.txt").OrderBy(f => f))
                    {
                        lodasImporter.ImportFile(importFile);
                    }
                }

                var warnings = new Warnings(_metaData);
                var warningDataTableList = _metaData.ApplyLA ? warnings.GetWarningTableList() : null;
                var mandantenname = Convert.ToString(ExecuteOnWorkDb("SELECT Mandantenname FROM TORDEREL.LuG_tbl_Anwendung_Berater_Mandantenuebernahme WHERE Beraternummer = @Berater AND Mandantennummer = @Mandant"));
                result = warningDataTableList != null
                    ? warnings.WriteWarningFiles(warningDataTableList, mandantenname)
                    : warnings.WriteEmptyWarningFiles(mandantenname);
                if (!result.OpSucceeded)
                {
                    throw new Exception("Das Prüfprotokoll konnte nicht erstellt werden.\r\n" + result.ErrorMessage);
                }
                ExecuteOnWorkDb("DELETE FROM TORDEREL.LuG_tbl_Warnhinweise WHERE Beraternummer = @Berater AND Mandantennummer = @Mandant; " +
                           "INSERT INTO TORDEREL.LuG_tbl_Warnhinweise (Warnhinweise, Beraternummer, Mandantennummer) VALUES (@Warnhinweise, @Berater, @Mandant)",
                           result.SuccessMsg);

                _luGToLodasDbRepository.UpdateStatusComplete(_metaData);
                _templateDataRepository.DeleteFromSpeicherungTemplateTables(_metaData);
                LoggingService.Log(LogLevelEnum.Info, $"Übernahme nach LODAS abgeschlossen: {_metaData.BeraterLODAS}/{_metaData.MandantLODAS}");
            }
            catch (Exception ex)
            {
                LoggingService.Log(LogLevelEnum.Error, "FrmMapping.StartTakeOver failed : " + ex.Message);
                Cursor = Cursors.Default;
                MessageBox.Show(this, ex.Message, "LuG2LODAS - Fehler", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            Cursor = Cursors.Default;

            using (var frmProtokoll = new FrmDatenuebernahmeprotokoll(_metaData.BeraterLODAS, _metaData.MandantLODAS))
            {
                frmProtokoll.ShowDialog(this);
            }
            DialogResult = DialogResult.OK;
            Close();
        }

        /// <summary>A statement on the work database with the client's numbers (and the protocol text) as parameters.</summary>
        private object ExecuteOnWorkDb(string sql, string warnhinweise = null)
        {
            using (var command = new SqlCommand(sql, Common.AppWorkDb.Connection.Connection))
            {
                command.Parameters.AddWithValue("@Berater", _metaData.BeraterLODAS);
                command.Parameters.AddWithValue("@Mandant", _metaData.MandantLODAS);
                if (warnhinweise != null)
                {
                    command.Parameters.AddWithValue("@Warnhinweise", warnhinweise);
                }
                return command.ExecuteScalar();
            }
        }

        /// <summary>
        /// The LuG side: advisor and client of the client's LuG database (stored with the
        /// take-over row), the wage-tax registration period, then the staging tables filled anew
        /// from the LuG database. False (with _startError set) when the database cannot be read.
        /// </summary>
        private bool LoadLuGData()
        {
            var dbFolder = $"{_metaData.BeraterLODAS:0000000}_{_metaData.MandantLODAS:00000}";
            var lugPath = Path.Combine(Common.AppDtvConfig.CurrentActiveDataDir, dbFolder, Constants.DBPath.LuGMDF);
            // The SQL Server stand-in would create a missing file, so it is looked for first.
            if (!File.Exists(lugPath))
            {
                _startError = $"Die Lohn und Gehalt Datenbank des Mandanten wurde nicht gefunden:\r\n{lugPath}";
                return false;
            }

            using (var luGDbProvider = new LuGDbProvider(dbFolder))
            {
                int beraterLuG;
                int mandantLuG;
                var result = luGDbProvider.GetLuGBeraterMandant(out beraterLuG, out mandantLuG);
                if (!result.OpSucceeded || beraterLuG < 0 || mandantLuG < 0)
                {
                    _startError = "Die Lohn und Gehalt Datenbank des Mandanten enthält keinen Berater und Mandanten. " + result.ErrorMessage;
                    return false;
                }
                _metaData.BeraterLuG = beraterLuG;
                _metaData.MandantLuG = mandantLuG;
                _luGToLodasDbRepository.UpdateAnwendungBeraterMandantUebernahme(_metaData);

                _metaData = luGDbProvider.UpdateMetaDataWithLsDate(_metaData);
            }

            // The staging tables hold the client of this dialog only; a client reopened "in
            // Arbeit" gets its rows anew.
            var truncateResult = _luGToLodasDbRepository.TruncateTempTables();
            if (!truncateResult.OpSucceeded)
            {
                _startError = "Die Übernahmetabellen konnten nicht geleert werden. " + truncateResult.ErrorMessage;
                return false;
            }
            new LuGTVFDataManager(_metaData, lugPath).InsertLuGDataToL2LDb();
            return true;
        }

        /// <summary>
        /// The client must exist in LODAS and its first accounting date there must fit the end of
        /// the take-over period; otherwise _lodasError holds the message and the take-over is
        /// disabled.
        /// </summary>
        private void CheckLodas()
        {
            var mandantLodas = _metaData.MandantLODASSpec > 0 ? _metaData.MandantLODASSpec : _metaData.MandantLODAS;
            try
            {
                using (var lodasDataProvider = new LodasDataProvider())
                {
                    DateTime anlageDatum;
                    if (!lodasDataProvider.CheckIfOBExistsInLodas(_metaData))
                    {
                        _lodasError = $"Der Mandant {mandantLodas} des Beraters {_metaData.BeraterLODAS} ist in LODAS nicht angelegt. " +
                                      "Bitte legen Sie den Mandanten zuerst in LODAS an. Die Übernahme kann nicht gestartet werden.";
                    }
                    else if (!lodasDataProvider.CheckIfAnlageDatumIsValid(_metaData, out anlageDatum))
                    {
                        _lodasError = anlageDatum == default(DateTime)
                            ? $"Das Anlagedatum des Mandanten {mandantLodas} in LODAS konnte nicht ermittelt werden. Die Übernahme kann nicht gestartet werden."
                            : $"Der Mandant {mandantLodas} wird in LODAS ab dem {anlageDatum:dd.MM.yyyy} abgerechnet; die Übernahme endet mit dem " +
                              $"{_metaData.DateTo:dd.MM.yyyy}. Die Monate dazwischen fehlen. Bitte prüfen Sie den Abrechnungsmonat " +
                              "(Abrechnung ab) oder das Anlagedatum in LODAS. Die Übernahme kann nicht gestartet werden.";
                    }
                }
            }
            catch (Exception ex)
            {
                LoggingService.Log(LogLevelEnum.Error, "FrmMapping.CheckLodas() failed : " + ex.Message);
                _lodasError = "Die Mandantendaten in LODAS konnten nicht gelesen werden. Die Übernahme kann nicht gestartet werden.\r\n" + ex.Message;
            }

            if (_lodasError != null)
            {
                lblLodasPruefung.Text = _lodasError;
                btnUebernahme.Enabled = false;
            }
        }

        /// <summary>
        /// Fills the five map tables of the client and shows each in its grid. A client opened
        /// anew (state Open) starts without the mapping saved in an earlier run; a client "in
        /// Arbeit" gets its saved mapping back; without one, the advisor's defaults are entered.
        /// </summary>
        private void LoadGrids()
        {
            SqlCommand selectKK = null, selectLA = null, selectNBA = null, selectBAV = null, selectSonstigeLA = null;
            SqlCommand updateKK = null, updateLA = null, updateNBA = null, updateBAV = null, updateSonstigeLA = null;

            var result = _templateDataRepository.GetLuGTemplateTables(_metaData.MandantLuG, _metaData.BeraterLuG,
                ref selectKK, ref selectLA, ref selectNBA, ref selectBAV, ref selectSonstigeLA,
                ref updateKK, ref updateLA, ref updateNBA, ref updateBAV, ref updateSonstigeLA);
            if (!result.OpSucceeded)
            {
                LoggingService.Log(LogLevelEnum.Error, "FrmMapping: GetLuGTemplateTables failed : " + result.ErrorMessage);
                throw new Exception("Die Zuordnungstabellen konnten nicht erstellt werden. " + result.ErrorMessage);
            }

            if (_metaData.MetaDataState == MetaDataStates.Open)
            {
                _templateDataRepository.DeleteFromSpeicherungTemplateTables(_metaData);
            }

            var selects = new[] { selectKK, selectLA, selectNBA, selectBAV, selectSonstigeLA };
            var updates = new[] { updateKK, updateLA, updateNBA, updateBAV, updateSonstigeLA };
            for (var i = 0; i < MappingTables.Length; i++)
            {
                // Without a select command the table has no rows for this client (other wage
                // types only exist with working-time accounts, company cars or maternity leave).
                if (selects[i] == null)
                {
                    continue;
                }
                _adapters[i] = new SqlDataAdapter(selects[i]) { UpdateCommand = updates[i] };
                var tag = _templateDataRepository.CheckIfTemplateExists(TagSavedMappingExists(MappingTables[i]))
                    ? TagLoadSavedMapping(MappingTables[i])
                    : TagLoadDefaults(MappingTables[i]);
                _grids[i].DataSource = _templateDataRepository.LoadTemplateDataTable(_adapters[i], tag, _metaData);
            }
        }

        /// <summary>
        /// SaveMapping under the wait cursor; a failure is shown. False when it failed.
        /// </summary>
        private bool SaveMappingShowingErrors()
        {
            Cursor = Cursors.WaitCursor;
            var errorMessage = SaveMapping();
            Cursor = Cursors.Default;
            if (errorMessage == string.Empty)
            {
                return true;
            }
            MessageBox.Show(this, "Die Zuordnung konnte nicht gespeichert werden.\r\n" + errorMessage, "LuG2LODAS - Fehler", MessageBoxButtons.OK, MessageBoxIcon.Error);
            return false;
        }

        /// <summary>
        /// Writes every grid back to its map table and stores it as the client's mapping. Returns
        /// the collected error texts, empty when all went well.
        /// </summary>
        private string SaveMapping()
        {
            var errorMessage = string.Empty;
            for (var i = 0; i < MappingTables.Length; i++)
            {
                var table = _grids[i].DataSource as DataTable;
                if (table == null || _adapters[i] == null)
                {
                    continue;
                }
                try
                {
                    // The cell being edited and the row's pending edit go into the DataTable
                    // first; an untouched empty cell is left as it is.
                    var grid = _grids[i];
                    if (grid.IsCurrentCellInEditMode && Convert.ToString(grid.CurrentCell.EditedFormattedValue).Trim().Length == 0
                        && grid.CurrentCell.Value == DBNull.Value)
                    {
                        grid.CancelEdit();
                    }
                    else
                    {
                        grid.EndEdit();
                    }
                    BindingContext[table].EndCurrentEdit();

                    var result = _templateDataRepository.SaveTemplate(table, _adapters[i], TagSaveMapping(MappingTables[i]), _metaData);
                    if (!result.OpSucceeded)
                    {
                        LoggingService.Log(LogLevelEnum.Error, "FrmMapping.SaveMapping() " + MappingTables[i] + " failed : " + result.ErrorMessage);
                        errorMessage += $"[{tabGrids.TabPages[i].Text}] {result.ErrorMessage}\r\n";
                    }
                }
                catch (Exception ex)
                {
                    LoggingService.Log(LogLevelEnum.Error, "FrmMapping.SaveMapping() " + MappingTables[i] + " failed : " + ex);
                    errorMessage += $"[{tabGrids.TabPages[i].Text}] {ex.Message}\r\n";
                }
            }
            return errorMessage;
        }

        /// <summary>
        /// One tab with a grid; only the LODAS columns can be edited (digits only: UCDataGridView
        /// lets only digits through for tables named "GridTable", as LoadTemplateDataTable names
        /// them), the ID column "Nr." is hidden.
        /// </summary>
        private void AddGridPage(int index, string title, params string[] lodasColumns)
        {
            var grid = new UCDataGridView
            {
                Dock = DockStyle.Fill,
                RowHeadersVisible = false
            };
            grid.CellParsing += Grid_CellParsing;
            grid.DataError += Grid_DataError;
            grid.DataBindingComplete += (sender, e) =>
            {
                foreach (DataGridViewColumn column in grid.Columns)
                {
                    column.ReadOnly = Array.IndexOf(lodasColumns, column.DataPropertyName) < 0;
                    column.SortMode = DataGridViewColumnSortMode.NotSortable;
                    // Fixed widths: Mono applies automatic sizes only after the first click.
                    column.Width = column.ValueType == typeof(string) && column.DataPropertyName != "KK. f. Vers.bezug" ? 260 : 130;
                    if (column.DataPropertyName == "Nr.")
                    {
                        column.Visible = false;
                    }
                    if (!column.ReadOnly)
                    {
                        column.DefaultCellStyle.BackColor = Color.LightYellow;
                    }
                }
            };
            _grids[index] = grid;

            var page = new TabPage(title);
            page.Controls.Add(grid);
            tabGrids.TabPages.Add(page);
        }

        #endregion
    }
}
