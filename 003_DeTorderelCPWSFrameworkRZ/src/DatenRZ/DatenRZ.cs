/*
 * Builds a per-user request file for the data centre, fills in its orders, and later turns the
 * returned data into rows of a database table. The request path starts by writing a time-stamped
 * copy of the template into a new per-user folder, with one set of entries per client. It then
 * loads RzFldMgr from that file and sets consultant, client and month range on every order, looked
 * up by the names written into the file. The byte-based SaveData overloads parse a four-level
 * delimited response into TableName using the key-to-column map in TableNameKZF, while the DataSet
 * overload rebuilds TableName from the tables it is given. The request file is read back later to
 * see whether each order got a response, and old request folders of the same user are deleted by
 * age.
 */
namespace De.Torderel.CPWS.Framework.RZ.DatenRZ
{
    using De.Torderel.CPWS.Framework.Utils.Files;
    using De.Torderel.CPWS.Framework.Utils.Helpers;
    using De.Torderel.CPWS.Framework.Utils.Logging;
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.Common;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Text.RegularExpressions;
    using System.Threading;
    using System.Xml;
    using System.Xml.Linq;

    /// <summary>
    /// Works on the shared members TableName, TableNames, RzFldMgr, MyDB, _dsData, _sdAdapter and
    /// _chFirstSep; GenerateQueryXMLFile must run before SaveData(DataSet) and
    /// CheckNumberOfReceivedOrders, because both read RzFldMgr.CurrentRzFolder.
    /// </summary>
    public class DatenRZ : DatenRZAbstract
    {
        /// <summary>
        /// Prepares a request for the consultant strBerater and the clients in strMandant over the
        /// month range, and returns the new request file path in strQueryFile. Every failure,
        /// including one passed on from the file creation, becomes a failed Result whose message is
        /// prefixed and logged; strQueryFile is null only when the file itself could not be made.
        /// An empty strMandant array fails when the first client is read and ends in the catch.
        /// </summary>
        public override Result GenerateQueryXMLFile(string strBerater, string[] strMandant, out string strQueryFile,
                                    int iAbrechnungsMonatVon, bool bCurrentYearVon, int iAbrechnungsMonatBis, bool bCurrentYearBis, bool bSubsequentCalculation
                                    , bool bDeleteResponseFileAfterImport)
        {
            LoggingService.Log(LogLevelEnum.Debug, "RZ Daten: get data.");

            // The client count decides how many copies of each template entry the file gets and
            // whether their names carry a client index; the order lookups below must use exactly
            // those names.
            Result rc = CreateCurrentQueryXmlFile(out strQueryFile, strMandant.Length);
            try
            {
                // Checked inside the try so a failed file creation goes through the same catch as
                // every other error.
                if (!rc.OpSucceeded)
                {
                    throw new DatenRZException(rc.ErrorMessage);
                }

                // Replaces any manager left from an earlier call; SaveData(DataSet) and
                // CheckNumberOfReceivedOrders later read its CurrentRzFolder.
                RzFldMgr = new RzFolderMgr();

                LoggingService.Log(LogLevelEnum.Debug, "RZ Daten using query xml : " + strQueryFile);

                // InitRzFolder is given the file just written; the lookups below assume its Orders
                // are keyed by the name attributes set in CreateCurrentQueryXmlFile.
                if (RzFldMgr.InitRzFolder(strQueryFile) != true)
                {
                    throw new DatenRZException(String.Format("RzFolder für Datei '{0}' konnte nicht initialisiert werden.", strQueryFile));
                }

                RzFolder folder = RzFldMgr.CurrentRzFolder;
                // The folder itself records only the first client, even when several clients are
                // requested.
                folder.Consultant = HelperRoutines.GetIntValue(strBerater);
                folder.Client = HelperRoutines.GetIntValue(strMandant[0]);

                folder.Definition.ComponentId = MyConfig.ComponentId;

                bool bTmp = false;

                // One client: order keys carry no client index, matching the iCount == 1 branch of
                // CreateCurrentQueryXmlFile.
                if (strMandant.Length == 1)
                {
                    // With no TableNames list, TableName is put in temporarily so the same loop
                    // serves both cases; bTmp records this so the list can be set back afterwards.
                    if (TableNames == null)
                    {
                        TableNames = new string[1];
                        TableNames[0] = TableName;
                        bTmp = true;
                    }
                    else
                    {
                        bTmp = false;
                    }

                    for (int i = 0; i < TableNames.Length; i++)
                    {
                        RzOrder order = RzFldMgr.CurrentRzFolder.Orders[TableNames[i]];
                        // Client and ClientBis both get the same number, so each order covers
                        // exactly one client.
                        order.SubsequentCalculation = bSubsequentCalculation;

                        order.MonthFrom = iAbrechnungsMonatVon;
                        order.MonthFromCurrentYear = bCurrentYearVon;
                        order.MonthTo = iAbrechnungsMonatBis;
                        order.MonthToCurrentYear = bCurrentYearBis;
                        order.Client = HelperRoutines.GetIntValue(strMandant[0]);
                        order.ClientBis = HelperRoutines.GetIntValue(strMandant[0]);
                        order.Consultant = HelperRoutines.GetIntValue(strBerater);
                        order.DeleteResponseAfterImport = bDeleteResponseFileAfterImport;

                        // When no Timestamp is set on this object, the order keeps whatever
                        // TimeStamp it already has.
                        if ( this.Timestamp != null )
                        {
                            order.TimeStamp = Timestamp;
                        }
                     }

                    // Sets TableNames back to null so later calls still take the TableName paths
                    // in CreateCurrentQueryXmlFile and SaveData.
                    if (bTmp)
                    {
                        TableNames = null;
                    }
                }
                else
                {
                    // Several clients: the same temporary list step, so the nested loops below
                    // also work with a single TableName.
                    if (TableNames == null)
                    {
                        TableNames = new string[1];
                        TableNames[0] = TableName;
                        bTmp = true;
                    }
                    else
                    {
                        bTmp = false;
                    }

                    // Keys are the table name plus the client index, e.g. TableNames A and B with
                    // two clients give A0, B0, A1, B1, the same names CreateCurrentQueryXmlFile
                    // writes; client i of strMandant goes onto every order with suffix i.
                    for (int i = 0; i < strMandant.Length; i++)
                    {
                        for (int j = 0; j < TableNames.Length; j++)
                        {
                            RzOrder order = RzFldMgr.CurrentRzFolder.Orders[TableNames[j] + i.ToString()];
                            order.SubsequentCalculation = bSubsequentCalculation;

                            order.MonthFrom = iAbrechnungsMonatVon;
                            order.MonthFromCurrentYear = bCurrentYearVon;
                            order.MonthTo = iAbrechnungsMonatBis;
                            order.MonthToCurrentYear = bCurrentYearBis;
                            order.Client = HelperRoutines.GetIntValue(strMandant[i]);
                            order.ClientBis = HelperRoutines.GetIntValue(strMandant[i]);
                            order.Consultant = HelperRoutines.GetIntValue(strBerater);
                            order.DeleteResponseAfterImport = bDeleteResponseFileAfterImport;

                            if (this.Timestamp != null)
                            {
                                order.TimeStamp = Timestamp;
                            }
                        }
                    }

                    if (bTmp)
                    {
                        TableNames = null;
                    }
                }
                // Called only after every order has been filled in, so it sees the complete set of
                // values.
                RzFldMgr.PersistProcessTaskDefinition();

                // The consultant and client column names are handed to the manager's
                // DtCreationStyle after the orders are persisted.
                RzFldMgr.DtCreationStyle.columnNameBerater = Berater;
                RzFldMgr.DtCreationStyle.columnNameMandant = Mandant;
                rc.OpSucceeded = true;
            }
            catch (Exception ex)
            {
                LoggingService.Log(LogLevelEnum.Error, "RZ Daten: Error while trying to get data: " + ex.Message);
                rc.OpSucceeded = false;
                rc.ErrorMessage = "RZ Daten: Error while trying to get data: " + ex.Message;
            }

            return rc;
        }

