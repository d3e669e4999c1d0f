/*
 * Loads one XML file of SQL statement templates from a DBSQL folder under the configured
 * directory, caches it as a single XmlDocument, and returns the text of named elements with
 * placeholders filled in. Every public query method loads the file on first use, choosing it from
 * the version in MetaData or from an XmlMode. All later calls on the same instance then reuse that
 * cached document, whatever mode or version they pass. A statement is found by element name
 * through GetElementsByTagName, and only the first match counts; its whole text, or the text of
 * each of its children, becomes a StringBuilder. One private replacement routine fills table names
 * and the BeraterLuG and MandantLuG numbers, while the other fills the BerateLODAS-based numbers,
 * flags and caller-supplied extra pairs. Failures are logged and reported through Result rather
 * than thrown.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;
using Torderel.Custom.Pws.LuG2LODAS.Business.Enums;
using De.Torderel.CPWS.Framework.Utils.Helpers;
using De.Torderel.CPWS.Framework.Utils.Logging;
using Common = Torderel.Custom.Pws.LuG2LODAS.Common;

namespace Torderel.Custom.Pws.LuG2LODAS.Business.Xml
{
    /// <summary>
    ///     Klasse  zur Verwaltung des Zugriffs auf die XML-Konfigurationsdateien
    /// </summary>

    public class XmlDataContext
    {
        /// <summary>
        /// Methode  zum Laden einer XML-Datei in das  XmlDocument
        /// </summary>
        public Result LoadXmlFile(string xmlFileName)
        {
            // Every path starts from a failed result, and OpSucceeded is set only after a fresh
            // load. When a document is already cached, nothing is read and the result stays failed
            // with an empty ErrMsg, which is why the query methods call this only while the cache
            // is empty.
            Result result = new Result(false, "");
            try
            {

                // The callers pass names such as DBSQL\\LuG_V_<version>.xml, so the file is looked
                // up in a DBSQL subfolder of KonfigDir.
                string xmlFilePath = Path.Combine(Common.AppDtvConfig.KonfigDir, xmlFileName);

                if (File.Exists(xmlFilePath))
                {
                    if (_xmlDoc == null)
                    {
                        // With DTD processing prohibited, a file containing a DOCTYPE makes Load
                        // throw an XmlException, which the catch below turns into the error
                        // message. With the resolver set to null, no external entity is fetched
                        // while reading.
                        var xmlReaderSettings = new XmlReaderSettings
                                                {
                                                    DtdProcessing = DtdProcessing.Prohibit,
                                                    XmlResolver = null
                                                };
                        using (XmlReader readerXml = XmlReader.Create(xmlFilePath, xmlReaderSettings))
                        {
                            XmlDocument xmlDocument = new XmlDocument();

                            // Load reads the whole file into memory, so every later lookup works on
                            // this tree, and changes to the file on disk are not seen by this instance
                            // afterwards.
                            xmlDocument.Load(readerXml);
                            _xmlDoc = xmlDocument;
                        }
                        result.OpSucceeded = true;
                    }
                }
                else
                {
                    // A missing file is not treated as an exception: the translated text for
                    // message key 131 is both logged and put into ErrMsg. The cache stays empty,
                    // so a later call tries to load again.
                    LoggingService.Log((LogLevelEnum)0, "XmlDataContext.LoadXmlFile(...): " + XmlErrorMessageTranslator.GetMessageValue("131"));
                    result.ErrMsg = XmlErrorMessageTranslator.GetMessageValue("131");
                }
            }
            catch (Exception ex)
            {
                // Any I/O or XML parsing error is logged and returned as the exception message
                // instead of being rethrown.
                LoggingService.Log((LogLevelEnum)0, "XmlDataContext.LoadXmlFile(...): " + ex.Message);
                result.ErrMsg = ex.Message;
            }

            return result;
        }
        /// <summary>
        /// Drops the reference to the cached document when the instance is finalized.
        /// </summary>
        ~XmlDataContext()
        {
            if (_xmlDoc != null)
            {
                _xmlDoc = null;
            }
        }

        /// <summary>
        /// Exposes the cached document, which is null until one of the loading paths has succeeded.
        /// </summary>
        public XmlDocument Xmldoc
        {
            get
            {
                return _xmlDoc;
            }
        }

        /// <summary>
        /// Funktion zum Abrufen des Tabellennamens
        /// </summary>
        /// <param name="table">Tabelle</param>
        /// <param name="isTempTable">Temporäre Tabelle</param>
        /// <param name="isTorderelSignature">Default TORDEREL-Schema Qualifikation</param>
        public string GetTableName(Lug2LodasTable table, bool isTempTable, bool isTorderelSignature)
        {
            // Builds the name from the enum member's name. With neither flag it is the bare name
            // T; the signature flag puts the fixed schema prefix and a dot in front, and the temp
            // flag appends _TMP, so both flags together give the prefix, a dot, then T_TMP.
            string tableName = table.ToString();

            if (isTempTable != true)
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
                    // Temporär-Tabelle mit Torderel-Signatur
                    tableName = "TORDEREL." + tableName + "_TMP";
                }
                else
                {
                    // Temporär-Tabelle ohne Torderel-Signatur
                    tableName += "_TMP";
                }
            }

            return tableName;
        }

        /// <summary>
        /// Liest aus einer XML-Datei SQ-Queries für Insert- oder Update-Statements und gibt diese zurück.
        /// Rückgabeparameter enthält SQL-Queries als StringBuilders
        /// </summary>
        /// <param name="modus">LuG2LodasTableModus, LuG2LodasTableModus.Insert oder LuG2LodasTableModus.Update</param>
        /// <param name="table">Lug2Lodas-Tabelle</param>
        /// <param name="metaData">Metadaten Workflow</param>
        /// <param name="stringBuilders">Array von SQL-Queries</param>
        public Result GetSqlUpdateQueryFromXmlDoc(LuG2LodasTableModus modus, Lug2LodasTable table, MetaData metaData, out StringBuilder[] stringBuilders)
        {
            // The element tag is built from the unqualified name, for example update_T, because it
            // is matched against element names. Only the placeholders later receive
            // schema-qualified names.
            Result result = new Result(false, "");
            stringBuilders = null;
            try
            {
                string tableName = GetTableName(table, false, false);
                string tableNameTmp = GetTableName(table, true, false);
                string tableTag = "";

                // Only Update builds a tag; every other mode returns null instead of a Result, so
                // callers must check for null before reading OpSucceeded.
                if (modus == LuG2LodasTableModus.Update)
                {
                    tableTag = string.Format("update_{0}", tableName);
                }
                else
                {
                    return null;
                }

                // The first call on an instance loads the versioned file. If another method
                // already cached a different file, that cached document is searched instead.
                if (_xmlDoc == null)
                {
                    result = LoadXmlFile(string.Format("DBSQL\\{0}", string.Format("LuG_V_{0}.xml", metaData.LuGVersion)));
                    if (!result.OpSucceeded)
                    {
                        return result;
                    }
                }

                XmlNodeList xmlNodeList;
                // GetElementsByTagName searches the whole document, and only the first element
                // with this name is used; later elements with the same name are ignored.
                xmlNodeList = _xmlDoc.GetElementsByTagName(tableTag);

                if (xmlNodeList.Count > 0)
                {
                    XmlNodeList xmlChildNodeList;
                    // Each child node of that element becomes one statement, in document order, so
                    // the array length equals the child count.
                    xmlChildNodeList = xmlNodeList[0].ChildNodes;

                    int i = 0;
                    stringBuilders = new StringBuilder[xmlChildNodeList.Count];

                    for (int x = 0; x < xmlChildNodeList.Count; x++)
                    {
                        StringBuilder sb = new StringBuilder();
                        sb.Append(xmlChildNodeList[x].InnerText);

                        // For table T, <tablename> becomes the schema-prefixed T and
                        // <tablename_tmp> becomes the schema-prefixed T_TMP.
                        tableName = GetTableName(table, false, true);
                        tableNameTmp = GetTableName(table, true, true);
                        sb = ReplaceSqlValues(sb, tableName, tableNameTmp, metaData);

                        stringBuilders[i] = sb;
                        i += 1;
                    }
                }

                // When no element matches, the out array stays null but the call still reports
                // success, so callers must test the array as well as OpSucceeded.
                result.OpSucceeded = true;
            }
            catch (Exception ex)
            {
                LoggingService.Log((LogLevelEnum)0, "XmlDataContext.GetSqlUpdateQueryFromXmlDoc(...): " + ex.Message);
                result.ErrMsg = ex.Message;
            }

            return result;
        }

        /// <summary>
        /// Liest aus einer XML-Datei SQ-Queries für Create, Select, Insert und gibt diese zurück.
        /// Rückgabeparameter enthält SQL-Queries als StringBuilder
        /// </summary>
        public Result GetSqlQueryFromXmlDoc(LuG2LodasTableModus modus, Lug2LodasTable table, MetaData metaData, out StringBuilder stringBuilder)
        {
            // Unlike the Update-only method, this one handles all six table modes, and each yields
            // at most one statement taken from the first matching element.
            Result result = new Result(false, "");
            stringBuilder = null;

            try
            {
                if (_xmlDoc == null)
                {
                    result = LoadXmlFile(string.Format("DBSQL\\{0}", string.Format("LuG_V_{0}.xml", metaData.LuGVersion)));
                    if (!result.OpSucceeded)
                    {
                        return result;
                    }
                }

                string tableName = GetTableName(table, false, false);
                string tableNameTmp = GetTableName(table, true, false);
                string tableTag = "";

                // Create, Select, Insert and Update use the plain name, while CreateTmp and
                // InsertTmp use the _TMP name. For T the tags are create_T, create_T_TMP,
                // select_T, insert_T, insert_T_TMP and update_T.
                switch (modus)
                {
                    case LuG2LodasTableModus.Create:
                        tableTag = string.Format("create_{0}", tableName);
                        break;

                    case LuG2LodasTableModus.CreateTmp:
                        tableTag = string.Format("create_{0}", tableNameTmp);
                        break;

                    case LuG2LodasTableModus.Select:
                        tableTag = string.Format("select_{0}", tableName);
                        break;

                    case LuG2LodasTableModus.Insert:
                        tableTag = string.Format("insert_{0}", tableName);
                        break;

                    case LuG2LodasTableModus.InsertTmp:
                        tableTag = string.Format("insert_{0}", tableNameTmp);
                        break;

                    case LuG2LodasTableModus.Update:
                        tableTag = string.Format("update_{0}", tableName);
                        break;
                }

                XmlNodeList xmlNodeList;
                xmlNodeList = _xmlDoc.GetElementsByTagName(tableTag);

                if (xmlNodeList.Count > 0)
                {
                    stringBuilder = new StringBuilder();
                    // InnerText joins all text beneath the element, so the whole element body,
                    // including any nested elements, becomes one statement.
                    stringBuilder.Append(xmlNodeList[0].InnerText);

                    tableName = GetTableName(table, false, true);
                    tableNameTmp = GetTableName(table, true, true);
                    // Placeholders are filled through the table-name overload, which takes the
                    // advisor and client numbers from BeraterLuG and MandantLuG.
                    stringBuilder = ReplaceSqlValues(stringBuilder, tableName, tableNameTmp, metaData);
                }

                result.OpSucceeded = true;
            }
            catch (Exception ex)
            {
                LoggingService.Log((LogLevelEnum)0, "XmlDataContext.GetCreateStmt(...): " + ex.Message);
                result.ErrMsg = ex.Message;
            }

            return result;
        }

        /// <summary>
        /// Überladene Methode:
        /// Liest aus einer XML-Datei SQ-Queries für Create, Select, Insert und gibt diese zurück.
        /// Als Rückgabeparameter wird die SQL-Query als StringBuilder übergeben
        /// </summary>
        /// <param name="xmlMode">Xml-Dokumentinhalt</param>
        /// <param name="tag">XML-Tag</param>
        /// <param name="metaData">Metadaten Workflow</param>
        /// <param name="strStmt">SQL-Query als StringBuilder</param>
        public Result GetSqlQueryFromXmlDoc(XmlMode xmlMode, string tag, MetaData metaData, System.Collections.Generic.Dictionary<string, string> extraReplace, out StringBuilder strStmt)
        {
            Result result = new Result(false, "");
            strStmt = null;

            try
            {
                // XmlMode only picks the file while nothing is cached yet. Once any file is
                // loaded, the mode is ignored and the tag is looked up in whatever document this
                // instance already holds.
                if (_xmlDoc == null)
                {
                    string xmlDoc = "";
                    switch (xmlMode)
                    {
                        case XmlMode.Current:
                            xmlDoc = "DB_Current.xml";
                            break;

                        case XmlMode.LODAS:
                            xmlDoc = "DB_Lodas.xml";
                            break;

                        case XmlMode.LuG:
                            xmlDoc = "DB_LuG.xml";
                            break;

                        case XmlMode.Institution:
                            // The Institution and LugV file names include metaData.LuGVersion, so
                            // a null metaData throws here and comes back as an error result. The
                            // other modes use fixed file names.
                            xmlDoc = string.Format("DB_Institutionsdaten_V_{0}.xml", metaData.LuGVersion);
                            break;

                        case XmlMode.LugV:
                            xmlDoc = string.Format("LuG_V_{0}.xml", metaData.LuGVersion);
                            break;

                        // An unlisted mode returns the initial failed result with an empty message
                        // and writes no log entry.
                        default:
                            return result;
                    }

                    result = LoadXmlFile("DBSQL\\" + xmlDoc);

                    if (!result.OpSucceeded)
                    {
                        return result;
                    }
                }

                XmlNodeList xmlNodeList;
                xmlNodeList = _xmlDoc.GetElementsByTagName(tag);

                if (xmlNodeList.Count > 0)
                {
                    StringBuilder sb = new StringBuilder();
                    sb.Append(xmlNodeList[0].InnerText);
                    // This uses the metadata-and-extras overload, so <tablename> placeholders are
                    // not filled here, and <berater> and <mandant> take the BerateLODAS and
                    // MandantLODAS values.
                    strStmt = ReplaceSqlValues(sb, metaData, extraReplace);
                }

                result.OpSucceeded = true;
            }
            catch (Exception ex)
            {
                LoggingService.Log((LogLevelEnum)0, "XmlDataContext.GetSqlQueryFromXmlDoc(...): " + ex.Message);
                result.ErrMsg = ex.Message;
            }

            return result;
        }

        /// <summary>
        /// Überladene Methode:
        /// Liest aus einer XML-Datei SQ-Queries für Create, Select, Insert und gibt diese zurück.
        /// Als Rückgabeparameter wird die SQL-Query für Lodas-Specials als Array von StringBuilder übergeben
        /// </summary>
        /// <param name="xmlMode">LuG2LodasXmlMode </param>
        /// <param name="tag"> XML-Tag</param>
        /// <param name="metaData">Metadaten Workflow</param>
        /// <param name="stringBuilders">Array von SQL-Queries</param>
        public Result GetSqlQueryFromXmlDoc(XmlMode xmlMode, string tag, MetaData metaData, System.Collections.Generic.Dictionary<string, string> extraReplace, out StringBuilder[] stringBuilders)
        {
            Result result = new Result(false, "");
            stringBuilders = null;

            try
            {
                if (_xmlDoc == null)
                {
                    string xmlDoc = "";
                    // File selection matches the single-statement variant except that there is no
                    // Institution case, so that mode falls into the default branch and ends with a
                    // failed result.
                    switch (xmlMode)
                    {
                        case XmlMode.Current:
                            xmlDoc = "DB_Current.xml";
                            break;

                        case XmlMode.LODAS:
                            xmlDoc = "DB_Lodas.xml";
                            break;

                        case XmlMode.LuG:
                            xmlDoc = "DB_LuG.xml";
                            break;

                        case XmlMode.LugV:
                            xmlDoc = string.Format("LuG_V_{0}.xml", metaData.LuGVersion);
                            break;

                        default:
                            return result;
                    }

                    result = LoadXmlFile("DBSQL\\" + xmlDoc);

                    if (!result.OpSucceeded)
                    {
                        return result;
                    }
                }

                XmlNodeList xmlNodeList;
                xmlNodeList = _xmlDoc.GetElementsByTagName(tag);

                if (xmlNodeList.Count > 0)
                {
                    XmlNodeList xmlChildNodeList;
                    // Each child of the first matching element becomes one statement with metadata
                    // and extra replacements applied, in document order. With no matching element
                    // the out array stays null while the result reports success.
                    xmlChildNodeList = xmlNodeList[0].ChildNodes;

                    stringBuilders = null;
                    int i = 0;

                    if (stringBuilders == null)
                    {
                        stringBuilders = new StringBuilder[xmlChildNodeList.Count];
                    }
                    for (int x = 0; x < xmlChildNodeList.Count; x++)
                    {
                        StringBuilder sb = new StringBuilder();
                        sb.Append(xmlChildNodeList[x].InnerText);
                        sb = ReplaceSqlValues(sb, metaData, extraReplace);
                        stringBuilders[i] = sb;
                        i += 1;
                    }
                }

                result.OpSucceeded = true;
            }
            catch (Exception ex)
            {
                LoggingService.Log((LogLevelEnum)0, "XmlDataContext.GetSqlQueryFromXmlDoc(...): " + ex.Message);
                result.ErrMsg = ex.Message;
            }

            return result;
        }

        /// <summary>
        /// Überladene Methode:
        /// Liest aus einer XML-Datei SQ-Queries für Create, Select, Insert und gibt diese zurück.
        /// Als Rückgabeparameter wird die SQL-Query als StringBuilder übergeben
        /// </summary>
        /// <param name="tag">XML-Tag</param>
        /// <param name="metaData">Metadaten Workflow</param>
        /// <param name="stringBuilder">SQL-Query als StringBuilder</param>
        public Result GetSqlQueryFromXmlDoc(string tag, MetaData metaData, System.Collections.Generic.Dictionary<string, string> extraReplace, out StringBuilder stringBuilder)
        {
            Result result = new Result(false, "");
            stringBuilder = null;

            try
            {
                if (_xmlDoc == null)
                {
                    // When the cache is empty this always loads the versioned file, so it behaves
                    // like the XmlMode overload called with LugV.
                    result = LoadXmlFile(string.Format("DBSQL\\{0}", string.Format("LuG_V_{0}.xml", metaData.LuGVersion)));
                    if (!result.OpSucceeded)
                    {
                        return result;
                    }
                }

                XmlNodeList xmlNodeList;
                xmlNodeList = _xmlDoc.GetElementsByTagName(tag);

                if (xmlNodeList.Count > 0)
                {
                    StringBuilder sb = new StringBuilder();
                    sb.Append(xmlNodeList[0].InnerText);
                    stringBuilder = ReplaceSqlValues(sb, metaData, extraReplace);
                }

                result.OpSucceeded = true;
            }
            catch (Exception ex)
            {
                LoggingService.Log((LogLevelEnum)0, "XmlDataContext.GetSqlQueryFromXmlDoc(...): " + ex.Message);
                result.ErrMsg = ex.Message;
            }

            return result;
        }

        private StringBuilder ReplaceSqlValues(StringBuilder stringBuilder, MetaData metaData, System.Collections.Generic.Dictionary<string, string> extraReplace)
        {
            // StringBuilder.Replace changes the builder in place and returns it, so the returned
            // object is the one passed in, and any replacements made before an exception remain in
            // it.
            StringBuilder stmtString = stringBuilder;

            try
            {
                // Ersetzen aller Filterwerte
                if (metaData != null)
                {
                    // <specmandant> gets MandantLODASSpec when that is positive and otherwise
                    // falls back to MandantLODAS, while <mandant_spec> always gets the raw
                    // MandantLODASSpec. With MandantLODASSpec 0 and MandantLODAS 4711, they become
                    // 0 and 4711.
                    int mandantSpec = 0;

                    if (metaData.MandantLODASSpec > 0)
                    {
                        mandantSpec = metaData.MandantLODASSpec;
                    }
                    else
                    {
                        mandantSpec = metaData.MandantLODAS;
                    }

                    // Each placeholder includes its closing bracket, so <mandant> cannot match
                    // inside <mandant_spec> and <fromdate> cannot match inside <lstfromdate>; the
                    // order of these replacements therefore does not change the result.
                    stmtString = stmtString.Replace("<berater>", metaData.BeraterLODAS.ToString());
                    stmtString = stmtString.Replace("<mandant>", metaData.MandantLODAS.ToString());
                    stmtString = stmtString.Replace("<mandant_spec>", metaData.MandantLODASSpec.ToString());
                    stmtString = stmtString.Replace("<berater_lug>", metaData.BeraterLuG.ToString());
                    stmtString = stmtString.Replace("<mandant_lug>", metaData.MandantLuG.ToString());
                    stmtString = stmtString.Replace("<specmandant>", mandantSpec.ToString());
                    // Dates become eight digits, year then month then day, with no separators.
                    stmtString = stmtString.Replace("<fromdate>", metaData.DateFrom.ToString("yyyyMMdd"));
                    stmtString = stmtString.Replace("<todate>", metaData.DateTo.ToString("yyyyMMdd"));
                    // The boolean ApplyLA becomes the digit 1 or 0.
                    stmtString = stmtString.Replace("<applyLA>", metaData.ApplyLA ? 1.ToString() : 0.ToString());
                    stmtString = stmtString.Replace("<lstfromdate>", metaData.LSTDateFrom.ToString("yyyyMMdd"));
                    stmtString = stmtString.Replace("<lsttodate>", metaData.LSTDateTo.ToString("yyyyMMdd"));
                }

                // Replace erxtra content
                if (extraReplace != null)
                {
                    // Extra pairs run after the metadata placeholders, so a key can also match
                    // text inserted above. Keys are applied in the dictionary's enumeration order,
                    // and empty keys are skipped because StringBuilder.Replace rejects an empty
                    // search string.
                    foreach (System.Collections.Generic.KeyValuePair<string, string> val in extraReplace)
                    {
                        if (!String.IsNullOrEmpty(val.Key))
                        {
                            stmtString = stmtString.Replace(val.Key, val.Value);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are only logged; the caller still gets the builder with whatever
                // replacements were completed.
                LoggingService.Log((LogLevelEnum)0, "XmlDataContext.ReplaceSqlValues(...): " + ex.Message);
            }

            return stmtString;
        }

        /// <summary>
        /// Unlike the metadata overload, &lt;berater&gt; and &lt;mandant&gt; take BeraterLuG and
        /// MandantLuG here, and &lt;mandant_spec&gt;, &lt;specmandant&gt;, &lt;applyLA&gt; and
        /// extra pairs are not handled. Table names are replaced first and need no metaData, so
        /// with a null metaData they are still filled and the exception from the first metadata
        /// access is only logged.
        /// </summary>
        private StringBuilder ReplaceSqlValues(StringBuilder stringBuilder, string tableName, string tempTableName, MetaData metaData)
        {
            StringBuilder stmtString = stringBuilder;

            try
            {
                // Ersetzen aller Filterwerte
                // Name der Temp-Tabelle ersetzen
                stmtString = stmtString.Replace("<tablename>", tableName);
                stmtString = stmtString.Replace("<tablename_tmp>", tempTableName);
                stmtString = stmtString.Replace("<berater>", metaData.BeraterLuG.ToString());
                stmtString = stmtString.Replace("<mandant>", metaData.MandantLuG.ToString());
                stmtString = stmtString.Replace("<fromdate>", metaData.DateFrom.ToString("yyyyMMdd"));
                stmtString = stmtString.Replace("<todate>", metaData.DateTo.ToString("yyyyMMdd"));
                stmtString = stmtString.Replace("<lstfromdate>", metaData.LSTDateFrom.ToString("yyyyMMdd"));
                stmtString = stmtString.Replace("<lsttodate>", metaData.LSTDateTo.ToString("yyyyMMdd"));
            }
            catch (Exception ex)
            {
                LoggingService.Log((LogLevelEnum)0, "XmlDataContext.ReplaceSqlValues(...): " + ex.Message);
            }

            return stmtString;
        }

        #region Privat Vars

        /// <summary>
        /// The single cached document shared by all lookup methods. LoadXmlFile assigns it only
        /// while it is null, so once set it is not replaced by another file during the instance's
        /// life.
        /// </summary>
        private XmlDocument _xmlDoc;
        #endregion
    }
}
