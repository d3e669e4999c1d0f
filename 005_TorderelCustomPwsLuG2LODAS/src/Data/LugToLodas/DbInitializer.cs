/*
 * Checks whether the application version stored in the work database matches the version of the
 * running assembly. When the versions differ, it reads fourteen template and configuration tables
 * into DataTable fields so their rows can later be written back as generated INSERT statements.
 * CompareDbVersions drives this: it reads the stored version, records the current one through
 * SetDbVersion when none is found, and calls FillTemplateDataTables on a mismatch.
 * InsertTemplateDataToDb then turns each field into a script with CreateInsertStatement and runs
 * it through LuGToLodasDbRepository. The fields are filled only by a mismatch in CompareDbVersions
 * on the same instance; otherwise every script is empty and nothing is inserted.
 */
using System;
using System.Data;
using System.Globalization;
using System.Reflection;
using System.Text;
using De.Torderel.CPWS.Framework.Utils.Helpers;
using De.Torderel.CPWS.Framework.Utils.Logging;
using Torderel.Custom.Pws.LuG2LODAS.Business.Enums;
using Torderel.Custom.Pws.LuG2LODAS.Business.Xml;

namespace Torderel.Custom.Pws.LuG2LODAS.Data.LugToLodas
{
    public class DbInitializer
    {
        private readonly XmlQueryProvider _xmlQueryProvider;
        private readonly LuGToLodasDbRepository _luGToLodasDbRepository;
        private readonly string _appVersion;
        /// <summary>
        /// These table snapshots stay null until FillTemplateDataTables runs. A null snapshot makes
        /// CreateInsertStatement return an empty script, which InsertTemplateDataToDb then skips.
        /// </summary>
        private DataTable _kkTemplate;
        private DataTable _kkTemplateSave;
        private DataTable _laTemplate;
        private DataTable _laTemplateSave;
        private DataTable _laSonstigeTemplate;
        private DataTable _laSonstigeTemplateSave;
        private DataTable _nbaTemplate;
        private DataTable _nbaTemplateSave;
        private DataTable _bavTemplate;
        private DataTable _bavTemplateSave;
        private DataTable _rzConsultClient;
        private DataTable _appConsultClient;
        private DataTable _protokollierung;
        private DataTable _warnhinweise;

        public DbInitializer()
        {
            _xmlQueryProvider = new XmlQueryProvider();
            _appVersion = Assembly.GetCallingAssembly().GetName().Version.ToString();
            _luGToLodasDbRepository = new LuGToLodasDbRepository();
        }

        public Result CompareDbVersions()
        {
            Result result = new Result(true, "");
            
            try
            {
                // The "<appversion>" key is passed to the query provider together with the XML
                // entry name, so the provider can fill that placeholder in the query text it
                // builds.
                var paramsDic = new System.Collections.Generic.Dictionary<string, string> {{"<appversion>", _appVersion}};
                var sqlQuery =  new StringBuilder();
                result = _xmlQueryProvider.GetSqlQueryFromXmlDoc(XmlFileEnum.Current, "select_appdbversion",
                    null, out sqlQuery, paramsDic);
                // Either a failed build or a missing builder aborts the check. The exception is
                // caught below, logged and rethrown.
                if (!result.OpSucceeded || sqlQuery == null)
                {
                    throw new Exception(result.ErrorMessage);
                }
                var rowResult = _luGToLodasDbRepository.GetResultColumn(sqlQuery.ToString());
                // A null result (which the repository also returns when the query itself throws)
                // and an empty column are both treated as a first run. In that case the running
                // version is recorded and the still-successful result is returned.
                if (rowResult == null || rowResult.Length == 0)
                {
                    SetDbVersion();
                    return result;
                }
                if (rowResult[0] != _appVersion)
                {
                    FillTemplateDataTables();
                    result.OpSucceeded = false;
                }
            }
            catch (Exception e)
            {
                LoggingService.Log(LogLevelEnum.Error, e.Message);
                // The original exception is kept as the inner exception, and its message is
                // repeated on the wrapper.
                throw new Exception(e.Message, e);
            }
           
            return result;
        }

