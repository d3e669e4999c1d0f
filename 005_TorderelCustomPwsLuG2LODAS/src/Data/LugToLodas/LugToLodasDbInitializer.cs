/*
 * Detects whether the stored database version differs from the running version and, when it does,
 * keeps the preset, saved-mapping, client-assignment, log and warning rows in static DataTables so
 * they can be written back later as generated INSERT statements. CompareDbVersions reads the
 * stored version through a SQL statement looked up by tag. If no row exists, it records the
 * current version and reports success. If the version differs, it fills the snapshot fields and
 * returns OpSucceeded false. InsertTemplateDataToDb must run later in the same process, because
 * the snapshots live only in static fields.
 */
using Torderel.Custom.Pws.LuG2LODAS.Business.Enums;
using Torderel.Custom.Pws.LuG2LODAS.Business.Xml;
using De.Torderel.CPWS.Framework.Utils.Logging;
using System;
using System.Collections.Generic;
using System.Data;

namespace Torderel.Custom.Pws.LuG2LODAS.Data.LugToLodas
{
    /// <summary>
    /// Static helper with no instance state: every member works on the shared static fields below.
    /// </summary>
    internal class LugToLodasDbInitializer
    {
        #region Private Fields
        /// <summary>
        /// Supplies SQL text for a statement tag. It is created lazily and never reset, so it is
        /// reused across calls.
        /// </summary>
        private static XmlDataContext _xmlDataContext;
        /// <summary>
        /// Computed once when the type is initialized. The string is used both as the query
        /// parameter and as the value compared with the stored version.
        /// </summary>
        private static readonly string _appVersion = System.Reflection.Assembly.GetCallingAssembly().GetName().Version.ToString();
        /// <summary>
        /// Shared connection context. Every method creates it if it is null. CompareDbVersions and
        /// InsertTemplateDataToDb close it and set it to null in their finally blocks, so their
        /// next call opens a fresh one.
        /// </summary>
        private static LugToLodasDbContext _lugToLodasDbContext;
        /// <summary>
        /// Snapshot fields are filled only by CompareDbVersions when the versions differ. A field
        /// still null makes CreateInsertStmt produce no statement, so its table is skipped on
        /// restore.
        /// </summary>
        private static DataTable _kkTemplate;
        private static DataTable _kkTemplateSave;
        private static DataTable _laTemplate;
        private static DataTable _laTemplateSave;
        private static DataTable _nbaTemplate;
        private static DataTable _nbaTemplateSave;
        private static DataTable _bavTemplate;
        private static DataTable _bavTemplateSave;
        private static DataTable _rzConsultClient;
        private static DataTable _appConsultClient;
        private static DataTable _protokollierung;
        private static DataTable _warnhinweise;
        #endregion