        /// <summary>
        /// Löscht alte Daten
        /// </summary>
        protected override void DeleteOldData()
        {
            LoggingService.Log(LogLevelEnum.Debug, "RZ Daten: delete old rz responses.");

            // A copy of the current culture in which every date pattern, including the one behind
            // the standard format "Y", becomes the folder timestamp pattern, so ParseExact with
            // "Y" below reads the same text that CreateCurrentQueryXmlFile writes with
            // ToString("yyyyMMdd_HHmmss_fff").
            CultureInfo cp = new CultureInfo(CultureInfo.CurrentCulture.Name);
            cp.DateTimeFormat.SetAllDateTimePatterns(new String[] { "yyyyMMdd_HHmmss_fff" }, 'Y');

            // An empty DataRootDir deletes nothing, and the check runs before
            // EnsureDirectoryExists, so no folder is created either.
            if (DataRootDir.Length == 0)
            {
                return;
            }

            // Cut-off point: with DaysToKeep = 7, every folder stamped at or before the moment
            // seven days ago is removed.
            DateTime dtCompare = DateTime.Now.AddDays(-DaysToKeep);

            FileIO.EnsureDirectoryExists(DataRootDir);

            string strFolderBase = Thread.CurrentPrincipal.Identity.Name;
            strFolderBase = Regex.Replace(strFolderBase, @"[\\/:*?""<>|]", string.Empty);
            String[] dirs = Directory.GetDirectories(DataRootDir);
            // Each folder has its own try, so a name that does not parse or a folder that cannot
            // be removed is logged and the remaining folders are still processed.
            foreach (var dir in dirs)
            {
                try
                {
                    // Only folders whose path contains the cleaned user name are checked; removing
                    // that name plus the underscore and keeping the last path segment leaves the
                    // timestamp, e.g. DOMAINuser_ followed by the stamp leaves just the stamp, and
                    // ParseExact throws for any other shape.
                    if ((dir.Contains(strFolderBase))
                        &&
                        DateTime.ParseExact(Path.GetFileName((dir.Replace(strFolderBase + "_", ""))), "Y", cp) <= dtCompare
                        )
                    {
                        // The two flags are passed to RemoveDirectory as they are; a failed
                        // removal is turned into an exception so it reaches the logging catch.
                        Result rc = FileIO.RemoveDirectory(dir, true, true);
                        if (!rc.OpSucceeded)
                        {
                            throw new DatenRZException(rc.ErrorMessage);
                        }
                    }
                }
                catch (System.Exception ex)
                {
                    LoggingService.Log(LogLevelEnum.Error, "RZ Daten: Error while trying to delete old rz responses: " + ex.Message);
                }
            }
        }

