/*
 * Loads one XML file of SQL templates into a cached XmlDocument and turns its tagged elements into
 * ready-to-run statements. Each query method first loads the file if no document is held yet, then
 * takes the first element with the wanted tag. It copies that element's text, or the text of each
 * of its children for multi-statement tags, into StringBuilders and passes them to
 * ReplaceSqlValues to fill the placeholders. The document is loaded only once per instance, so the
 * file chosen by the first call stays in use for every later call, whatever mode or version those
 * calls pass. Failures are logged and reported through Result instead of being thrown.
 */
using System;
using System.Text;
using System.Xml;
using System.IO;
using System.Collections.Generic;
using De.Torderel.CPWS.Framework.Utils;
using Torderel.Custom.Pws.LuG2LODAS.Business.Enums;


namespace Torderel.Custom.Pws.LuG2LODAS.Business.Xml
{
    /// <summary>
    /// One instance holds at most one parsed template file, so callers that need templates from
    /// different files must use separate instances.
    /// </summary>
    public class XmlData
    {
        #region Eigenschaften
        /// <summary>
        /// Set by the first successful load and never replaced afterwards; every query method tests
        /// it for null to decide whether to load a file at all.
        /// </summary>
        private XmlDocument _xmlDoc = null;
        public XmlDocument Xmldoc { get { return _xmlDoc; } }
       #endregion

        #region Features
        /// <summary>
        /// Read only by the one-argument LoadXmlFile; the query methods call the two-argument
        /// overload with true and ignore this field.
        /// </summary>
        public bool _bSignature = true;
        #endregion

        #region Methoden

        ~XmlData()
        {
            if (_xmlDoc != null)
            {
                _xmlDoc = null;
            }
        }

        /// <summary>
        /// Resolves both the template file and PublicKey.xml under KonfigDir, and both must exist
        /// even when the file is loaded without a signature check. If a document is already held,
        /// nothing is read, and OpSucceeded stays false with an empty message. With the signature
        /// check on, the whole key file is read as one string and given to XmlHelper.SecureLoadXml
        /// together with the template path.
        /// </summary>
        public Result LoadXmlFile(String xmlFileName)
        {
            Result res = new Result(false, "");
            try
            {   

                string xmlFilePath = Path.Combine(Common.AppCyrofenConfig.KonfigDir, xmlFileName);
                string xmlKeyPath = Path.Combine(Common.AppCyrofenConfig.KonfigDir, "PublicKey.xml");
                if ((File.Exists(xmlFilePath)) && ( (File.Exists(xmlKeyPath))))
                {
                    if (_xmlDoc == null)
                    {
                        if (_bSignature)
                        {
                            string strKey;
                            using (StreamReader sr = new StreamReader(xmlKeyPath))
                            {
                                strKey = sr.ReadToEnd();
                            }
                            _xmlDoc = XmlHelper.SecureLoadXml(xmlFilePath, strKey);
                            res.OpSucceeded = true;                                
                        }
                        else
                        {
                            _xmlDoc = new XmlDocument();
                            _xmlDoc.Load(xmlFilePath);
                            res.OpSucceeded = true;                                
                        }
                    }

                }
                else
                {
                    LoggingService.Log(LogLevelEnum.E_ERROR, "XmlData.LoadXmlFile(...): " + XmlErrorMessageTranslator.GetMessageValue("131"));
                    res.ErrMsg = XmlErrorMessageTranslator.GetMessageValue("131");
                }

            }
            catch (Exception ex)
            {
                LoggingService.Log(LogLevelEnum.E_ERROR, "XmlData.LoadXmlFile(...): " + ex.Message);
                // The exception text becomes the caller's error message, so a bad signature or
                // malformed XML shows up here rather than as a throw.
                res.ErrMsg = ex.Message;
            }
            return res;
        }
        /// <summary>
        /// Behaves like the overload above, but the caller chooses per call whether SecureLoadXml
        /// is used. Every query method in this class passes true.
        /// </summary>
        public Result LoadXmlFile(String xmlFileName, bool isSigned)
        {
            Result res = new Result(false, "");
            try
            {   

                string xmlFilePath = Path.Combine(Common.AppCyrofenConfig.KonfigDir, xmlFileName);
                string xmlKeyPath = Path.Combine(Common.AppCyrofenConfig.KonfigDir, "PublicKey.xml");
                if ((File.Exists(xmlFilePath)) && ((File.Exists(xmlKeyPath))))
                {
                    if (_xmlDoc == null)
                    {
                        if (isSigned)
                        {
                            string strKey;
                            using (StreamReader sr = new StreamReader(xmlKeyPath))
                            {
                                strKey = sr.ReadToEnd();
                            }
                            _xmlDoc = XmlHelper.SecureLoadXml(xmlFilePath, strKey);
                            res.OpSucceeded = true;
                        }
                        else
                        {
                            _xmlDoc = new XmlDocument();
                            _xmlDoc.Load(xmlFilePath);
                            res.OpSucceeded = true;
                        }
                    }

                }
                else
                {
                    LoggingService.Log(LogLevelEnum.E_ERROR, "XmlData.LoadXmlFile(...): " + XmlErrorMessageTranslator.GetMessageValue("131"));
                    res.ErrMsg = XmlErrorMessageTranslator.GetMessageValue("131");
                }

            }
            catch (Exception ex)
            {
                LoggingService.Log(LogLevelEnum.E_ERROR, "XmlData.LoadXmlFile(...): " + ex.Message);
                res.ErrMsg = ex.Message;
            }
            return res;
        }

