/*
 * Takes one data-centre request from its XML definition to stored results. InitRzFolder parses the
 * definition into _rzFolder. SendRzTaskL2L builds a communication-server folder with one
 * information order per definition entry, executes it and writes the server folder and order ids
 * back into the XML through PersistProcessTaskDefinition. While the folder runs,
 * StartProgressWatcher and StartFileSystemWatcher pass notifications to handlers supplied by the
 * caller, and UpdateRzStateAndCurrentProgress copies state and progress from the server.
 * ReceiveRzResponse recovers the XML path from the folder's custom data, rebuilds _rzFolder from
 * it, stores every output data item as an encrypted text file or, for SIHO, a raw file, and
 * records the file names in the XML.
 */
using System;
using De.Torderel.CPWS.Framework.RZ.Enums;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using De.Torderel.CPWS.Framework.Utils;
using De.Torderel.CPWS.Framework.Utils.ConfigDB;
using De.Torderel.CPWS.Framework.Utils.Helpers;
using De.Torderel.CPWS.Framework.Utils.Logging;
using De.Torderel.CPWS.Framework.Utils.Security;
using De.Torderel.CPWS.Framework.Utils.Threads;
using Torderel.CC.Interfaces;
using System.Text;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;

namespace De.Torderel.CPWS.Framework.RZ
{
    /// <summary>
    /// Holds one RzFolder at a time in _rzFolder. Every InitRzFolder call replaces it, including
    /// the one inside ReceiveRzResponse, so two folders handled through one instance overwrite each
    /// other's state.
    /// </summary>
    public class RzFolderMgr
    {
        /// <summary>
        /// Custom property key that carries the full path of the XML definition. SendRzTaskL2L
        /// attaches the properties to the server folder, and ReceiveRzResponse reads the path back
        /// under the same key, so the string must be the same in the program that sends and the
        /// program that receives.
        /// </summary>
        public const string FQXMLREQFILENAME = "FQXMLREQFILENAME";
        /// <summary>
        /// Used as both name and kzf of the extra 13-character text field that InitRzFolder adds to
        /// every order of a DALM folder.
        /// </summary>
        public const string _ABR_INTERVAL = "_ABR_INTERVAL";

        /// <summary>
        /// Returns the same key that PersistAllOrderResponses passes to Crypto.EncryptString for
        /// every response file it writes.
        /// </summary>
        public string StrSafety { get { return _strSafety; } }

        /// <summary>
        /// Taken from DataTableCreationStyle.instance. The three properties below read and write
        /// the column settings of the object held here.
        /// </summary>
        private DataTableCreationStyle _dtCreationStyle = DataTableCreationStyle.instance;
        public DataTableCreationStyle DtCreationStyle { get { return _dtCreationStyle; } }

        public DataTableColumnStyle ColNameStyle { get { return _dtCreationStyle.dtColumnStyle; } set { _dtCreationStyle.dtColumnStyle = value; } }
        public string StrColNameBerater { get { return _dtCreationStyle.columnNameBerater; } set { _dtCreationStyle.columnNameBerater = value; } }
        public string StrColNameMandant { get { return _dtCreationStyle.columnNameMandant; } set { _dtCreationStyle.columnNameMandant = value; } }

        #region public properties

        /// <summary>
        /// Null until InitRzFolder has run. CreateContext, PersistProcessTaskDefinition and both
        /// watcher starters dereference it without a check.
        /// </summary>
        public RzFolder CurrentRzFolder { get { return _rzFolder; } }
        #endregion
        #region public methods

        public RzFolderMgr()
        {
        }