        /// <summary>
        /// create xml query file
        /// </summary>
        protected override Result CreateCurrentQueryXmlFile(out string currentQueryXml, Int32 iCount)
        {
            // Writes the request file for iCount clients. It copies the template, repeats its
            // entries iCount times and names them so GenerateQueryXMLFile can look them up, then
            // returns the new path in currentQueryXml, or null together with a failed Result.
            Result rc = new Result(false, string.Empty);

            try
            {
                LoggingService.Log(LogLevelEnum.Debug, "RZ Daten: entering CreateCurrentQueryXmlFile");
                DateTime dt = DateTime.Now;
                // The millisecond stamp goes into both the folder name and the file name;
                // DeleteOldData parses it back with the same pattern, so the two formats must
                // change together.
                string strNow = dt.ToString("yyyyMMdd_HHmmss_fff");

                string fqTemplateXmlRzFolderDefinition = Path.Combine(TemplateDir, QueryXmlFileName);

                LoggingService.Log(LogLevelEnum.Debug, "RZ Daten: CreateCurrentQueryXmlFile fqTemplateXmlRzFolderDefinition : " + fqTemplateXmlRzFolderDefinition);

                XmlDocument xmlQueryFile;

                // Working directory per user and request
                String currentRequestResponseDir = Path.Combine(DataRootDir, Regex.Replace(Thread.CurrentPrincipal.Identity.Name, @"[\\/:*?""<>|]", string.Empty) + "_" + strNow);

                LoggingService.Log(LogLevelEnum.Debug, "RZ Daten: CreateCurrentQueryXmlFile currentRequestResponseDir : " + currentRequestResponseDir);

                // Create working directory
                rc = CreateWorkingDirectory(currentRequestResponseDir);
                // An existing folder also counts as failure, so two requests of the same user
                // within the same millisecond can never share a folder.
                if (!rc.OpSucceeded)
                {
                    rc.ErrorMessage = "RZ Daten: CreateCurrentQueryXmlFile failed : cannot create working directory " + currentRequestResponseDir;
                    LoggingService.Log(LogLevelEnum.Error, "RZ Daten: CreateCurrentQueryXmlFile failed : cannot create working directory " + currentRequestResponseDir);
                    currentQueryXml = null;
                    rc.OpSucceeded = false;
                    return rc;
                }

                // The file name is the template name plus the same stamp, e.g. a template
                // Query.xml gives the folder path, a backslash, Query_ plus the stamp and .xml.
                currentQueryXml = string.Format("{0}\\{1}_{2}.xml",
                    currentRequestResponseDir,
                    Path.GetFileNameWithoutExtension(fqTemplateXmlRzFolderDefinition),
                    strNow);

                // load template file
                xmlQueryFile = new XmlDocument();
                // A missing or malformed template throws here and is reported by the catch with
                // currentQueryXml set to null.
                xmlQueryFile.Load(fqTemplateXmlRzFolderDefinition);
                // Top-level nodes, their children (called order here) and those children's
                // children (called field here) form three levels; nodes without children, such as
                // an XML declaration, pass through the loops unchanged.
                foreach (XmlNode folder in xmlQueryFile.ChildNodes)
                {
                    foreach (XmlNode order in folder)
                    {
                        // Counted before any copy is added, so only the template's own children
                        // are repeated.
                        int iCountOrders = 0;
                        foreach (XmlNode field in order)
                        {
                            iCountOrders++;
                        }
                        // Appends iCount - 1 deep copies of the original children, e.g. two
                        // children a, b and iCount = 3 give a, b, a, b, a, b; an iCount of 0 or 1
                        // adds nothing.
                        for (int i = 1; i < iCount; i++)
                        {
                            for (int j = 0; j < iCountOrders; j++)
                            {
                                order.AppendChild(order.ChildNodes[j].CloneNode(true));
                            }
                        }
                    }
                }

                // With a single client every field gets TableName, or the TableNames entry at its
                // position, so a template entry must not have more fields than TableNames has
                // names, or the index throws into the catch.
                if (iCount == 1)
                {
                    foreach (XmlNode folder in xmlQueryFile.ChildNodes)
                    {
                        foreach (XmlNode order in folder)
                        {
                            int iTemp = 0;
                            foreach (XmlNode field in order)
                            {
                                if (TableNames == null)
                                {
                                    field.Attributes["name"].Value = TableName;
                                }
                                else
                                {
                                    field.Attributes["name"].Value = TableNames[iTemp];
                                    iTemp++;
                                }
                            }
                        }
                    }
                }
                else
                {
                    foreach (XmlNode folder in xmlQueryFile.ChildNodes)
                    {
                        // The client counter is reset per top-level node, not per child, so
                        // numbering carries on across all fields under that node.
                        int iTempUIDMandanten = 0;
                        foreach (XmlNode order in folder)
                        {
                            int iTempTabNames = 0;
                            foreach (XmlNode field in order)
                            {
                                if (TableNames == null)
                                {
                                    // Without TableNames each field stands for one client:
                                    // TableName0, TableName1 and so on.
                                    field.Attributes["name"].Value = TableName + iTempUIDMandanten.ToString();
                                    iTempUIDMandanten++;
                                }
                                else
                                {
                                    // With TableNames the client counter moves on after the last
                                    // name, e.g. names A and B with two clients give A0, B0, A1,
                                    // B1; this relies on the copies above keeping the template
                                    // fields in TableNames order.
                                    field.Attributes["name"].Value = TableNames[iTempTabNames] + iTempUIDMandanten.ToString();
                                    if (iTempTabNames == TableNames.Length - 1)
                                    {
                                        iTempTabNames = 0;
                                        iTempUIDMandanten++;
                                    }
                                    else
                                    {
                                        iTempTabNames++;
                                    }
                                }
                            }
                        }
                    }
                }

                // Saved only after every name attribute is set.
                xmlQueryFile.Save(currentQueryXml);
            }
            catch (System.Exception ex)
            {
                rc.ErrorMessage = "RZ Daten: CreateCurrentQueryXmlFile failed : cannot create working directory " + ex.Message;
                LoggingService.Log(LogLevelEnum.Error, "RZ Daten: CreateCurrentQueryXmlFile failed : cannot create working directory " + ex.Message);
                currentQueryXml = null;
                rc.OpSucceeded = false;
                return rc;
            }

            LoggingService.Log(LogLevelEnum.Debug, "RZ Daten: leaving CreateCurrentQueryXmlFile");
            rc.ErrorMessage = string.Empty;
            rc.OpSucceeded = true;

            return rc;
        }

        /// <summary>
        /// Create working directory
        /// </summary>
        protected override Result CreateWorkingDirectory(String currentRequestResponseDir)
        {
            // Creates the request folder and refuses one that already exists; every outcome,
            // including an exception, is returned as a Result rather than thrown.
            Result rc = new Result(false, string.Empty);
            try
            {
                LoggingService.Log(LogLevelEnum.Debug, "RZ Daten: creating working directory");
                if (Directory.Exists(currentRequestResponseDir))
                {
                    rc.ErrorMessage = "Das Verzeichnis für Dateien des Abrufs / Empfangs existiert bereits." + Environment.NewLine + "Eindeutigkeit verletzt. Aktion wird abgebrochen.";
                    rc.OpSucceeded = false;
                    LoggingService.Log(LogLevelEnum.Error, string.Format("RZ Daten creating working directory: requestResponseDir {0} already exists - request is cancelled", currentRequestResponseDir));
                    return rc;
                }

                // The folder is checked again after creation, and a folder that is still missing
                // is reported as failure.
                Directory.CreateDirectory(currentRequestResponseDir);
                if (!Directory.Exists(currentRequestResponseDir))
                {
                    rc.ErrorMessage = "Verzeichnis für Abruf/Empfang konnte nicht erstellt werden.";
                    rc.OpSucceeded = false;
                    LoggingService.Log(LogLevelEnum.Error, string.Format("RZ Daten creating working directory: requestResponseDir {0} could not be created - request is cancelled", currentRequestResponseDir));
                    return rc;
                }
                rc.ErrorMessage = string.Empty;
                rc.OpSucceeded = true;
                return rc;
            }
            catch (System.Exception ex)
            {
                rc.ErrorMessage = "Fehler in CreateWorkingDirectory : " + ex.Message;
                rc.OpSucceeded = false;
                LoggingService.Log(LogLevelEnum.Error, string.Format("RZ Daten creating working directory: error while creating requestResponseDir {0} ", currentRequestResponseDir));
                return rc;
            }
        }