        /// <summary>
        /// Builds the name from the enum member's text. For a member ABC the four results are ABC,
        /// TORDEREL.ABC, ABC_TMP and TORDEREL.ABC_TMP for (plain), (signature), (temp) and (temp
        /// and signature). The schema prefix always comes before the _TMP suffix.
        /// </summary>
        public String GetTableName(Lug2LodasTable table, bool isTempTable, bool isTorderelSignature)
        {
            String tableName = table.ToString();
            if (!isTempTable)
            {
                if (isTorderelSignature)
                {
                    tableName = "TORDEREL." + tableName;
                }
            }
            else
            {
                if (isTorderelSignature)
                {
                    tableName = "TORDEREL." + tableName + "_TMP";
                }
                else
                {
                    tableName = tableName + "_TMP";
                }
            }
            return tableName;
        }
        /// <summary>
        /// Handles only TM_UPDATE. Each child node under the update_&lt;table&gt; element becomes
        /// one statement, so the returned array has one entry per child in document order. If the
        /// tag is not found, stringBuilders stays null and the result still reports success.
        /// </summary>
        public Result GetSqlUpdateQuery(LuG2LodasTableModus modus, Lug2LodasTable table, MetaData metaData, out StringBuilder[] stringBuilders)
        {
            Result res = new Result(false, "");
            stringBuilders = null;
            try
            {
                string tableName = GetTableName(table, false, false);
                string temptableName = GetTableName(table, true, false);

                string tag = "";
                switch (modus)
                {
                    case LuG2LodasTableModus.TM_UPDATE:
                        tag = String.Format("update_{0}", tableName);
                        break;

                    default:
                        return null;
                }

                if (_xmlDoc == null)
                {
                    // Without a loaded document, this always loads the versioned LuG_V file,
                    // taking the version from metaData.
                    res = LoadXmlFile(String.Format(@"DBSQL\LuG_V_{0}.xml", metaData.LuGVersion),true);
                    if (res.OpSucceeded == false)
                    {
                        return res;
                    }
                }

                // Only the first element with the tag is used; any later duplicates in the file
                // are ignored.
                XmlNodeList nodeList = _xmlDoc.GetElementsByTagName(tag);
                if (nodeList.Count > 0)
                {
                    bool hasChild = nodeList[0].HasChildNodes;
                    XmlNodeList childList = nodeList[0].ChildNodes;
                    int idx = 0;
                    stringBuilders = new StringBuilder[childList.Count];
                    foreach (XmlNode xmlNode in childList)
                    {

                        StringBuilder stringBuilder = new StringBuilder();
                        stringBuilder.Append(xmlNode.InnerText);
                        // The tag was looked up with the plain table name, but the placeholders
                        // get the TORDEREL-prefixed names. For a member ABC, the lookup uses
                        // update_ABC while the SQL receives TORDEREL.ABC and TORDEREL.ABC_TMP.
                        tableName = GetTableName(table, false, true);
                        temptableName = GetTableName(table, true, true);
                        //replace with actual values
                        stringBuilder = ReplaceSqlValues(stringBuilder, tableName, temptableName, metaData);

                        //add sql
                        stringBuilders[idx] = stringBuilder;
                        idx++;
                    }
                }
                res.OpSucceeded = true;
            }
            catch (Exception ex)
            {
                LoggingService.Log(LogLevelEnum.E_ERROR, "XmlData.GetSqlUpdateQuery(...): " + ex.Message);
                res.ErrMsg = ex.Message;
            }
            return res;
        }
        /// <summary>
        /// Maps a table mode to a tag of the form create_, select_, insert_ or update_ followed by
        /// the plain or _TMP table name, then returns that element's whole text as one statement
        /// with placeholders filled.
        /// </summary>
        public Result GetSqlQuery(LuG2LodasTableModus modus, Lug2LodasTable table, MetaData metaData, out StringBuilder stringBuilder)
        {
            Result res = new Result(false, "");
            stringBuilder = null;
            try
            {
                if (_xmlDoc == null)
                {
                    res = LoadXmlFile(String.Format(@"DBSQL\LuG_V_{0}.xml", metaData.LuGVersion),true);
                    if (res.OpSucceeded == false)
                    {
                        return res;
                    }
                }

                String tableName = GetTableName(table, false, false);
                String temptableName = GetTableName(table, true, false);

                string tag = "";
                switch (modus)
                {
                    case LuG2LodasTableModus.TM_CREATE:
                        tag = String.Format("create_{0}", tableName);
                        break;

                    case LuG2LodasTableModus.TM_CREATE_TMP:
                        // The temp modes differ only in the tag: for a member ABC, TM_CREATE_TMP
                        // looks up create_ABC_TMP, while TM_CREATE looks up create_ABC.
                        tag = String.Format("create_{0}", temptableName);
                        break;

                    case LuG2LodasTableModus.TM_SELECT:
                        tag = String.Format("select_{0}", tableName);
                        break;

                    case LuG2LodasTableModus.TM_INSERT:
                        tag = String.Format("insert_{0}", tableName);
                        break;

                    case LuG2LodasTableModus.TM_INSERT_TMP:
                        tag = String.Format("insert_{0}", temptableName);
                        break;

                    case LuG2LodasTableModus.TM_UPDATE:
                        tag = String.Format("update_{0}", tableName);
                        break;

                    default:
                        break;
                }

                // A missing tag leaves stringBuilder null while OpSucceeded is still true, so
                // callers must check the builder as well as the Result.
                XmlNodeList nodeList = _xmlDoc.GetElementsByTagName(tag);
                if (nodeList.Count > 0)
                {
                    stringBuilder = new StringBuilder();
                    stringBuilder.Append(nodeList[0].InnerText);
                    // As in the update path, the substituted names carry the TORDEREL prefix even
                    // though the tag used the plain name.
                    tableName = GetTableName(table, false, true);
                    temptableName = GetTableName(table, true, true);

                    //replace with actual values
                    stringBuilder = ReplaceSqlValues(stringBuilder, tableName, temptableName, metaData);
                }
                res.OpSucceeded = true;
            }
            catch (Exception ex)
            {
                LoggingService.Log(LogLevelEnum.E_ERROR, "XmlData.GetCreateStmt(...): " + ex.Message);
                res.ErrMsg = ex.Message;
            }
            return res;
        }