        /// <summary>
        /// initializes an RzFolder object from a given xml file that describes an RzFolder
        /// on success the requestfolder can be funneled into a ProcessTask to be send to torderel server
        /// </summary>
        public bool InitRzFolder(string fqXmlRzFolderDefinition)
        {
            LoggingService.Log(LogLevelEnum.LOG_DEBUG, "RzFolderMgr.InitRzFolder entering");

            // Set to false only in the catch below. A missing attribute (First on an empty
            // sequence throws), a non-numeric value or an unreadable file all end there, and the
            // error is only logged.
            bool opSucceeded = true;

            try
            {
                LoggingService.Log(LogLevelEnum.LOG_DEBUG, "adding folder definition");

                // Loads the whole definition. A path that cannot be opened throws here, and the
                // method returns false.
                var xdoc = XDocument.Load(fqXmlRzFolderDefinition);

                var rzFolderDef = new RzFolderDefinition();

                // Each folder attribute is taken from the first folder element that carries it.
                // All ten attributes read here, id included, must be present, because First throws
                // on an empty sequence.
                var xattribs = from element in xdoc.Descendants("folder").Attributes("name") select element;
                rzFolderDef.Name = xattribs.First().Value;

                xattribs = from element in xdoc.Descendants("folder").Attributes("description") select element;
                rzFolderDef.Description = xattribs.First().Value;

                xattribs = from element in xdoc.Descendants("folder").Attributes("consultant") select element;
                // Convert.ToInt32 throws FormatException for text that is not a whole number, so
                // consultant, client and year must be numeric. An empty value also throws here.
                rzFolderDef.Consultant = Convert.ToInt32(xattribs.First().Value);

                xattribs = from element in xdoc.Descendants("folder").Attributes("client") select element;
                rzFolderDef.Client = Convert.ToInt32(xattribs.First().Value);

                xattribs = from element in xdoc.Descendants("folder").Attributes("year") select element;
                rzFolderDef.Year = Convert.ToInt32(xattribs.First().Value);

                xattribs = from element in xdoc.Descendants("folder").Attributes("component-id") select element;
                rzFolderDef.ComponentId = xattribs.First().Value;

                xattribs = from element in xdoc.Descendants("folder").Attributes("application-name") select element;
                rzFolderDef.ApplicationName = xattribs.First().Value;

                xattribs = from element in xdoc.Descendants("folder").Attributes("application-version") select element;
                rzFolderDef.ApplicationVersion = xattribs.First().Value;

                xattribs = from element in xdoc.Descendants("folder").Attributes("basis-info") select element;
                rzFolderDef.BasisInfo = xattribs.First().Value;

                xattribs = from element in xdoc.Descendants("folder").Attributes("id") select element;
                // An empty id yields null. Otherwise the id must be numeric.
                // PersistProcessTaskDefinition later writes the server folder id into this
                // attribute, so a definition that is read again carries the id.
                rzFolderDef.Id = string.IsNullOrEmpty(xattribs.First().Value) ? null : (int?) Convert.ToInt32(xattribs.First().Value);

                rzFolderDef.FqXmlRequestFile = fqXmlRzFolderDefinition;

                // _rzFolder is replaced before the orders are read. A failure inside the order
                // loop therefore leaves a folder that holds only the orders parsed up to that
                // point.
                _rzFolder = new RzFolder(rzFolderDef);
                // Custom properties start with only the definition path. Other keys, such as
                // SIHODestDirectory, which ReceiveRzResponse and StartFileSystemWatcher read, must
                // be added by the caller after this call.
                _rzFolder.CustomProperties = new Dictionary<string, string>();
                _rzFolder.CustomProperties[FQXMLREQFILENAME] = fqXmlRzFolderDefinition;

                LoggingService.Log(LogLevelEnum.LOG_DEBUG, "adding order definitions");

                // Reads every order element anywhere below a folder element. Each one needs all
                // fifteen attributes read below, even those whose value may be empty, because
                // every lookup ends in First.
                foreach (var xorder in from element in xdoc.Descendants("folder").Descendants("order") select element)
                {
                    var rzOrderDef = new RzOrderDefinition();

                    // As for the folder, an empty id gives null, and any other value must be
                    // numeric.
                    rzOrderDef.Id = string.IsNullOrEmpty(xorder.Attributes("id").First().Value) ? null : (int?) Convert.ToInt32(xorder.Attributes("id").First().Value);
                    rzOrderDef.Name = xorder.Attributes("name").First().Value;
                    rzOrderDef.Version = xorder.Attributes("version").First().Value;

                    rzOrderDef.Consultant = HelperRoutines.SafeConvertNullableInt32(xorder.Attributes("consultant").First().Value);
                    rzOrderDef.Client     = HelperRoutines.SafeConvertNullableInt32(xorder.Attributes("client").First().Value);

                    rzOrderDef.Filter = xorder.Attributes("filter").First().Value;
                    rzOrderDef.MonthFrom = HelperRoutines.SafeConvertNullableInt32(xorder.Attributes("monthfrom").First().Value);
                    rzOrderDef.MonthFromCurrentYear = HelperRoutines.SafeConvertNullableBool(xorder.Attributes("monthfrom_currentyear").First().Value);
                    rzOrderDef.MonthTo = HelperRoutines.SafeConvertNullableInt32(xorder.Attributes("monthto").First().Value);
                    rzOrderDef.MonthToCurrentYear = HelperRoutines.SafeConvertNullableBool(xorder.Attributes("monthto_currentyear").First().Value);
                    rzOrderDef.Year = HelperRoutines.SafeConvertNullableInt32(xorder.Attributes("year").First().Value);

                    // The value is upper-cased before it is handed to SafeConvertBool.
                    rzOrderDef.SubsequentCalculation = HelperRoutines.SafeConvertBool(xorder.Attributes("subsequentcalc").First().Value.ToUpper());

                    rzOrderDef.FqReponseFilename = xorder.Attributes("responsefilename").First().Value;

                    rzOrderDef.TimeStamp = xorder.Attributes("timestamp").First().Value;
                    rzOrderDef.ClientBis = HelperRoutines.SafeConvertNullableInt32(xorder.Attributes("clientbis").First().Value);

                    //Only in DALM:
                    if (_rzFolder.Definition.BasisInfo == "DALM")
                    {
                        // For a DALM folder each order gets a string field of length 13, of type
                        // C, with an empty code. It is added before the fields built from the
                        // order's field elements.
                        RzField f = new RzField();
                        f.ClrType = typeof(string);
                        f.Code = "";
                        f.Kzf = RzFolderMgr._ABR_INTERVAL;
                        f.Length = 13;
                        f.Name = RzFolderMgr._ABR_INTERVAL;
                        f.RzFieldType = RzFieldTypeEnum.C;

                        rzOrderDef.AddField(f);
                    }

                    //Rücklaufkatalog:
                    foreach (var xfield in from element in xorder.Descendants("field") select element)
                    {
                        // Each field element becomes one RzField through CreateRzField. A missing
                        // required attribute there throws, and the whole initialisation fails.
                        RzField field = CreateRzField(xfield);
                        rzOrderDef.AddField(field);

                    }

                    // Orders are keyed by name. PersistProcessTaskDefinition matches order
                    // elements by this key, and both response persisters look orders up with the
                    // server's order name, so those names must equal these keys.
                    _rzFolder.Orders.Add(rzOrderDef.Name, new RzOrder(rzOrderDef));
                }
            }
            catch (Exception ex)
            {
                LoggingService.Log(LogLevelEnum.LOG_ERROR, "RzFolderMgr.InitRzFolder failed : " + ex.Message);
                opSucceeded = false;
            }

            LoggingService.Log(LogLevelEnum.LOG_DEBUG, "RzFolderMgr.InitRzFolder leaving");

            return opSucceeded;
        }

        /// <summary>
        /// creates an ICcCcontext using the information of the initialized rzFolder
        /// </summary>
        public ICContext CreateContext()
        {
            // Uses the global CCManager and not a parameter. It takes the component id, folder
            // name and application version from the definition, so a successful InitRzFolder must
            // come first.
            return Globals.CCManager.CreateContext(
                this.CurrentRzFolder.Definition.ComponentId,
                this.CurrentRzFolder.Definition.Name,
                this.CurrentRzFolder.Definition.ApplicationVersion);
        }

