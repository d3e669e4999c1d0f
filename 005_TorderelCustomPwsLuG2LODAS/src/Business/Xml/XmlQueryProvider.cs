/*
 * Reads SQL text from XML files in the configuration folder and fills its placeholders from a
 * MetaData object and optional extra pairs. Each instance loads one XmlDocument on first use and
 * keeps it, so later calls read that document whatever file they ask for. A query from another
 * file needs a new instance. Lookups take the first element with the given tag name, and both
 * getters report success even when no such element exists, leaving their output null. Exceptions
 * are logged and returned as the Result's message.
 */
using Torderel.Custom.Pws.LuG2LODAS.Business.Enums;
using De.Torderel.CPWS.Framework.Utils.Helpers;
using De.Torderel.CPWS.Framework.Utils.Logging;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;

namespace Torderel.Custom.Pws.LuG2LODAS.Business.Xml
{
    public class XmlQueryProvider
    {
        /// <summary>
        /// The cached document stays null until LoadXmlFile succeeds and is never replaced
        /// afterwards.
        /// </summary>
        private XmlDocument _xmlDoc;
        public XmlDocument Xmldoc
        {
            get { return this._xmlDoc; }
        }

        /// <summary>
        /// Resolves the name against Common.AppDtvConfig.KonfigDir. It reports success only when it
        /// performs the load. With a document already cached it returns an unsuccessful Result with
        /// an empty message, which is why the getters call it only while _xmlDoc is null.
        /// </summary>
        public Result LoadXmlFile(string xmlFileName)
        {
            Result result = new Result(false, "");
            try
            {
                string xmlFilePath = Path.Combine(Common.AppDtvConfig.KonfigDir, xmlFileName);

                if (File.Exists(xmlFilePath))
                {
                    if (_xmlDoc == null)
                    {
                        XmlReaderSettings xmlReaderSettings = new XmlReaderSettings();
                        // DTDs are refused and no resolver is set, so no external entities or
                        // referenced files are read while loading.
                        xmlReaderSettings.DtdProcessing = DtdProcessing.Prohibit;
                        xmlReaderSettings.XmlResolver = null;
                        using (XmlReader xmlReader = XmlReader.Create(xmlFilePath, xmlReaderSettings))
                        {
                            _xmlDoc = new XmlDocument();
                            _xmlDoc.Load(xmlReader);
                        }
                        result.OpSucceeded = true;
                    }
                }
                else
                {
                    // Message id 131 is looked up in ErrorMessages.xml and used as both the log
                    // text and the ErrorMessage.
                    LoggingService.Log(LogLevelEnum.Error, "XmlQueryProvider.LoadXmlFile(...): " + XmlErrorMessageTranslator.GetMessageValue("131"));
                    result.ErrorMessage = XmlErrorMessageTranslator.GetMessageValue("131");
                }
            }
            catch (Exception ex)
            {
                LoggingService.Log(LogLevelEnum.Error, "XmlQueryProvider.LoadXmlFile(...): " + ex.Message);
                result.ErrorMessage = ex.Message;
            }

            return result;
        }

        /// <summary>
        /// Holt eine SQL-Query unter einem bestimmten Tag aus einer bestimmten XML-Datei heraus und ersetzt davon die
        /// Platzhalter mit den definierten Werten
        /// </summary>
        public Result GetSqlQueryFromXmlDoc(XmlFileEnum xmlFileEnum, string tag, MetaData metaData,
            out StringBuilder stringBuilder, Dictionary<string, string> extraReplace = null)
        {
            Result result = new Result(false, "");
            stringBuilder = null;
            try
            {
                // The file is chosen only on the first call; once a document is cached,
                // xmlFileEnum is not looked at.
                if (_xmlDoc == null)
                {
                    string xmlPath = "";
                    switch (xmlFileEnum)
                    {
                        case XmlFileEnum.Current:
                            xmlPath = @"DBSQL\DB_Current.xml";
                            break;
                        case XmlFileEnum.Institution:
                            // The file name embeds metaData.LuGVersion, which must therefore be
                            // set. A null metaData throws and is reported through the catch.
                            xmlPath = string.Format(@"DBSQL\DB_Institutionsdaten_V_{0}.xml", metaData.LuGVersion);
                            break;
                        default:
                            // An unknown enum value returns unsuccessful with an empty message.
                            return result;
                    }
                    result = LoadXmlFile(xmlPath);

                    if (!result.OpSucceeded)
                        return result;
                }

                var xmlNodeList = this._xmlDoc.GetElementsByTagName(tag);
                if (xmlNodeList.Count > 0)
                {
                    var sbValues = new StringBuilder();
                    // Only the first matching element in document order is used, wherever it sits
                    // in the tree.
                    sbValues.Append(xmlNodeList[0].InnerText);
                    stringBuilder = this.ReplaceSqlValues(sbValues, metaData, extraReplace);
                }
                // Also reached when the tag is missing, in which case stringBuilder stays null.
                result.OpSucceeded = true;
            }
            catch (Exception ex)
            {
                LoggingService.Log(LogLevelEnum.Error, "XmlQueryProvider.GetSqlQueryFromXmlDoc(...): " + ex.Message);
                result.ErrorMessage = ex.Message;
            }

            return result;
        }