        public override Result SaveData(byte[] rawData)
        {
            // Replaces the contents of TableName with rows parsed from rawData. The text is split
            // on four nested levels: pieces taken with _chFirstSep, then with 'ý', then with 'ú',
            // then 'ÿ' tokens that alternate between a key from TableNameKZF and its value. Each
            // 'ý'-level piece becomes one group of rows, in which the n-th value of each key fills
            // row n. Any format or database error ends in a failed, logged Result.
            LoggingService.Log(LogLevelEnum.Debug, "Employee Daten: save data");
            Result rc = new Result(false, string.Empty);
            try
            {
                // The delete runs before the response is decoded, so a response that later fails
                // the format checks leaves TableName empty.
                string strStmt = @"DELETE FROM [" + DBScheme + "].[" + TableName + "]";
                rc = this.MyDB.ExecuteStmt(strStmt);
                if (!rc.OpSucceeded)
                {
                    throw new DatenRZException(rc.ErrorMessage);
                }

                strStmt = "SELECT * FROM [" + DBScheme + "].[" + TableName + "]";
                // The adapter filled here is the one UpdateTable uses at the end; after the delete
                // the loaded table holds only the schema.
                _dsData = MyDB.GetDataSet(strStmt, TableName, out _sdAdapter);

                string outString;
                // Decoded with _encWin1252; a response with no _chFirstSep character anywhere is
                // rejected before parsing starts.
                using (StreamReader sr = new StreamReader(new MemoryStream(rawData), _encWin1252))
                {
                    outString = sr.ReadToEnd();
                    if (!outString.Contains(_chFirstSep))
                    {
                        throw new DatenRZException("Daten haben fehlerhaftes Format!");
                    }
                }

                strStmt = "SELECT * FROM [" + DBScheme + "].[" + TableNameKZF + "]";
                // Column map: each row gives a key (prefix + KZF), a target column name (prefix +
                // Spaltenname) and a flag (prefix + Notwendig) that decides whether a short value
                // list is padded with its first value.
                DataTable dtKzf = MyDB.GetDataTable(strStmt, "KZF");

                List<string> listZeilen = new List<string>();
                List<string> listZellen = new List<string>();
                Dictionary<int, List<string>> dictZeilen = new Dictionary<int, List<string>>();
                Dictionary<int, Dictionary<string, List<string>>> dictLines = new Dictionary<int, Dictionary<string, List<string>>>();

                // Each Chunking here and below gets Get(0) before its loop, and the loop then
                // takes pieces until Remaining is zero.
                Chunking chunk = new Chunking(outString, 0);

                chunk.Get(0);

                while (chunk.Remaining > 0)
                {
                    // Every first-level piece must contain 'ý'; otherwise the whole response is
                    // rejected.
                    string strTemp = chunk.Get(_chFirstSep);
                    if (!strTemp.Contains('ý'))
                    {
                        throw new DatenRZException("Daten haben fehlerhaftes Format!");
                    }
                    listZeilen.Add(strTemp);
                }

                // The second-level pieces of all first-level pieces go into one flat list, so the
                // first-level grouping is not kept after this step.
                for (int k = 0; k < listZeilen.Count; k++)
                {
                    chunk = null;
                    chunk = new Chunking(listZeilen[k], 0);
                    chunk.Get(0);
                    while (chunk.Remaining > 0)
                    {
                        string strTemp = chunk.Get('ý');
                        // Every second-level piece must contain 'ú'.
                        if (!strTemp.Contains('ú'))
                        {
                            throw new DatenRZException("Daten haben fehlerhaftes Format!");
                        }
                        listZellen.Add(strTemp);
                    }
                }

                for (int k = 0; k < listZellen.Count; k++)
                {
                    // Any 'ý' still in the piece is removed before it is split on 'ú'.
                    listZellen[k] = listZellen[k].Replace('ý'.ToString(), "");
                    List<string> tmpList = new List<string>();

                    chunk = null;
                    chunk = new Chunking(listZellen[k], 0);
                    chunk.Get(0);
                    while (chunk.Remaining > 0)
                    {
                        string strTemp = chunk.Get('ú');
                        // Every third-level piece must contain 'ÿ'; dictZeilen keeps, for each
                        // second-level piece k, its list of third-level pieces.
                        if (!strTemp.Contains('ÿ'))
                        {
                            throw new DatenRZException("Daten haben fehlerhaftes Format!");
                        }
                        tmpList.Add(strTemp);
                    }

                    dictZeilen.Add(k, tmpList);
                }

                foreach (KeyValuePair<int, List<string>> line in dictZeilen)
                {
                    Dictionary<string, List<string>> tmpDict = new Dictionary<string, List<string>>();
                    // Each group starts with an empty list for every key in the map, so keys
                    // absent from the data still appear with no values; a key listed twice in
                    // TableNameKZF makes Add throw and the save fails.
                    foreach (DataRow row in dtKzf.Rows)
                    {
                        tmpDict.Add(row[TablePrefixKZF + "KZF"].ToString(), new List<string>());
                    }
                    for (int k = 0; k < line.Value.Count; k++)
                    {
                        string strKey = "";
                        // A trailing 'ÿ' is added so the last token is taken the same way as the
                        // others.
                        line.Value[k] = line.Value[k] + 'ÿ';
                        string strTemp = "";
                        chunk = null;
                        chunk = new Chunking(line.Value[k], 0);
                        chunk.Get(0);
                        // Tokens are read in pairs: a known key while none is pending becomes the
                        // pending key, and the next token, whatever it is, becomes its value;
                        // other tokens are skipped. For example, K1ÿ5ÿxÿK2ÿ7 gives K1 [5] and K2
                        // [7] and drops x. The pending key is reset for each third-level piece,
                        // and values of one key from several pieces are appended in order.
                        while (chunk.Remaining > 0)
                        {
                            strTemp = chunk.Get('ÿ');
                            if (tmpDict.ContainsKey(strTemp) && strKey == "")
                            {
                                strKey = strTemp;
                            }
                            else if (strKey != "")
                            {
                                tmpDict[strKey].Add(strTemp);
                                strTemp = "";
                                strKey = "";
                            }
                        }
                    }
                    dictLines.Add(line.Key, tmpDict);
                }

                // Built from the same map rows as the group dictionaries, so every key met below
                // has an entry.
                Dictionary<string, Spalten> dictCols = new Dictionary<string, Spalten>();
                foreach (DataRow row in dtKzf.Rows)
                {
                    Spalten tmp;
                    tmp.strColName = row[TablePrefixKZF + "Spaltenname"].ToString().Trim();
                    tmp.bNeccessary = (HelperRoutines.GetIntValue(row[TablePrefixKZF + "Notwendig"]) != 0);
                    dictCols.Add(row[TablePrefixKZF + "KZF"].ToString(), tmp);
                }
                foreach (KeyValuePair<int, Dictionary<string, List<String>>> line in dictLines)
                {
                    // A group makes as many rows as its longest value list; a group with no values
                    // makes no row.
                    int iMaxLength = 0;
                    foreach (KeyValuePair<string, List<string>> cell in line.Value)
                    {
                        if (cell.Value.Count > iMaxLength)
                        {
                            iMaxLength = cell.Value.Count;
                        }
                    }
                    for (int i = 0; i < iMaxLength; i++)
					{
						DataRow newRow = _dsData.Tables[TableName].NewRow();

						foreach (KeyValuePair<string, List<string>> cell in line.Value)
						{
							// A necessary key that has run out of values but has at least one
							// repeats its first value, e.g. necessary K1 [A] and K2 [x, y] give
							// rows (A, x) and (A, y); a key that is not necessary leaves its
							// column unset in the later rows.
							if ((cell.Value.Count <= i) && dictCols[cell.Key].bNeccessary && (cell.Value.Count != 0))
							{
								// An empty string is stored as DBNull rather than as an empty
								// value.
								if( cell.Value[0].ToString() == "" )
								{
									newRow[dictCols[cell.Key].strColName] = DBNull.Value;
								}
								else
								{
									newRow[dictCols[cell.Key].strColName] = cell.Value[0];
								}
							}
							else if (cell.Value.Count > i)
							{
								// Usual case: value i of the key goes into row i.
								if( cell.Value[i].ToString() == "" )
								{
									newRow[dictCols[cell.Key].strColName] = DBNull.Value;
								}
								else
								{
									newRow[dictCols[cell.Key].strColName] = cell.Value[i];
								}
							}					
						}

						_dsData.Tables[TableName].Rows.Add(newRow);
					}
				}

				// Only here do the parsed rows reach the database, so an exception anywhere
				// earlier writes none of them.
				this.MyDB.UpdateTable(_sdAdapter, _dsData, TableName);
				rc.OpSucceeded = true;
			}
			catch (Exception ex)
			{
				rc.OpSucceeded = false;
				LoggingService.Log(LogLevelEnum.Error, "Employee Daten save data: Data could not be saved: " + ex.Message);
				rc.ErrorMessage = "Employee Daten save data: Data could not be saved: " + ex.Message;
			}

            return rc;
        }