        /// <summary>
        /// receives back the results as they come back from torderel server, stores them locally
        /// and updates the RzFolder accordingly
        /// </summary>
        public Result ReceiveRzResponse(ICCManager ccManager, ICContext ccContext, ICCTaskParameter ccTaskParameter)
        {
            // Stays as created unless one of the persist methods runs, so the pending branch
            // returns this initial result.
            Result opResult = new Result(false, string.Empty);

            try
            {
                // open folder & check if complete
                using (ICCFolder ccFolder = ccManager.FolderOperations.OpenFolder(ccContext, ccTaskParameter.FolderId, true))
                {
                    // A pending folder is not read. Only the orders whose ids are in the task
                    // parameter are marked completed, and the folder is written back after each
                    // one.
                    if (ccFolder.FolderState == CCState.CCS_PENDING)
                    {
                        foreach (var order in ccFolder.GetOrdersWithIds(CCOrderIteratorType.CCOIT_REQUEST, ccTaskParameter.OrderIds))
                        {
                            order.SetCompleted();
                            ccManager.FolderOperations.Update(ccFolder);
                        }
                    }
                    else
                    {
                        // retrieve custom data set in preProcessingTask
                        var customData  = GetCustomData(ccFolder);
                        // Path and target directory come from the custom data that SendRzTaskL2L
                        // attached. A missing key yields the text _NOT_SET. For the path,
                        // InitRzFolder then tries to load that text as a file. For the directory,
                        // it becomes the start of every output path.
                        var ccFolderKey = customData.ContainsKey(FQXMLREQFILENAME) ? customData[FQXMLREQFILENAME] : "_NOT_SET"; // fq xml request file
                        var targetDir   = customData.ContainsKey("SIHODestDirectory") ? customData["SIHODestDirectory"] : "_NOT_SET";
                        LoggingService.Log(LogLevelEnum.LOG_DEBUG, "Full qualified xml request filename : " + ccFolderKey);

                        // Rebuilds _rzFolder from the definition, so the response can be processed
                        // by an instance that did not send the folder. The exception thrown on
                        // failure is caught below and rethrown with the ReceiveRzResponse prefix.
                        if (!InitRzFolder(ccFolderKey))
                        {
                            string errMsg = string.Format("RzFolder für Datei '{0}' konnte nicht initialisiert werden.", ccFolderKey);
                            LoggingService.Log(LogLevelEnum.LOG_ERROR, errMsg);
                            throw new Exception(errMsg);
                        }

                        // SIHO responses are written as raw files. Every other basis is written as
                        // encrypted text files.
                        if (CurrentRzFolder.Definition.BasisInfo == "SIHO")
                        {
                            opResult = PersistAllOrderResponsesSIHO(ccTaskParameter, ccFolder, targetDir);
                        }
                        else
                        {
                            opResult = PersistAllOrderResponses(ccTaskParameter, ccFolder, targetDir);
                        }
                    }

                    // Writes the folder back, including the completed or finished marks set on its
                    // orders, before the using block disposes it.
                    ccManager.FolderOperations.Update(ccFolder);
                }

                // send termination event for self polling thread
                ccManager.TaskOperations.SendTaskTerminated(ccContext, null);
            }
            catch (Exception ex)
            {
                // Any failure, including a failed InitRzFolder, is logged and rethrown as a plain
                // Exception that carries only the message. The caller sees no inner exception, and
                // SendTaskTerminated is not sent.
                LoggingService.Log(LogLevelEnum.LOG_ERROR, "ReceiveRzResponse failed : " + ex.Message);
                throw new Exception("ReceiveRzResponse failed : " + ex.Message);
            }

            return opResult;
        }

        public void StartProgressWatcher(ICCManager ccManager, ICContext ccContext, ThreadAdapter.notifyChange progressHandler)
        {
            // Each call creates a new thread and overwrites _pt. The thread receives the handler,
            // this manager and the value 1000, and the server manager and context are set before
            // Launch. StopProgressWatcher only reaches the most recent thread.
            this._pt = new RzPollingThread(progressHandler, this, 1000);
            this._pt.ccc = ccContext;
            this._pt.ccm = ccManager;
            this._pt.Launch();

            return;
        }

        public void StopProgressWatcher()
        {
            // Does nothing before the first StartProgressWatcher. Otherwise it aborts the thread
            // and clears the thread's manager and context. _pt itself is not reset, so a later
            // call aborts the same thread again.
            if (this._pt != null)
            {
                this._pt.Abort();
                this._pt.ccm = null;
                this._pt.ccc = null;
            }
        }

        public void StartFileSystemWatcher(FileSystemEventHandler fileEventHandler)
        {
            // CustomProperties must hold SIHODestDirectory, or the indexer below throws
            // KeyNotFoundException. InitRzFolder alone does not add that key.
            this._fsw = new FileSystemWatcher();

            // we watch the parent directory of the target directory
            string targetDir = this._rzFolder.CustomProperties["SIHODestDirectory"];
            // The watched path is the target directory with the name of its last segment removed.
            // For C:\data\out the name is out, and the path becomes C:\data\. Only the last
            // occurrence of that name goes, so C:\out\out becomes C:\out\.
            string folder = new DirectoryInfo(targetDir).Name;
            string dir = targetDir.Remove(targetDir.LastIndexOf(folder), folder.Length);

            this._fsw.Path = dir;

            // Only .cpws files directly in that parent directory raise events. Creation and
            // last-write changes go to the same handler, so one new file can trigger it more than
            // once.
            this._fsw.IncludeSubdirectories = false;
            this._fsw.Filter = "*.cpws";
            this._fsw.NotifyFilter = NotifyFilters.LastWrite | NotifyFilters.FileName;
            this._fsw.Created += fileEventHandler;
            this._fsw.Changed += fileEventHandler;
            this._fsw.EnableRaisingEvents = true;
        }

