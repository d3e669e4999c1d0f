/*
 * Connects to lug.mdf in a named folder under the active data directory and copies its data, table
 * by table, into a local database, using scripts fetched through XmlDataContext.
 * CopyCommunicationTablesToLocalDb first calls GetLStDate to derive the wage-tax period. For each
 * table it then creates the destination table and an optional temporary table, and moves rows
 * across as insert batches built by DbHelper.CreateInsertString. After the rows it applies update
 * scripts, and when a temporary table was used it runs the final insert and drops that table. The
 * MetaData passed by reference supplies the consultant, client and date range, and receives the
 * LST period fields.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Text;
using De.Torderel.CPWS.Framework.Utils.DB;
using De.Torderel.CPWS.Framework.Utils.Helpers;
using De.Torderel.CPWS.Framework.Utils.Logging;
using Torderel.Custom.Pws.LuG2LODAS.Business;
using Torderel.Custom.Pws.LuG2LODAS.Business.Enums;
using Torderel.Custom.Pws.LuG2LODAS.Business.Xml;
using Torderel.Custom.Pws.LuG2LODAS.Presentation;
using static Torderel.Custom.Pws.LuG2LODAS.Common;

namespace Torderel.Custom.Pws.LuG2LODAS.Data.LuG
{
    internal class LuGDbContext
    {
        #region Property
        /// <summary>
        /// Stays null until GetConnection finds the folder. While it is null, GetDB tries to
        /// connect again on every access.
        /// </summary>
        private DBFunctions _db;
        private readonly string _dbFolder;

        /// <summary>
        /// Can still return null, because GetConnection only assigns _db when the folder exists.
        /// </summary>
        public DBFunctions GetDB 
        {
            get 
            {
                if (_db == null)
                {
                    GetConnection(_dbFolder);
                }

                return _db; 
            }
            set => _db = value;
        }
        #endregion

        #region Constructor
        public LuGDbContext(string dbFolder)
        {
            _dbFolder = dbFolder;
            GetConnection(dbFolder);
        }
        #endregion

        #region Method
        /// <summary>
        /// Also succeeds when no connection was ever made. Only an exception while closing gives
        /// OpSucceeded false, carrying the exception's message.
        /// </summary>
        public Result Close()
        {
            var result = new Result(false, "");
            try
            {
                if (_db != null)
                {
                    if (_db.Connection.Connection.State != ConnectionState.Closed)
                    {
                        _db.Connection.Connection.Close();
                    }
                }
                result.OpSucceeded = true;
            }
            catch (Exception ex)
            {
                result.ErrMsg = ex.Message;
                LoggingService.Log(De.Torderel.CPWS.Framework.Utils.Logging.LogLevelEnum.Error, "DBSQL_CurrentDB.Close() failed : " + ex.Message);
            }
            return result;
        }

        public SqlConnection GetConnection(string dbFolder)
        {
            SqlConnection sqlConnection = null;
            string dbConnection;
            // When the folder is missing, _db keeps its previous value and null is returned.
            if (Directory.Exists($"{AppDtvConfig.CurrentActiveDataDir}\\{dbFolder}"))
            {
                _db = new DBFunctions($"{AppDtvConfig.CurrentActiveDataDir}\\{dbFolder}\\lug.mdf", out dbConnection);
                sqlConnection = _db.Connection.Connection;
            }
            return sqlConnection;
        }

        /// <summary>
        /// Reads the first row whose first two columns are both non-null and converts those columns
        /// to int. If there is no such row, both outputs stay -1 and the result still reports
        /// success, so callers need to check for -1.
        /// </summary>
        public Result GetLuGBeraterMandant(out int berater, out int mandant)
        {
            var result = new Result() {OpSucceeded = false};
            berater = -1;
            mandant = -1;
            var xmlDataContext = new XmlDataContext();
            result = xmlDataContext.GetSqlQueryFromXmlDoc(XmlMode.LuG, "select_Consult_Client", null, null, out StringBuilder sqlQuery);
            if (!result.OpSucceeded || sqlQuery == null)
            {
                return result;
            }

            var dataReader = GetDB.GetDataReader(sqlQuery.ToString());
            try
            {
                while (dataReader.Read())
                {
                    if (DBNull.Value != dataReader[0] && DBNull.Value != dataReader[1])
                    {
                        berater = Convert.ToInt32(dataReader[0]);
                        mandant = Convert.ToInt32(dataReader[1]);
                        break;
                    }
                }
                result.OpSucceeded = true;
            }
            catch (Exception ex)
            {
                result.OpSucceeded = false;
                result.ErrMsg = ex.Message;
                LoggingService.Log(De.Torderel.CPWS.Framework.Utils.Logging.LogLevelEnum.Error, $"GetLuGBeraterMandant(...) failed : {ex}");
            }
            finally
            {
                if (!dataReader.IsClosed)
                    dataReader.Close();
            }
            return result;
        }

        public Result CopyCommunicationTablesToLocalDb(ref MetaData metaData, DBFunctions localDb)
        {
            var result = new Result(false, "");



            // Both guards return OpSucceeded false with an empty message, so nothing is copied
            // without positive consultant and client numbers.
            if (metaData == null)
            {
                return result;
            }

            if (metaData.BeraterLuG <= 0 || metaData.MandantLuG <= 0)
            {
                return result;
            }

            //when LST period does not use this date range, this value is set to false!
            //the LST period is set after the processing
            var oldDateFrom = metaData.DateFrom;

            //For LST period
            result = GetLStDate(ref metaData);
            if (!result.OpSucceeded)
            {
                return result;
            }

            try
            {
                var xmlDataContext = new XmlDataContext();
            // Walks the enum values from TBL_TMP_MDT_ADR_DATEN while their numeric value is below
            // 75, so tables are processed in numeric order. Every step for one table finishes
            // before the next table starts.
            for (var lugTable = Lug2LodasTable.TBL_TMP_MDT_ADR_DATEN;  (int) lugTable < 75;  lugTable++)
                {
                    // GetLStDate may have cleared LSTDataToLODAS. In that case this table is
                    // skipped entirely.
                    if (lugTable == Lug2LodasTable.TBL_TMP_MDT_LST_ANMELDUNG && !metaData.LSTDataToLODAS)
                    {
                        continue;
                    }
                    var hasTmpTable = false;
                    //tbl_Party_x
                    var tableName = xmlDataContext.GetTableName(lugTable, false, true).Split('.');

                    // Only the part after the first dot is checked. A table with that name in any
                    // schema therefore counts as existing, and its create script is skipped.
                    if (!ExistTable(tableName[1], localDb))
                    {
                        result = xmlDataContext.GetSqlQueryFromXmlDoc(LuG2LodasTableModus.Create, lugTable, metaData, out var scriptCreateDestinationTable);
                        if (!result.OpSucceeded)
                        {
                            return result;
                        }

                        if (scriptCreateDestinationTable != null)
                        {
                            result = localDb.ExecuteStmt(scriptCreateDestinationTable.ToString());
                            if (!result.OpSucceeded)
                            {
                                return result;
                            }
                        }
                    }
                    // A non-null CreateTmp script means rows are staged in a temporary table
                    // first. hasTmpTable switches the insert prefix to InsertTmp and triggers the
                    // final Insert and the drop further down.
                    result = xmlDataContext.GetSqlQueryFromXmlDoc(LuG2LodasTableModus.CreateTmp, lugTable, metaData, out var scriptCreateTmpDestinationTable);
                    if (!result.OpSucceeded)
                    {
                        return result;
                    }

                    if (scriptCreateTmpDestinationTable != null)
                    {
                        result = localDb.ExecuteStmt(scriptCreateTmpDestinationTable.ToString());
                        if (!result.OpSucceeded)
                        {
                            return result;
                        }
                        hasTmpTable = true;
                    }

                    //tbl_Party_x fill and update        
                    result = xmlDataContext.GetSqlQueryFromXmlDoc(LuG2LodasTableModus.Select, lugTable, metaData, out var scriptSelectSource);
                    if (!result.OpSucceeded)
                    {
                        return result;
                    }

                    if (scriptSelectSource != null)
                    {
                        StringBuilder scriptInsertInTable;
                        if (hasTmpTable)
                        {
                            result = xmlDataContext.GetSqlQueryFromXmlDoc(LuG2LodasTableModus.InsertTmp, lugTable, metaData, out scriptInsertInTable);
                            if (!result.OpSucceeded)
                            {
                                return result;
                            }
                        }
                        else
                        {
                            result = xmlDataContext.GetSqlQueryFromXmlDoc(LuG2LodasTableModus.Insert, lugTable, metaData, out scriptInsertInTable);
                            if (!result.OpSucceeded)
                            {
                                return result;
                            }
                        }

                        if (scriptInsertInTable != null)
                        {
                            // Rows are read from the source database through GetDB, but the
                            // batches are executed against localDb. Empty builders are skipped,
                            // and the first failing batch ends the whole copy.
                            var insertQueries = DbHelper.CreateInsertString(scriptSelectSource, scriptInsertInTable, lugTable.ToString(), GetDB);

                            if (insertQueries is not null)
                            {
                                foreach (var stringValue in insertQueries)
                                {
                                    if (!string.IsNullOrEmpty(stringValue.ToString()))
                                    {
                                        result = localDb.ExecuteStmt(stringValue.ToString());
                                        if (!result.OpSucceeded)
                                        {
                                            return result;
                                        }
                                    }
                                }
                            }
                        }
                    }

                    // Update scripts come back as an array and run in order after the rows are
                    // loaded. The first failure stops the copy.
                    result = xmlDataContext.GetSqlUpdateQueryFromXmlDoc(LuG2LodasTableModus.Update, lugTable, metaData, out var scriptsUpdateTable);
                    if (!result.OpSucceeded)
                    {
                        return result;
                    }

                    if (scriptsUpdateTable != null)
                    {
                        for (var i = 0; i < scriptsUpdateTable.Length; i++)
                        {
                            result = localDb.ExecuteStmt(scriptsUpdateTable[i].ToString());
                            if (!result.OpSucceeded)
                            {
                                return result;
                            }
                        }
                    }

                    // With a temporary table, the Insert script runs here on its own as a complete
                    // statement, and the temporary table is dropped afterwards. Without one, the
                    // same script served as the row prefix above. Any early return leaves the
                    // tables handled before it as they were written.
                    if (hasTmpTable)
                    {
                        var scriptInsertInTable = new StringBuilder();
                        result = xmlDataContext.GetSqlQueryFromXmlDoc(LuG2LodasTableModus.Insert, lugTable, metaData, out scriptInsertInTable);
                        if (!result.OpSucceeded)
                        {
                            return result;
                        }

                        if (scriptInsertInTable != null)
                        {
                            result = localDb.ExecuteStmt(scriptInsertInTable.ToString());
                            if (!result.OpSucceeded)
                            {
                                return result;
                            }
                        }
                        result = localDb.DropTable(xmlDataContext.GetTableName(lugTable, true, false), "TORDEREL");
                        if (!result.OpSucceeded)
                        {
                            return result;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception ends the loop with OpSucceeded false and its message. Tables
                // finished before it keep their data.
                result.OpSucceeded = false;
                result.ErrMsg = ex.Message;
                LoggingService.Log(De.Torderel.CPWS.Framework.Utils.Logging.LogLevelEnum.Error, $"CopyCommunicationTablesToLocalDb(...) failed : {ex}");
            }
            finally
            {
                //restore old values
                if (metaData.DateFrom != oldDateFrom)
                {
                    // The finally block runs on every exit, including the early returns, so
                    // DateFrom always leaves with its value at entry.
                    metaData.DateFrom = oldDateFrom;
                }
            }
            return result;
        }

        /// <summary>
        /// Lists every base table and compares names with exact, case-sensitive string equality,
        /// ignoring the schema. An empty database gives false.
        /// </summary>
        private bool ExistTable(string tableName,DBFunctions db)
        {
            var result = false;
            var loStringBuilder = $"SELECT table_name as Name FROM INFORMATION_SCHEMA.TABLES where TABLE_TYPE = 'BASE TABLE'";
            var dataTable = db.GetDataTable(loStringBuilder);

            for (int li = 0; li < dataTable.Rows.Count; li++)
            {
                if (dataTable.Rows[li].ItemArray[0].ToString() == tableName)
                {
                    result = true;
                    break;
                }
            }
            return result;
        }
        
        /// <summary>
        /// Reads one value from the source. "vjhl" starts the period at the first month (1, 4, 7 or
        /// 10) of the three-month block that contains firstDate. "jhl" starts it at month 1. Any
        /// other value leaves firstMonth at 0.
        /// </summary>
        private Result GetLStDate(ref MetaData metaData)
        {
            var result = new Result(false, "");
            var xmlDataContext = new XmlDataContext();
            try
            {
                var sqlQueryStringBuilder = new StringBuilder();
                result = xmlDataContext.GetSqlQueryFromXmlDoc("select_LST_Zeitraum_Ohne_Unterschied", metaData, null, out sqlQueryStringBuilder);
                var dbValues = GetDB.GetResultColumn(sqlQueryStringBuilder.ToString());

                if (dbValues != null && dbValues.Length > 0)
                {
                    //vjhl, jhl
                    var firstMonth = 0;
                    // firstDate is the day after DateTo, and its year is used for both ends of the
                    // period. If DateTo is the last day of month 12, the year therefore moves
                    // forward by one.
                    var firstDate = metaData.DateTo.AddDays(1);

                    var lastMonth = metaData.DateTo.Month;

                    var vonBis = dbValues[0];
                    if (vonBis == "vjhl")
                    {
                        if (1 == firstDate.Month || 2 == firstDate.Month || 3 == firstDate.Month)
                        {
                            firstMonth = 1;
                        }
                        else if (4 == firstDate.Month || 5 == firstDate.Month || 6 == firstDate.Month)
                        {
                            firstMonth = 4;
                        }
                        else if (7 == firstDate.Month || 8 == firstDate.Month || 9 == firstDate.Month)
                        {
                            firstMonth = 7;
                        }
                        else if (10 == firstDate.Month || 11 == firstDate.Month || 12 == firstDate.Month)
                        {
                            firstMonth = 10;
                        }
                    }
                    else if (vonBis == "jhl")
                    {
                        firstMonth = 1;
                    }

                    // Example: DateTo on day 15 of month 5 with "vjhl" gives firstMonth 4 and
                    // lastMonth 5. The period then runs from day 1 of month 4 to the last day of
                    // month 5. An unmatched value, or a DateTo in month 1 without ApplyLA, turns
                    // the LST transfer off and sets both dates to NotDate.
                    if (firstMonth != 0 && lastMonth != 0 && !((1 == metaData.DateTo.Month) && !metaData.ApplyLA))
                    {
                        metaData.LSTDateFrom = new DateTime(firstDate.Year, firstMonth, 1);
                        metaData.LSTDateTo = new DateTime(firstDate.Year, lastMonth, ControlsValidator.GetLastDay(lastMonth, firstDate.Year));
                    }
                    else
                    {
                        metaData.LSTDataToLODAS = false;
                        metaData.LSTDateFrom = ControlsValidator.NotDate;
                        metaData.LSTDateTo = ControlsValidator.NotDate;
                        result.OpSucceeded = true;
                        return result;
                    }
                }
                else
                {
                    // When the source gives no value, the transfer is turned off, but DateFrom and
                    // DateTo are kept as the LST period.
                    metaData.LSTDataToLODAS = false;
                    metaData.LSTDateFrom = metaData.DateFrom;
                    metaData.LSTDateTo = metaData.DateTo;
                    result.OpSucceeded = true;
                    return result;
                }
                result.OpSucceeded = true;

            }
            catch (Exception ex)
            {
                // The exception is only logged. The result keeps OpSucceeded false with an empty
                // message.
                LoggingService.Log(De.Torderel.CPWS.Framework.Utils.Logging.LogLevelEnum.Error, $"LugDbContext.GetLStDate() failed : {ex.Message}");
            }
            return result;
        }
        #endregion
    }
}