        public override Result SaveData(byte[] rawData, bool bDeleteTable)
        {
            // Parses and stores the response like SaveData(byte[]); bDeleteTable decides whether
            // TableName is emptied first or the new rows are added to what is already there.
            LoggingService.Log(LogLevelEnum.Debug, "Employee Daten: save data");
            Result rc = new Result(false, string.Empty);
            try
            {
                String strStmt;

                if (bDeleteTable)
                {
                    strStmt = @"DELETE FROM [" + DBScheme + "].[" + TableName + "]";
                    rc = this.MyDB.ExecuteStmt(strStmt);
                    if (!rc.OpSucceeded)
                    {
                        throw new DatenRZException(rc.ErrorMessage);
                    }

                    strStmt = "SELECT * FROM [" + DBScheme + "].[" + TableName + "]";
                    _dsData = MyDB.GetDataSet(strStmt, TableName, out _sdAdapter);
                }
                else
                {
                    // Without the delete, only one existing row is loaded so the dataset and
                    // adapter get the table's shape; that row stays unchanged, so the update at
                    // the end writes only the new rows.
                    strStmt = "SELECT TOP(1)* FROM [" + DBScheme + "].[" + TableName + "]";
                    _dsData = MyDB.GetDataSet(strStmt, TableName, out _sdAdapter);
                }

                string outString;
                using (StreamReader sr = new StreamReader(new MemoryStream(rawData), _encWin1252))
                {
                    outString = sr.ReadToEnd();
                    // Same check as in SaveData(byte[]): no _chFirstSep at all means a rejected
                    // response.
                    if (!outString.Contains(_chFirstSep))
                    {
                        throw new DatenRZException("Daten haben fehlerhaftes Format!");
                    }
                }

                strStmt = "SELECT * FROM [" + DBScheme + "].[" + TableNameKZF + "]";
                DataTable dtKzf = MyDB.GetDataTable(strStmt, "KZF");

                List<string> listZeilen = new List<string>();
                List<string> listZellen = new List<string>();
                Dictionary<int, List<string>> dictZeilen = new Dictionary<int, List<string>>();
                Dictionary<int, Dictionary<string, List<string>>> dictLines = new Dictionary<int, Dictionary<string, List<string>>>();

                Chunking chunk = new Chunking(outString, 0);

                chunk.Get(0);

                while (chunk.Remaining > 0)
                {
                    string strTemp = chunk.Get(_chFirstSep);
                    // First-level pieces must contain 'ý', second-level ones 'ú' and third-level
                    // ones 'ÿ', exactly as in SaveData(byte[]).
                    if (!strTemp.Contains('ý'))
                    {
                        throw new DatenRZException("Daten haben fehlerhaftes Format!");
                    }
                    listZeilen.Add(strTemp);
                }

                for (int k = 0; k < listZeilen.Count; k++)
                {
                    chunk = null;
                    chunk = new Chunking(listZeilen[k], 0);
                    chunk.Get(0);
                    while (chunk.Remaining > 0)
                    {
                        // Second-level pieces from all first-level pieces end up in one flat list,
                        // each later forming its own group of rows.
                        string strTemp = chunk.Get('ý');
                        if (!strTemp.Contains('ú'))
                        {
                            throw new DatenRZException("Daten haben fehlerhaftes Format!");
                        }
                        listZellen.Add(strTemp);

                    }
                }

                for (int k = 0; k < listZellen.Count; k++)
                {
                    listZellen[k] = listZellen[k].Replace('ý'.ToString(), "");
                    List<string> tmpList = new List<string>();

                    chunk = null;
                    chunk = new Chunking(listZellen[k], 0);
                    chunk.Get(0);
                    while (chunk.Remaining > 0)
                    {
                        string strTemp = chunk.Get('ú');
                        if (!strTemp.Contains('ÿ'))
                        {
                            throw new DatenRZException("Daten haben fehlerhaftes Format!");
                        }
                        tmpList.Add(strTemp);
                    }

                    dictZeilen.Add(k, tmpList);
                }

                foreach (KeyValuePair<int, List<string>> line in dictZeilen)
                {
                    Dictionary<string, List<string>> tmpDict = new Dictionary<string, List<string>>();
                    foreach (DataRow row in dtKzf.Rows)
                    {
                        tmpDict.Add(row[TablePrefixKZF + "KZF"].ToString(), new List<string>());
                    }
                    for (int k = 0; k < line.Value.Count; k++)
                    {
                        string strKey = "";
                        // The added 'ÿ' lets the last token be read like the others; keys and
                        // values then pair up as in SaveData(byte[]).
                        line.Value[k] = line.Value[k] + 'ÿ';
                        string strTemp = "";

                        chunk = null;
                        chunk = new Chunking(line.Value[k], 0);
                        chunk.Get(0);
                        while (chunk.Remaining > 0)
                        {
                            strTemp = chunk.Get('ÿ');
                            if (tmpDict.ContainsKey(strTemp) && strKey == "")
                            {
                                strKey = strTemp;
                            }
                            else if (strKey != "")
                            {
                                tmpDict[strKey].Add(strTemp);
                                strTemp = "";
                                strKey = "";
                            }
                        }
                    }
                    dictLines.Add(line.Key, tmpDict);
                }

                Dictionary<string, Spalten> dictCols = new Dictionary<string, Spalten>();
                foreach (DataRow row in dtKzf.Rows)
                {
                    Spalten tmp;
                    tmp.strColName = row[TablePrefixKZF + "Spaltenname"].ToString().Trim();
                    tmp.bNeccessary = (HelperRoutines.GetIntValue(row[TablePrefixKZF + "Notwendig"]) != 0);
                    dictCols.Add(row[TablePrefixKZF + "KZF"].ToString(), tmp);
                }
                foreach (KeyValuePair<int, Dictionary<string, List<String>>> line in dictLines)
                {
                    int iMaxLength = 0;
                    foreach (KeyValuePair<string, List<string>> cell in line.Value)
                    {
                        if (cell.Value.Count > iMaxLength)
                        {
                            iMaxLength = cell.Value.Count;
                        }
                    }
                    for (int i = 0; i < iMaxLength; i++)
                    {
                        DataRow newRow = _dsData.Tables[TableName].NewRow();

                        foreach (KeyValuePair<string, List<string>> cell in line.Value)
                        {
                            // A necessary key with fewer values than the group has rows repeats
                            // its first value; other keys leave later columns unset.
                            if ((cell.Value.Count <= i) && dictCols[cell.Key].bNeccessary && (cell.Value.Count != 0))
                            {
                                if (cell.Value[0].ToString() == "")
                                {
                                    newRow[dictCols[cell.Key].strColName] = DBNull.Value;
                                }
                                else
                                {
                                    newRow[dictCols[cell.Key].strColName] = cell.Value[0];
                                }
                            }
                            else if (cell.Value.Count > i)
                            {
                                if (cell.Value[i].ToString() == "")
                                {
                                    newRow[dictCols[cell.Key].strColName] = DBNull.Value;
                                }
                                else
                                {
                                    newRow[dictCols[cell.Key].strColName] = cell.Value[i];
                                }
                            }
                        }

                        _dsData.Tables[TableName].Rows.Add(newRow);
                    }
                }

                // All new rows are written through the adapter in this one call.
                this.MyDB.UpdateTable(_sdAdapter, _dsData, TableName);
                rc.OpSucceeded = true;
            }
            catch (Exception ex)
            {
                rc.OpSucceeded = false;
                LoggingService.Log(LogLevelEnum.Error, "Employee Daten save data: Data could not be saved: " + ex.Message);
                rc.ErrorMessage = "Employee Daten save data: Data could not be saved: " + ex.Message;
            }

            return rc;
        }