        /// <summary>
        /// Key handed to Crypto.EncryptString for every response text file and exposed through
        /// StrSafety: the 8-character DES key of the setting RzSafetyKey of the CPWS framework
        /// component, read when it is used.
        /// </summary>
        private static string _strSafety => new ConfigDBNet(ConfigDBCompSpec.GetCpwsFrameworkSpec()).GetProperty("RzSafetyKey");

        public void StopFileSystemWatcher()
        {
            // Does nothing if no watcher was started or it was stopped already. Otherwise it stops
            // events before disposing the watcher, so no handler call arrives during disposal.
            if (this._fsw != null)
            {
                this._fsw.EnableRaisingEvents = false;
                this._fsw.Dispose();
                this._fsw = null;
            }
        }

        /// <summary>
        /// updates the internal state of the RzFolder object by directly accessing
        /// the torderel communication server
        /// </summary>
        public void UpdateRzStateAndCurrentProgress(ICCManager ccManager, ICContext ccContext)
        {
            Console.WriteLine("UpdateRzStateAndCurrentProgress called in thread : " + System.Threading.Thread.CurrentThread.ManagedThreadId);
            LoggingService.Log(LogLevelEnum.LOG_DEBUG, "UpdateRzStateAndCurrentProgress called in thread : " + System.Threading.Thread.CurrentThread.ManagedThreadId);
            try
            {
                // Needs _rzFolder.Id, which SendRzTaskL2L sets or InitRzFolder reads from the id
                // attribute. A null id throws on Value and lands in the catch, like any server
                // error.
                using (ICCFolder ccFolder = ccManager.FolderOperations.OpenFolder(ccContext, this._rzFolder.Id.Value, false))
                {
                    // Copies the progress value as it comes from the server. MapState folds the
                    // server states into the smaller set of RzFolderState values.
                    this._rzFolder.CurrentProgress = ccFolder.FolderProgress;
                    this._rzFolder.State = MapState(ccFolder);
                    Console.WriteLine(ccFolder.FolderErrorFlag);
                    LoggingService.Log(LogLevelEnum.LOG_DEBUG, "_rzFolder.State : " + this._rzFolder.State.ToString());
                    // Closed explicitly here, then disposed by the using block.
                    ccManager.FolderOperations.CloseFolder(ccFolder);
                }
            }
            catch (Exception ex)
            {
                LoggingService.Log(LogLevelEnum.LOG_ERROR, "UpdateRzStateAndCurrentProgress failed : " + ex.Message);
                // Any failure, including a failure to open the folder, sets the folder to
                // Terminated, so callers cannot tell a server error from a finished run by state
                // alone.
                this._rzFolder.State = RzFolderState.Terminated;
            }
        }

        /// <summary>
        /// persist id's necessary to regain instance of already send task
        /// this is necesssary if we want to shutdown client at some point in future
        /// between sending task and receiving back results 
        /// and/or restart client to continue waiting for 
        /// </summary>
        /// <returns></returns>
        public bool PersistProcessTaskDefinition()
        {
            // Rewrites the definition XML in place from _rzFolder: the folder id, and for each
            // order name the order id and the attributes of the folder's basis. Every attribute
            // set here must already exist in the file. Attribute returns null for a missing one,
            // SetValue on null throws, and the method then returns false.
            try
            {
                var xdoc = XDocument.Load(_rzFolder.Definition.FqXmlRequestFile);

                var xfolderid = from element in xdoc.Descendants("folder").Attributes("id") select element;
                // A null folder id is written as an empty string, which InitRzFolder reads back as
                // null.
                xfolderid.First().Value = _rzFolder.Id.ToString();

                foreach (var kv in _rzFolder.Orders)
                {
                    string orderKey = kv.Key;

                    // Each order of _rzFolder is matched against every order element whose name
                    // equals its key. Several elements with the same name all receive the same
                    // values.
                    var xorderids = from order in xdoc.Descendants("order").Attributes("name") select order;

                    foreach (var x in xorderids)
                    {
                        if (x.Value == orderKey)
                        {
                            // Writes the server order id that SendRzTaskL2L copied into the
                            // definition. A null id becomes an empty string.
                            x.Parent.Attribute("id").SetValue(kv.Value.Definition.Id.ToString());

                            // DALM writes the DALM query command together with client, year,
                            // response file, month range, subsequent calculation, filter and
                            // consultant, but not timestamp or clientbis.
                            if (_rzFolder.Definition.BasisInfo == "DALM")
                            {
                                x.Parent.Attribute("querycmd").SetValue(kv.Value.QueryCommandDALM);
                                x.Parent.Attribute("client").SetValue(kv.Value.Client);
                                x.Parent.Attribute("year").SetValue(kv.Value.Year);
                                x.Parent.Attribute("responsefilename").SetValue(kv.Value.FqResponseFilename);

                                x.Parent.Attribute("monthfrom").SetValue(kv.Value.MonthFrom);
                                x.Parent.Attribute("monthfrom_currentyear").SetValue(kv.Value.MonthFromCurrentYear);

                                x.Parent.Attribute("monthto").SetValue(kv.Value.MonthTo);
                                x.Parent.Attribute("monthto_currentyear").SetValue(kv.Value.MonthToCurrentYear);

                                x.Parent.Attribute("subsequentcalc").SetValue(kv.Value.SubsequentCalculation);

                                x.Parent.Attribute("filter").SetValue(kv.Value.Filter);
                                x.Parent.Attribute("consultant").SetValue(kv.Value.Consultant);
                            }
                            else if (_rzFolder.Definition.BasisInfo == "SIIN" || _rzFolder.Definition.BasisInfo == "SIHO")
                            {
                                // For SIIN and SIHO, client and year are always written as 0, and
                                // no query command or month attribute is touched.
                                x.Parent.Attribute("client").SetValue(0);
                                x.Parent.Attribute("year").SetValue(0);
                                x.Parent.Attribute("consultant").SetValue(kv.Value.Consultant);
                                x.Parent.Attribute("responsefilename").SetValue(kv.Value.FqResponseFilename);

                                x.Parent.Attribute("filter").SetValue(kv.Value.Filter);
                            }
                            else
                            {
                                // Any other basis writes the general query command, plus timestamp
                                // and clientbis, in addition to the attributes written for DALM.
                                x.Parent.Attribute("querycmd").SetValue(kv.Value.QueryCommand);
                                x.Parent.Attribute("timestamp").SetValue(kv.Value.TimeStamp);
                                x.Parent.Attribute("clientbis").SetValue(kv.Value.ClientBis);
                                x.Parent.Attribute("client").SetValue(kv.Value.Client);
                                x.Parent.Attribute("year").SetValue(kv.Value.Year);
                                x.Parent.Attribute("responsefilename").SetValue(kv.Value.FqResponseFilename);
                                x.Parent.Attribute("monthfrom").SetValue(kv.Value.MonthFrom);
                                x.Parent.Attribute("monthfrom_currentyear").SetValue(kv.Value.MonthFromCurrentYear);
                                x.Parent.Attribute("monthto").SetValue(kv.Value.MonthTo);
                                x.Parent.Attribute("monthto_currentyear").SetValue(kv.Value.MonthToCurrentYear);
                                x.Parent.Attribute("subsequentcalc").SetValue(kv.Value.SubsequentCalculation);

                                x.Parent.Attribute("filter").SetValue(kv.Value.Filter);
                                x.Parent.Attribute("consultant").SetValue(kv.Value.Consultant);
                            }
                        }
                    }

                    // Saved once per order of _rzFolder, after that order's elements are updated.
                    // With an empty order collection nothing is saved.
                    xdoc.Save(_rzFolder.Definition.FqXmlRequestFile);
                }
            }
            catch (Exception ex)
            {
                LoggingService.Log(LogLevelEnum.LOG_ERROR, "PersistProcessTaskDefinition failed : " + ex.Message);
                return false;
            }

            return true;
        }