        public void SetDbVersion()
        {
            try
            {
                // Both placeholders receive the same running version, so the stored application
                // and database versions are always equal after this call.
                var paramsDic = new System.Collections.Generic.Dictionary<string, string> { { "<appversion>", _appVersion }, { "<dbversion>", _appVersion } };
                var sqlQuery = new StringBuilder();
                var result = _xmlQueryProvider.GetSqlQueryFromXmlDoc(XmlFileEnum.Current, "insert_appdbversion",
                    null, out sqlQuery, paramsDic);
                if (!result.OpSucceeded)
                {
                    throw new Exception(result.ErrorMessage);
                }
                if (sqlQuery == null)
                {
                    throw new Exception(result.ErrorMessage);
                }
                // The table is emptied first so that the following insert leaves exactly one
                // version row. Any exception along the way is only logged below and does not reach
                // the caller.
                Common.AppWorkDb.TruncateTable("TORDEREL.LuG_tbl_AppDBVersion");
                result = _luGToLodasDbRepository.ExecuteQuery(sqlQuery.ToString());
            }
            catch (Exception e)
            {
                LoggingService.Log(LogLevelEnum.Error, e.Message);
            }
        }

        public void InsertTemplateDataToDb()
        {
            try
            {
                // All scripts are built before any is run. A null or empty snapshot produces an
                // empty string, and the tables are then filled in the order listed here.
                string tableScriptKK = CreateInsertStatement(_kkTemplate, "LuG_tbl_KK_Vorbelegung");
                string tableScriptKKSave = CreateInsertStatement(_kkTemplateSave, "LuG_tbl_KK_Speicherung");
                string tableScriptLA = CreateInsertStatement(_laTemplate, "LuG_tbl_LA_Vorbelegung");
                string tableScriptLASave = CreateInsertStatement(_laTemplateSave, "LuG_tbl_LA_Speicherung");
                string tableScriptLASonstige = CreateInsertStatement(_laSonstigeTemplate, "LuG_tbl_LAsonstige_Vorbelegung");
                string tableScriptLASonstigeSave = CreateInsertStatement(_laSonstigeTemplateSave, "LuG_tbl_LASonstige_Speicherung");
                string tableScriptNBA = CreateInsertStatement(_nbaTemplate, "LuG_tbl_NBA_Vorbelegung");
                string tableScriptNBASave = CreateInsertStatement(_nbaTemplateSave, "LuG_tbl_NBA_Speicherung");
                string tableScriptBAV = CreateInsertStatement(_bavTemplate, "LuG_tbl_BAV_Vorbelegung");
                string tableScriptBAVSave = CreateInsertStatement(_bavTemplateSave, "LuG_tbl_BAV_Speicherung");
                string tableScriptAppConsultClient = CreateInsertStatement(_appConsultClient, "LuG_tbl_Anwendung_Berater_Mandantenuebernahme");
                string tableScriptRZConsultClient= CreateInsertStatement(_rzConsultClient, "LuG_tbl_RZ_Berater_Mandantenuebernahme");
                string tableScriptProtokollierung = CreateInsertStatement(_protokollierung, "LuG_tbl_Protokollierung");
                string tableScriptWarnhinweise= CreateInsertStatement(_warnhinweise, "LuG_tbl_Warnhinweise");

                // Empty scripts are skipped because ExecuteQuery treats an empty string as an
                // error and logs it.
                if (!string.IsNullOrEmpty(tableScriptKK))
                {
                    _luGToLodasDbRepository.ExecuteQuery(tableScriptKK);
                }

                if (!string.IsNullOrEmpty(tableScriptKKSave))
                {
                    _luGToLodasDbRepository.ExecuteQuery(tableScriptKKSave);
                }

                if (!string.IsNullOrEmpty(tableScriptLA))
                {
                    _luGToLodasDbRepository.ExecuteQuery(tableScriptLA);
                }

                if (!string.IsNullOrEmpty(tableScriptLASave))
                {
                    _luGToLodasDbRepository.ExecuteQuery(tableScriptLASave);
                }

                if (!string.IsNullOrEmpty(tableScriptLASonstige))
                {
                    _luGToLodasDbRepository.ExecuteQuery(tableScriptLASonstige);
                }

                if (!string.IsNullOrEmpty(tableScriptLASonstigeSave))
                {
                    _luGToLodasDbRepository.ExecuteQuery(tableScriptLASonstigeSave);
                }

                if (!string.IsNullOrEmpty(tableScriptNBA))
                {
                    _luGToLodasDbRepository.ExecuteQuery(tableScriptNBA);
                }

                if (!string.IsNullOrEmpty(tableScriptNBASave))
                {
                    _luGToLodasDbRepository.ExecuteQuery(tableScriptNBASave);
                }

                if (!string.IsNullOrEmpty(tableScriptBAV))
                {
                    _luGToLodasDbRepository.ExecuteQuery(tableScriptBAV);
                }

                if (!string.IsNullOrEmpty(tableScriptBAVSave))
                {
                    _luGToLodasDbRepository.ExecuteQuery(tableScriptBAVSave);
                }

                if (!string.IsNullOrEmpty(tableScriptAppConsultClient))
                {
                    _luGToLodasDbRepository.ExecuteQuery(tableScriptAppConsultClient);
                }

                if (!string.IsNullOrEmpty(tableScriptRZConsultClient))
                {
                    _luGToLodasDbRepository.ExecuteQuery(tableScriptRZConsultClient);
                }

                if (!string.IsNullOrEmpty(tableScriptProtokollierung))
                {
                    _luGToLodasDbRepository.ExecuteQuery(tableScriptProtokollierung);
                }

                if (!string.IsNullOrEmpty(tableScriptWarnhinweise))
                {
                    _luGToLodasDbRepository.ExecuteQuery(tableScriptWarnhinweise);
                }
            }
            catch (Exception e)
            {
                LoggingService.Log(LogLevelEnum.Error, e.Message);
                // Rethrowing with a bare throw keeps the original stack trace after the error has
                // been logged.
                throw;
            }
        }