        #region Internal Methods
        /// <summary>
        /// Result starts as success. It stays true on first run (no stored version) or on an equal
        /// version, and becomes false only after a differing version has been snapshotted. Failures
        /// are logged and rethrown.
        /// </summary>
        public static De.Torderel.CPWS.Framework.Utils.Helpers.Result CompareDbVersions()
        {
            De.Torderel.CPWS.Framework.Utils.Helpers.Result result = new De.Torderel.CPWS.Framework.Utils.Helpers.Result(true, "");
            try
            {
                if (_lugToLodasDbContext == null)
                {
                    _lugToLodasDbContext = new LugToLodasDbContext(Common.AppWorkDb);
                }
                if (_xmlDataContext == null)
                {
                    _xmlDataContext = new XmlDataContext();
                }
                System.Text.StringBuilder sqlAppDbVersion = null;
                // The placeholder-to-value pair is handed to the XML lookup that builds the select
                // statement.
                Dictionary<string, string> dicStatementParameters = new Dictionary<string, string>
                {
                    { "<appversion>", _appVersion }
                };
                result = _xmlDataContext.GetSqlQueryFromXmlDoc(XmlMode.Current, "select_appdbversion", null, dicStatementParameters, out sqlAppDbVersion);
                // A failed lookup or a missing statement goes to the catch block, which logs and
                // rethrows.
                if (!result.OpSucceeded || sqlAppDbVersion == null) { throw new Exception(result.ErrMsg); }
                // Only the first element of the returned column is compared, so any additional
                // rows are ignored.
                string[] appDbVersionResult = _lugToLodasDbContext.GetResultColumn(sqlAppDbVersion.ToString());
                // No stored version is treated as a first install: the current version is written
                // and success is returned. The finally block still runs and closes the context
                // SetDbVersion reused.
                if (appDbVersionResult == null || appDbVersionResult.Length == 0)
                {
                    SetDbVersion();
                    return result;
                }
                if (appDbVersionResult[0] != _appVersion)
                {
                    // Vorbelegungen aus vorheriger Version aus der DB im Dump speichern
                    _kkTemplate = GetDataTable("select_KK_Vorbelegung");
                    // GetDataTable logs its own errors and rethrows them, so one failing select
                    // stops the comparison before a version change is reported.
                    _kkTemplateSave = GetDataTable("select_KK_Speicherung");
                    _laTemplate = GetDataTable("select_LA_Vorbelegung");
                    _laTemplateSave = GetDataTable("select_LA_Speicherung");
                    _nbaTemplate = GetDataTable("select_NBA_Vorbelegung");
                    _nbaTemplateSave = GetDataTable("select_NBA_Speicherung");
                    _bavTemplate = GetDataTable("select_BAV_Vorbelegung");
                    _bavTemplateSave = GetDataTable("select_BAV_Speicherung");
                    _appConsultClient = GetDataTable("select_AppConsultClient");
                    _rzConsultClient = GetDataTable("select_RZConsultClient");
                    _protokollierung = GetDataTable("select_Protokollierung");
                    _warnhinweise = GetDataTable("select_Trafo_Warnhinweise");

                    // Tells the caller that the version changed and that the snapshots are now
                    // available for InsertTemplateDataToDb.
                    result.OpSucceeded = false;
                }
            }
            catch (Exception exception)
            {
                LoggingService.Log(LogLevelEnum.LogLevel_Error, exception.Message);
                throw new Exception(exception.Message, exception);
            }
            finally
            {
                // Runs on every path, including the early return after SetDbVersion. Nulling the
                // field makes the next method create a new context.
                if (_lugToLodasDbContext != null) { _lugToLodasDbContext.Close(); }
                _lugToLodasDbContext = null;
            }
            return result;
        }

        /// <summary>
        /// Writes the current version as both app and database version. Errors are only logged, so
        /// a caller cannot tell whether the row was written.
        /// </summary>
        public static void SetDbVersion()
        {
            try
            {
                if (_lugToLodasDbContext == null)
                {
                    _lugToLodasDbContext = new LugToLodasDbContext(Common.AppWorkDb);
                }
                if (_xmlDataContext == null)
                {
                    _xmlDataContext = new XmlDataContext();
                }
                System.Text.StringBuilder sqlAppDbVersion;

                Dictionary<string, string> dicStatementParameters = new Dictionary<string, string>();
                dicStatementParameters.Add("<appversion>", _appVersion);
                // Both placeholders get the same value, so after a rebuild the stored database
                // version equals the application version that CompareDbVersions later checks.
                dicStatementParameters.Add("<dbversion>", _appVersion);

                De.Torderel.CPWS.Framework.Utils.Helpers.Result result = _xmlDataContext.GetSqlQueryFromXmlDoc(XmlMode.Current, "insert_appdbversion", null, dicStatementParameters, out sqlAppDbVersion);
                if (!result.OpSucceeded) { throw new Exception(result.ErrMsg); }
                if (sqlAppDbVersion == null) { throw new Exception(result.ErrMsg); }

                // Truncating first keeps the version table at a single row, which is the row
                // CompareDbVersions reads. It happens only after the insert statement was built,
                // so a failed lookup leaves the old row in place.
                _lugToLodasDbContext.GetDB.TruncateTable("TORDEREL.LuG_tbl_AppDBVersion");
                result = _lugToLodasDbContext.ExecuteQuery(sqlAppDbVersion.ToString());
            }
            catch (Exception exception)
            {
                LoggingService.Log(LogLevelEnum.LogLevel_Error, exception.Message);
            }
        }