        public bool SendRzTaskL2L(ICCManager ccManager, ICContext ccContext, int strSicherungsID)
        {
            // Creates the server folder, sends it and records its ids in one pass. The steps are:
            // start the communication system, create a send folder with its post-processing task,
            // and add one information order per RzOrder with its query command as text input. Then
            // it executes the folder, reopens it to learn the server order ids, and writes
            // everything back to the definition. Any exception returns false.
            try
            {
                // Throws when InitRzFolder has not produced a folder. The outer catch turns this
                // into a false result.
                HelperRoutines.ThrowExOnUnmatchedCondition(_rzFolder != null, "SendRzTask called with _rzFolder == null ( not initialized ? )");

                try
                {
                    // Errors from starting the communication system are ignored, so a failure
                    // there surfaces only in the calls that follow.
                    ccManager.SystemOperations.StartCommunicationSystem(ccContext, _rzFolder.Definition.Consultant);
                }
                catch
                {}

                var execTime = ccManager.CreateExecutionTime(CCExecutionTimeType.CCX_EXECUTION_AFTER_TIME, "Standard");
                // The folder's initiator uses folder-level consultant, client and year. Each order
                // below uses its own values, and strSicherungsID and the basis are passed to both.
                var initiatorElemOfOrder = ccManager.CreateElementOfOrder(
                    _rzFolder.Definition.Consultant, 
                    _rzFolder.Definition.Client, 
                    _rzFolder.Definition.Year, 
                    0, 
                    strSicherungsID,
                    _rzFolder.Definition.BasisInfo);

                var ccFolder = ccContext.AddNewFolder(
                    CCDirection.CCD_SEND,
                    execTime,
                    _rzFolder.Definition.Name,
                    initiatorElemOfOrder, 
                    string.Empty,
                    "CCTask.StandardPostProcessingTask");

                // Attaches the serialized custom properties, including the definition path.
                // ReceiveRzResponse reads them back through GetCustomData to rebuild this folder
                // later.
                ccFolder.SetCustomData(_rzFolder.SerializeCustomProperties());

                // One technical content description is shared by all orders and data items. Every
                // dot in the folder description becomes char 160, the non-breaking space.
                var ccTcd = ccManager.CreateTechnicalContentDescription(_rzFolder.Definition.Description.Replace('.', (char)160));

                // to make orders available by their names
                var tmpOrdDict = new Dictionary<string, RzOrder>();
                foreach (var kv in _rzFolder.Orders)
                {
                    var rzOrder = kv.Value;

                    // Order-level consultant, client and year are nullable. A null value throws on
                    // Value, and the send fails after the folder was created locally but before
                    // Execute.
                    var elemOfOrder = ccManager.CreateElementOfOrder(
                        rzOrder.Definition.Consultant.Value,
                        rzOrder.Definition.Client.Value,
                        rzOrder.Definition.Year.Value,
                        0,
                        strSicherungsID,
                        _rzFolder.Definition.BasisInfo);
                    var ccOrder = ccFolder.AddNewOrder(
                        CCOrderType.CCORT_INFORMATION, 
                        rzOrder.Definition.Name,
                        elemOfOrder,
                        _rzFolder.Definition.ApplicationName, 
                        _rzFolder.Definition.ApplicationVersion,
                        ccTcd);

                    // Orders get server ids only after Execute, so each RzOrder is remembered
                    // under the OrderKey of its new order. Example: consultant 4711, client 12,
                    // year 5 and name X give the key 0004711.00012.0005.X. Two orders with the
                    // same key make Add throw, and the send fails.
                    tmpOrdDict.Add(OrderKey(ccOrder), rzOrder);

                    var dataItem = ccOrder.AddNewDataItem(
                        CCDataItemType.CCDIT_INPUT,
                        ccTcd,
                        "1 ",
                        true
                        );

                    // The input text depends on the folder basis. DALM, SIIN and SIHO each have
                    // their own query command, and every other basis uses QueryCommand.
                    if (_rzFolder.Definition.BasisInfo == "DALM")
                    {
                        dataItem.WriteTextData(rzOrder.QueryCommandDALM);
                    }
                    else if (_rzFolder.Definition.BasisInfo == "SIIN")
                    {
                        dataItem.WriteTextData(rzOrder.QueryCommandSIIN);
                    }
                    else if (_rzFolder.Definition.BasisInfo == "SIHO")
                    {
                        dataItem.WriteTextData(rzOrder.QueryCommandSIHO);
                    }
                    else
                    {
                        dataItem.WriteTextData(rzOrder.QueryCommand);
                    }
                    // Marked completed only after its input text is written.
                    ccOrder.SetCompleted();
                }

                // execute Folder
                _rzFolder.Id = ccManager.FolderOperations.Execute(ccFolder);

                // update order ids with DAT ids
                ccFolder = ccManager.FolderOperations.OpenFolder(ccContext, _rzFolder.Id.Value, false);
                // Orders of the reopened folder are matched back by OrderKey. An order without a
                // match is only logged, and its RzOrder keeps whatever id it had before.
                foreach (var ccOrder in ccFolder.GetOrders(CCOrderIteratorType.CCOIT_ALL))
                {
                    if (!tmpOrdDict.ContainsKey(OrderKey(ccOrder)))
                    {
                        LoggingService.Log(LogLevelEnum.LOG_WARN, "RzFolderMgr.SendRzTask cannot determine RzOrder for ICCOrder with order name : " + ccOrder.OrderName);
                        continue;
                    }

                    tmpOrdDict[OrderKey(ccOrder)].Definition.Id = ccOrder.OrderId;
                }

                // Writes folder and order ids into the definition. Its result is not checked, so a
                // failed write is only logged inside, and the method still returns true.
                this.PersistProcessTaskDefinition();
                // Closes and disposes the folder that was reopened after Execute.
                ccManager.FolderOperations.CloseFolder(ccFolder);
                ccFolder.Dispose();
            }
            catch (Exception ex)
            {
                LoggingService.Log(LogLevelEnum.LOG_ERROR, "RzFolderMgr.SendRzTask failed : " + ex.Message);
                return false;
            }

            return true;
        }
        #endregion
        #region private methods

