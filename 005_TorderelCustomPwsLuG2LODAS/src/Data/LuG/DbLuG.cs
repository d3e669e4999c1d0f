/*
 * Reads data for the consultant and client from a lug.mdf database, which sits in a subfolder of
 * the active data directory, and copies it into a caller-supplied local database.
 * GetLuGBeraterMandant reads the consultant and client numbers stored in the source.
 * CopyCommunicationTablesToLocalDb walks a range of table enum values. For each one it takes
 * create, select, insert and update statements from the XML query store, selects rows from the
 * source through GetDB and writes them into the local database, staging them in a temporary table
 * when a temp-table definition exists. It changes metaData.DateFrom for one table and always
 * restores it afterwards.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Text;
using De.Torderel.CPWS.Framework.Establishment;
using De.Torderel.CPWS.Framework.Industry;
using De.Torderel.CPWS.Framework.Connection;
using De.Torderel.CPWS.Framework.Utils;

using Torderel.Custom.Pws.LuG2LODAS.Business;
using Torderel.Custom.Pws.LuG2LODAS.Business.Enums;
using Torderel.Custom.Pws.LuG2LODAS.Business.Xml;
using Torderel.Custom.Pws.LuG2LODAS.Presentation;

namespace Torderel.Custom.Pws.LuG2LODAS.Data.LuG
{
    class DbLuG
    {
        private DBFunctions _db;
        private SqlConnection _sqlConnection;

        /// <summary>
        /// Holds the name of a subfolder below the active data directory, not a full path.
        /// </summary>
        readonly string _dbFolder;

        /// <summary>
        /// Leaves _db and _dbFolder unset, so GetDB builds its connection from a null folder name
        /// when first used.
        /// </summary>
        public DbLuG()
        {
        }

        public DbLuG(string dbFolder)
        {
            _dbFolder = dbFolder;
            _sqlConnection = GetConnection(dbFolder);
        }

        public DBFunctions GetDB
        {
            get
            {
                // When the folder does not exist, GetConnection leaves _db unset and this returns
                // null.
                if (_db == null)
                    GetConnection(_dbFolder);
                return _db;
            }
            set
            {
                _db = value;
            }
        }

        /// <summary>
        /// Schließt die Verbindungen.
        /// </summary>
        /// <returns>OpSucceeded=true: Operation erfolgreich ausgeführt</returns>
        public Result Close()
        {
            Result result = new Result(false, "");

            try
            {
                if (_db != null)
                {
                    if (_db.Connection.Connection.State != System.Data.ConnectionState.Closed)
                        _db.Connection.Connection.Close();
                }

                result.OpSucceeded = true;
            }
            catch (Exception Ex)
            {
                result.ErrMsg = Ex.Message;
                LoggingService.Log(LogLevelEnum.debug, "DBSQL_CurrentDB.Close() failed : " + Ex.Message);
            }

            return result;
        }

        /// <summary>
        /// Checks that the folder exists before building a DBFunctions on its lug.mdf. It returns
        /// null without touching _db when the folder is missing.
        /// </summary>
        public SqlConnection GetConnection(string dbFolder)
        {
            if (Directory.Exists(string.Format(@"{0}\{1}", Common.AppDtvConfig.CurrentActiveDataDir, dbFolder)))
            {
                string err;
                GetDB = new DBFunctions(string.Format(@"{0}\{1}\lug.mdf", Common.AppDtvConfig.CurrentActiveDataDir, dbFolder), out err);
                return GetDB.Connection.Connection;
            }
            return null;
        }

        /// <summary>
        /// Both outputs start at -1 and stay there when no row has two non-null values. The call
        /// still succeeds in that case, so callers must test for -1.
        /// </summary>
        public Result GetLuGBeraterMandant(out int berater, out int mandant)
        {
            Result result = new Result() { OpSucceeded = false, };

            berater = -1;
            mandant = -1;

            XmlData xmlData = new XmlData();

            StringBuilder stmtBuilder;
            result = xmlData.GetSqlQuery(XmlMode.XML_LUG, "select_Consult_Client", null, null, out stmtBuilder);
            if (!result.OpSucceeded || stmtBuilder == null)
                return result;

            // The reader is created before the try block, so an exception here is not caught and
            // reaches the caller.
            SqlDataReader reader = GetDB.GetDataReader(stmtBuilder.ToString());

            try
            {
                while (reader.Read())
                {
                    // Takes the first row where the first two columns are non-null and converts
                    // them with Convert.ToInt32. Later rows are ignored.
                    if (DBNull.Value != reader[0] && DBNull.Value != reader[1])
                    {
                        berater = Convert.ToInt32(reader[0]);
                        mandant = Convert.ToInt32(reader[1]);
                        break;
                    }
                }
                result.OpSucceeded = true;
            }
            catch (Exception ex)
            {
                result.OpSucceeded = false;
                result.ErrMsg = ex.Message;
                LoggingService.Log(LogLevelEnum.debug, "GetLuGBeraterMandant(...) failed : " + ex);
            }
            finally
            {
                // The finally block closes the reader on success, on failure and after the early
                // break.
                if (!reader.IsClosed)
                    reader.Close();
            }
            return result;
        }

        /// <summary>
        /// Returns a failed Result with an empty message when metaData is missing or either LuG
        /// number is not positive. Every step returns its own failed Result at once, and tables
        /// copied before that point stay in the local database.
        /// </summary>
        public Result CopyCommunicationTablesToLocalDb(MetaData metaData, DBFunctions localDb)
        {
            Result result = new Result(false, "");

            if (metaData == null)
                return result;

            if (metaData.ConsultLuG <= 0 || metaData.ClientLuG <= 0)
                return result;

            // Keeps the caller's start date so it can be restored, and works out the date one year
            // earlier for the wage-tax certificate table.
            DateTime dateTime = metaData.DateFrom;
            DateTime dateTimeMinusOneYear = metaData.DateFrom.AddYears(-1);

            try
            {
                XmlData xmlData = new XmlData();

                // Relies on the enum order: every value from TBL_TMP_MDT_ADR_DATEN up to, but not
                // including, TBL_TMP_MDT_LODAS_DTVSTATUS is processed in turn.
                for (Lug2LodasTable lugTable = Lug2LodasTable.TBL_TMP_MDT_ADR_DATEN; lugTable < Lug2LodasTable.TBL_TMP_MDT_LODAS_DTVSTATUS; lugTable++)
                {
                    // Only the wage-tax certificate table reads one year back. Every other table
                    // resets DateFrom to the saved value, so the shifted date never carries over
                    // to the next table.
                    if(lugTable == Lug2LodasTable.TBL_TMP_MDT_LOHNSTEUERBESCHEINIGUNG)
                        metaData.DateFrom = dateTimeMinusOneYear;
                    else
                        if(metaData.DateFrom != dateTime)
                            metaData.DateFrom = dateTime;

                    bool useTmpTable = false;

                    // The name is expected to contain a dot. The part after the first dot is the
                    // name checked in the local database.
                    string[] name = xmlData.GetTableName(lugTable, false, true).Split('.');
                    // The target table is created only when it is missing, so rows from earlier
                    // runs in an existing table are kept.
                    if (!ExistTable(name[1], localDb))
                    {
                        StringBuilder stmtBuilder;                       
                        result = xmlData.GetSqlQuery(LuG2LodasTableModus.TM_CREATE, lugTable, metaData, out stmtBuilder);
                        if (!result.OpSucceeded)
                            return result;
                        if (stmtBuilder != null)
                        {
                            result = localDb.ExecuteStmt(stmtBuilder.ToString());
                            if (!result.OpSucceeded)
                                return result;
                        }
                    }

                    StringBuilder stringBuilder1;
                    // A temp-table statement is optional. When one exists, the rows are staged in
                    // the temp table first and copied into the target after the updates.
                    result = xmlData.GetSqlQuery(LuG2LodasTableModus.TM_CREATE_TMP, lugTable, metaData, out stringBuilder1);
                    if (!result.OpSucceeded)
                        return result;
                    if (stringBuilder1 != null)
                    {
                        result = localDb.ExecuteStmt(stringBuilder1.ToString());
                        if (!result.OpSucceeded)
                            return result;

                        useTmpTable = true;
                    }

                    StringBuilder selectBuilder;

                    // The employee-count table gets a select built from one query per month. Every
                    // other table uses its configured select.
                    if (lugTable == Lug2LodasTable.TBL_TMP_MDT_LST_MITARBEITER_ANZAHL)
                        result = GetSelectQueryMaAnzahl(xmlData, lugTable, metaData, out selectBuilder);
                    else
                        result = xmlData.GetSqlQuery(LuG2LodasTableModus.TM_SELECT, lugTable, metaData, out selectBuilder);

                    if (!result.OpSucceeded)
                        return result;

                    if (selectBuilder != null)
                    {
                        StringBuilder insert;

                        // The insert template matches where the rows go: into the temp table when
                        // one was created, otherwise straight into the target table.
                        if (useTmpTable)
                        {
                            result = xmlData.GetSqlQuery(LuG2LodasTableModus.TM_INSERT_TMP, lugTable, metaData, out insert);
                            if (!result.OpSucceeded)
                                return result;
                        }
                        else
                        {
                            result = xmlData.GetSqlQuery(LuG2LodasTableModus.TM_INSERT, lugTable, metaData, out insert);
                            if (!result.OpSucceeded)
                                return result;
                        }

                        if (insert != null)
                        {
                            // Runs the select on the source database through GetDB and builds
                            // insert statements for the local database. The enum name is passed as
                            // the table name.
                            List<StringBuilder> list = DbHelper.CreateInsertString(selectBuilder,
                                                                                   insert,
                                                                                   lugTable.ToString(),
                                                                                   GetDB);

                            if (list != null)
                            {
                                foreach (StringBuilder str in list)
                                {
                                    if (!string.IsNullOrEmpty(str.ToString()))
                                    {
                                        result = localDb.ExecuteStmt(str.ToString());
                                        if (!result.OpSucceeded)
                                            return result;
                                    }
                                }
                            }
                        }
                    }

                    StringBuilder[] updateStringBuilder;
                    // The update statements run for every table, whether or not a temp table was
                    // used. A null array means there are no updates.
                    result = xmlData.GetSqlUpdateQuery(LuG2LodasTableModus.TM_UPDATE, lugTable, metaData, out updateStringBuilder);
                    if (!result.OpSucceeded)
                        return result;

                    if (updateStringBuilder != null)
                    {
                        for (int i = 0; i < updateStringBuilder.Length; i++)
                        {
                            result = localDb.ExecuteStmt(updateStringBuilder[i].ToString());
                            if (!result.OpSucceeded)
                                return result;
                        }
                    }

                    // Here TM_INSERT is run as a complete statement that moves the staged rows
                    // into the target table. Afterwards the temp table is dropped, because the
                    // next run creates it again.
                    if (useTmpTable)
                    {
                        StringBuilder insert2 = new StringBuilder();
                        result = xmlData.GetSqlQuery(LuG2LodasTableModus.TM_INSERT, lugTable, metaData, out insert2);
                        if (!result.OpSucceeded)
                            return result;
                        if (insert2 != null)
                        {
                            result = localDb.ExecuteStmt(insert2.ToString());
                            if (!result.OpSucceeded)
                                return result;
                        }

                        result = localDb.DropTable(xmlData.GetTableName(lugTable, true, false), "TORDEREL");
                        if (!result.OpSucceeded)
                            return result;
                    }
                }
            }
            catch (Exception Ex)
            {
                result.OpSucceeded = false;
                result.ErrMsg = Ex.Message;
                LoggingService.Log(LogLevelEnum.debug, "CopyCommunicationTablesToLocalDb(...) failed : " + Ex);
            }
            finally
            {
                // This runs on every exit from the try block, including the early returns, so the
                // caller always gets its original DateFrom back.
                if (metaData.DateFrom != dateTime)
                    metaData.DateFrom = dateTime;
            }
            return result;
        }

        /// <summary>
        /// Returns a null builder when lugTable is not the employee-count table or no month
        /// produced a query. result only reflects the last month's query lookup.
        /// </summary>
        private Result GetSelectQueryMaAnzahl(XmlData xmlData, Lug2LodasTable lugTable, MetaData metaData, out StringBuilder stringBuilder)
        {
            Result result = new Result(false, "");

            stringBuilder = null;

            try
            {
                if (lugTable == Lug2LodasTable.TBL_TMP_MDT_LST_MITARBEITER_ANZAHL)
                {
                    StringBuilder newStr = new StringBuilder();

                    // Loops over every month from DateFrom to DateTo, including across a year
                    // end. Each pass adds month months to DateFrom.
                    for (int month = 0; month <= (metaData.DateTo.Year - metaData.DateFrom.Year) * 12 + metaData.DateTo.Month - metaData.DateFrom.Month; month++)
                    {
                        DateTime dateTime = metaData.DateFrom.AddMonths(month);
                        // <abr_date_01> becomes the first day of that month as yyyyMMdd.
                        // <abr_date> becomes its last day, taken from
                        // ControlsValidator.GetLastDay.
                        Dictionary<string, string> replaceKeyValue = new Dictionary<string, string>()
                        {
                            {"<abr_date_01>", string.Format("{0}01", dateTime.ToString("yyyyMM"))},
                            {"<abr_date>", string.Format("{0}{1:00}", dateTime.ToString("yyyyMM"), ControlsValidator.GetLastDay(dateTime.Month, dateTime.Year))},
                        };

                        StringBuilder str;
                        result = xmlData.GetSqlQuery(XmlMode.XML_LUG_V, "select_TBL_TMP_MDT_LST_MITARBEITER_ANZAHL", metaData, replaceKeyValue, out str);

                        if (str != null && !string.IsNullOrEmpty(str.ToString()))
                            newStr.Append(str + "\r\nUNION\r\n");
                    }

                    if (newStr != null && !string.IsNullOrEmpty(newStr.ToString()))
                    {
                        stringBuilder = new StringBuilder();
                        // The text ends with "\r\nUNION\r\n", which is nine characters. Cutting
                        // seven removes the UNION and its trailing line break and leaves the line
                        // break before it.
                        stringBuilder.Append(newStr.ToString().Substring(0, newStr.ToString().Length - 7));
                    }
                }
            }
            catch (Exception ex)
            {
                result.OpSucceeded = false;
                result.ErrMsg = ex.Message;
                LoggingService.Log(LogLevelEnum.debug, "GetSelectQueryMaAnzahl(...) failed : " + ex);
            }
            return result;
        }

        /// <summary>
        /// Lists all base tables of every schema and compares each name with tableName by exact,
        /// case-sensitive equality.
        /// </summary>
        private bool ExistTable(string tableName, DBFunctions db)
        {
            bool exist = false;

            string stmt = string.Format("SELECT table_name as Name FROM INFORMATION_SCHEMA.TABLES where TABLE_TYPE = 'BASE TABLE'");

            DataTable dataTable = db.GetDataTable(stmt);

            for (int i = 0; i < dataTable.Rows.Count; i++)
            {
                if (dataTable.Rows[i].ItemArray[0].ToString() == tableName)
                {
                    exist = true;
                    break;
                }
            }
            return exist;
        }
    }
}