        /// <summary>
        /// Holt alle SQL-Queries unter einem bestimmten Tag aus einer bestimmten XML-Datei heraus und ersetzt davon die
        /// Platzhalter mit den definierten Werten
        /// </summary>
        public Result GetTemplateSqlQueryFromXmlDoc(string tag, MetaData metaData,
            out StringBuilder[] stringBuilders, Dictionary<string, string> extraReplace = null)
        {
            Result result = new Result(false, "");
            stringBuilders = null;
            try
            {
                if (_xmlDoc == null)
                {
                    // Template queries always come from DB_Current.xml when nothing is cached.
                    string xmlPath = @"DBSQL\DB_Current.xml";

                    result = LoadXmlFile(xmlPath);

                    if (!result.OpSucceeded)
                        return result;
                }

                var xmlNodeList = _xmlDoc.GetElementsByTagName(tag);
                if (xmlNodeList.Count > 0)
                {
                    // Each child node of the first matching element becomes one query, in document
                    // order. Every node type counts, so an XML comment there would also become an
                    // entry; index always equals i.
                    var childNodes = xmlNodeList[0].ChildNodes;
                    int index = 0;

                    stringBuilders = new StringBuilder[childNodes.Count];

                    for (int i = 0; i < childNodes.Count; i++)
                    {
                        var sbValues = new StringBuilder();
                        sbValues.Append(childNodes[i].InnerText);
                        sbValues = ReplaceSqlValues(sbValues, metaData, extraReplace);
                        stringBuilders[index] = sbValues;
                        index++;
                    }
                }
                // A missing tag leaves stringBuilders null while still reporting success.
                result.OpSucceeded = true;
            }
            catch (Exception ex)
            {
                LoggingService.Log(LogLevelEnum.Error, "XmlQueryProvider.GetSqlQueryFromXmlDoc(...): " + ex.Message);
                result.ErrorMessage = ex.Message;
            }

            return result;
        }

        /// <summary>
        /// StringBuilder.Replace works in place, so the builder passed in is changed and returned.
        /// Fixed placeholders are replaced first, then the extraReplace pairs in dictionary order,
        /// so an extra key cannot target a placeholder already replaced. After an exception the
        /// partly replaced builder is returned.
        /// </summary>
        private StringBuilder ReplaceSqlValues(StringBuilder stringBuilder, MetaData metaData, Dictionary<string, string> extraReplace)
        {
            var sqlStr = stringBuilder;

            try
            {
                if (metaData != null)
                {
                    int mandantSpec = 0;
                    // <specmandant> takes MandantLODASSpec when it is positive: spec 7 with
                    // Mandant 42 gives 7, while spec 0 or -1 gives 42. <mandant_spec> always gets
                    // the raw value, even -1.
                    if (metaData.MandantLODASSpec > 0)
                    {
                        mandantSpec = metaData.MandantLODASSpec;
                    }
                    else
                    {
                        mandantSpec = metaData.MandantLODAS;
                    }

                    sqlStr = sqlStr.Replace("<berater>", metaData.BeraterLODAS.ToString());
                    sqlStr = sqlStr.Replace("<mandant>", metaData.MandantLODAS.ToString());
                    sqlStr = sqlStr.Replace("<mandant_spec>", metaData.MandantLODASSpec.ToString());
                    sqlStr = sqlStr.Replace("<berater_lug>", metaData.BeraterLuG.ToString());
                    sqlStr = sqlStr.Replace("<mandant_lug>", metaData.MandantLuG.ToString());
                    sqlStr = sqlStr.Replace("<specmandant>", mandantSpec.ToString());
                    // Dates are written as yyyyMMdd, eight digits without separators, and ApplyLA
                    // becomes 1 or 0.
                    sqlStr = sqlStr.Replace("<fromdate>", metaData.DateFrom.ToString("yyyyMMdd"));
                    sqlStr = sqlStr.Replace("<todate>", metaData.DateTo.ToString("yyyyMMdd"));
                    sqlStr = sqlStr.Replace("<applyLA>", (metaData.ApplyLA ? 1 : 0).ToString());
                    // Zeitraum für Lohnsteuer
                    sqlStr = sqlStr.Replace("<lstfromdate>", metaData.LSTDateFrom.ToString("yyyyMMdd"));
                    sqlStr = sqlStr.Replace("<lsttodate>", metaData.LSTDateTo.ToString("yyyyMMdd"));
                }

                if (extraReplace != null)
                {
                    foreach (var item in extraReplace)
                    {
                        // Empty keys are skipped because StringBuilder.Replace throws on an empty
                        // search string. A null value removes every occurrence of its key.
                        if (!string.IsNullOrEmpty(item.Key))
                        {
                            sqlStr = sqlStr.Replace(item.Key, item.Value);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LoggingService.Log(LogLevelEnum.Error, "XmlQueryProvider.ReplaceSqlValues(...): " + ex.Message);
            }

            return sqlStr;
        }
    }
}