        /// <summary>
        /// Unlike the First lookups in InitRzFolder, a missing attribute here throws with the
        /// attribute and element name in the message.
        /// </summary>
        private string GetAttrib(XElement xelement, string attname)
        {
            XAttribute xattr = xelement.Attribute(attname);
            if (xattr != null)
            {
                return xattr.Value;
            }
            else
            {
                throw new Exception("Attribute '" + attname + "' not found in " + xelement.Name);
            }
        }

        /// <summary>
        /// Returns defValue only when the attribute is absent. An empty attribute returns the empty
        /// string.
        /// </summary>
        private string GetAttribOptional(XElement xelement, string attname, string defValue)
        {
            XAttribute xattr = xelement.Attribute(attname);
            return (xattr != null) ? xattr.Value : defValue;
        }

        private RzFieldTypeEnum MapRzFieldType(string rzTypeAsString)
        {
            try
            {
                // Enum.Parse is case-sensitive and also accepts numeric text. Any other unknown
                // name is logged and mapped to None, so field creation does not fail on it.
                return (RzFieldTypeEnum) Enum.Parse(typeof (RzFieldTypeEnum), rzTypeAsString);
            }
            catch (Exception)
            {
                LoggingService.Log(LogLevelEnum.LOG_ERROR, "MapRzFieldType failed for rzTypeAsString : " + rzTypeAsString);
                return RzFieldTypeEnum.None;
            }
        }

        private string OrderKey(ICCOrder order)
        {
            // Built only from the order's element of order and its name, so the order created
            // before Execute and the one read after reopening give the same key. Consultant is
            // padded to 7 digits, client to 5 and year to 4.
            return string.Format("{0}.{1}.{2}.{3}", order.ElementOfOrder.ConsultantNumber.ToString("D7"), order.ElementOfOrder.ClientNumber.ToString("D5"), order.ElementOfOrder.Year.ToString("D4"), order.OrderName);
        }

        private RzFolderState MapState(ICCFolder ccFolder)
        {
            RzFolderState state = RzFolderState.Unknown;

            LoggingService.Log(LogLevelEnum.LOG_DEBUG, "MapState for ccFolder state : " + ccFolder.FolderState);

            // Three server completion states all count as Complete. CCS_UNDEFINED and any state
            // not listed map to Unknown.
            switch (ccFolder.FolderState)
            {
                case CCState.CCS_COMPLETED:
                    state = RzFolderState.Complete;
                    break;
                case CCState.CCS_COMPLETED_WRITESETS:
                    state = RzFolderState.Complete;
                    break;
                case CCState.CCS_FINISHED:
                    state = RzFolderState.Complete;
                    break;
                case CCState.CCS_PENDING:
                    state = RzFolderState.Pending;
                    break;
                case CCState.CCS_SENT:
                    state = RzFolderState.Sent;
                    break;
                case CCState.CCS_TERMINATED:
                    state = RzFolderState.Terminated;
                    break;
                case CCState.CCS_UNDEFINED:
                    state = RzFolderState.Unknown;
                    break;
                default:
                    state = RzFolderState.Unknown;
                    break;
            }
            return state;
        }

        private static Dictionary<string, string> GetCustomData(ICCFolder ccFolder)
        {
            Dictionary<string, string> customDataDict;

            try
            {
                // Reads the folder's custom data as a binary-serialized string dictionary. A null
                // buffer, corrupt data or a type rejected by CustomDataBinder ends in the catch.
                // The catch returns an empty dictionary, so ReceiveRzResponse then works with
                // _NOT_SET values.
                using (MemoryStream ms = new MemoryStream(ccFolder.GetCustomData()))
                {
                    BinaryFormatter bf = new BinaryFormatter();
                    bf.Binder = new CustomDataBinder();
                    customDataDict = (Dictionary<string, string>) bf.Deserialize(ms);
                }
            }
            catch (Exception ex)
            {
                customDataDict = new Dictionary<string, string>();
                LoggingService.Log(LogLevelEnum.LOG_ERROR, "GetCustomData failed : " + ex.Message);
            }

            return customDataDict;
        }