        /// <summary>
        /// Looks up any tag in the file chosen by xmlMode and fills the LODAS-style placeholders
        /// plus the caller's extra pairs. The mode matters only when no document is loaded yet;
        /// after that, the cached document is searched whatever mode is passed.
        /// </summary>
        public Result GetSqlQuery(XmlMode xmlMode, String tag, MetaData metaData, Dictionary<string, string> extraReplace, out StringBuilder strStmt)
        {
            Result res = new Result(false, "");
            strStmt = null;
            try
            {  

                if (_xmlDoc == null)
                {
                    string xmlFileName = "";
                    switch (xmlMode)
                    {
                        case XmlMode.XML_CURRENT:
                            {
                                xmlFileName = @"DBSQL\DB_Current.xml";
                                break;
                            }
                        case XmlMode.XML_LODAS:
                            {
                                xmlFileName = @"DBSQL\DB_Lodas.xml";
                                break;
                            }
                        case XmlMode.XML_LUG:
                            {
                                xmlFileName = @"DBSQL\DB_LuG.xml";
                                break;
                            }
                        case XmlMode.XML_INSTITUTION:
                            {
                                // Only this single-statement overload knows the institution file,
                                // whose name is versioned like LuG_V.
                                xmlFileName = String.Format(@"DBSQL\DB_Institutionsdaten_V_{0}.xml", metaData.LuGVersion);
                                break;
                            }
                        case XmlMode.XML_LUG_V:
                            {
                                xmlFileName = String.Format(@"DBSQL\LuG_V_{0}.xml", metaData.LuGVersion);
                                break;
                            }
                        default:
                            {
                                // An unknown mode returns a failed Result with an empty message
                                // and nothing logged.
                                return res;
                            }
                    }
                    res = LoadXmlFile(xmlFileName, true);
                    if (res.OpSucceeded == false)
                    {
                        return res;
                    }
                }

                // Text nodes, CDATA and nested elements all count toward InnerText, so the
                // statement is the concatenated text of the whole element.
                XmlNodeList nodeList = _xmlDoc.GetElementsByTagName(tag);
                if (nodeList.Count > 0)
                {
                    StringBuilder stringBuilder = new StringBuilder();
                    stringBuilder.Append(nodeList[0].InnerText);
                    //replace with actual values
                    strStmt = ReplaceSqlValues(stringBuilder, metaData, extraReplace);
                }
                res.OpSucceeded = true;
            }
            catch (Exception ex)
            {
                LoggingService.Log(LogLevelEnum.E_ERROR, "XmlData.GetSqlQuery(...): " + ex.Message);
                res.ErrMsg = ex.Message;
            }
            return res;
        }
        /// <summary>
        /// Multi-statement form of the XmlMode lookup: each child of the tagged element becomes one
        /// filled statement. This switch has no XML_INSTITUTION case, so that mode ends in the
        /// default branch and returns a failed Result.
        /// </summary>
        public Result GetSqlQuery(XmlMode xmlMode, String tag, MetaData metaData, Dictionary<string, string> extraReplace, out StringBuilder[] stringBuilders)
        {
            Result res = new Result(false, "");
            stringBuilders = null;
            try
            {  
                if (_xmlDoc == null)
                {
                    string xmlFileName = "";
                    switch (xmlMode)
                    {
                        case XmlMode.XML_CURRENT:
                            {
                                xmlFileName = @"DBSQL\DB_Current.xml";
                                break;
                            }
                        case XmlMode.XML_LODAS:
                            {
                                xmlFileName = @"DBSQL\DB_Lodas.xml";
                                break;
                            }
                        case XmlMode.XML_LUG:
                            {
                                xmlFileName = @"DBSQL\DB_LuG.xml";
                                break;
                            }
                        case XmlMode.XML_LUG_V:
                            {
                                xmlFileName = String.Format(@"DBSQL\LuG_V_{0}.xml", metaData.LuGVersion);
                                break;
                            }
                        default:
                            {
                                return res;
                            }
                    }
                    res = LoadXmlFile(xmlFileName, true);
                    if (res.OpSucceeded == false)
                    {
                        return res;
                    }
                }

                XmlNodeList nodeList = _xmlDoc.GetElementsByTagName(tag);
                if (nodeList.Count > 0)
                {
                    bool hasChild = nodeList[0].HasChildNodes;
                    XmlNodeList childList = nodeList[0].ChildNodes;

                    stringBuilders = null;
                    int idx = 0;
                    if (stringBuilders == null)
                    {
                        // Sized to the child count, so every slot is filled by the loop below in
                        // child order.
                        stringBuilders = new StringBuilder[childList.Count];
                    }
                    foreach (XmlNode xmlNode in childList)
                    {

                        StringBuilder stringBuilder = new StringBuilder();
                        stringBuilder.Append(xmlNode.InnerText);
                        //replace with actual values
                        stringBuilder = ReplaceSqlValues(stringBuilder, metaData, extraReplace);

                        //add sql
                        stringBuilders[idx] = stringBuilder;
                        idx++;
                    }
                }
                
                res.OpSucceeded = true;
            }
            catch (Exception ex)
            {
                LoggingService.Log(LogLevelEnum.E_ERROR, "XmlData.GetSqlQuery(...): " + ex.Message);
                res.ErrMsg = ex.Message;
            }
            return res;
        }
        /// <summary>
        /// Tag-only lookup that, without a loaded document, always falls back to the versioned
        /// LuG_V file; otherwise it searches whatever document this instance already holds.
        /// </summary>
        public Result GetSqlQuery(String tag, MetaData metaData, Dictionary<string, string> extraReplace, out StringBuilder stringBuilder)
        {
            Result res = new Result(false, "");
            stringBuilder = null;
            try
            {
                if (_xmlDoc == null)
                {
                    res = LoadXmlFile(String.Format(@"DBSQL\LuG_V_{0}.xml", metaData.LuGVersion), true);
                    if (res.OpSucceeded == false)
                    {
                        return res;
                    }
                }
                
                XmlNodeList nodeList = _xmlDoc.GetElementsByTagName(tag);
                if (nodeList.Count > 0)
                {
                    StringBuilder builder = new StringBuilder();
                    builder.Append(nodeList[0].InnerText);
                   //replace with actual values
                    stringBuilder = ReplaceSqlValues(builder, metaData, extraReplace);
                }
                res.OpSucceeded = true;
            }
            catch (Exception ex)
            {
                LoggingService.Log(LogLevelEnum.E_ERROR, "XmlData.GetSqlQuery(...): " + ex.Message);
                res.ErrMsg = ex.Message;
            }
            return res;
        }