        public override Result SaveData(byte[] rawData, bool bDeleteTable, bool bUseBUH1Separator)
        {
            // Works like SaveData(byte[], bool), except that it first sets the first-level
            // separator.
            LoggingService.Log(LogLevelEnum.Debug, "Employee Daten: save data");
            Result rc = new Result(false, string.Empty);

            // bUseBUH1Separator selects '\x18', otherwise '?' is used; the choice holds for this
            // call alone, so the shared _chFirstSep of the other overloads and of other threads
            // stays as it is.
            char chFirstSep;
            if (bUseBUH1Separator)
            {
                chFirstSep = '\x18';
            }
            else
            {
                chFirstSep = '?';
            }

            try
            {
                String strStmt;

                if (bDeleteTable)
                {
                    strStmt = @"DELETE FROM [" + DBScheme + "].[" + TableName + "]";
                    rc = this.MyDB.ExecuteStmt(strStmt);
                    if (!rc.OpSucceeded)
                    {
                        throw new DatenRZException(rc.ErrorMessage);
                    }

                    strStmt = "SELECT * FROM [" + DBScheme + "].[" + TableName + "]";
                    _dsData = MyDB.GetDataSet(strStmt, TableName, out _sdAdapter);
                }
                else
                {
                    strStmt = "SELECT TOP(1)* FROM [" + DBScheme + "].[" + TableName + "]";
                    _dsData = MyDB.GetDataSet(strStmt, TableName, out _sdAdapter);
                }

                string outString;
                using (StreamReader sr = new StreamReader(new MemoryStream(rawData), _encWin1252))
                {
                    outString = sr.ReadToEnd();
                    // Checked against the separator just chosen, so data written with the other
                    // separator is rejected here.
                    if (!outString.Contains(chFirstSep))
                    {
                        throw new DatenRZException("Daten haben fehlerhaftes Format!");
                    }
                }

                strStmt = "SELECT * FROM [" + DBScheme + "].[" + TableNameKZF + "]";
                DataTable dtKzf = MyDB.GetDataTable(strStmt, "KZF");

                List<string> listZeilen = new List<string>();
                List<string> listZellen = new List<string>();
                Dictionary<int, List<string>> dictZeilen = new Dictionary<int, List<string>>();
                Dictionary<int, Dictionary<string, List<string>>> dictLines = new Dictionary<int, Dictionary<string, List<string>>>();

                Chunking chunk = new Chunking(outString, 0);

                chunk.Get(0);

                while (chunk.Remaining > 0)
                {
                    // From here on the parsing matches the other overloads: four levels, tokens
                    // paired into key and value, one group of rows per second-level piece.
                    string strTemp = chunk.Get(chFirstSep);
                    if (!strTemp.Contains('ý'))
                    {
                        throw new DatenRZException("Daten haben fehlerhaftes Format!");
                    }
                    listZeilen.Add(strTemp);
                }

                for (int k = 0; k < listZeilen.Count; k++)
                {
                    chunk = null;
                    chunk = new Chunking(listZeilen[k], 0);
                    chunk.Get(0);
                    while (chunk.Remaining > 0)
                    {
                        string strTemp = chunk.Get('ý');
                        if (!strTemp.Contains('ú'))
                        {
                            throw new DatenRZException("Daten haben fehlerhaftes Format!");
                        }
                        listZellen.Add(strTemp);

                    }
                }

                for (int k = 0; k < listZellen.Count; k++)
                {
                    listZellen[k] = listZellen[k].Replace('ý'.ToString(), "");
                    List<string> tmpList = new List<string>();

                    chunk = null;
                    chunk = new Chunking(listZellen[k], 0);
                    chunk.Get(0);
                    while (chunk.Remaining > 0)
                    {
                        string strTemp = chunk.Get('ú');
                        if (!strTemp.Contains('ÿ'))
                        {
                            throw new DatenRZException("Daten haben fehlerhaftes Format!");
                        }
                        tmpList.Add(strTemp);
                    }

                    dictZeilen.Add(k, tmpList);
                }

                foreach (KeyValuePair<int, List<string>> line in dictZeilen)
                {
                    Dictionary<string, List<string>> tmpDict = new Dictionary<string, List<string>>();
                    foreach (DataRow row in dtKzf.Rows)
                    {
                        tmpDict.Add(row[TablePrefixKZF + "KZF"].ToString(), new List<string>());
                    }
                    for (int k = 0; k < line.Value.Count; k++)
                    {
                        string strKey = "";
                        // Trailing 'ÿ' added so the last value of the piece is read as a token.
                        line.Value[k] = line.Value[k] + 'ÿ';
                        string strTemp = "";

                        chunk = null;
                        chunk = new Chunking(line.Value[k], 0);
                        chunk.Get(0);
                        while (chunk.Remaining > 0)
                        {
                            strTemp = chunk.Get('ÿ');
                            if (tmpDict.ContainsKey(strTemp) && strKey == "")
                            {
                                strKey = strTemp;
                            }
                            else if (strKey != "")
                            {
                                tmpDict[strKey].Add(strTemp);
                                strTemp = "";
                                strKey = "";
                            }
                        }
                    }
                    dictLines.Add(line.Key, tmpDict);
                }

                Dictionary<string, Spalten> dictCols = new Dictionary<string, Spalten>();
                foreach (DataRow row in dtKzf.Rows)
                {
                    Spalten tmp;
                    tmp.strColName = row[TablePrefixKZF + "Spaltenname"].ToString().Trim();
                    tmp.bNeccessary = (HelperRoutines.GetIntValue(row[TablePrefixKZF + "Notwendig"]) != 0);
                    dictCols.Add(row[TablePrefixKZF + "KZF"].ToString(), tmp);
                }
                foreach (KeyValuePair<int, Dictionary<string, List<String>>> line in dictLines)
                {
                    int iMaxLength = 0;
                    foreach (KeyValuePair<string, List<string>> cell in line.Value)
                    {
                        if (cell.Value.Count > iMaxLength)
                        {
                            iMaxLength = cell.Value.Count;
                        }
                    }
                    for (int i = 0; i < iMaxLength; i++)
                    {
                        DataRow newRow = _dsData.Tables[TableName].NewRow();

                        foreach (KeyValuePair<string, List<string>> cell in line.Value)
                        {
                            // Padding rule as in the other overloads: only necessary keys with at
                            // least one value repeat their first value.
                            if ((cell.Value.Count <= i) && dictCols[cell.Key].bNeccessary && (cell.Value.Count != 0))
                            {
                                if (cell.Value[0].ToString() == "")
                                {
                                    newRow[dictCols[cell.Key].strColName] = DBNull.Value;
                                }
                                else
                                {
                                    newRow[dictCols[cell.Key].strColName] = cell.Value[0];
                                }
                            }
                            else if (cell.Value.Count > i)
                            {
                                if (cell.Value[i].ToString() == "")
                                {
                                    newRow[dictCols[cell.Key].strColName] = DBNull.Value;
                                }
                                else
                                {
                                    newRow[dictCols[cell.Key].strColName] = cell.Value[i];
                                }
                            }
                        }

                        _dsData.Tables[TableName].Rows.Add(newRow);
                    }
                }

                // One adapter update writes every row added above.
                this.MyDB.UpdateTable(_sdAdapter, _dsData, TableName);
                rc.OpSucceeded = true;
            }
            catch (Exception ex)
            {
                rc.OpSucceeded = false;
                LoggingService.Log(LogLevelEnum.Error, "Employee Daten save data: Data could not be saved: " + ex.Message);
                rc.ErrorMessage = "Employee Daten save data: Data could not be saved: " + ex.Message;
            }

            return rc;
        }