        private DataTable GetLugToLodasInitialDataTable(string query)
        {
            // The placeholder table is replaced by whatever the repository returns. The repository
            // catches its own errors and returns null, so this method can return null without
            // throwing.
            DataTable tempDataTable = new DataTable();
            try
            {
                tempDataTable = _luGToLodasDbRepository.GetDataTable(query);
            }
            catch (Exception e)
            {
                LoggingService.Log(LogLevelEnum.Error, e.Message);
                throw;
            }

            return tempDataTable;
        }

        /// <summary>
        /// Builds one "INSERT INTO TORDEREL.&lt;table&gt;" line per row, with the column list taken
        /// from the DataTable in its column order. The column list is assembled only while
        /// processing the first row and reused for later rows. A null or row-less table yields an
        /// empty string. If an exception occurs, it is logged and the statements built so far are
        /// returned.
        /// </summary>
        private string CreateInsertStatement(DataTable dataTable, string tableName)
        {
            StringBuilder tableScript = new StringBuilder();
            try
            {
                StringBuilder tableColumems = new StringBuilder();
                StringBuilder colImponderabilien = new StringBuilder();
                if (dataTable == null || dataTable.Rows.Count == 0)
                {
                    return tableScript.ToString();
                }

                for (int z = 0; z < dataTable.Rows.Count; z++)
                {
                    colImponderabilien.Clear();
                    for (int i = 0; i < dataTable.Columns.Count; i++)
                    {
                        if (z == 0)
                        {
                            // Every column name is prefixed with ", ". After the last column, only
                            // the first character (the comma) is removed. For example, columns Id
                            // and Name give ", Id, Name", which becomes " Id, Name".
                            tableColumems.Append(", ");
                            // For this table only, the DataTable column "Status" is written to the
                            // target column StatusID.
                            if ("LuG_tbl_Anwendung_Berater_Mandantenuebernahme" == tableName && "Status" == dataTable.Columns[i].ColumnName)
                            {
                                tableColumems.Append("StatusID");
                            }
                            else
                            {
                                tableColumems.Append(dataTable.Columns[i].ColumnName);
                            }

                            if (i == dataTable.Columns.Count - 1)
                            {
                                if (tableColumems.Length > 1)
                                {
                                    tableColumems.Remove(0, 1);
                                }
                            }
                        }

                        // DBNull cells stay as the unquoted literal NULL.
                        string val = "NULL";
                        if (!ReferenceEquals(DBNull.Value, dataTable.Rows[z].ItemArray[i]))
                        {
                            if (dataTable.Columns[i].DataType.FullName == "System.String")
                            {
                                // Single quotes are doubled for SQL string literals, so O'Neil
                                // becomes 'O''Neil'.
                                var testval = dataTable.Rows[z].ItemArray[i].ToString().Replace("'", "''");
                                val = $"'{testval}'";
                            }
                            else if (dataTable.Columns[i].DataType.FullName == "System.DateTime")
                            {
                                // Dates are formatted with the invariant culture as
                                // yyyy-MM-ddTHH:mm:ss.fff and quoted, so the text does not depend
                                // on the machine's culture.
                                val = $"'{Convert.ToDateTime(dataTable.Rows[z].ItemArray[i]).ToString("yyyy-MM-ddTHH:mm:ss.fff", CultureInfo.InvariantCulture)}'";
                            }
                            else if (dataTable.Columns[i].DataType.FullName == "System.Double" ||
                                     dataTable.Columns[i].DataType.FullName == "System.Decimal")
                            {
                                // The interpolation uses the current culture. Under a
                                // decimal-comma culture, 12.5 is rendered as "12,5", and the
                                // Replace turns it back into "12.5".
                                val = $"{dataTable.Rows[z].ItemArray[i]}".Replace(',', '.');
                            }
                            else if (dataTable.Rows[z].ItemArray[i].ToString() == "True" ||
                                     dataTable.Rows[z].ItemArray[i].ToString() == "False")
                            {
                                // Any other value whose text is exactly True or False, such as a
                                // bool, is written quoted, for example 'True'.
                                val = $"'{dataTable.Rows[z].ItemArray[i]}'";
                            }
                            else
                            {
                                // All remaining types, such as integers, are written unquoted
                                // using their ToString text.
                                val = $"{dataTable.Rows[z].ItemArray[i]}";
                            }
                        }

                        colImponderabilien.Append(", ");
                        colImponderabilien.Append(val);

                        if (i == dataTable.Columns.Count - 1)
                        {
                            if (colImponderabilien.Length > 1)
                            {
                                colImponderabilien.Remove(0, 1);
                            }
                        }
                    }
                    // Columns Id and Name with values 7 and "A" give "INSERT INTO TORDEREL.<table>
                    // ( Id, Name) VALUES ( 7, 'A'); ".
                    tableScript.AppendLine($"INSERT INTO TORDEREL.{tableName} ({tableColumems}) VALUES ({colImponderabilien}); ");
                }
            }
            catch (Exception e)
            {
                LoggingService.Log(LogLevelEnum.Error, e.Message);
            }

            return tableScript.ToString();
        }