        /// <summary>
        /// Edits the given builder in place, because StringBuilder.Replace changes and returns the
        /// same instance, so the argument and the returned value are one object. Standard
        /// placeholders take LODAS numbers here, unlike the table-name overload, which uses LuG
        /// numbers for &lt;berater&gt; and &lt;mandant&gt;. If metaData is null, only the extra
        /// pairs are applied.
        /// </summary>
        private StringBuilder ReplaceSqlValues(StringBuilder stringBuilder, MetaData metaData, Dictionary<string, string> extraReplace)
        {
            StringBuilder strRes = stringBuilder;
            try
            {
                if (metaData != null)
                {
                    Int32 specMandant = 0;
                    // Falls back to the regular client when no special client is set. For example,
                    // ClientLODASSpec 0 and ClientLODAS 4711 give 4711, while ClientLODASSpec 12
                    // gives 12.
                    specMandant = (metaData.ClientLODASSpec > 0) ? metaData.ClientLODASSpec : metaData.ClientLODAS;
                    
                    // The order cannot cause partial matches: each placeholder ends in '>', so
                    // <mandant> never matches inside <mandant_spec>, and <fromdate> never matches
                    // inside <lstfromdate>, where 'lst' stands between '<' and 'fromdate'.
                    strRes = strRes.Replace("<berater>", metaData.ConsultLODAS.ToString());
                    strRes = strRes.Replace("<mandant>", metaData.ClientLODAS.ToString());
                    strRes = strRes.Replace("<mandant_spec>", metaData.ClientLODASSpec.ToString());
                    strRes = strRes.Replace("<berater_lug>", metaData.ConsultLuG.ToString());
                    strRes = strRes.Replace("<mandant_lug>", metaData.ClientLuG.ToString());
                    strRes = strRes.Replace("<specmandant>", specMandant.ToString());
                    // Dates are inserted as eight digits (year, month, day) with no separators, so
                    // any quoting must come from the template text itself.
                    strRes = strRes.Replace("<fromdate>", metaData.DateFrom.ToString("yyyyMMdd"));
                    strRes = strRes.Replace("<todate>", metaData.DateTo.ToString("yyyyMMdd"));                    
                    // The boolean is written as 1 or 0 so templates can compare it directly to a
                    // numeric value.
                    strRes = strRes.Replace("<applyLA>", (metaData.ApplyLA ? 1 : 0).ToString());
                    strRes = strRes.Replace("<lstfromdate>", metaData.LSTDateFrom.ToString("yyyyMMdd"));
                    strRes = strRes.Replace("<lsttodate>", metaData.LSTDateTo.ToString("yyyyMMdd"));
                }
                // Extra pairs run after the standard placeholders, so a key equal to one of those
                // tags finds nothing left to replace. A key may also match text produced by an
                // earlier replacement.
                if (extraReplace != null)
                {
                    foreach (KeyValuePair<string, string> pair in extraReplace)
                    {
                        // StringBuilder.Replace throws for an empty search string, so empty keys
                        // are skipped rather than aborting the whole substitution.
                        if (String.IsNullOrEmpty(pair.Key) == false)
                        {
                            strRes = strRes.Replace(pair.Key, pair.Value);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // A failure here is only logged; the builder is returned with whatever
                // replacements had already been made.
                LoggingService.Log(LogLevelEnum.E_ERROR, "XmlData.ReplaceSqlValues(...): " + ex.Message);
            }
            return strRes;
        }
        /// <summary>
        /// Fills the table-name placeholders and the LuG consultant and client numbers plus the
        /// date range, used by the table-mode lookups. Unlike the other overload, it does not check
        /// metaData for null, so a null metaData ends in the catch below after the table names are
        /// already replaced.
        /// </summary>
        private StringBuilder ReplaceSqlValues(StringBuilder stringBuilder, String tableName, String tempTableName, MetaData metaData)
        {
            StringBuilder strRes = stringBuilder;
            try
            {
                // <tablename> is replaced first without touching <tablename_tmp>, because the
                // closing '>' must follow directly after 'tablename'.
                strRes = strRes.Replace("<tablename>", tableName);
                strRes = strRes.Replace("<tablename_tmp>", tempTableName);
                strRes = strRes.Replace("<berater>", metaData.ConsultLuG.ToString());
                strRes = strRes.Replace("<mandant>", metaData.ClientLuG.ToString());
                strRes = strRes.Replace("<fromdate>", metaData.DateFrom.ToString("yyyyMMdd"));
                strRes = strRes.Replace("<todate>", metaData.DateTo.ToString("yyyyMMdd"));                
            }
            catch (Exception ex)
            {
                // As in the other overload, the partly filled builder is still returned to the
                // caller, and the Result built by the calling method does not reflect this error.
                LoggingService.Log(LogLevelEnum.E_ERROR, "XmlData.ReplaceSqlValues(...): " + ex.Message);
            }
            return strRes;
        }

        #endregion
    }
}