        /// <summary>
        /// save data
        /// </summary>
        /// <param name="dsData"></param>
        /// <returns></returns>
        public override Result SaveData(DataSet dsData)
        {
            // Tabelle aus vorherigen Ergebnissen löschen
            bool bTmp = true;
            // TableName is dropped before anything else and rebuilt from the first DataTable of
            // dsData; an empty dsData leaves no table at all while the drop's success is still
            // returned.
            Result rc = this.MyDB.DropTable(TableName, DBScheme);
            try
            {
                if (!rc.OpSucceeded)
                {
                    throw new DatenRZException(rc.ErrorMessage);
                }
                // Every DataTable is written into the one TableName; the first also creates the
                // table, and the rest are only inserted.
                foreach (DataTable dT in dsData.Tables)
                {
                    string sTn = dT.TableName;
                    if (bTmp) // Erstellen der Tabelle
                    {
                        // Decimal places per field come from the order whose key equals this
                        // DataTable's name, so each table name must be an order key of the current
                        // folder; the keys get TablePrefix through EnsurePrefix before the map is
                        // passed on.
                        Dictionary<string, int> dict = this.RzFldMgr.CurrentRzFolder.Orders[dT.TableName].GetFieldNameToDecimalPlace();
                        Dictionary<string, int> tmpDict = new Dictionary<string, int>();
                        // _ABR_INTERVAL is renamed with TablePrefix in every table, the first one
                        // and all later ones.
                        if (dT.Columns.Contains("_ABR_INTERVAL"))
                        {
                            dT.Columns["_ABR_INTERVAL"].ColumnName = HelperRoutines.EnsurePrefix(TablePrefix, dT.Columns["_ABR_INTERVAL"].ColumnName);
                        }

                        foreach (var item in dict)
                        {
                            tmpDict.Add(HelperRoutines.EnsurePrefix(TablePrefix, item.Key), item.Value);
                        }

                        if (dT.Columns.Contains(Abrechnungsmonat))
                        {
                            // The month column is overwritten in every row with year × 100 +
                            // MonthFrom, using the current year when MonthFromCurrentYear is true
                            // and the previous year otherwise; e.g. MonthFrom 3 gives the
                            // four-digit year followed by 03. A null MonthFromCurrentYear or
                            // MonthFrom makes Value throw and fails the save.
                            Nullable<bool> operand = this.RzFldMgr.CurrentRzFolder.Orders[dT.TableName].MonthFromCurrentYear;
                            int iYear = (operand.Value == false) ? DateTime.Now.AddYears(-1).Year : DateTime.Now.Year;
                            int i = iYear * 100 + this.RzFldMgr.CurrentRzFolder.Orders[dT.TableName].MonthFrom.Value;
                            foreach (DataRow row in dT.Rows)
                            {
                                row[Abrechnungsmonat] = i;
                            }

                        }

                        // TablePrefix is passed to CreateTableAddIdColumn only when it is not
                        // empty.
                        if (TablePrefix != "")
                        {
                            rc = this.MyDB.CreateTableAddIdColumn(DBScheme, TableName, dT, tmpDict, TablePrefix);
                        }
                        else
                        {
                            rc = this.MyDB.CreateTableAddIdColumn(DBScheme, TableName, dT, tmpDict);
                        }

                        if (!rc.OpSucceeded)
                        {
                            throw new DatenRZException(rc.ErrorMessage);
                        }
                        // Cleared only after a successful create, so every later DataTable goes to
                        // the insert-only branch.
                        bTmp = false;
                    }
                    else
                    {
                        if (dT.Columns.Contains("_ABR_INTERVAL"))
                        {
                            dT.Columns["_ABR_INTERVAL"].ColumnName = HelperRoutines.EnsurePrefix(TablePrefix, dT.Columns["_ABR_INTERVAL"].ColumnName);
                        }

                        if (dT.Columns.Contains(Abrechnungsmonat))
                        {
                            // Later tables get the same month value rule, taken from the order
                            // that matches their own name.
                            Nullable<bool> operand = this.RzFldMgr.CurrentRzFolder.Orders[dT.TableName].MonthFromCurrentYear;
                            int iYear = (operand.Value == false) ? DateTime.Now.AddYears(-1).Year : DateTime.Now.Year;
                            int i = iYear * 100 + this.RzFldMgr.CurrentRzFolder.Orders[dT.TableName].MonthFrom.Value;
                            foreach (DataRow row in dT.Rows)
                            {
                                row[Abrechnungsmonat] = i;
                            }

                        }
                    }
                    // The DataTable carries the target name only for the insert and gets its own
                    // name back right after.
                    dT.TableName = TableName;

                    rc = this.MyDB.InsertRows(TableName, DBScheme, dT);

                    dT.TableName = sTn; // has to be renamed, else only one table will be in the Set

                    // The insert result is checked only after the name is restored, so the DataSet
                    // keeps its table names even when the insert fails.
                    if (!rc.OpSucceeded)
                    {
                        throw new DatenRZException(rc.ErrorMessage);
                    }
                }
            }
            catch (Exception ex)
            {
                LoggingService.Log(LogLevelEnum.Error, "DALM Daten.SaveData: Data could not be saved: " + ex.Message);
                rc.ErrorMessage = "DALM Daten.SaveData: Data could not be saved: " + ex.Message;
                rc.OpSucceeded = false;
            }
            return rc;
        }