        /// <summary>
        /// SELECT * keeps the database column order and types, which CreateInsertStatement relies
        /// on for both the column list and the quoting rules. Any exception that escapes
        /// GetLugToLodasInitialDataTable stops the remaining loads and propagates to
        /// CompareDbVersions.
        /// </summary>
        private void FillTemplateDataTables()
        {
            string queryKK = "SELECT * FROM TORDEREL.LuG_tbl_KK_Vorbelegung";
            _kkTemplate = GetLugToLodasInitialDataTable(queryKK);

            string queryKKSave = "SELECT * FROM TORDEREL.LuG_tbl_KK_Speicherung";
            _kkTemplateSave = GetLugToLodasInitialDataTable(queryKKSave);

            string queryLA = "SELECT * FROM TORDEREL.LuG_tbl_LA_Vorbelegung";
            _laTemplate = GetLugToLodasInitialDataTable(queryLA);

            string queryLASave = "SELECT * FROM TORDEREL.LuG_tbl_LA_Speicherung";
            _laTemplateSave = GetLugToLodasInitialDataTable(queryLASave);

            string queryLaSonstige = "SELECT * FROM TORDEREL.LuG_tbl_LAsonstige_Vorbelegung";
            _laSonstigeTemplate = GetLugToLodasInitialDataTable(queryLaSonstige);

            string queryLaSonstigeSave = "SELECT * FROM TORDEREL.LuG_tbl_LASonstige_Speicherung";
            _laSonstigeTemplateSave = GetLugToLodasInitialDataTable(queryLaSonstigeSave);

            string queryNBA = "SELECT * FROM TORDEREL.LuG_tbl_NBA_Vorbelegung";
            _nbaTemplate = GetLugToLodasInitialDataTable(queryNBA);

            string queryNBASave = "SELECT * FROM TORDEREL.LuG_tbl_NBA_Speicherung";
            _nbaTemplateSave = GetLugToLodasInitialDataTable(queryNBASave);

            string queryBAV = "SELECT * FROM TORDEREL.LuG_tbl_BAV_Vorbelegung";
            _bavTemplate = GetLugToLodasInitialDataTable(queryBAV);

            string queryBAVSave = "SELECT * FROM TORDEREL.LuG_tbl_BAV_Speicherung";
            _bavTemplateSave = GetLugToLodasInitialDataTable(queryBAVSave);

            string queryConsultClient = " SELECT * FROM TORDEREL.LuG_tbl_Anwendung_Berater_Mandantenuebernahme";
            _appConsultClient = GetLugToLodasInitialDataTable(queryConsultClient);

            string queryRZConsultClient = "SELECT * FROM TORDEREL.LuG_tbl_RZ_Berater_Mandantenuebernahme";
            _rzConsultClient = GetLugToLodasInitialDataTable(queryRZConsultClient);

            string queryProtokollierung = "SELECT * FROM TORDEREL.LuG_tbl_Protokollierung";
            _protokollierung = GetLugToLodasInitialDataTable(queryProtokollierung);

            string queryWarnhinweise = "SELECT * FROM TORDEREL.LuG_tbl_Warnhinweise";
            _warnhinweise = GetLugToLodasInitialDataTable(queryWarnhinweise);
        }

    }
}
