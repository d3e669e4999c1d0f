/*
 * RequestSiho drives the whole exchange: it drops any earlier watcher, builds the query XML, reads
 * the backup number from the database, prepares the per-client response folder, sends the task and
 * starts a file watcher, then hands over to StartRzCall, which polls the folder state on the
 * calling thread. FileFoundCallback, raised by the watcher, finishes the run by deleting the
 * cached client directory. All three share _rzData, _currentState and the ReceiveRzDataInfo event,
 * whose progress values rise 10, 20, 30, 35, 40, 50, 52, with 0 plus an error id on failure. The
 * watcher is started before polling begins, so a reply arriving during the wait reaches the
 * callback.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using De.Torderel.CPWS.Framework.RZ;
using LugSicherungLib;
using Torderel.Custom.Pws.LuG2LODAS.Data.LugToLodas;
using De.Torderel.CPWS.Framework.RZ.DatenRZ;
using De.Torderel.CPWS.Framework.RZ.Enums;
using De.Torderel.CPWS.Framework.Utils;
using De.Torderel.CPWS.Framework.Utils.ConfigDB;
using De.Torderel.CPWS.Framework.Utils.DB;
using De.Torderel.CPWS.Framework.Utils.Logging;
using Torderel.Custom.Pws.LuG2LODAS.Business.Xml;
using Torderel.Custom.Pws.LuG2LODAS.Business.Enums;
using Torderel.Custom.Pws.LuG2LODAS.Business;

namespace Torderel.Custom.Pws.LuG2LODAS.Business.Rz
{
    using Torderel.Custom.Pws.LuG2LODAS.Business;
    using Torderel.Custom.Pws.LuG2LODAS.Business.Xml;
    using De.Torderel.CPWS.Framework.RZ.DatenRZ;
    using De.Torderel.CPWS.Framework.RZ.Enums;
    using De.Torderel.CPWS.Framework.Utils;
    using De.Torderel.CPWS.Framework.Utils.Logging;
    using LugSicherungLib;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Threading;

    /// <summary>
    /// LugSicherungHolenDriver
    /// </summary>
    public class LugSicherungHolenDriver
    {
        /// <summary>
        /// wait for rz max. value
        /// </summary>
        private const int MAX_TIMER = 180000;
        /// <summary>
        /// Keyed by the parent path of the response directory; FileFoundCallback acts only when a
        /// watcher's Path equals one of these keys.
        /// </summary>
        private readonly Dictionary<string, DatenRZ> _dictionaryData;
        /// <summary>
        /// Paths whose reply has already been handled, so later events from the same watcher are
        /// ignored and the polling reports nothing more.
        /// </summary>
        private readonly List<string> _listFinishedRzFolderManagers;
        /// <summary>
        /// Called with progress, a message or null, an error id or empty string, and the state; it
        /// runs synchronously on whichever thread reports, including the watcher's.
        /// </summary>
        public event LugSicherungEventHandler ReceiveRzDataInfo;
        private readonly string _berater;
        private readonly string _mandant;
        /// <summary>
        /// Created by the first RequestSiho and reused by later calls on the same instance.
        /// </summary>
        private RzData _rzData;
        /// <summary>
        /// Starts Undefined and moves through InProgress to Error, or to RZAnswerReceived and then
        /// Completed.
        /// </summary>
        private LugSicherungState _currentState;
        /// <summary>
        /// LugSicherungHolenDriver ctor
        /// </summary>
        /// <param name="berater"></param>
        /// <param name="mandant"></param>
        public LugSicherungHolenDriver(string berater, string mandant)
        {
            try
            {
                this._berater = berater;
                this._mandant = mandant;
                this._dictionaryData = new Dictionary<string, DatenRZ>();
                this._listFinishedRzFolderManagers = new List<string>();
                this._currentState = LugSicherungState.Undefined;
            }
            catch (Exception ex)
            {
                LoggingService.Log(LogLevelEnum.Error, ex.Message);
                throw new Exception("Error", ex);
            }
        }
        /// <summary>
        /// ResetRzConnection
        /// </summary>
        private void ResetRzConnection()
        {
            try
            {
                // Stops the previous request's watcher and drops its folder manager so a repeated
                // request leaves no old watcher firing; the RzData object itself is kept.
                if (this._rzData != null)
                {
                    if (this._rzData.RzFldMgr != null)
                        this._rzData.RzFldMgr.StopFileSystemWatcher();
                    this._rzData.RzFldMgr = null;
                }
            }
            catch (Exception ex)
            {
                LoggingService.Log(LogLevelEnum.Error, ex.Message);
                throw new Exception("Error", ex);
            }
        }

        /// <summary>
        /// Siho anfordern
        /// </summary>
        public void RequestSiho(LuGToLodasDbRepository luGToLodasDbRepository)
        {
            try
            {
                this.ResetRzConnection();
                // Only the Berater is checked here; a non-numeric Mandant fails later at
                // Convert.ToInt32.
                if (string.IsNullOrEmpty(this._berater))
                    throw new Exception("Keine Daten sind vorhanden!");

                this._currentState = LugSicherungState.InProgress;
                this.RaiseRzDataInfo(10, "Abruf der Sicherung aus dem Rechenzentrum...", "", this._currentState);

                if (this._rzData == null)
                {
                    this._rzData = new RzData(Common.AppDtvConfig, Common.AppWorkDb);
                }

                // The component id picks the compact query template; any other id, or none, uses
                // the full one.
                if (Common.LODASConfig.ComponentId != null && Common.LODASConfig.ComponentId == "P0000042")  //LuG Classic 
                    this._rzData.MyQueryXmlFileName = "RZQuerySIHOcompakt.xml";
                else //LuG Pro
                    this._rzData.MyQueryXmlFileName = "RZQuerySIHO.xml";

                // Builds the query XML for the current year for this single Mandant; a failed
                // result stops the request with its error message.
                var result = this._rzData.GenerateQueryXMLFile(
                    this._berater, new[] { this._mandant }, out var strErrorLog, DateTime.Now.Year,
                    false, 12, false, true, true);
                if (!result.OpSucceeded)
                {
                    throw new Exception(result.ErrorMessage);
                }

                // Stays 0 when the database returns no row or an empty first value.
                var nummerSicherung = 0;

                var q = new XmlQueryProvider();
                var metadata = new MetaData()
                {
                    MandantLODAS = Convert.ToInt32(this._mandant),
                    BeraterLODAS = Convert.ToInt32(this._berater)
                };

                StringBuilder sql = null;
                // Fetches the stored backup number through a named SQL statement from the XML
                // query file, filled in from metadata.
                result = q.GetSqlQueryFromXmlDoc(XmlFileEnum.Current, "select_RZ_Berater_Mandantenuebernahme_NummerSicherung", metadata, out sql);

                if (!result.OpSucceeded)
                {
                    throw new Exception(result.ErrorMessage);
                }
                if (sql == null)
                {
                    throw new Exception(result.ErrorMessage);
                }

                var resultArray = luGToLodasDbRepository.GetResultColumn(sql.ToString());

                if (resultArray != null && resultArray.Length > 0 && !string.IsNullOrEmpty(resultArray[0]))
                {
                    nummerSicherung = Convert.ToInt32(resultArray[0]);
                }

                // Pads Berater to seven and Mandant to five digits, e.g. Berater 1234 and Mandant
                // 56 give 0001234_00056.
                var sihoResponseDir = Path.Combine(Common.DirectoryPaths.SIHOResponseDirectory, $"{metadata.BeraterLODAS:0000000}_{metadata.MandantLODAS:00000}");
                CreateSihoResponseDirectory(sihoResponseDir);
                // The reply destination travels with the data-centre folder as a custom property.
                this._rzData.RzFldMgr.CurrentRzFolder.CustomProperties["SIHODestDirectory"] = sihoResponseDir;

                // The watcher starts only if sending succeeds; otherwise polling still runs, but
                // no callback will ever complete the run.
                if (this._rzData.RzFldMgr.SendRzTaskL2L(Globals.CCManager, this._rzData.RzFldMgr.CreateContext(), nummerSicherung))
                {
                    //Dateiwechsel ueberwachen
                    this._rzData.RzFldMgr.StartFileSystemWatcher(this.FileFoundCallback);
                }
                // Removing the folder name leaves the parent path with its trailing separator,
                // e.g. X\0001234_00056 becomes X\, the path that StartFileSystemWatcher watches;
                // only the last occurrence of the name goes, as there. Dictionary.Add throws if
                // that key is already present, so a second request for the same base directory on
                // one instance fails here.
                var direcoryName = new DirectoryInfo(sihoResponseDir).Name;
                var mkey = sihoResponseDir.Remove(sihoResponseDir.LastIndexOf(direcoryName), direcoryName.Length);
                this._dictionaryData.Add(mkey, this._rzData);

                this.RaiseRzDataInfo(20, "Abruf der Sicherung aus dem Rechenzentrum...", "", this._currentState);
                // Blocks the caller until polling ends.
                this.StartRzCall(this._rzData);
            }
            catch (Exception ex)
            {
                // Every failure is logged and rethrown wrapped, with the original as the inner
                // exception.
                LoggingService.Log(LogLevelEnum.Error, ex.Message);
                throw new Exception("Error", ex);
            }
        }

        private void CreateSihoResponseDirectory(string sihoResponseDir)
        {
            // Directory.CreateDirectory would also accept an existing folder; the check only skips
            // the call.
            if (!Directory.Exists(sihoResponseDir))
            {
                Directory.CreateDirectory(sihoResponseDir);
            }
        }

        /// <summary>
        /// StartRzCall
        /// </summary>
        /// <param name="rzData"></param>
        private void StartRzCall(RzData rzData)
        {
            try
            {
                var timer = 0;
                // Opened once before the loop; its error flag is read on every pass and again
                // after the loop.
                var folder = Globals.CCManager
                                    .FolderOperations
                                    .OpenFolder(rzData.RzFldMgr.CreateContext(), rzData.RzFldMgr.CurrentRzFolder.Id.Value, false);
                var currentRzFolderState = rzData.RzFldMgr.CurrentRzFolder.State;
                // Waits until the folder reaches In_DB or RZ_Antwort_warten, shows an error, or
                // time runs out; with 5000 ms steps the loop runs at most 37 times (timer checked
                // at 0 up to 180000) and ends at 185000 on timeout.
                while ((currentRzFolderState != RzFolderState.In_DB) &&
                       (currentRzFolderState != RzFolderState.RZ_Antwort_warten) &&
                       (folder.FolderErrorFlag.ToString() == "NoError") && timer <= MAX_TIMER)
                {
                    // Refreshes CurrentRzFolder.State from the data centre before the next check.
                    rzData.RzFldMgr.UpdateRzStateAndCurrentProgress(Globals.CCManager, rzData.RzFldMgr.CreateContext());
                    Thread.Sleep(5000);
                    timer += 5000;
                    // Once FileFoundCallback has taken the reply on the watcher's thread, its
                    // states stand and polling reports nothing more; the check and the report are
                    // one step under the lock that the callback marks the reply with.
                    lock (this._listFinishedRzFolderManagers)
                    {
                        if (this._listFinishedRzFolderManagers.Count > 0)
                            return;
                        this._currentState = LugSicherungState.InProgress;
                        this.RaiseRzDataInfo(30, null, "", this._currentState);
                    }
                    currentRzFolderState = rzData.RzFldMgr.CurrentRzFolder.State;
                }
                // Same as in the loop: a reply already taken keeps the callback's states.
                lock (this._listFinishedRzFolderManagers)
                {
                    if (this._listFinishedRzFolderManagers.Count > 0)
                        return;
                    this.RaiseRzDataInfo(35, null, "", this._currentState);
                    // A timer of 180000 or more is recorded as 0, anything less as 1.
                    rzData.Abfragezustand = (timer >= MAX_TIMER) ? 0 : 1;
                    // The error flag takes precedence: a flagged folder reports 028 even when time
                    // also ran out.
                    if (folder.FolderErrorFlag.ToString() == "NoError")
                    {
                        // On timeout the watcher is stopped, so FileFoundCallback can no longer
                        // complete this run.
                        if (rzData.Abfragezustand == 0)
                        {
                            rzData.RzFldMgr.StopFileSystemWatcher();
                            this._currentState = LugSicherungState.Error;
                            // "LuGsql - Abfrage des RZ nicht erfolgreich! (Timeout)"
                            this.RaiseRzDataInfo(0, null, "029", this._currentState);
                        }
                        else
                        {
                            // Reaching a waiting or stored state only keeps the run in progress;
                            // Completed is set later by FileFoundCallback.
                            this._currentState = LugSicherungState.InProgress;
                            this.RaiseRzDataInfo(40, null, "", this._currentState);
                        }
                    }
                    else
                    {
                        rzData.RzFldMgr.StopFileSystemWatcher();
                        this._currentState = LugSicherungState.Error;
                        // "LuGsql - Abfrage des RZ nicht erfolgreich!"
                        this.RaiseRzDataInfo(0, null, "028", this._currentState);
                    }
                }

            }
            catch (Exception ex)
            {
                // Stops the watcher before rethrowing, so a failed call leaves no watcher running.
                rzData.RzFldMgr.StopFileSystemWatcher();
                LoggingService.Log(LogLevelEnum.Error, ex.Message);
                throw new Exception("Error", ex);
            }
        }
        /// <summary>
        /// FileFoundCallback
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void FileFoundCallback(object sender, FileSystemEventArgs e)
        {
            try
            {
                // Events from anything other than a FileSystemWatcher are ignored.
                if (!(sender is FileSystemWatcher))
                    return;
                var fileSystemWatcher = (FileSystemWatcher)sender;
                // Only the first event for a registered path does the work, because a watcher can
                // raise several events for one reply file, also on several threads at once: the
                // check and the mark are one step.
                lock (this._listFinishedRzFolderManagers)
                {
                    if (!this._dictionaryData.ContainsKey(fileSystemWatcher.Path) || this._listFinishedRzFolderManagers.Contains(fileSystemWatcher.Path))
                        return;
                    this._listFinishedRzFolderManagers.Add(fileSystemWatcher.Path);
                }
                this._currentState = LugSicherungState.RZAnswerReceived;
                this.RaiseRzDataInfo(50, null, "", this._currentState);
                // Stops watching as soon as the first reply file appears.
                this._rzData.RzFldMgr.StopFileSystemWatcher();

                // Consult Daten löschen wenn Sicherung geholt wurde
                // Löschen der Consult DB Directories
                foreach (var rzOrder in _rzData.RzFldMgr.CurrentRzFolder.Orders.Values)
                {
                    // Int32.Parse throws for non-numeric values, which ends in the error report
                    // below.
                    var berater = Int32.Parse(_berater);
                    var mandant = Int32.Parse(_mandant);
                    Common.DatabaseService.DeleteConsultClientDirectory(berater, mandant);
                }

                this._currentState = LugSicherungState.Completed;
                this.RaiseRzDataInfo(52, null, "", this._currentState);
            }
            catch (Exception ex)
            {
                // Runs on the watcher's thread, where nothing catches a rethrow: the failure goes
                // to the subscribers as an error state instead.
                LoggingService.Log(LogLevelEnum.Error, ex.Message);
                this._currentState = LugSicherungState.Error;
                // "Die Erstbestückung konnte nicht durchgeführt werden."
                this.RaiseRzDataInfo(0, null, "117", this._currentState);
            }
        }
        /// <summary>
        /// RaiseRzDataInfo
        /// </summary>
        /// <param name="progress"></param>
        /// <param name="message"></param>
        /// <param name="state"></param>
        private void RaiseRzDataInfo(int progress, string message, string errorId, LugSicherungState state)
        {
            // With no subscriber the report is simply dropped.
            if (this.ReceiveRzDataInfo != null)
                this.ReceiveRzDataInfo(progress, message, errorId, state);
        }
    }
}