        private Result PersistAllOrderResponses(ICCTaskParameter ccTaskParameter, ICCFolder ccFolder, string targetDir)
        {
            Result opResult = new Result(false, string.Empty);

            try
            {
                // iterate through orders
                foreach (var order in ccFolder.GetOrdersWithIds(CCOrderIteratorType.CCOIT_RESPONSE, ccTaskParameter.OrderIds))
                {
                    // iterate through dataitems
                    foreach (var di in order.GetDataItems(CCDataItemDirection.CCDIR_OUTPUT))
                    {
                        // The raw bytes are passed to a binary reader that is disposed right away.
                        // ba is then the source of the text built below.
                        var ba = di.ReadBinaryData();
                        var reader = di.CreateCCBinaryReader();
                        reader.Read(ba, 0, ba.Length);
                        reader.Dispose();

                        // write to file
                        var consultantNumber = order.ElementOfOrder.ConsultantNumber;
                        var clientNumber     = order.ElementOfOrder.ClientNumber;
                        var year             = order.ElementOfOrder.Year;
                        var orderId          = order.OrderId;

                        // destEncFile, ISO-8859-1, is the target of the conversion. destFile is
                        // the encoding the received bytes are read as: IBM 850 for DALM,
                        // ISO-8859-1 otherwise. sourceEncFile, also ISO-8859-1, is handed to the
                        // encryption.
                        var destEncFile = Encoding.GetEncoding("iso-8859-1");

                        Encoding destFile = null; 
                        if (CurrentRzFolder.Definition.BasisInfo == "DALM")
                        {
                            destFile = Encoding.GetEncoding("ibm850");
                        }
                        else
                        {
                            destFile = Encoding.GetEncoding("iso-8859-1");
                        }

                        var sourceEncFile = Encoding.GetEncoding("iso-8859-1");

                        // convert from source encoding to destination encoding
                        byte[] dstBuffer = Encoding.Convert(destFile, destEncFile, ba);

                        // convert char sets
                        char[] charArray = new char[destEncFile.GetCharCount(dstBuffer, 0, dstBuffer.Length)];
                        // The bytes were converted from destFile into ISO-8859-1, which leaves
                        // them unchanged for non-DALM folders. Decoding as ISO-8859-1 gives each
                        // byte the char with the same number, so byte 0x8E becomes (char)0x8E.
                        destEncFile.GetChars(dstBuffer, 0, dstBuffer.Length, charArray, 0);
                        // Chars at the listed values are replaced by the letters given in the
                        // loop, so a non-DALM byte 0x8E ends as 'Ä' and 0x80 as '€'. The loop runs
                        // only if at least one of them occurs.
                        if (charArray.Contains((char)0x80) ||
                            charArray.Contains((char)0x8E) ||
                            charArray.Contains((char)0x99) ||
                            charArray.Contains((char)0x9A) ||
                            charArray.Contains((char)0x84) ||
                            charArray.Contains((char)0x94) ||
                            charArray.Contains((char)0x81) ||
                            charArray.Contains((char)0xE1))
                        {
                            for(int i = 0; i < charArray.Length; i++)
                            {
                                if (charArray[i] == (char)0x80)
                                {
                                    charArray[i] = '€';
                                }
                                if (charArray[i] == (char)0x8E)
                                {
                                    charArray[i] = 'Ä';
                                }
                                if (charArray[i] == (char)0x99)
                                {
                                    charArray[i] = 'Ö';
                                }
                                if (charArray[i] == (char)0x9A)
                                {
                                    charArray[i] = 'Ü';
                                }
                                if (charArray[i] == (char)0x84)
                                {
                                    charArray[i] = 'ä';
                                }
                                if (charArray[i] == (char)0x94)
                                {
                                    charArray[i] = 'ö';
                                }
                                if (charArray[i] == (char)0x81)
                                {
                                    charArray[i] = 'ü';
                                }
                                if (charArray[i] == (char)0xE1)
                                {
                                    charArray[i] = 'ß';
                                }
                            }
                        }
                        string txt = new string(charArray);

                        // Every euro sign, including those just produced from 0x80, becomes the
                        // six characters &x20AC.
                        txt = txt.Replace("€", "&x20AC");

                        // encrypt & write file
                        string destFilename = string.Format("{0}\\{1}_{2}_{3}_{4}_{5}_{6}.txt", targetDir, consultantNumber, clientNumber, year, ccFolder.FolderId, orderId, order.OrderName);
                        // Name pattern is
                        // targetDir\consultant_client_year_folderId_orderId_orderName.txt.
                        // Example: in C:\out, consultant 4711, client 12, year 5, folder 5, order
                        // 9 named X give C:\out\4711_12_5_5_9_X.txt.
                        LoggingService.Log(LogLevelEnum.LOG_DEBUG, "WriteEncrypted file : " + destFilename);

                        // The text is encrypted with ISO-8859-1 and _strSafety. A failure is only
                        // logged, and the file name is still recorded below.
                        Result r = Crypto.EncryptString(txt, destFilename, sourceEncFile, _strSafety);
                        if (!r.OpSucceeded)
                        {
                            LoggingService.Log(LogLevelEnum.LOG_ERROR, "Encrypting file failed : " + destFilename);
                        }

                        // Looks the order up by the server's order name in the folder rebuilt by
                        // InitRzFolder. An unknown name throws and ends the whole method with a
                        // failed result, and later orders stay unprocessed.
                        this._rzFolder.Orders[order.OrderName].FqResponseFilename = destFilename;
                    }
                    // Marked finished only after all its output items have been written.
                    order.SetFinished();
                }
                // Success is the result of writing the response file names back into the
                // definition. Encryption failures do not affect it.
                opResult.OpSucceeded = PersistProcessTaskDefinition();
            }
            catch (Exception ex)
            {
                LoggingService.Log(LogLevelEnum.LOG_ERROR, "PersistAllOrderResponses failed : " + ex.Message);
                opResult.OpSucceeded = false;
                opResult.ErrMsg = "PersistAllOrderResponses failed : " + ex.Message;
            }
            return opResult;
        }