        /// <summary>
        /// Restores the snapshots taken by CompareDbVersions. If none were taken, every statement
        /// stays null and nothing runs. All statements are built first and then executed in the
        /// same order. If one execution throws, the remaining ones are not executed, and the error
        /// is only logged.
        /// </summary>
        public static void InsertTemplateDataToDb()
        {
            try
            {
                if (_lugToLodasDbContext == null)
                {
                    _lugToLodasDbContext = new LugToLodasDbContext(Common.AppWorkDb);
                }

                System.Text.StringBuilder InsertIntoKKVorbelegung;
                // Each target table is named without schema; CreateInsertStmt prefixes it with
                // TORDEREL.
                CreateInsertStmt(_kkTemplate, "LuG_tbl_KK_Vorbelegung", out InsertIntoKKVorbelegung);

                System.Text.StringBuilder InsertIntoKKDump;
                CreateInsertStmt(_kkTemplateSave, "LuG_tbl_KK_Speicherung", out InsertIntoKKDump);

                System.Text.StringBuilder InsertIntoLAVorbelegung;
                CreateInsertStmt(_laTemplate, "LuG_tbl_LA_Vorbelegung", out InsertIntoLAVorbelegung);

                System.Text.StringBuilder InsertIntoLADump;
                CreateInsertStmt(_laTemplateSave, "LuG_tbl_LA_Speicherung", out InsertIntoLADump);

                System.Text.StringBuilder InsertIntoNBAVorbelegung;
                CreateInsertStmt(_nbaTemplate, "LuG_tbl_NBA_Vorbelegung", out InsertIntoNBAVorbelegung);

                System.Text.StringBuilder InsertIntoNBADump;
                CreateInsertStmt(_nbaTemplateSave, "LuG_tbl_NBA_Speicherung", out InsertIntoNBADump);

                System.Text.StringBuilder InsertIntoBAVOrbelegung;
                CreateInsertStmt(_bavTemplate, "LuG_tbl_BAV_Vorbelegung", out InsertIntoBAVOrbelegung);

                System.Text.StringBuilder InsertIntoBAVVorbelegungDump;
                CreateInsertStmt(_bavTemplateSave, "LuG_tbl_BAV_Speicherung", out InsertIntoBAVVorbelegungDump);

                System.Text.StringBuilder InsertIntoAppConsultClient;
                // For this target table, CreateInsertStmt writes a "Status" column as StatusID.
                CreateInsertStmt(_appConsultClient, "LuG_tbl_Anwendung_Berater_Mandantenuebernahme", out InsertIntoAppConsultClient);

                System.Text.StringBuilder InsertIntoRZConsultClient;
                CreateInsertStmt(_rzConsultClient, "LuG_tbl_RZ_Berater_Mandantenuebernahme", out InsertIntoRZConsultClient);

                System.Text.StringBuilder InsertIntoProtokollierung;
                CreateInsertStmt(_protokollierung, "LuG_tbl_Protokollierung", out InsertIntoProtokollierung);

                System.Text.StringBuilder InsertIntoWarnhinweise;
                CreateInsertStmt(_warnhinweise, "LuG_tbl_Warnhinweise", out InsertIntoWarnhinweise);

                // A null builder means the snapshot was null or empty, or building failed before
                // the first row finished.
                if (InsertIntoKKVorbelegung != null)
                {
                    _lugToLodasDbContext.ExecuteQuery(InsertIntoKKVorbelegung.ToString());
                }
                if (InsertIntoKKDump != null)
                {
                    _lugToLodasDbContext.ExecuteQuery(InsertIntoKKDump.ToString());
                }
                if (InsertIntoLAVorbelegung != null)
                {
                    _lugToLodasDbContext.ExecuteQuery(InsertIntoLAVorbelegung.ToString());
                }
                if (InsertIntoLADump != null)
                {
                    _lugToLodasDbContext.ExecuteQuery(InsertIntoLADump.ToString());
                }
                if (InsertIntoNBAVorbelegung != null)
                {
                    _lugToLodasDbContext.ExecuteQuery(InsertIntoNBAVorbelegung.ToString());
                }
                if (InsertIntoNBADump != null)
                {
                    _lugToLodasDbContext.ExecuteQuery(InsertIntoNBADump.ToString());
                }
                if (InsertIntoBAVOrbelegung != null)
                {
                    _lugToLodasDbContext.ExecuteQuery(InsertIntoBAVOrbelegung.ToString());
                }
                if (InsertIntoBAVVorbelegungDump != null)
                {
                    _lugToLodasDbContext.ExecuteQuery(InsertIntoBAVVorbelegungDump.ToString());
                }
                if (InsertIntoAppConsultClient != null)
                {
                    _lugToLodasDbContext.ExecuteQuery(InsertIntoAppConsultClient.ToString());
                }
                if (InsertIntoRZConsultClient != null)
                {
                    _lugToLodasDbContext.ExecuteQuery(InsertIntoRZConsultClient.ToString());
                }
                if (InsertIntoProtokollierung != null)
                {
                    _lugToLodasDbContext.ExecuteQuery(InsertIntoProtokollierung.ToString());
                }
                if (InsertIntoWarnhinweise != null)
                {
                    _lugToLodasDbContext.ExecuteQuery(InsertIntoWarnhinweise.ToString());
                }

            }
            catch (Exception exception)
            {
                LoggingService.Log(LogLevelEnum.LogLevel_Error, exception.Message);
            }
            finally
            {
                // Closes and discards the context on every path, matching CompareDbVersions.
                _lugToLodasDbContext.Close();
                _lugToLodasDbContext = null;
            }
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Logs and rethrows when the lookup or the query fails. It
        /// leaves the context open; the calling public method closes it.
        /// </summary>
        private static DataTable GetDataTable(string stmtTag)
        {
            DataTable dataTable = new DataTable();
            try
            {
                if (_lugToLodasDbContext == null)
                {
                    _lugToLodasDbContext = new LugToLodasDbContext(Common.AppWorkDb);
                }
                if (_xmlDataContext == null)
                {
                    _xmlDataContext = new XmlDataContext();
                }

                System.Text.StringBuilder sqlStatement;
                // No placeholders are passed, so the select statements must not depend on
                // parameters.
                De.Torderel.CPWS.Framework.Utils.Helpers.Result result = _xmlDataContext.GetSqlQueryFromXmlDoc(XmlMode.Current, stmtTag, null, null, out sqlStatement);
                if (!result.OpSucceeded) { throw new Exception(result.ErrMsg); }
                if (sqlStatement == null) { throw new Exception(result.ErrMsg); }

                dataTable = _lugToLodasDbContext.GetDataTable(sqlStatement.ToString());
            }
            catch (Exception exception)
            {
                LoggingService.Log(LogLevelEnum.LogLevel_Error, exception.Message);
                throw new Exception(exception.Message, exception);
            }

            return dataTable;
        }

        /// <summary>
        /// Builds one INSERT line per row into a single builder, so one ExecuteQuery call runs the
        /// whole table. sqlStmt stays null for a null or empty table. On an exception, it keeps the
        /// lines for the rows already finished.
        /// </summary>
        private static void CreateInsertStmt(DataTable dataTable, string tableName, out System.Text.StringBuilder sqlStmt)
        {
            sqlStmt = null;
            try
            {
                System.Text.StringBuilder columns = new System.Text.StringBuilder();
                System.Text.StringBuilder values = new System.Text.StringBuilder();
                if (dataTable != null && dataTable.Rows.Count != 0)
                {
                    string tmpValue;
                    for (int i = 0; i < dataTable.Rows.Count; i++)
                    {
                        values.Clear();
                        for (int j = 0; j < dataTable.Columns.Count; j++)
                        {
                            // The column list is built only while handling the first row and is
                            // reused for every later row.
                            if (i == 0)
                            {
                                // Each name gets a leading ", " and the first character is removed
                                // after the last column. For columns A and B, ", A, B" becomes "
                                // A, B"; the remaining leading space is harmless in SQL.
                                columns.Append(", ");
                                // Applies only to this one target table.
                                if ("LuG_tbl_Anwendung_Berater_Mandantenuebernahme" == tableName && "Status" == dataTable.Columns[j].ColumnName)
                                {
                                    columns.Append("StatusID");
                                }
                                else
                                {
                                    columns.Append(dataTable.Columns[j].ColumnName);
                                }
                                if (j == (dataTable.Columns.Count - 1))
                                {
                                    if (columns.Length > 1)
                                    {
                                        columns.Remove(0, 1);
                                    }
                                }
                            }

                            // DBNull values become the SQL literal NULL; every other value
                            // replaces this default below.
                            tmpValue = "NULL";
                            if (!Object.Equals(System.DBNull.Value, dataTable.Rows[i].ItemArray[j]))
                            {
                                if (dataTable.Columns[j].DataType.FullName == "System.String" )
                                {
                                    // Single quotes are doubled, so it's becomes 'it''s' in the
                                    // statement.
                                    string strExportValue = dataTable.Rows[i].ItemArray[j].ToString().Replace("'", "''");
                                    tmpValue = string.Format("'{0}'", strExportValue);
                                }
                                else if ((dataTable.Columns[j].DataType.FullName == "System.DateTime"))
                                {
                                    // The date is converted to ISO 8601 text with the invariant
                                    // culture and quoted, so the literal does not depend on the
                                    // thread culture.
                                    tmpValue = string.Format("'{0}'", Convert.ToDateTime(dataTable.Rows[i].ItemArray[j]).ToString("yyyy-MM-ddTHH:mm:ss.fff", System.Globalization.CultureInfo.InvariantCulture));
                                }
                                else if ((dataTable.Columns[j].DataType.FullName == "System.Double") || (dataTable.Columns[j].DataType.FullName == "System.Decimal"))
                                {
                                    // A decimal comma is turned into a point, so 12,5 under a
                                    // German culture is written as 12.5.
                                    tmpValue = string.Format("{0}", dataTable.Rows[i].ItemArray[j]).Replace(',', '.');
                                }
                                else if (dataTable.Rows[i].ItemArray[j].ToString() == "True" || dataTable.Rows[i].ItemArray[j].ToString() == "False")
                                {
                                    // Values whose text is True or False, as booleans give, are
                                    // written quoted as 'True' or 'False'.
                                    tmpValue = string.Format("'{0}'", dataTable.Rows[i].ItemArray[j]);
                                }
                                else
                                {
                                    // Any other type, such as an integer, is written unquoted
                                    // using its ToString text.
                                    tmpValue = string.Format("{0}", dataTable.Rows[i].ItemArray[j]);
                                }
                            }

                            // Same separator-and-trim scheme as the column list; the values
                            // builder is cleared at the start of each row.
                            values.Append(", ");
                            values.Append(tmpValue);
                            if (j == (dataTable.Columns.Count - 1))
                            {
                                if (values.Length > 1)
                                {
                                    values.Remove(0, 1);
                                }
                            }
                        }
                        if (sqlStmt == null)
                        {
                            sqlStmt = new System.Text.StringBuilder();
                        }
                        // Each line ends with a semicolon, so the lines form one batch of
                        // statements.
                        sqlStmt.AppendLine(string.Format("INSERT INTO TORDEREL.{0} ({1}) VALUES ({2}); ", tableName, columns.ToString(), values.ToString()));
                    }
                }
            }
            catch (Exception exception)
            {
                // Errors are logged only; the caller gets whatever sqlStmt held at that point.
                LoggingService.Log(LogLevelEnum.LogLevel_Error, exception.Message);
            }
        }

        #endregion
    }
}