        public override Result CheckNumberOfReceivedOrders()
        {
            // Starts as success and is only ever set to false, so a single order without a
            // response file name fails the check; an unreadable request file or a null RzFldMgr
            // also ends as failure through the catch.
            Result rc = new Result(true, string.Empty);

            try
            {
                LoggingService.Log(LogLevelEnum.Debug, "RZ Daten: check the number of the received orders");
                // Reads the request file recorded in the current folder definition, which needs
                // GenerateQueryXMLFile to have set up RzFldMgr first.
                XDocument xdoc = XDocument.Load(RzFldMgr.CurrentRzFolder.Definition.FqXmlRequestFile);
                // The first id attribute of any folder element is set to the current folder id in
                // the loaded copy; with no such attribute First throws and the check fails.
                xdoc.Descendants("folder").Attributes("id").Select(element => element).First().Value = RzFldMgr.CurrentRzFolder.Id.ToString();

                // Every order key is compared with the name attribute of every order element; an
                // order with no matching element does not fail the check.
                foreach (KeyValuePair<string, RzOrder> order in RzFldMgr.CurrentRzFolder.Orders)
                {
                    string sTn = order.Key;
                    foreach (XAttribute node in xdoc.Descendants("order").Attributes("name").Select(attribute => attribute))
                    {
                        // A matching element whose responsefilename attribute is empty counts as
                        // an order without a response; an element lacking that attribute throws,
                        // and the check fails with the exception message.
                        if ((node.Value == sTn) && (node.Parent.Attribute("responsefilename").Value == ""))
                        {
                            rc.OpSucceeded = false;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LoggingService.Log(LogLevelEnum.Error, "RZ Daten: Checking for all orders failed : " + ex.Message);
                rc.OpSucceeded = false;
                rc.ErrorMessage = "Checking for all orders failed : " + ex.Message;
            }
            return rc;
        }
    }
}
