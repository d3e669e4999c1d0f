/*
 * Runs a two-mode workflow over a grid of advisor and client numbers. In entry mode the user lists
 * clients and asks the data centre which backups exist; in processing mode one client's backup is
 * fetched, imported and passed to the mapping dialog. FetchStartSicherungsInfo validates the grid,
 * rewrites the takeover table, queries the data centre and stores the newest backup per client.
 * ButtonErstbestueckung_Click starts a fetch driver whose events reach UpdateGui. On success
 * UpdateGui captures the UI SynchronizationContext and runs Verarbeitung on a worker task, which
 * posts every UI change back through that context and finally opens the mapping dialog.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using De.Torderel.CPWS.Framework.Utils.DB;
using Torderel.Custom.Pws.LuG2LODAS.Business;
using Torderel.Custom.Pws.LuG2LODAS.Business.Enums;
using Torderel.Custom.Pws.LuG2LODAS.Business.Rz;
using Torderel.Custom.Pws.LuG2LODAS.Business.Xml;
using Torderel.Custom.Pws.LuG2LODAS.Data.IV;
using Torderel.Custom.Pws.LuG2LODAS.Data.LugToLodas;
using Torderel.Custom.Pws.LuG2LODAS.Presentation.UserControls;
using Torderel.Custom.Pws.LuG2LODAS.Properties;
using Torderel.Framework.ApplicationModel;
using Torderel.Framework.Data;
using Torderel.Framework.WorkItemModel;
using LugSicherungLib;
using LugSicherungLib.LowLevelDialog;
using LugSicherungLib.ShuttleFile;
using LugSicherungLib.SIIN;
using LugSicherungLib.SIIN.Interfaces;
using De.Torderel.CPWS.Framework.Utils.Logging;
using De.Torderel.CPWS.Framework.Utils.Helpers;
using De.Torderel.CPWS.Framework.Utils.Threads;
using Torderel.DBMpro.Interface;

namespace Torderel.Custom.Pws.LuG2LODAS.Presentation.Forms
{
    /// <summary>
    /// Formular, um Berater und Mandantennummern eingeben zu können.
    /// </summary>
    public class FrmConsultClientSelect : Form
    {
        /// <summary>
        /// DB-Zugriff
        /// </summary>
        private readonly LuGToLodasDbRepository _luGToLodasDbRepository;

        /// <summary>
        /// Turns a named query template plus a MetaData object (or null) into SQL text. Every call
        /// site checks both OpSucceeded and the out query before running the text through the
        /// repository, and treats either failing as an exception.
        /// </summary>
        private readonly XmlQueryProvider _xmlQueryProvider;

        /// <summary>
        /// UI-thread context, assigned in UpdateGui just before Verarbeitung is started on a worker
        /// task. Verarbeitung, UpdateInstitutionsDb and PostErrorResult send all control updates
        /// through its Post, so it stays null until the first successful fetch and must be set
        /// before any of them run.
        /// </summary>
        private SynchronizationContext _context;


        /// <summary>
        /// Fetch driver created anew on each start click for a client in the initial state. Its
        /// ReceiveRzDataInfo event feeds LugSicherungHolen_RzDataInfoEvent, and each new click
        /// replaces the previous instance.
        /// </summary>
        private LugSicherungHolenDriver _lugSicherungHolenDriver;

        /// <summary>
        /// Schritt-Name des Shuttlefiles
        /// </summary>
        internal const string STEP_NAME = "Torderel.Pws.LugW32.Dbm.Import.Shuttle";

        /// <summary>
        /// Topic-Name des Shuttlefiles
        /// </summary>
        internal const string TOPIC = "Torderel.Pws.LugW32.Dbm";

        private IContainer components;
        private Label lblConsultClientSelect;
        private Button btnLineAdd;
        private Button btnLineDelete;
        private Button btnContinue;
        private Button btnCancel;
        private Button btnNewDataTransformation;
        private Button btnHelp;
        private Button btnStartMapping;
        private DataGridViewTextBoxColumn ctrlGridColumnState;
        private DataGridViewTextBoxColumn ctrlGridColumnDateTo;
        private DataGridViewTextBoxColumn ctrlGridColumnDateFrom;
        private DataGridViewCheckBoxColumn ctrlGridColumnApplyLA;
        private DataGridViewTextBoxColumn ctrlGridColumnClientName;
        private DataGridViewTextBoxColumn ctrlGridColumnClient;
        private DataGridViewTextBoxColumn ctrlGridColumnConsult;
        /// <summary>
        /// Grid user control that supplies the advisor/client MetaData for every action on this
        /// form. Long-running handlers disable it, directly or through ButtonEnabled, and re-enable
        /// it when they finish.
        /// </summary>
        private UCClientConsultGridControl clientConsultGridControl;
        private SyncBridgeControl syncBridgeControl;
        private ToolStripStatusLabel lblCurrentStatus;
        /// <summary>
        /// The status strip, progress bar and status label are written through UpdateStatusBar,
        /// UpdateProgressBar and ResetProgressBar. pbStatusBar.Visible is also toggled directly, by
        /// the fetch path and by UpdateGui.
        /// </summary>
        public StatusStrip statusStrip1;
        public ToolStripProgressBar pbStatusBar;
        public ToolStripStatusLabel lblStatus;
        /// <summary>
        /// Second delete button, visible only in processing mode. It asks for confirmation unless
        /// the row's status says the client does not exist, then delegates to
        /// ButtonZeileLoeschen_Click.
        /// </summary>
        private Button btnLineDelete_Uebernahme;
        private MenuStrip menuStrip1;
        private ToolStripMenuItem toolStripMenuItem1;
        private ToolStripMenuItem protokolldateienToolStripMenuItem;
        private ToolStripMenuItem hilfeToolStripMenuItem;
        private ToolStripMenuItem hilfethemenToolStripMenuItem;
        private ToolStripMenuItem infoToolStripMenuItem;
        private ToolStripMenuItem direkthilfeToolStripMenuItem;
        private ToolStripMenuItem impressumToolStripMenuItem;

        /// <summary>
        /// Konstruktor des FrmConsultClientSelect
        /// </summary>
        public FrmConsultClientSelect()
        {
            // The designer setup runs first so the grid, buttons and status strip exist before
            // anything touches them. The repository and query provider are created afterwards and
            // live as long as the form.
            InitializeComponent();
            _xmlQueryProvider = new XmlQueryProvider();
            _luGToLodasDbRepository = new LuGToLodasDbRepository();
            // Load only sets the entry-mode title. Existing takeover rows are loaded later, in the
            // Shown handler, once the form is on screen.
            Load += FrmConsultClientSelect_Load;
        }

        #region private methods

        /// <summary>
        /// Öffnet den MappingDialog anhand des mitgegebenen Status.
        /// </summary>
        /// <param name="metaDataStates">Status des Berater Mandant Datensatzes</param>
        private void OpenMappingDialog(MetaDataStates metaDataStates)
        {
            // The whole sequence, including the status-based cleanup after the dialog, sits in one
            // try. Any failure is logged and shown as a generic error box instead of escaping the
            // click or posted callback that called this method.
            try
            {
                //Rückgeber der aktuellen Sicherungsdaten im Grid
                MetaData metadata;
                // Reads the metadata of the grid's current row. A null result means there is no
                // usable row, and the method then does nothing at all.
                clientConsultGridControl.GetConsultClientMetaData(out metadata);
                if (metadata != null)
                {
                    // A failed version lookup is only logged. The dialog still opens, with
                    // whatever LuGVersion the metadata already carried.
                    try
                    {
                        var luGVersion = _luGToLodasDbRepository.GetLuGVersionMapping(metadata);
                        metadata.LuGVersion = luGVersion;
                    }
                    catch (Exception ex)
                    {
                        LoggingService.Log(LogLevelEnum.Error, ex.Message);
                    }
                    // Hides this form while the modal mapping dialog runs. It becomes visible
                    // again after the cleanup below, once the grid has been reloaded.
                    Visible = false;
                    // The state comes from the caller. Finished passes Open after a fresh import,
                    // while ButtonErstbestueckung_Click passes InWork for a client whose stored
                    // state says it is already in work.
                    metadata.MetaDataState = metaDataStates;
                    var frmMapping = new FrmMapping(metadata);
                    ResetProgressBar();
                    // ShowDialog blocks until the mapping dialog closes. The result only decides
                    // whether Close is called; the cleanup below runs whatever the user chose.
                    if (DialogResult.OK == frmMapping.ShowDialog())
                    {
                        frmMapping.Close();
                    }
                    var scriptResult = new Result {OpSucceeded = false};
                    // Re-reads this client's row from the takeover table after the dialog has
                    // closed. The first column of the result row then selects which cleanup runs.
                    scriptResult = _xmlQueryProvider.GetSqlQueryFromXmlDoc(XmlFileEnum.Current, "select_Anwendung_Berater_Mandantenuebernahme_Status_DBKey_DBPfad", metadata, out var sqlQuery);
                    // A failed template lookup and a null query both throw, ending in the catch
                    // block, which shows the form again.
                    if (!scriptResult.OpSucceeded)
                    {
                        throw new Exception(scriptResult.ErrorMessage);
                    }
                    if (sqlQuery == null)
                    {
                        throw new Exception(scriptResult.ErrorMessage);
                    }

                    var metaArray = _luGToLodasDbRepository.GetResultRow(sqlQuery.ToString());
                    // First column equal to 3: the client database is detached and deleted with
                    // the flag false. Nothing else is removed, and a failure is shown to the user
                    // but does not stop the method.
                    if (Convert.ToInt32(metaArray[0]) == 3)
                    {
                        scriptResult = Common.DatabaseService.DetachDeleteDatabase(metadata.BeraterLODAS, metadata.MandantLODAS, false);
                        if (!scriptResult.OpSucceeded)
                        {
                            MessageBox.Show(XmlErrorMessageTranslator.GetMessageValue(scriptResult.ErrorMessage), XmlErrorMessageTranslator.GetMessageCaption(scriptResult.ErrorMessage), MessageBoxButtons.OK, MessageBoxIcon.Error);
                        }
                    }
                    // First column equal to 4: detach and delete with the flag true. Only if that
                    // succeeds are the client directories removed, including a second one for
                    // MandantLODASSpec when that number is above zero. The temp tables are cleared
                    // in either case.
                    if (Convert.ToInt32(metaArray[0]) == 4)
                    {
                        scriptResult = Common.DatabaseService.DetachDeleteDatabase(metadata.BeraterLODAS, metadata.MandantLODAS, true);
                        if (!scriptResult.OpSucceeded)
                        {
                            MessageBox.Show(XmlErrorMessageTranslator.GetMessageValue(scriptResult.ErrorMessage),
                                XmlErrorMessageTranslator.GetMessageCaption(scriptResult.ErrorMessage), MessageBoxButtons.OK, MessageBoxIcon.Error);
                        }
                        else
                        {
                            scriptResult = Common.DatabaseService.DeleteConsultClientDirectory(metadata.BeraterLODAS, metadata.MandantLODAS);
                            if (metadata.MandantLODASSpec > 0) Common.DatabaseService.DeleteConsultClientDirectory(metadata.BeraterLODAS, metadata.MandantLODASSpec);
                            if (!scriptResult.OpSucceeded)
                            {
                                MessageBox.Show(XmlErrorMessageTranslator.GetMessageValue(scriptResult.ErrorMessage),
                                    XmlErrorMessageTranslator.GetMessageCaption(scriptResult.ErrorMessage), MessageBoxButtons.OK, MessageBoxIcon.Error);
                            }
                        }

                        // Clears temp-table rows using the BeraterLuG/MandantLuG pair. A failure
                        // here throws to the catch block, skipping the grid reload.
                        scriptResult = _luGToLodasDbRepository.DeleteFromTempTables(metadata.BeraterLuG, metadata.MandantLuG);
                        if (!scriptResult.OpSucceeded)
                        { throw new Exception(scriptResult.ErrorMessage); }

                    }
                    // Reloads the grid so the row shows the status left after the dialog and
                    // cleanup, before the form is shown again.
                    clientConsultGridControl.UpdateDataGridView();
                    Visible = true;
                }
            }
            catch (Exception ex)
            {
                Visible = true;
                LoggingService.Log(LogLevelEnum.Error, "FrmConsultClientSelect.ButtonRzStautsAbrufen_Click(...) failed : " + ex.Message);
                MessageBox.Show(XmlErrorMessageTranslator.GetMessageValue("027"), XmlErrorMessageTranslator.GetMessageCaption("027") + ex.Message, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Prüft ob angegebene Berater Mandant Kombination im Rechenzentrum als Lohn Datenbank
        /// zur Erstbestückung freigegeben ist
        /// </summary>
        private void FetchStartSicherungsInfo()
        {
            // Filled by TryUpdateBeraterList with one advisor number per grid row. Only its first
            // entry is used for the data-centre call.
            var rzBeraterList = new List<string>();

            // Each step below follows the same pattern: a failing Try method returns false and
            // ShowFailedState resets the UI and shows one common error box. The detailed cause is
            // in the log or in the step's own message box.
            SetWaitCursor();
            ButtonEnabled(false);
            ResetProgressBar();
            pbStatusBar.Visible = true;
            UpdateStatusBar("Validierung...");
            if (!TryValidation())
            {
                ShowFailedState();
                return;
            }
            UpdateStatusBar("Abfrage Metadaten...");
            // Also fails when the first metadata entry is null, so an empty or partial grid read
            // stops before the takeover table is touched.
            if (!TryGetMetaDataCollection(out var metaDataCollection, out var dateToCollection) || metaDataCollection.FirstOrDefault() == null)
            {
                ShowFailedState();
                return;
            }

            UpdateStatusBar("Vorbereitung RZ Abruf...");
            // Rewrites the local takeover table from the grid. Past this point the table holds
            // exactly the entered rows.
            if (!TryUpdateBeraterList(rzBeraterList, metaDataCollection, dateToCollection))
            {
                ShowFailedState();
                return;
            }
            UpdateStatusStrip(60, "Vorbereitung RZ Abruf...");
            // The data-centre call takes a single advisor number. Only the first row's advisor is
            // parsed, so a non-numeric or zero value stops here. Rows with other advisors are in
            // the table but are not queried by this call.
            if (!(int.TryParse(rzBeraterList.FirstOrDefault(), out var beraterIntValue) &&
                 beraterIntValue > 0))
            {
                ShowFailedState();
                return;
            }
            UpdateStatusStrip(80, "Abruf der Mandanteninformationen aus dem Rechenzentrum...");
            // Runs synchronously on the UI thread while the driver fetches and deserialises the
            // backup information; the form stays unresponsive until it returns.
            if (!TrySicherungsInfoCall(beraterIntValue, out var ergebnis))
            {
                ShowFailedState();
                return;
            }
            UpdateProgressBar(100);
            clientConsultGridControl.SetFocusLine(0);
            // Stores the newest backup per client and switches the form into processing mode.
            // CreateHintMessage then summarises the per-client findings from the updated tables in
            // one warning box.
            SaveRzClients(ergebnis);
            CreateHintMessage();
        }

        /// <summary>
        /// eXtended Remote: SiIn CommandCodeString "I10.F.I13.PAK00465.I30.LOCN."
        /// </summary>
        /// <param name="bnr">Beraternummer</param>
        /// <returns>Dialogparameter für den Abruf der Sicherungsdetails</returns>
        private DialogParams GetSicherungsInfoDialogParams(int bnr)
        {
            //Dialogparameter zu unser CCA
            var lugDialogParam = new ClientAppDescriptor
            {
                AppName = "LuG2LODAS",
                AppVersion = Common.AppVersion,
                ComponentId = "P0000130"
            };

            //Dialogparameter zum Zielprogramm auf dem RZ
            var programmoduleDialog = new HostProgramDescriptor
            {
                GateName = "LONE",
                GateVersion = "0100A",
                BaseNumber = 0,
                CustomNumber = 0,
                HostProgram = "SIIN"
            };

            //Sollen Aufträge/Dateien übergeben werden oder soll die Ausführung sofort erfolgen? Hier: Aufträge/Dateien erzeugen
            var orderparam = new OrderDescriptor
            {
                BeraterNr = bnr,
                CommandCodeString = "I10.F.I13.PAK00465.I30.LOCN.",
                TechnicalDescription = new byte[0]
            };

            // Bundles the three descriptors into the request handed to
            // LugSicherungInfoDialogDriver. Only BeraterNr varies between calls; every other value
            // is fixed.
            var param = new DialogParams
            {
                ClientAppDescriptor = lugDialogParam,
                HostProgramDescriptor = programmoduleDialog,
                OrderDescriptor = orderparam
            };

            return param;
        }

        /// <summary>
        /// Returns false with ergebnis left null on any exception from building the request,
        /// fetching or deserialising. The cause goes only to the log; the caller shows the generic
        /// failure box.
        /// </summary>
        private bool TrySicherungsInfoCall(int berater, out ILugSicherungInfoResult ergebnis)
        {
            ergebnis = null;
            try
            {
                var param = GetSicherungsInfoDialogParams(berater);
                // The driver gets the application's root work item and the request parameters. It
                // returns the import files that the XML deserializer turns into the result object.
                var driver = new LugSicherungInfoDialogDriver(Program.Instance.RootWorkItem, param);
                var lugSicherungInfoImportFiles = driver.FetchSicherungsInformation();

                ergebnis = LugSicherungInfoResultXmlDeserializer.Deserialize(lugSicherungInfoImportFiles);
                return true;
            }
            catch (Exception ex)
            {
                LoggingService.Log(LogLevelEnum.Error, string.Format("TrySicherungsInfoCall failed : {0}", ex.Message));
                return false;
            }
        }

        /// <summary>
        /// Replaces the whole takeover table with one row per grid entry and collects each row's
        /// advisor number into rzBerater. The two arrays are indexed in parallel, so
        /// dateToCollection needs at least as many entries as metaDataCollection.
        /// </summary>
        private bool TryUpdateBeraterList(List<string> rzBerater, MetaData[] metaDataCollection, string[] dateToCollection)
        {
            try
            {
                // The table is emptied first. A failure partway through the loop therefore leaves
                // it holding only the rows inserted before that point.
                _luGToLodasDbRepository.DeleteAllFromDbTableMandantenuebernahme();
            }
            catch (Exception ex)
            {
                LoggingService.Log(LogLevelEnum.Error, string.Format("TryUpdateBeraterList failed : {0}", ex.Message));
                return false;
            }

            // Cleared so that repeated status calls do not accumulate advisor numbers from earlier
            // runs.
            rzBerater.Clear();
            for (var i = 0; i < metaDataCollection.Length; i++)
            {
                rzBerater.Add(metaDataCollection[i].BeraterLODAS.ToString());
                // Sets the pay-account takeover flag from the first two characters of the 'to'
                // date, entered as MM/YYYY. A value starting with 06 gives true; one starting with
                // 01 gives false.
                var isLohnkontenUebernahme = dateToCollection[i].Substring(0, 2) != "01";
                // The object returned by CopyMetaDataObject, built with that flag, is what feeds
                // the insert template.
                MetaData mdCopy = metaDataCollection[i].CopyMetaDataObject(isLohnkontenUebernahme);
                
                var result = _xmlQueryProvider.GetSqlQueryFromXmlDoc(XmlFileEnum.Current, "insert_Anwendung_Berater_Mandantenuebernahme", mdCopy, out var sqlQuery);
                // A template or execution failure stops at that row and returns false. Rows
                // inserted earlier stay in the table.
                if (!result.OpSucceeded || sqlQuery == null)
                {
                    LoggingService.Log(LogLevelEnum.Error, string.Format("TryUpdateBeraterList failed : {0}", result.ErrorMessage));
                    return false;
                }
                result = _luGToLodasDbRepository.ExecuteQuery(sqlQuery.ToString());
                if (!result.OpSucceeded)
                {
                    LoggingService.Log(LogLevelEnum.Error, string.Format("TryUpdateBeraterList failed : {0}", result.ErrorMessage));
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Reads all grid rows as MetaData plus their 'to' dates. Null counts as a read failure and
        /// is only logged; an empty array counts as nothing entered and is shown to the user. Both
        /// return false.
        /// </summary>
        private bool TryGetMetaDataCollection(out MetaData[] metaDataCollection, out string[] dateToCollection)
        {
            clientConsultGridControl.GetConsultClientMetaData(out metaDataCollection, out dateToCollection);
            if (metaDataCollection == null)
            {
                LoggingService.Log(LogLevelEnum.Error, string.Format("TryGetMetaDataCollection failed : MetaDataCollection is null"));
                return false;
            }

            if (metaDataCollection.Length == 0)
            {
                // Es wurden keine Mandanten zur Übernahme eingegeben.
                MessageBox.Show(XmlErrorMessageTranslator.GetMessageValue("020"),
                    XmlErrorMessageTranslator.GetMessageCaption("020"),
                    MessageBoxButtons.OK, MessageBoxIcon.Information);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Checks the grid before any data is touched. With no rows it fails and only logs;
        /// otherwise the grid and buttons are disabled and ValidateDataGridView decides.
        /// </summary>
        private bool TryValidation()
        {
            if (clientConsultGridControl.GetConsultClientGridView().RowCount == 0)
            {
                LoggingService.Log(LogLevelEnum.Error, "TryValidation failed : Keine Mandanten gefunden");
                return false;
            }

            // Input is disabled before validating. On failure the caller's ShowFailedState
            // re-enables everything through Reset.
            clientConsultGridControl.Enabled = false;
            ButtonEnabled(false);
            var validationResult = clientConsultGridControl.ValidateDataGridView();
            if (!validationResult.OpSucceeded)
            {
                // Validation code 030 is shown under key 118 here; every other code is shown
                // unchanged.
                if (validationResult.ErrorMessage == "030")
                {
                    validationResult.ErrorMessage = "118";
                }
                MessageBox.Show(XmlErrorMessageTranslator.GetMessageValue(validationResult.ErrorMessage), 
                    XmlErrorMessageTranslator.GetMessageCaption(validationResult.ErrorMessage),
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }

            // A success that carries a SuccessMsg is only a warning. The message is shown and the
            // method still returns true.
            if (!string.IsNullOrEmpty(validationResult.SuccessMsg))
            {
                MessageBox.Show(XmlErrorMessageTranslator.GetMessageValue(validationResult.SuccessMsg), XmlErrorMessageTranslator.GetMessageCaption(validationResult.SuccessMsg),
                    MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }

            return true;
        }


        /// <summary>
        /// Hält die Methode die Sicherungsdaten aus dem RZ und überschreibt die LODAS Datenbank Sicherungsdatum
        /// </summary>
        /// <param name="lugSicherungInfoResult">Sicherungsinformationen aus dem RZ</param>
        /// <returns>Ergebnismeldung</returns>
        public Result SaveRzClients(ILugSicherungInfoResult lugSicherungInfoResult)
        {
            // Starts as failed with an empty message. Only reaching the end of the try sets
            // OpSucceeded to true.
            var operationResult = new Result(false, "");

            try
            {
                // Clears previously stored backup rows before the new ones are inserted, so each
                // status call starts from an empty backup list.
                operationResult = _luGToLodasDbRepository.DeleteExistingOBs();
                List<LugSicherungInfoData> sicherungData = lugSicherungInfoResult.LugSicherungInfoDataCollection;
                // Groups the returned backups by advisor and client number and keeps, per pair,
                // the one with the latest FullSicherungsdatum. For example, two backups for the
                // same pair leave only the newer one, while backups for two different clients give
                // two entries.
                var result = sicherungData.GroupBy(item => new { item.BeraterNr, item.MandantenNr })
                                        .ToDictionary(i => i.Key, i => i
                                        .OrderByDescending(item => item.FullSicherungsdatum)
                                        .FirstOrDefault());
                foreach (var item in result)
                {
                     // Each kept backup is passed to the repository as its ToString text.
                     // UpdateStatusOpen and UpdateStatusOldVersion then run in that order over the
                     // stored rows.
                     _luGToLodasDbRepository.InsertSicherungsdataToDb(item.Value.ToString());
                }
                 _luGToLodasDbRepository.UpdateStatusOpen();
                 _luGToLodasDbRepository.UpdateStatusOldVersion();
                // If the grid reload fails, the method returns early without switching mode. The
                // finally block still resets the UI.
                operationResult = clientConsultGridControl.UpdateDataGridView();
                if (!operationResult.OpSucceeded)
                {
                    return operationResult;
                }
                // Any argument other than 'siin' switches the form into processing mode.
                ControlVisibleStatusDatenuebernahme("siho");
                operationResult.OpSucceeded = true;
            }

            catch (Exception ex)
            {
                operationResult.ErrorMessage = ex.Message;
                LoggingService.Log(LogLevelEnum.Error, operationResult.ErrorMessage);
            }
            finally
            {
                // Runs on every path, the early return included, so the cursor, progress bar and
                // buttons are always restored.
                Reset();
            }

            return operationResult;
        }


        /// <summary>
        /// Aktualisiert die Datenbank mit den neu gewonnenen Instutionsdaten.
        /// </summary>
        /// <param name="metaData">aktuelle MetaDaten</param>
        /// <param name="dBDirectory">Verzeichnis in dem die DB abgelegt wird</param>
        private bool UpdateInstitutionsDb(MetaData metaData, string dBDirectory)
        {
            // Runs on the worker thread inside Verarbeitung. dBDirectory is the unzipped database
            // path that UnzipDatabase returned.
            Result operationResult;
            // The manager is disposed right after the update, before its outcome is checked.
            using (var iv = new InstitutionsDataManager())
            {
                operationResult = iv.UpdateInstitutionen(dBDirectory, metaData);
            }
            // Progress is posted whether or not the update succeeded. On failure PostErrorResult
            // shows the error and re-enables the controls, and false makes Verarbeitung stop.
            _context.Post(Progress, (int)PresentationSettings.ProgressBarManagement.OpSucceededInstitutionDataManager);
            if (!operationResult.OpSucceeded)
            {
                PostErrorResult(operationResult);
                return false;
            }
            return true;
        }


        /// <summary>
        /// Hauptverarbeitung der Erstbestückung
        /// </summary>
        public void Verarbeitung()
        {
            // Runs on a Task started by UpdateGui, so every control change is posted through
            // _context rather than set directly. Each failure branch posts an error and returns
            // without reaching Finished.
            _context.Post(EnableButton, false);
            MetaData metadata;
            // Uses the grid's current row, the same row whose backup the fetch driver was started
            // for.
            clientConsultGridControl.GetConsultClientMetaData(out metadata);
            _context.Post(Progress, (int)PresentationSettings.ProgressBarManagement.EksecutionStart);
            _context.Post(Status, "Entpacken der Datenbank..");
            // The stored version is passed to UnzipDatabase together with the config directory as
            // zip source and the data directory as target.
            var luGVersion = _luGToLodasDbRepository.GetLuGVersion(metadata);
            var zipFileDirectory = Common.AppConfigDirectory;
            var dBDirectory = Common.AppDataDirectory;
            var beraterLODAS = metadata.BeraterLODAS.ToString();
            var mandantLODAS = metadata.MandantLODAS.ToString();
            
            // filePath receives the unpacked location. An empty path counts as failure even when
            // the Result reports success.
            Result operationResult = Common.DatabaseService.UnzipDatabase(dBDirectory, zipFileDirectory, beraterLODAS,
                    mandantLODAS, luGVersion, null, out var filePath);
            _context.Post(Progress, (int)PresentationSettings.ProgressBarManagement.UnzipStart);

            if (!operationResult.OpSucceeded || string.IsNullOrEmpty(filePath))
            {
                PostErrorResult(operationResult);
                return;
            }
            _context.Post(Status, "Einspielen der Rechenzentrumsicherung...");

            // Both numbers are parsed back to int so they can be zero-padded in the folder name.
            // Advisor 1234 and client 5 give 0001234_00005, under which the fetched SIHO.dvsdpws
            // file must lie.
            var beraterLODASint = int.Parse(beraterLODAS);
            var mandantLODASint = int.Parse(mandantLODAS);
            var filename = Path.Combine(Common.DirectoryPaths.SIHOResponseDirectory,
                        $"{beraterLODASint :0000000}_{mandantLODASint:00000}",
                        "SIHO.dvsdpws");

            // A missing shuttle file aborts with error 605 before any database connection is
            // opened.
            if (!File.Exists(filename))
            {
                operationResult = new Result(false, "605");
                PostErrorResult(operationResult);
                return;
            }


            // The client database file lies under the same padded folder name, but below the
            // application data directory rather than the SIHO response directory.
            var mandantDbFile = Path.Combine(Common.AppDataDirectory,
                    $"{int.Parse(beraterLODAS):0000000}_{int.Parse(mandantLODAS):00000}",
                    $"{Constants.DBPath.LuGMDF}");
            DBFunctions dbFunctions;
            string serverInstanceAdmin;

            try
            {
                // Opens an admin connection to that file. serverInstanceAdmin is kept for the
                // status update at the end.
                dbFunctions = new DBFunctions(DBAccess.GetConnectionAdmin(mandantDbFile, out serverInstanceAdmin));
            }
            catch (TorderelSqlConnectionException ex) when (ex.ErrorCode == TorderelSqlConnectionException.TorderelSqlConnectionManagerError.WrongUserCredentials)
            {
                // Wrong credentials are reported as 603 and end the run.
                var wrongCredentials = new Result(false, "603");
                PostErrorResult(wrongCredentials);
                LoggingService.Log(LogLevelEnum.Error, ex.Message);
                return;
            }
            catch (Exception ex)
            {
                // Any other failure to connect, another connection error code included, is logged
                // with its stack trace and reported as 604.
                LoggingService.Log(LogLevelEnum.Error, ex.Message + Environment.NewLine + ex.StackTrace);
                Result conFailResult = new Result(false, "604");
                PostErrorResult(conFailResult);
                return;
            }

            // The DBM service comes from the application's root work item. ShuttleFileDbWriter
            // uses it with the raw SQL connection to apply the file under TOPIC and STEP_NAME.
            var dbmServices = ((ApplicationBase<WorkItem>)Program.Instance)
                .RootWorkItem.Services.Get<IDBMService>();


            try
            {
                var sqlConnection = dbFunctions.Connection.Connection;
                new ShuttleFileDbWriter(dbmServices, sqlConnection).Write(filename,
                    TOPIC, STEP_NAME);
            }
            catch (Exception ex)
            {
                // A write failure logs the file path and reports 604, the same key as a connection
                // failure.
                LoggingService.Log(LogLevelEnum.Error, " ShuttleFileWriter Failed. Path: " + filename);
                LoggingService.Log(LogLevelEnum.Error, ex.Message + Environment.NewLine + ex.StackTrace);
                Result writeFail = new Result(false, "604");
                PostErrorResult(writeFail);
                return;
            }

            _context.Post(Progress, (int)PresentationSettings.ProgressBarManagement.DbShuttleFileWrittenToDb);
            _context.Post(Status, "Aktualisierung der Institutionsdaten...");

            //alles was noch nach dem LuGupdate zu erledigen ist hier rein !!!
            try
            {
                // Re-reads the version mapping after the import so the metadata passed to
                // UpdateInstitutionsDb carries it. A lookup failure is only logged.
                var mandantenuebernahmeVersion =  _luGToLodasDbRepository.GetLuGVersionMapping(metadata);
                metadata.LuGVersion = mandantenuebernahmeVersion;
            }
            catch (Exception ex)
            {
                LoggingService.Log(LogLevelEnum.Error, ex.Message);
            }

            // On failure UpdateInstitutionsDb has already posted the error, so the method simply
            // stops here.
            if (!UpdateInstitutionsDb(metadata, filePath))
            {
                return;
            }
            _context.Post(Progress, (int)PresentationSettings.ProgressBarManagement.InstitutionsDataManagerUpdated);
            // Passes the admin server instance and database file to UpdateStatusWorking once the
            // institution data has been refreshed.
            _luGToLodasDbRepository.UpdateStatusWorking(metadata, serverInstanceAdmin, mandantDbFile);

            _context.Post(Progress, (int)PresentationSettings.ProgressBarManagement.MdtUepTableUpdated);
            _context.Post(EnableButton, true);
            _context.Post(Status, "");
            LoggingService.Log(LogLevelEnum.Info, "Die Daten der RZ-Sicherung wurden erfolgreich in die Lohn und Gehalt Datenbank eingespielt");
            // Posted last, so it runs on the UI thread after all earlier posts and opens the
            // mapping dialog with state Open.
            _context.Post(Finished, null);
        }

        /// <summary>
        /// Posts the error box first and then re-enables the controls. Meldung also removes the
        /// client database created so far.
        /// </summary>
        private void PostErrorResult(Result result)
        {
            _context.Post(Meldung, result);
            _context.Post(EnableButton, true);
        }

        /// <summary>
        /// Common end of every failed step in FetchStartSicherungsInfo: restores the idle UI, then
        /// shows one generic error box.
        /// </summary>
        private void ShowFailedState()
        {
            Reset();
            MessageBox.Show(XmlErrorMessageTranslator.GetMessageValue("116"), XmlErrorMessageTranslator.GetMessageCaption("116"), MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        private void UpdateStatusStrip(int value, string message)
        {
            UpdateStatusBar(message);
            UpdateProgressBar(value);
        }

        /// <summary>
        /// Restores the idle UI: progress at zero, empty status, default cursor, grid and buttons
        /// enabled, progress bar hidden.
        /// </summary>
        private void Reset()
        {
            ResetProgressBar();
            UpdateStatusBar("");
            ResetAppCursor();
            clientConsultGridControl.Enabled = true;
            ButtonEnabled(true);
            pbStatusBar.Visible = false;
        }

        /// <summary>
        /// Posted callbacks receive their state as object, hence the casts in Progress,
        /// EnableButton and Status. Each runs on the UI thread.
        /// </summary>
        private void Progress(object iProgresswert)
        {
            UpdateProgressBar((int)iProgresswert);
            Refresh();

        }

        /// <summary>
        /// Accepts the boxed bool posted from the worker thread and applies it to buttons and grid
        /// alike.
        /// </summary>
        private void EnableButton(object truefalse)
        {
            ButtonEnabled((bool)truefalse);
            clientConsultGridControl.Enabled = (bool)truefalse;
        }

        private void Status(object strStatus)
        {
            UpdateStatusBar((string)strStatus);
            Refresh();
        }

        /// <summary>
        /// Posted as the final step of Verarbeitung. Opening the dialog here, on the UI thread, is
        /// what ties the import to the mapping step.
        /// </summary>
        private void Finished(object state)
        {
            OpenMappingDialog(MetaDataStates.Open);
        }

        /// <summary>
        /// Setzt den Maus Cursor auf eine Sanduhr
        /// </summary>
        private void SetWaitCursor()
        {
            Cursor.Current = Cursors.WaitCursor;
        }

        /// <summary>
        /// Setzt den Maus Cursor auf den AppCursor
        /// </summary>
        private void ResetAppCursor()
        {
            Cursor.Current = Cursors.Default;
        }

        /// <summary>
        /// Builds one warning text from the repository's status table. Each row goes into the OK,
        /// version or missing-backup list by its Sicherungsdatum and Version codes, and only
        /// non-empty lists are added to the box.
        /// </summary>
        public Result CreateHintMessage()
        {

            var operationResult = new Result(false, "");
            try
            {
                // Daten holen
                var statusTable = _luGToLodasDbRepository.GetHinweismeldungDataTable();

                var hinweis = String.Empty;

                // Each list starts with the same prefix and gets one 'number (...), ' entry per
                // row. The final Substring drops the trailing comma and space.
                var hinweisOK = "Mdt: ";
                var hinweisERR = "Mdt: ";
                var hinweisVERS = "Mdt: ";

                bool ok = false, divers = false, err = false;

                foreach (DataRow dr in statusTable.Rows)
                {
                    // Sicherungsdatum, Version and Mandantennummer are cast directly to int, so
                    // these columns must come back as int. Any other type throws into the catch.
                    switch ((int)dr["Sicherungsdatum"])
                    {
                        case (int)PresentationSettings.SicherungsdatumMeldung.SicherungVorhanden:
                            // A backup whose version differs is listed in both the OK list and the
                            // version list.
                            if ((int)dr["Version"] == (int)PresentationSettings.SicherungVersionMeldung.LuGVersionVorhanden)
                            {
                                ok = true;
                                hinweisOK += (int)dr["Mandantennummer"] + " (Sicherung vom: " + dr["Datum"] + "), ";
                            }
                            else
                            {
                                ok = true;
                                divers = true;
                                hinweisOK += (int)dr["Mandantennummer"] + " (Sicherung vom: " + dr["Datum"] + "), ";
                                hinweisVERS += (int)dr["Mandantennummer"] + " (Vers-Nr: " + dr["LuGVersion"] + "), ";
                            }
                            break;
                        // Initial rows appear, in the version list only, when their Version equals
                        // KeineLuGVersionVorhanden; otherwise they add nothing.
                        case (int)PresentationSettings.SicherungsdatumMeldung.Initial:
                            if ((int)dr["Version"] == (int)PresentationSettings.SicherungVersionMeldung.KeineLuGVersionVorhanden)
                            {
                                divers = true;
                                hinweisVERS += (int)dr["Mandantennummer"] + "( Vers-Nr: " + dr["LuGVersion"] + "), "; // neue LuG-Datenbank...
                            }

                            break;
                        // Missing backups list only the client number, without date or version.
                        case (int)PresentationSettings.SicherungsdatumMeldung.KeineSicherungVorhanden:
                            err = true;
                            hinweisERR += (int)dr["Mandantennummer"] + ", ";
                            break;
                    }
                }

                // Example: OK rows for clients 12 and 34 give 'Mdt: 12 (…), 34 (…), ', trimmed to
                // end at the last closing parenthesis. Each section is preceded by its translated
                // message line.
                if (ok) hinweis += XmlErrorMessageTranslator.GetMessageValue("207") + "\n" + hinweisOK.Substring(0, hinweisOK.Length - 2) + "\n\n\n";
                if (divers) hinweis += XmlErrorMessageTranslator.GetMessageValue("208") + "\n" + hinweisVERS.Substring(0, hinweisVERS.Length - 2) + "\n\n\n";
                if (err) hinweis += XmlErrorMessageTranslator.GetMessageValue("209") + "\n" + hinweisERR.Substring(0, hinweisERR.Length - 2);


                // No matching rows means no message box. The result still reports success.
                if (hinweis != "")
                {
                    MessageBox.Show(hinweis, "Auffälligkeiten bei den eingegebenen Daten", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }

                operationResult.OpSucceeded = true;
            }

            catch (Exception ex)
            {
                operationResult.ErrorMessage = ex.Message;
                LoggingService.Log(LogLevelEnum.Error, operationResult.ErrorMessage);
            }

            return operationResult;
        }

        /// <summary>
        /// Aktualisiert die Tabelle Anwendung_Wizard
        /// </summary>
        private void UpdateAppConsultClientTable()
        {
            // Runs only when the grid validates; then each row's metadata is written back through
            // the update template. A failing template or query throws to the caller, which is the
            // closing handler.
            if (clientConsultGridControl.ValidateDataGridView().OpSucceeded)
            {
                MetaData[] metaDataCollection;
                clientConsultGridControl.GetConsultClientMetaData(out metaDataCollection);
                if (metaDataCollection == null)
                {
                    return;
                }

                if (metaDataCollection.Length != 0)
                {
                    foreach (var item in metaDataCollection)
                    {
                        //Scriptrunner Helferlein für SQL-Querys
                        Result result = _xmlQueryProvider.GetSqlQueryFromXmlDoc(XmlFileEnum.Current, "update_Anwendung_Berater_Mandantenuebernahme_MandantennummerSpec", item
                            , out var sqlQuery);
                        if (!result.OpSucceeded)
                        {
                            throw new Exception(result.ErrorMessage);
                        }

                        if (sqlQuery == null)
                        {
                            throw new Exception(result.ErrorMessage);
                        }

                        result = _luGToLodasDbRepository.ExecuteQuery(sqlQuery.ToString());

                        if (!result.OpSucceeded)
                        {
                            throw new Exception(result.ErrorMessage);
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Zeigt Statusmeldung am unteren Dialogrand an
        /// </summary>
        /// <param name="strMeldung">anzuzeigender Text</param>
        public void UpdateStatusBar(string strMeldung)
        {
            // An empty message hides the label as well as clearing it. Refresh repaints
            // immediately, so the text appears even while the UI thread is busy.
            lblStatus.Text = strMeldung;
            lblStatus.Visible = strMeldung != string.Empty;
            Refresh();
        }

        /// <summary>
        /// Setzt den Fortschrittsbalken am unteren Dialogrand
        /// </summary>
        /// <param name="nWert">Wert des Fortschritts</param>
        public void UpdateProgressBar(int nWert)
        {
            // The value must lie within the bar's range, which keeps its defaults of 0 to 100
            // here, or the setter throws. The fetch path passes 60, 80 and 100.
            pbStatusBar.Value = nWert;
            if (null != pbStatusBar.ProgressBar)
            {
                pbStatusBar.ProgressBar.Refresh();
            }
        }

        /// <summary>
        /// Setzt das Fortschrittsbalken am unteren Dialogrand auf 0 zurück
        /// </summary>
        public void ResetProgressBar()
        {
            pbStatusBar.Value = 0;
            Refresh();
        }

        /// <summary>
        /// Setzt die Sichtbarkeit der Steuerelemnte in Abhängigkeit der gewählten Namensraumnachricht
        /// </summary>
        /// <param name="status">aktuelle Status</param>
        private void ControlVisibleStatusDatenuebernahme(string status)
        {
            // 'siin' means entry mode, with add, delete and status-call buttons. Any other value
            // means processing mode, with start, new-run and processing-delete buttons. Fields are
            // locked in both cases, so a caller returning to entry mode unlocks them afterwards,
            // as the closing handler does.
            bool boVisible = true;
            if (status == "siin")
            {
                boVisible = true;
                Text = $"TORDEREL Datenübernahme nach LODAS {Common.AppVersion} - Erstbestückungsaufträge erfassen";
            }
            else
            {
                boVisible = false;
                Text = $"TORDEREL Datenübernahme nach LODAS {Common.AppVersion} - Erstbestückungsaufträge verarbeiten";
            }
            clientConsultGridControl.LockFields(true);
            btnContinue.Visible = boVisible;
            btnStartMapping.Visible = !boVisible;
            btnNewDataTransformation.Visible = !boVisible;
            btnLineAdd.Visible = boVisible;
            btnLineDelete_Uebernahme.Visible = !boVisible;
            btnLineDelete.Visible = boVisible;

        }

        /// <summary>
        /// Setzt den Status der Steuerelemente auf den jeweiligen Parameter
        /// </summary>
        /// <param name="boEnabled">aktueller Status der Steuerelemente</param>
        private void ButtonEnabled(bool boEnabled)
        {
            // Toggles every action button, the grid and both menus together. Visibility is handled
            // separately by ControlVisibleStatusDatenuebernahme.
            btnLineAdd.Enabled = boEnabled;
            btnCancel.Enabled = boEnabled;
            btnContinue.Enabled = boEnabled;
            btnLineDelete.Enabled = boEnabled;
            btnNewDataTransformation.Enabled = boEnabled;
            btnStartMapping.Enabled = boEnabled;
            btnLineDelete_Uebernahme.Enabled = boEnabled;

            clientConsultGridControl.Enabled = boEnabled;

            toolStripMenuItem1.Enabled = boEnabled;
            hilfeToolStripMenuItem.Enabled = boEnabled;

        }



        /// <summary>
        /// Zeigt die DirektHilfe an
        /// </summary>
        /// <param name="strUeberschrift">Titeltext der Direkthilfe</param>
        /// <param name="strNachricht">Nachricht im Textfenster der Direkthilfe</param>
        private void CursorHandling(string strUeberschrift, string strNachricht)
        {
            // Only one direct-help window exists at a time: the previous one is closed before a
            // new one is shown. The help cursor is then cleared, so the next click acts normally
            // again.
            if (Common.DirectHelp != null)
            {
                Common.DirectHelp.Close();
            }

            Common.DirectHelp = new DirectHelp(strUeberschrift, strNachricht)
            {
                StartPosition = FormStartPosition.CenterScreen
            };
            Common.DirectHelp.Show();
            Cursor = Cursors.Default;
            clientConsultGridControl.GetConsultClientGridView().Cursor = Cursors.Default;

        }

        /// <summary>
        /// Zeigt die DatenübernahmeMeldungen an
        /// </summary>
        /// <param name="error">Result des Vorgangs</param>
        private void Meldung(object error)
        {
            //MetaData holen
            MetaData metadata;
            // Runs on the UI thread through Meldung posts from the worker. 119 is the one key
            // whose text is a format string, filled with the advisor and client numbers.
            clientConsultGridControl.GetConsultClientMetaData(out metadata);

            if (((Result)error).ErrorMessage == "119")
            {
                MessageBox.Show(string.Format(XmlErrorMessageTranslator.GetMessageValue("119"),
                    metadata.BeraterLODAS, metadata.MandantLODAS), XmlErrorMessageTranslator.GetMessageCaption(((Result)error).ErrorMessage),
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            else
            {
                MessageBox.Show(XmlErrorMessageTranslator.GetMessageValue(((Result)error).ErrorMessage), XmlErrorMessageTranslator.GetMessageCaption(((Result)error).ErrorMessage),
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
            }

            // After an import error, the client's database file under the padded folder, such as
            // 0001234_00005, is detached and deleted with the flag true.
            var dbDirectory = $"{metadata.BeraterLODAS:0000000}_{metadata.MandantLODAS:00000}";
            var dbFile = Path.Combine(Common.AppDataDirectory, dbDirectory + $"\\{Constants.DBPath.LuGMDF}");
            Common.DatabaseService.DetachDeleteDatabase(dbFile, true);
            ResetProgressBar();
            UpdateStatusBar("");
        }

        /// <summary>
        /// Prüft ob ein Datenübernahme bereits vorhanden ist.
        /// </summary>
        /// <returns>gibt true zurück wenn Daten vorhanden sind bzw false</returns>
        private bool CheckExistingDataTransformation()
        {
            try
            {
                // Loads every row already in the takeover table. A non-empty table means an
                // earlier run exists, and the form then opens in processing mode.
                var operationResult = _xmlQueryProvider.GetSqlQueryFromXmlDoc(XmlFileEnum.Current, "select_Anwendung_Berater_Mandantenuebernahme_Brt_Mdt_LKto_Dates_Status",
                        null
                        , out var sqlQuery);
                if (!operationResult.OpSucceeded)
                {
                    throw new Exception(operationResult.ErrorMessage);
                }

                if (sqlQuery == null)
                {
                    throw new Exception(operationResult.ErrorMessage);
                }

                var dataTable = _luGToLodasDbRepository.GetDataTable(sqlQuery.ToString());

                if (dataTable.Rows.Count > 0)
                {
                    string hinweis = string.Empty;

                    foreach (DataRow row in dataTable.Rows)
                    {
                        int brt;
                        // TryParse leaves 0 for unparsable values. Rows failing
                        // CheckNukoConfiguration are kept out of the grid and listed in the
                        // warning instead.
                        int.TryParse(row["Beraternummer"].ToString(), out brt);
                        int mdt;
                        int.TryParse(row["Mandantennummer"].ToString(), out mdt);

                        if (ControlsValidator.CheckNukoConfiguration(brt, mdt))
                        {
                            clientConsultGridControl.InsertRows(row);
                        }
                        else
                        {
                            hinweis = $"{hinweis}\n{brt}/{mdt}";
                        }
                    }

                    if (hinweis != string.Empty)
                    {
                        MessageBox.Show(XmlErrorMessageTranslator.GetMessageValue("503") + hinweis, XmlErrorMessageTranslator.GetMessageCaption("503"),
                        MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    }

                    clientConsultGridControl.Refresh();

                    // Returns true whenever the table had rows, even if every row was skipped for
                    // configuration.
                    return true;
                }

                return false;
            }
            catch (Exception ex)
            {
                // Any failure shows a load error and returns false, so the Shown handler falls
                // back to a single empty entry row.
                LoggingService.Log(LogLevelEnum.Error, "FrmConsultClientSelect.checkExistingDataTransformation(...) failed : " + ex.Message);
                MessageBox.Show(XmlErrorMessageTranslator.GetMessageValue("026"), XmlErrorMessageTranslator.GetMessageCaption("026"),
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }

        }

        #endregion

        #region action methods

        /// <summary>
        /// Überschreibt den Caption des FrmConsultClientselect
        /// </summary>
        /// <param name="sender">Objekt welches den Event ausgelöst hat</param>
        /// <param name="eventArgs">enthält keine Ereignisdaten</param>
        private void FrmConsultClientSelect_Load(object sender, EventArgs eventArgs)
        {
            Text = $"TORDEREL Datenübernahme nach LODAS {Common.AppVersion} - Erstbestückungsaufträge erfassen";
        }

        /// <summary>
        /// Die Fokus-Zelle wird auf die erste Grid-Zelle gesetzt
        /// </summary>
        /// <param name="sender">Objekt welches den Event ausgelöst hat</param>
        /// <param name="e">enthält keine Ereignisdaten</param>
        private void FrmConsultClientSelect_Shown(object sender, EventArgs e)
        {
            //Tabelle Anwendung_ Berater_Mandantenuebernahme aus SQL Manager abfragen
            if (CheckExistingDataTransformation())
            {
                // An earlier run puts the form straight into processing mode; otherwise one empty
                // row is added for entry.
                ControlVisibleStatusDatenuebernahme("siho");
            }
            else
            {
                clientConsultGridControl.AddRow();
            }

            // Applies the read-only style to each column according to its current ReadOnly flag.
            // The same loop follows every grid change in this form.
            foreach (DataGridViewColumn dataGridViewColumn in clientConsultGridControl.GetConsultClientGridView().Columns)
            {
                ControlsValidator.SetReadOnlyDataGridStyle(dataGridViewColumn, dataGridViewColumn.ReadOnly);
            }
            clientConsultGridControl.Focus();
        }

        /// <summary>
        /// Überschreibt das Close-Verhalten und gibt die ApplikationThread frei und beendet die Applikation
        /// </summary>
        /// <param name="sender">Objekt welches den Event ausgelöst hat</param>
        /// <param name="e">enthält keine Ereignisdaten</param>
        /// <remarks>MessageBoxQuery</remarks>
        private void FrmConsultClientSelect_FormClosing(object sender, FormClosingEventArgs e)
        {
            // ButtonNeueErstbestueckung_Click calls this handler with CloseReason.None to return
            // to entry mode and unlock the fields without closing the form.
            if (e.CloseReason == CloseReason.None)
            {
                ControlVisibleStatusDatenuebernahme("siin");
                clientConsultGridControl.LockFields(false);
            }
            else
            {
                // Any other reason, including the synthetic UserClosing from the close button,
                // writes the grid rows back and ends the application.
                UpdateAppConsultClientTable();
                Application.ExitThread();
                Application.Exit();
            }
        }

        /// <summary>
        /// Setzt den Cursor auf den Default-Wert, wenn die DirektHilfe offen ist und die ESC Taste gedrückt wird
        /// </summary>
        /// <param name="sender">Objekt welches den Event ausgelöst hat</param>
        /// <param name="e">enthält keine Ereignisdaten</param>
        private void FrmConsultClientSelect_KeyDown(object sender, KeyEventArgs e)
        {
            // Escape leaves direct-help mode by restoring the default cursor on the form and on
            // the grid.
            if (e.KeyCode != Keys.Escape) return;
            Cursor = Cursors.Default;
            clientConsultGridControl.GetConsultClientGridView().Cursor = Cursors.Default;
        }

        /// <summary>
        /// Read Button
        /// dient dazu RZ Daten von SiIn/SiSo abzufragen
        /// </summary>
        /// <param name="sender">Objekt welches den Event ausgelöst hat</param>
        /// <param name="e">enthält keine Ereignisdaten</param>
        private void ButtonRzStautsAbrufen_Click(object sender, EventArgs e)
        {
            // While direct-help mode is active, every button shows its description instead of
            // acting; the same check opens each click handler.
            if (Cursor == Cursors.Help)
            {
                CursorHandling("RZ Status abrufen (Schaltfläche)", "Übergibt die Erstbestückungsaufträge an den DFÜ-Sammler.\nEs wird überprüft, ob zu den eingegebenen Beraternummern und Mandantennummern (Sicherung) Lohn und Gehalt Sicherungen im Rechenzentrum existieren.");
            }
            else
            {
                FetchStartSicherungsInfo();
            }
        }

        /// <summary>
        /// Erstbestückungs Button
        /// holt per Shuttle-File den Mandant aus den RZ abholt sofern nicht schon abgeholt, konvertiert ihn und öffnet anschließend das mapping.
        /// </summary>
        /// <param name="sender">Objekt welches den Event ausgelöst hat</param>
        /// <param name="e">enthält keine Ereignisdaten</param>
        private void ButtonErstbestueckung_Click(object sender, EventArgs e)
        {
            try
            {
                if (Cursor == Cursors.Help)
                {
                    CursorHandling("Erstbestücken (Schaltfläche)", "Holt die Lohn und Gehalt Sicherung aus dem Rechenzentrum und startet den Zuordnungsdialog für den ausgewählten Mandanten.\nDieser Vorgang kann, je nach Größe des Mandates einige Zeit in Anspruch nehmen.");
                    return;
                }

                //Beraternummer holen
                MetaData metadata;
                // A SuccessMsg other than empty or 334 is shown as information, and processing
                // continues.
                var operationResult = clientConsultGridControl.GetConsultClientMetaData(out metadata);

                if (metadata != null)
                {
                    if ("" != operationResult.SuccessMsg && "334" != operationResult.SuccessMsg)
                    {
                        MessageBox.Show(XmlErrorMessageTranslator.GetMessageValue(operationResult.SuccessMsg), XmlErrorMessageTranslator.GetMessageValue(operationResult.SuccessMsg),
                            MessageBoxButtons.OK, MessageBoxIcon.Information);
                    }
                    var beraterLODAS = metadata.BeraterLODAS.ToString();
                    var mandantLODAS = metadata.MandantLODAS.ToString();

                    // Minimale NuKo-Konfiguration vorhanden?
                    if (ControlsValidator.CheckNukoConfiguration(metadata.BeraterLODAS, metadata.MandantLODAS))
                    {
                        // Prüfen ob für den Prüfbezirk/die RZ-Kennzeichen eine Datenbank bereits bei uns aliegt...
                        var lugState = _luGToLodasDbRepository.GetBeraterMandantCurrentState(metadata);
                        // The grid is disabled here and each branch decides when to re-enable it.
                        // For Initial, UpdateGui re-enables it after the driver reports Canceled
                        // or Complete.
                        clientConsultGridControl.Enabled = false;
                        switch (lugState)
                        {
                            case (int)MetaDataState.Initial:
                                // Datenbank auf dem RZ vorhanden; Erstbestückung starten...
                                ButtonEnabled(false);
                                // The initial state starts an asynchronous fetch. Progress arrives
                                // through the event, and a Successful state makes UpdateGui start
                                // Verarbeitung.
                                _lugSicherungHolenDriver = new LugSicherungHolenDriver(beraterLODAS, mandantLODAS);
                                _lugSicherungHolenDriver.ReceiveRzDataInfo += LugSicherungHolen_RzDataInfoEvent;
                                _lugSicherungHolenDriver.RequestSiho(_luGToLodasDbRepository);
                                break;
                            case (int)MetaDataState.OpenWithDataLugVorhanden:
                                MessageBox.Show(XmlErrorMessageTranslator.GetMessageValue("017"), XmlErrorMessageTranslator.GetMessageCaption("017"),
                                    MessageBoxButtons.OK, MessageBoxIcon.Warning);
                                clientConsultGridControl.Enabled = true;
                                break;
                            case (int)MetaDataState.StatusOpenWithLuGInWork:
                                // A client already in work skips the fetch and reopens the mapping
                                // dialog directly.
                                OpenMappingDialog(MetaDataStates.InWork);
                                clientConsultGridControl.Enabled = true;
                                break;
                            case (int)MetaDataState.OpenProgressed:
                                MessageBox.Show(XmlErrorMessageTranslator.GetMessageValue("018"), XmlErrorMessageTranslator.GetMessageCaption("018"),
                                    MessageBoxButtons.OK, MessageBoxIcon.Warning);
                                clientConsultGridControl.Enabled = true;
                                break;
                            case (int)MetaDataState.OpenWithDataLuGVorhanden:
                                MessageBox.Show(XmlErrorMessageTranslator.GetMessageValue("021"), XmlErrorMessageTranslator.GetMessageCaption("021"),
                                    MessageBoxButtons.OK, MessageBoxIcon.Warning);
                                clientConsultGridControl.Enabled = true;
                                break;
                        }
                    }
                    else
                    {
                        MessageBox.Show(string.Format(XmlErrorMessageTranslator.GetMessageValue("502"), metadata.BeraterLODAS, metadata.MandantLODAS), XmlErrorMessageTranslator.GetMessageCaption("502"),
                            MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    }
                }
                else
                {
                    MessageBox.Show(XmlErrorMessageTranslator.GetMessageValue("019"), XmlErrorMessageTranslator.GetMessageCaption("019"),
                        MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
            }
            catch (Exception ex)
            {
                // Any failure resets progress, status and buttons, so the form is usable again
                // after the error box.
                LoggingService.Log(LogLevelEnum.Error, "FrmConsultClientSelect.ButtonErstbestueckung_Click(...) failed : " + ex.Message);
                MessageBox.Show(XmlErrorMessageTranslator.GetMessageValue("117"), XmlErrorMessageTranslator.GetMessageCaption("117"),
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
                ResetProgressBar();
                UpdateStatusBar("");
                ButtonEnabled(true);
            }
        }

        /// <summary>
        /// Fügt eine Zeile in die InstanzGrid mit den Spalten Beraternummern & Mandantennummer ein
        /// </summary>
        /// <param name="sender">Objekt welches den Event ausgelöst hat</param>
        /// <param name="e">enthält keine Ereignisdaten</param>
        private void ButtonZeileNeu_Click(object sender, EventArgs e)
        {
            if (Cursor == Cursors.Help)
            {
                CursorHandling("Zeile neu (Schaltfläche)", "Legt eine neue Zeile an.");
                return;
            }

            // AddRow reports problems through ErrorMessage. 336 and 504 are shown as they are; any
            // other non-empty code is shown as 030.
            Result operationResult = clientConsultGridControl.AddRow();

            if ("336" == operationResult.ErrorMessage)
            {
                MessageBox.Show(XmlErrorMessageTranslator.GetMessageValue("336"), XmlErrorMessageTranslator.GetMessageCaption("336"),
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            if (operationResult.ErrorMessage == "504")
            {
                MessageBox.Show(XmlErrorMessageTranslator.GetMessageValue("504"), XmlErrorMessageTranslator.GetMessageCaption("504"),
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            if ("" != operationResult.ErrorMessage)
            {
                MessageBox.Show(XmlErrorMessageTranslator.GetMessageValue("030"), XmlErrorMessageTranslator.GetMessageCaption("030"),
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            // Moves focus to the first cell of the new last row.
            ControlsValidator.DataGridView_CellFocus(clientConsultGridControl.GetConsultClientGridView(),
                clientConsultGridControl.GetConsultClientGridView().RowCount - 1, 0);

            foreach (DataGridViewColumn dataGridViewColumn in clientConsultGridControl.GetConsultClientGridView().Columns)
            {
                ControlsValidator.SetReadOnlyDataGridStyle(dataGridViewColumn, dataGridViewColumn.ReadOnly);
            }
        }

        /// <summary>
        /// ZeileLöschen-Button
        /// Entfernt Datageiszeile aus InstanzGrid
        /// </summary>
        /// <param name="sender">Objekt welches den Event ausgelöst hat</param>
        /// <param name="e">enthält keine Ereignisdaten</param>
        private void ButtonZeileLoeschen_Click(object sender, EventArgs e)
        {
            try
            {
                if (Cursor == Cursors.Help)
                {
                    CursorHandling("Zeile löschen (Schaltfläche)", "Löscht die Zeile, in der sich der Cursor befindet.");
                    return;
                }

                // Zeilendaten löschen
                Result operationResult = new Result(false,"");
                MetaData currentMetaData;
                // Metadata is read before DeleteRow, while the row still exists. Null, as for an
                // empty new row, skips the database cleanup.
                clientConsultGridControl.GetConsultClientMetaData(out currentMetaData);
                try
                {
                    operationResult = clientConsultGridControl.DeleteRow();
                    if (!operationResult.OpSucceeded)
                    {
                        throw new Exception(operationResult.ErrorMessage);
                    }
                }
                catch (NullReferenceException ex)
                {
                    // A NullReferenceException from DeleteRow is logged and turned into a plain
                    // exception, so the outer catch shows the delete error box.
                    LoggingService.Log(LogLevelEnum.Info, "FrmConsultClientSelect.ButtonZeileLoeschen_Click(...) failed : " + ex.Message);
                    throw new Exception();
                }

                if (currentMetaData != null)
                {
                    // Removes the client folder, the temp-table rows and the takeover-table row. A
                    // temp-table failure is only logged; a failing takeover delete throws.
                    Common.DatabaseService.DeleteConsultClientDirectory(currentMetaData.BeraterLODAS, currentMetaData.MandantLODAS);
                    operationResult = _luGToLodasDbRepository.DeleteFromTempTables(currentMetaData.BeraterLODAS, currentMetaData.MandantLODAS);
                    if (!operationResult.OpSucceeded)
                    {
                        LoggingService.Log(LogLevelEnum.Error, string.Format("Die Daten von Mandanten {0} konnten nich von der Datenbank gelöscht werden.", currentMetaData.MandantLODAS));
                    }
                    //Scriptrunner Helferlein für SQL-Querys
                    operationResult = _xmlQueryProvider.GetSqlQueryFromXmlDoc(
                            XmlFileEnum.Current, "delete_Anwendung_Berater_Mandantenuebernahme_Brt_Mdt",
                                                                        currentMetaData, out var sqlQuery);

                    if (!operationResult.OpSucceeded)
                    {
                        throw new Exception(operationResult.ErrorMessage);
                    }

                    if (sqlQuery == null)
                    {
                        throw new Exception(operationResult.ErrorMessage);
                    }

                    operationResult = _luGToLodasDbRepository.ExecuteQuery(sqlQuery.ToString());

                    if (!operationResult.OpSucceeded)
                    {
                        throw new Exception(operationResult.ErrorMessage);
                    }
                }


                // Focus returns to the first cell after the deletion.
                ControlsValidator.DataGridView_CellFocus(clientConsultGridControl.GetConsultClientGridView(), 0, 0);
                foreach (DataGridViewColumn dataGridViewColumn in clientConsultGridControl.GetConsultClientGridView().Columns)
                {
                    ControlsValidator.SetReadOnlyDataGridStyle(dataGridViewColumn, dataGridViewColumn.ReadOnly);
                }
            }
            catch (NullReferenceException)
            {
                // kommt manchmal vor beim hinzufügen einer neuen Zeile
            }
            catch (Exception ex)
            {
                LoggingService.Log(LogLevelEnum.Info, "FrmConsultClientSelect.ButtonZeileLoeschen_Click(...) failed : " + ex.Message);
                MessageBox.Show(XmlErrorMessageTranslator.GetMessageValue("022"),
                    XmlErrorMessageTranslator.GetMessageCaption("022"), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Zeile löschen aus der Datenübernahme (danach wird die Anwendung neugeladen)
        /// </summary>
        /// <param name="sender">Objekt welches den Event ausgelöst hat</param>
        /// <param name="e">enthält keine Ereignisdaten</param>
        private void ButtonErstbestueckungZeileLoeschen_Click(object sender, EventArgs e)
        {

            if (Cursor == Cursors.Help)
            {
                CursorHandling("Zeile löscht (Schaltfläche)", "Löscht die Zeile, in der sich der Cursor befindet.");
                return;
            }
            if (clientConsultGridControl.GetConsultClientGridView().CurrentRow != null)
            {
                // Cells[6] holds the row status. A row whose status text reads 'existiert nicht'
                // is deleted without asking; any other row needs confirmation, defaulting to No.
                if ("existiert nicht" == clientConsultGridControl.GetConsultClientGridView().CurrentRow.Cells[6].EditedFormattedValue.ToString())
                {
                    ButtonZeileLoeschen_Click(sender, e);
                }
                else
                {
                    DialogResult result = MessageBox.Show(XmlErrorMessageTranslator.GetMessageValue("025"),
                        XmlErrorMessageTranslator.GetMessageCaption("025"), MessageBoxButtons.YesNo, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button2);

                    if (DialogResult.Yes == result)
                    {
                        SetWaitCursor();
                        ButtonZeileLoeschen_Click(sender, e);
                        ResetAppCursor();
                    }
                }

            }
        }

        /// <summary>
        /// Löscht den Inhalt von Grid und fügt eine neue Zeile hinzu
        /// </summary>
        /// <param name="sender">Objekt welches den Event ausgelöst hat</param>
        /// <param name="e">enthält keine Ereignisdaten</param>
        private void ButtonNeueErstbestueckung_Click(object sender, EventArgs e)
        {
            if (Cursor == Cursors.Help)
            {
                CursorHandling("Neue Erstbestückung (Schaltfläche)", "Beendet die aktuelle Erstbestückung und startet die Anwendung neu.\nAlle eingegebenen Berater-Nr. und Mandanten-Nr. werden verworfen.\nBereits nach LODAS übernommene Mandate bleiben in LODAS bestehen.");
                return;
            }

            // With rows present, the reset runs only after confirmation, defaulting to No. It then
            // removes all client folders, SIHO responses, data-centre data, the takeover table and
            // the mapping and temp tables. With no rows it only resets the grid.
            if (clientConsultGridControl.GetConsultClientGridView().RowCount != 0)
            {
                DialogResult result = MessageBox.Show(XmlErrorMessageTranslator.GetMessageValue("050"),
                    XmlErrorMessageTranslator.GetMessageCaption("050"),
                    MessageBoxButtons.YesNo, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button2);

                if (DialogResult.Yes == result)
                {
                    clientConsultGridControl.Enabled = false;
                    ButtonEnabled(false);
                    SetWaitCursor();

                    var operationResult = _xmlQueryProvider.GetSqlQueryFromXmlDoc(XmlFileEnum.Current, "select_Anwendung_Berater_Mandantenuebernahme_Brt_Mdt_All",
                                null
                                , out var sqlQuery);
                    if (!operationResult.OpSucceeded || sqlQuery == null)
                    {
                        throw new Exception(operationResult.ErrorMessage);
                    }

                    // Daten des Beraters/Mandants holen
                    var dataTable = _luGToLodasDbRepository.GetDataTable(sqlQuery.ToString());

                    // Prüfen wieviele Mandanten in der Tabelle Anwendung_Berater_Mandantenuebernahme liegen
                    foreach (DataRow row in dataTable.Rows)
                    {
                        // Direct casts, so both columns must come back as int.
                        int brt = (int)row["Beraternummer"];
                        int mdt = (int)row["Mandantennummer"];

                        // Löschen der Mandantenordner
                        Common.DatabaseService.DeleteConsultClientDirectory(brt, mdt);
                        // The SIHO response directory is deleted once per row; the call takes no
                        // client.
                        Common.DatabaseService.DeleteSihoResponseDirectory();
                    }
                    Common.DatabaseService.DeleteRzDaten();
                    _luGToLodasDbRepository.DeleteAllFromDbTableMandantenuebernahme();
                    operationResult = _luGToLodasDbRepository.TruncateLuGMapTables();
                    if (!operationResult.OpSucceeded)
                    {
                        throw new Exception(operationResult.ErrorMessage);
                    }

                    operationResult = _luGToLodasDbRepository.TruncateTempTables();
                    if (!operationResult.OpSucceeded)
                    {
                        throw new Exception(operationResult.ErrorMessage);
                    }

                    // Calls the closing handler with CloseReason.None, which returns the form to
                    // entry mode instead of exiting.
                    FrmConsultClientSelect_FormClosing(sender, new FormClosingEventArgs(CloseReason.None, false));
                    clientConsultGridControl.LockFields(false);
                    clientConsultGridControl.Clear();
                    clientConsultGridControl.AddRow();

                    ControlsValidator.DataGridView_CellFocus(clientConsultGridControl.GetConsultClientGridView(),
                        clientConsultGridControl.GetConsultClientGridView().RowCount - 1, 0);

                    foreach (DataGridViewColumn dataGridViewColumn in clientConsultGridControl.GetConsultClientGridView().Columns)
                    {
                        ControlsValidator.SetReadOnlyDataGridStyle(dataGridViewColumn, dataGridViewColumn.ReadOnly);
                    }
                    clientConsultGridControl.Enabled = true;
                    ResetAppCursor();
                    ButtonEnabled(true);
                    clientConsultGridControl.SetCellFocusFirstCell();
                }
            }
            else
            {
                // Empty grid: same return to entry mode, without confirmation or any deletion.
                FrmConsultClientSelect_FormClosing(sender, new FormClosingEventArgs(CloseReason.None, false));
                clientConsultGridControl.LockFields(false);
                clientConsultGridControl.Clear();
                clientConsultGridControl.AddRow();

                ControlsValidator.DataGridView_CellFocus(clientConsultGridControl.GetConsultClientGridView(),
                    clientConsultGridControl.GetConsultClientGridView().RowCount - 1, 0);

                foreach (DataGridViewColumn dataGridViewColumn in clientConsultGridControl.GetConsultClientGridView().Columns)
                {
                    ControlsValidator.SetReadOnlyDataGridStyle(dataGridViewColumn, dataGridViewColumn.ReadOnly);
                }
                clientConsultGridControl.Enabled = true;
                ButtonEnabled(true);
            }
        }

        /// <summary>
        /// Beendet die Anwendung
        /// </summary>
        /// <param name="sender">Objekt welches den Event ausgelöst hat</param>
        /// <param name="e">enthält keine Ereignisdaten</param>
        /// <remarks>MessageBoxQuery</remarks>
        private void ButtonSchließen_Click(object sender, EventArgs e)
        {
            if (Cursor == Cursors.Help)
            {
                CursorHandling("Schließen (Schaltfläche)", "Schließt den Auswahldialog und beendet die Anwendung.");
                return;
            }

            // Routes through the closing handler with UserClosing, so the rows are written back
            // and the application exits.
            FrmConsultClientSelect_FormClosing(sender, new FormClosingEventArgs(CloseReason.UserClosing, false));

        }

        /// <summary>
        /// Starter der Anwendungshilfe
        /// </summary>
        /// <param name="sender">Objekt welches den Event ausgelöst hat</param>
        /// <param name="e">enthält keine Ereignisdaten</param>
        private void ButtonHilfe_Click(object sender, EventArgs e)
        {
            if (Cursor == Cursors.Help)
            {
                // Aufruf Direkthilfe
                CursorHandling("Hilfe (Schaltfläche)", "Öffnet das Hilfefenster.");
                return;
            }

            // Aufruf Hilfe
            Help.ShowHelp(this, $"{Common.AppDtvConfig.ProgDir}\\hilfe.chm", HelpNavigator.KeywordIndex, "MANDANTANLEGEN");
        }


        /// <summary>
        /// Starter der Anwendungshilfe (Popup-Modus), öffnet die Hilfedatei im Inhaltsverzeichnis
        /// </summary>
        /// <param name="sender">Objekt welches den Event ausgelöst hat</param>
        /// <param name="e">enthält keine Ereignisdaten</param>
        private void HilfethemenToolStripMenuItem_Click(object sender, EventArgs e)
        {
            Help.ShowHelp(this, $"{Common.AppDtvConfig.ProgDir}\\hilfe.chm", HelpNavigator.TableOfContents);
        }



        /// <summary>
        /// Öffnen der Protokolldateien
        /// </summary>
        /// <param name="sender">Objekt welches den Event ausgelöst hat</param>
        /// <param name="e">enthält keine Ereignisdaten</param>
        private void ProtokolldateienToolStripMenuItem_Click(object sender, EventArgs e)
        {
            FrmValidationProtocol frm = new FrmValidationProtocol();
            frm.StartPosition = FormStartPosition.CenterScreen;
            frm.ShowDialog();
        }

        /// <summary>
        /// Öffnen des Info-Dialoges
        /// </summary>
        /// <param name="sender">Objekt welches den Event ausgelöst hat</param>
        /// <param name="e">enthält keine Ereignisdaten</param>
        private void InfoToolStripMenuItem_Click(object sender, EventArgs e)
        {
            var infoDlg = new InfoDialog();
            infoDlg.StartPosition = FormStartPosition.CenterParent;
            infoDlg.ShowDialog();
        }

        /// <summary>
        /// Startet die Direkthilfe
        /// </summary>
        /// <param name="sender">Objekt welches den Event ausgelöst hat</param>
        /// <param name="e">enthält keine Ereignisdaten</param>
        private void DirekthilfeToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Enters direct-help mode. The help cursor is the flag that every click handler
            // checks.
            Cursor = Cursors.Help;
            clientConsultGridControl.GetConsultClientGridView().Cursor = Cursors.Help;
        }

        /// <summary>
        /// Runs on the UI thread. Progress of 0 or below and a null message leave bar and label
        /// unchanged; an empty errorId shows no box.
        /// </summary>
        private void UpdateGui(int progress, string message, string errorId, LugSicherungState state)
        {
            if (progress > 0)
            {
                pbStatusBar.Visible = true;
                UpdateProgressBar(progress);
            }

            if (message != null)
            {
                UpdateStatusBar(message);
            }

            if (errorId != "")
            {
                MessageBox.Show(XmlErrorMessageTranslator.GetMessageValue(errorId), XmlErrorMessageTranslator.GetMessageCaption(errorId),
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
            }

            // Canceled and Complete both end the fetch on screen: bar hidden and reset, controls
            // enabled.
            if (state == LugSicherungState.Canceled ||
                state == LugSicherungState.Complete)
            {
                pbStatusBar.Visible = false;
                ResetProgressBar();
                ButtonEnabled(true);

            }

            if (state == LugSicherungState.Successful)
            {
                // Captured here, on the UI thread, so that the worker's posts land back on it.
                // Verarbeitung must not start before this assignment.
                _context = SynchronizationContext.Current;
                Task.Factory.StartNew(Verarbeitung);

            }
        }

        /// <summary>
        /// EventHandler der alle Daten Retture von der SiHo der Komponente LuGSicherungHolen entgegen nimmt. 
        /// Abgefangen wird hierbei der Status, Prozent einzelner Phasen, Nachrichten welche an die Statusleiste gesendet werden können. 
        /// Es werden derzeit (09.2018) in der Anwendung LuG-LODAS-Zuordnung nur Status, Process und Message genutzt.
        /// </summary>
        /// <param name="progress">Prozent (0-100)</param>
        /// <param name="message">Nachricht für die Statusleiste</param>
        /// <param name="errorId">ensprechende Fehlermeldung aus der Responsdatei konvertiert in aktuelle Berater-Mandant Sprache</param>
        /// <param name="state">aktueller Status </param>
        private void LugSicherungHolen_RzDataInfoEvent(int progress, string message, string errorId, LugSicherungState state)
        {
            // The driver may raise its event on another thread. Invoke marshals the call
            // synchronously, so UpdateGui always runs on the UI thread.
            if (InvokeRequired)
            {
                Invoke(new Action<int, string, string, LugSicherungState>(UpdateGui), progress, message, errorId, state);
            }
            else { UpdateGui(progress, message, errorId, state); }
        }

        /// <summary>
        /// Startet die Seite der Impressums im Standardbrowser
        /// </summary>
        /// <param name="sender">Objekt welches den Event ausgelöst hat</param>
        /// <param name="e">enthält keine Ereignisdaten</param>
        private void ImpressumToolStripMenuItem_Click(object sender, EventArgs e)
        {
            const string url = "http://www.vendor.example/impressum-os-eg";
            try
            {
                Process.Start(url);
            }
            catch (Win32Exception)
            {
                // Mono (since 6.6) refuses a web address here; xdg-open hands it to the default browser.
                Process.Start("xdg-open", url);
            }
        }



        #endregion

        #region Windows Form Designer generated code

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout. The start and processing-delete buttons sit at the same positions as
        /// the add and delete buttons and start hidden, so ControlVisibleStatusDatenuebernahme only
        /// swaps visibility. KeyPreview lets the form see Escape before the grid.
        /// </summary>
        private void InitializeComponent()
        {
            var resources = new ComponentResourceManager(typeof(FrmConsultClientSelect));
            lblConsultClientSelect = new Label();
            btnLineAdd = new Button();
            btnLineDelete = new Button();
            btnContinue = new Button();
            btnCancel = new Button();
            btnNewDataTransformation = new Button();
            btnHelp = new Button();
            btnStartMapping = new Button();
            ctrlGridColumnState = new DataGridViewTextBoxColumn();
            ctrlGridColumnDateTo = new DataGridViewTextBoxColumn();
            ctrlGridColumnDateFrom = new DataGridViewTextBoxColumn();
            ctrlGridColumnApplyLA = new DataGridViewCheckBoxColumn();
            ctrlGridColumnClientName = new DataGridViewTextBoxColumn();
            ctrlGridColumnClient = new DataGridViewTextBoxColumn();
            ctrlGridColumnConsult = new DataGridViewTextBoxColumn();
            statusStrip1 = new StatusStrip();
            pbStatusBar = new ToolStripProgressBar();
            lblCurrentStatus = new ToolStripStatusLabel();
            lblStatus = new ToolStripStatusLabel();
            btnLineDelete_Uebernahme = new Button();
            menuStrip1 = new MenuStrip();
            toolStripMenuItem1 = new ToolStripMenuItem();
            protokolldateienToolStripMenuItem = new ToolStripMenuItem();
            hilfeToolStripMenuItem = new ToolStripMenuItem();
            hilfethemenToolStripMenuItem = new ToolStripMenuItem();
            direkthilfeToolStripMenuItem = new ToolStripMenuItem();
            infoToolStripMenuItem = new ToolStripMenuItem();
            impressumToolStripMenuItem = new ToolStripMenuItem();
            syncBridgeControl = new SyncBridgeControl();
            clientConsultGridControl = new UCClientConsultGridControl();
            statusStrip1.SuspendLayout();
            menuStrip1.SuspendLayout();
            SuspendLayout();
            // 
            // lblConsultClientSelect
            // 
            lblConsultClientSelect.AutoSize = true;
            lblConsultClientSelect.Font = new Font("Microsoft Sans Serif", 9F, FontStyle.Bold, GraphicsUnit.Point, 0);
            lblConsultClientSelect.Location = new Point(12, 35);
            lblConsultClientSelect.Name = "lblConsultClientSelect";
            lblConsultClientSelect.Size = new Size(289, 15);
            lblConsultClientSelect.TabIndex = 13;
            lblConsultClientSelect.Text = "Auswahl der zu übernehmenden Mandanten";
            // 
            // btnLineAdd
            // 
            btnLineAdd.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            btnLineAdd.BackColor = Color.FromArgb(240, 240, 240);
            btnLineAdd.Location = new Point(500, 375);
            btnLineAdd.Name = "btnLineAdd";
            btnLineAdd.Size = new Size(94, 25);
            btnLineAdd.TabIndex = 2;
            btnLineAdd.Text = "Zeile neu";
            btnLineAdd.UseVisualStyleBackColor = true;
            btnLineAdd.Click += ButtonZeileNeu_Click;
            // 
            // btnLineDelete
            // 
            btnLineDelete.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            btnLineDelete.BackColor = Color.FromArgb(240, 240, 240);
            btnLineDelete.Location = new Point(600, 375);
            btnLineDelete.Name = "btnLineDelete";
            btnLineDelete.Size = new Size(80, 25);
            btnLineDelete.TabIndex = 3;
            btnLineDelete.Text = "Zeile löschen";
            btnLineDelete.UseVisualStyleBackColor = true;
            btnLineDelete.Click += ButtonZeileLoeschen_Click;
            // 
            // btnContinue
            // 
            btnContinue.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            btnContinue.BackColor = Color.FromArgb(240, 240, 240);
            btnContinue.Location = new Point(390, 375);
            btnContinue.Name = "btnContinue";
            btnContinue.Size = new Size(104, 25);
            btnContinue.TabIndex = 1;
            btnContinue.Text = "RZ Status abrufen ";
            btnContinue.UseVisualStyleBackColor = true;
            btnContinue.Click += ButtonRzStautsAbrufen_Click;
            // 
            // btnCancel
            // 
            btnCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            btnCancel.BackColor = Color.FromArgb(240, 240, 240);
            btnCancel.Location = new Point(686, 375);
            btnCancel.Name = "btnCancel";
            btnCancel.Size = new Size(80, 25);
            btnCancel.TabIndex = 4;
            btnCancel.Text = "Schließen";
            btnCancel.UseVisualStyleBackColor = true;
            btnCancel.Click += ButtonSchließen_Click;
            // 
            // btnNewDataTransformation
            // 
            btnNewDataTransformation.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            btnNewDataTransformation.BackColor = Color.FromArgb(240, 240, 240);
            btnNewDataTransformation.Location = new Point(12, 375);
            btnNewDataTransformation.Name = "btnNewDataTransformation";
            btnNewDataTransformation.Size = new Size(175, 25);
            btnNewDataTransformation.TabIndex = 6;
            btnNewDataTransformation.Text = "Neue Erstbestückung";
            btnNewDataTransformation.UseVisualStyleBackColor = true;
            btnNewDataTransformation.Visible = false;
            btnNewDataTransformation.Click += ButtonNeueErstbestueckung_Click;
            // 
            // btnHelp
            // 
            btnHelp.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            btnHelp.BackColor = Color.FromArgb(240, 240, 240);
            btnHelp.Location = new Point(772, 375);
            btnHelp.Name = "btnHelp";
            btnHelp.Size = new Size(80, 25);
            btnHelp.TabIndex = 5;
            btnHelp.Text = "Hilfe";
            btnHelp.UseVisualStyleBackColor = true;
            btnHelp.Click += ButtonHilfe_Click;
            // 
            // btnStartMapping
            // 
            btnStartMapping.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            btnStartMapping.Location = new Point(500, 375);
            btnStartMapping.Name = "btnStartMapping";
            btnStartMapping.Size = new Size(94, 25);
            btnStartMapping.TabIndex = 7;
            btnStartMapping.Text = "Erstbestücken";
            btnStartMapping.UseVisualStyleBackColor = true;
            btnStartMapping.Visible = false;
            btnStartMapping.Click += ButtonErstbestueckung_Click;
            // 
            // ctrlGridColumnState
            // 
            ctrlGridColumnState.HeaderText = "Status";
            ctrlGridColumnState.Name = "ctrlGridColumnState";
            ctrlGridColumnState.ReadOnly = true;
            ctrlGridColumnState.Resizable = DataGridViewTriState.False;
            ctrlGridColumnState.SortMode = DataGridViewColumnSortMode.NotSortable;
            ctrlGridColumnState.Width = 50;
            // 
            // ctrlGridColumnDateTo
            // 
            ctrlGridColumnDateTo.HeaderText = "Datum (bis) MM/JJJJ";
            ctrlGridColumnDateTo.MaxInputLength = 7;
            ctrlGridColumnDateTo.Name = "ctrlGridColumnDateTo";
            ctrlGridColumnDateTo.Resizable = DataGridViewTriState.False;
            ctrlGridColumnDateTo.SortMode = DataGridViewColumnSortMode.NotSortable;
            ctrlGridColumnDateTo.Width = 180;
            // 
            // ctrlGridColumnDateFrom
            // 
            ctrlGridColumnDateFrom.HeaderText = "Datum (von) MM/JJJJ";
            ctrlGridColumnDateFrom.MaxInputLength = 7;
            ctrlGridColumnDateFrom.Name = "ctrlGridColumnDateFrom";
            ctrlGridColumnDateFrom.Resizable = DataGridViewTriState.False;
            ctrlGridColumnDateFrom.SortMode = DataGridViewColumnSortMode.NotSortable;
            ctrlGridColumnDateFrom.Width = 180;
            // 
            // ctrlGridColumnApplyLA
            // 
            ctrlGridColumnApplyLA.FalseValue = "0";
            ctrlGridColumnApplyLA.HeaderText = "Lohnkonten Übernahme ";
            ctrlGridColumnApplyLA.Name = "ctrlGridColumnApplyLA";
            ctrlGridColumnApplyLA.ThreeState = true;
            ctrlGridColumnApplyLA.TrueValue = "1";
            // 
            // ctrlGridColumnClientName
            // 
            ctrlGridColumnClientName.AutoSizeMode = DataGridViewAutoSizeColumnMode.None;
            ctrlGridColumnClientName.HeaderText = "Mandantenname";
            ctrlGridColumnClientName.Name = "ctrlGridColumnClientName";
            ctrlGridColumnClientName.ReadOnly = true;
            ctrlGridColumnClientName.Resizable = DataGridViewTriState.False;
            ctrlGridColumnClientName.SortMode = DataGridViewColumnSortMode.NotSortable;
            ctrlGridColumnClientName.Width = 143;
            // 
            // ctrlGridColumnClient
            // 
            ctrlGridColumnClient.HeaderText = "Mandanten-Nr.";
            ctrlGridColumnClient.MaxInputLength = 5;
            ctrlGridColumnClient.Name = "ctrlGridColumnClient";
            ctrlGridColumnClient.Resizable = DataGridViewTriState.False;
            ctrlGridColumnClient.SortMode = DataGridViewColumnSortMode.NotSortable;
            ctrlGridColumnClient.Width = 80;
            // 
            // ctrlGridColumnConsult
            // 
            ctrlGridColumnConsult.HeaderText = "Berater-Nr.";
            ctrlGridColumnConsult.MaxInputLength = 7;
            ctrlGridColumnConsult.MinimumWidth = 4;
            ctrlGridColumnConsult.Name = "ctrlGridColumnConsult";
            ctrlGridColumnConsult.Resizable = DataGridViewTriState.False;
            ctrlGridColumnConsult.SortMode = DataGridViewColumnSortMode.NotSortable;
            ctrlGridColumnConsult.Width = 80;
            // 
            // statusStrip1
            // 
            statusStrip1.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, 0);
            statusStrip1.Items.AddRange(new ToolStripItem[] { pbStatusBar, lblCurrentStatus, lblStatus });
            statusStrip1.Location = new Point(0, 411);
            statusStrip1.Name = "statusStrip1";
            statusStrip1.Size = new Size(864, 22);
            statusStrip1.SizingGrip = false;
            statusStrip1.TabIndex = 12;
            statusStrip1.Text = "statusStrip1";
            // 
            // pbStatusBar
            // 
            pbStatusBar.MarqueeAnimationSpeed = 0;
            pbStatusBar.Name = "pbStatusBar";
            pbStatusBar.Size = new Size(120, 16);
            pbStatusBar.Step = 20;
            pbStatusBar.Visible = false;
            // 
            // lblCurrentStatus
            // 
            lblCurrentStatus.Name = "lblCurrentStatus";
            lblCurrentStatus.Size = new Size(0, 17);
            // 
            // lblStatus
            // 
            lblStatus.Name = "lblStatus";
            lblStatus.Size = new Size(22, 17);
            lblStatus.Text = "OK";
            lblStatus.Visible = false;
            // 
            // btnLineDelete_Uebernahme
            // 
            btnLineDelete_Uebernahme.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            btnLineDelete_Uebernahme.Location = new Point(600, 375);
            btnLineDelete_Uebernahme.Name = "btnLineDelete_Uebernahme";
            btnLineDelete_Uebernahme.Size = new Size(80, 25);
            btnLineDelete_Uebernahme.TabIndex = 8;
            btnLineDelete_Uebernahme.Text = "Zeile löschen";
            btnLineDelete_Uebernahme.UseVisualStyleBackColor = true;
            btnLineDelete_Uebernahme.Visible = false;
            btnLineDelete_Uebernahme.Click += ButtonErstbestueckungZeileLoeschen_Click;
            // 
            // menuStrip1
            // 
            menuStrip1.Items.AddRange(new ToolStripItem[] { toolStripMenuItem1, hilfeToolStripMenuItem });
            menuStrip1.Location = new Point(0, 0);
            menuStrip1.Name = "menuStrip1";
            menuStrip1.Padding = new Padding(3);
            menuStrip1.Size = new Size(864, 24);
            menuStrip1.TabIndex = 10;
            menuStrip1.Text = "menuStrip1";
            // 
            // toolStripMenuItem1
            // 
            toolStripMenuItem1.DropDownItems.AddRange(new ToolStripItem[] { protokolldateienToolStripMenuItem });
            toolStripMenuItem1.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, 0);
            toolStripMenuItem1.Name = "toolStripMenuItem1";
            toolStripMenuItem1.Size = new Size(78, 18);
            toolStripMenuItem1.Text = "&Prüfprotokoll";
            // 
            // protokolldateienToolStripMenuItem
            // 
            protokolldateienToolStripMenuItem.Image = Resources.FI_Ordner_16x16;
            protokolldateienToolStripMenuItem.Name = "protokolldateienToolStripMenuItem";
            protokolldateienToolStripMenuItem.Size = new Size(106, 22);
            protokolldateienToolStripMenuItem.Text = "&Öffnen";
            protokolldateienToolStripMenuItem.Click += ProtokolldateienToolStripMenuItem_Click;
            // 
            // hilfeToolStripMenuItem
            // 
            hilfeToolStripMenuItem.DropDownItems.AddRange(new ToolStripItem[] { hilfethemenToolStripMenuItem, direkthilfeToolStripMenuItem, infoToolStripMenuItem, impressumToolStripMenuItem });
            hilfeToolStripMenuItem.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, 0);
            hilfeToolStripMenuItem.Name = "hilfeToolStripMenuItem";
            hilfeToolStripMenuItem.Size = new Size(25, 18);
            hilfeToolStripMenuItem.Text = "?";
            // 
            // hilfethemenToolStripMenuItem
            // 
            hilfethemenToolStripMenuItem.Image = Resources.FI_Hilfe_16x16;
            hilfethemenToolStripMenuItem.Name = "hilfethemenToolStripMenuItem";
            hilfethemenToolStripMenuItem.Size = new Size(133, 22);
            hilfethemenToolStripMenuItem.Text = "&Hilfe...";
            hilfethemenToolStripMenuItem.Click += HilfethemenToolStripMenuItem_Click;
            // 
            // direkthilfeToolStripMenuItem
            // 
            direkthilfeToolStripMenuItem.Image = Resources.FI_Zeiger_16x16;
            direkthilfeToolStripMenuItem.Name = "direkthilfeToolStripMenuItem";
            direkthilfeToolStripMenuItem.Size = new Size(133, 22);
            direkthilfeToolStripMenuItem.Text = "&Direkthilfe...";
            direkthilfeToolStripMenuItem.Click += DirekthilfeToolStripMenuItem_Click;
            // 
            // infoToolStripMenuItem
            // 
            infoToolStripMenuItem.Image = Resources.FI_Information_16x16;
            infoToolStripMenuItem.Name = "infoToolStripMenuItem";
            infoToolStripMenuItem.Size = new Size(133, 22);
            infoToolStripMenuItem.Text = "&Info...";
            infoToolStripMenuItem.Click += InfoToolStripMenuItem_Click;
            // 
            // impressumToolStripMenuItem
            // 
            impressumToolStripMenuItem.Image = Resources.FI_Internet_16x16;
            impressumToolStripMenuItem.Name = "impressumToolStripMenuItem";
            impressumToolStripMenuItem.Size = new Size(133, 22);
            impressumToolStripMenuItem.Text = "I&mpressum...";
            impressumToolStripMenuItem.Click += ImpressumToolStripMenuItem_Click;
            // 
            // syncBridgeControl
            // 
            syncBridgeControl.BackColor = SystemColors.ControlDark;
            syncBridgeControl.BorderStyle = BorderStyle.FixedSingle;
            syncBridgeControl.Location = new Point(791, 5);
            syncBridgeControl.Name = "syncBridgeControl";
            syncBridgeControl.Size = new Size(22, 16);
            syncBridgeControl.TabIndex = 11;
            syncBridgeControl.Visible = false;
            // 
            // clientConsultGridControl
            // 
            clientConsultGridControl.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            clientConsultGridControl.Location = new Point(13, 60);
            clientConsultGridControl.Name = "clientConsultGridControl";
            clientConsultGridControl.Size = new Size(839, 300);
            clientConsultGridControl.TabIndex = 9;
            // 
            // FrmConsultClientSelect
            // 
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            BackColor = Color.FromArgb(240, 240, 240);
            ClientSize = new Size(864, 433);
            Controls.Add(btnLineDelete_Uebernahme);
            Controls.Add(statusStrip1);
            Controls.Add(menuStrip1);
            Controls.Add(syncBridgeControl);
            Controls.Add(clientConsultGridControl);
            Controls.Add(btnStartMapping);
            Controls.Add(btnHelp);
            Controls.Add(btnNewDataTransformation);
            Controls.Add(btnContinue);
            Controls.Add(btnCancel);
            Controls.Add(btnLineDelete);
            Controls.Add(btnLineAdd);
            Controls.Add(lblConsultClientSelect);
            FormBorderStyle = FormBorderStyle.FixedSingle;
            Icon = (Icon)resources.GetObject("$this.Icon");
            KeyPreview = true;
            MainMenuStrip = menuStrip1;
            MaximizeBox = false;
            MinimumSize = new Size(872, 442);
            Name = "FrmConsultClientSelect";
            SizeGripStyle = SizeGripStyle.Hide;
            StartPosition = FormStartPosition.CenterScreen;
            Text = "TORDEREL Datenübernahme nach LODAS - Erstbestückungsaufträge erfassen";
            FormClosing += FrmConsultClientSelect_FormClosing;
            Shown += FrmConsultClientSelect_Shown;
            KeyDown += FrmConsultClientSelect_KeyDown;
            statusStrip1.ResumeLayout(false);
            statusStrip1.PerformLayout();
            menuStrip1.ResumeLayout(false);
            menuStrip1.PerformLayout();
            ResumeLayout(false);
            PerformLayout();
        }

        #endregion

    }
}