        private Result PersistAllOrderResponsesSIHO(ICCTaskParameter ccTaskParameter, ICCFolder ccFolder, string targetDir)
        {
            Result opResult = new Result(false, string.Empty);

            try
            {
                // iterate through orders
                foreach (var order in ccFolder.GetOrdersWithIds(CCOrderIteratorType.CCOIT_RESPONSE, ccTaskParameter.OrderIds))
                {
                    // iterate through dataitems
                    foreach (var ccDataItem in order.GetDataItems(CCDataItemDirection.CCDIR_OUTPUT))
                    {
                        var ba = ccDataItem.ReadBinaryData();

                        // Writes ba from offset 93 and leaves out its last 4 bytes. For a
                        // 1000-byte item, 903 bytes from index 93 to 995 are written. An item
                        // shorter than 102 bytes makes the Substring below throw, and the method
                        // fails.
                        int offset = 93;
                        int length = ba.Length - 97;
                        string destFilename = string.Empty;

                        // The 9 characters at the offset, compared case-insensitively with
                        // dvshuttle, select SIHO.dvsdpws. Any other content gives SIHO.zip. Both
                        // files lie directly in targetDir.
                        if (Encoding.ASCII.GetString(ba).Substring(offset, 9).ToLower() == "dvshuttle")
                        {
                            destFilename = string.Format("{0}\\SIHO.dvsdpws", targetDir);
                        }
                        else
                        {
                            destFilename = string.Format("{0}\\SIHO.zip", targetDir);
                        }

                        // FileMode.Create overwrites an existing file, so when several items or
                        // orders produce the same name, only the last one remains.
                        using (FileStream fileStream = new FileStream(destFilename, FileMode.Create))
                        {
                            using (BinaryWriter writer = new BinaryWriter(fileStream))
                            {
                                writer.Write(ba, offset, length);
                                writer.Flush();
                                writer.Close();
                            }
                        }

                        // As in PersistAllOrderResponses, the order is looked up by name, and the
                        // written path is recorded for the definition.
                        this._rzFolder.Orders[order.OrderName].FqResponseFilename = destFilename;
                    }
                    order.SetFinished();
                }
                // Success depends only on writing the definition. The catch reuses the
                // PersistAllOrderResponses message text.
                opResult.OpSucceeded = PersistProcessTaskDefinition();
            }
            catch (Exception ex)
            {
                LoggingService.Log(LogLevelEnum.LOG_ERROR, "PersistAllOrderResponses failed : " + ex.Message);
                opResult.OpSucceeded = false;
                opResult.ErrMsg = "PersistAllOrderResponses failed : " + ex.Message;
            }
            return opResult;
        }

        private RzField CreateRzField(XElement xelement)
        {
            // name, clrtype, code, length, kzf and type are required and throw through GetAttrib
            // when missing. decimalplace defaults to 0. Type.GetType returns null for a name it
            // cannot resolve, so ClrType may be null, and an unknown type code becomes None.
            var field = new RzField
            {
                Name = GetAttrib(xelement, "name"),
                ClrType = Type.GetType(GetAttrib(xelement, "clrtype")),
                Code = GetAttrib(xelement, "code"),
                Length = Convert.ToInt32(GetAttrib(xelement, "length")),
                Kzf = GetAttrib(xelement, "kzf"),
                RzFieldType = MapRzFieldType(GetAttrib(xelement, "type")),
                DecimalPlace = HelperRoutines.SafeConvertNullableInt32(GetAttribOptional(xelement, "decimalplace", "0"))
            };

            return field;
        }

        /// <summary>
        /// Limits the BinaryFormatter in GetCustomData to the types that make up a serialized
        /// string dictionary.
        /// </summary>
        private sealed class CustomDataBinder : SerializationBinder
        {
            /// <summary>
            /// Includes the concrete type of the default string comparer, because a serialized
            /// Dictionary carries its comparer.
            /// </summary>
            private static readonly string[] AllowedTypeNames =
            {
                typeof(Dictionary<string, string>).FullName,
                typeof(KeyValuePair<string, string>).FullName,
                typeof(KeyValuePair<string, string>[]).FullName,
                EqualityComparer<string>.Default.GetType().FullName,
                typeof(string).FullName
            };

            public override Type BindToType(string assemblyName, string typeName)
            {
                // Binds a type only when its assembly name starts with mscorlib and its full name
                // is in the list. Type.GetType then resolves it with that assembly name. Every
                // other type throws SerializationException, which GetCustomData turns into an
                // empty dictionary.
                if (assemblyName != null && assemblyName.StartsWith("mscorlib") && AllowedTypeNames.Contains(typeName))
                {
                    return Type.GetType(typeName + ", " + assemblyName);
                }
                throw new SerializationException("Unexpected type in custom data : " + typeName);
            }
        }

        /// <summary>
        /// Folder currently managed. InitRzFolder sets it, SendRzTaskL2L sets its id, and the other
        /// members read it.
        /// </summary>
        private RzFolder _rzFolder;

        /// <summary>
        /// Most recent polling thread from StartProgressWatcher. Null until that method is first
        /// called.
        /// </summary>
        private RzPollingThread _pt;

        /// <summary>
        /// Watcher from StartFileSystemWatcher. Null until that method is first called.
        /// </summary>
        private FileSystemWatcher _fsw;
        #endregion
    }
}
