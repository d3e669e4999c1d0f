/*
 * Reads the source payroll database of one client folder. It finds the first adviser and client
 * number pair and derives the wage-tax reporting period for the transfer. The connection opened in
 * the constructor is shared by both methods. Close shuts only the underlying connection, while
 * Dispose releases the whole DBFunctions object.
 */
namespace Torderel.Custom.Pws.LuG2LODAS.Data.LuG
{
    using System;
    using System.Data;
    using System.Data.SqlClient;
    using De.Torderel.CPWS.Framework.Utils.DB;
    using De.Torderel.CPWS.Framework.Utils.Helpers;
    using De.Torderel.CPWS.Framework.Utils.Logging;
    using Business;
    using Presentation;

    /// <summary>
    /// Handles sqlquery execution for OBL1 DB
    /// </summary>
    public class LuGDbProvider : IDisposable
    {
        private readonly DBFunctions _lugDb;

        /// <summary>
        /// Initializes a new instance of the <see cref="LuGDbProvider"/> class.
        /// </summary>
        /// <param name="dbFolder">The database folder.</param>
        public LuGDbProvider(string dbFolder)
        {
            var st = string.Empty;
            // The database file is expected under the active data directory, inside the given
            // client folder.
            var path = $"{Common.AppDtvConfig.CurrentActiveDataDir}\\{dbFolder}\\{Constants.DBPath.LuGMDF}";
            _lugDb = new DBFunctions(path,"d_ex_l2l", out st);
        }

        /// <summary>
        /// Closes this instance.
        /// </summary>
        public void Close()
        {
            try
            {
                // Closes only a connection that is not already closed. Errors are logged, not
                // thrown.
                if (_lugDb != null && _lugDb.Connection.Connection.State != ConnectionState.Closed)
                {
                    _lugDb.Connection.Connection.Close();
                }
            }
            catch (Exception ex)
            {
                LoggingService.Log(LogLevelEnum.Error, "DBSQL_CurrentDB.Close() failed : " + ex.Message);
            }
        }

        /// <summary>
        /// Gets the LuG berater mandant.
        /// </summary>
        /// <param name="berater">The berater.</param>
        /// <param name="mandant">The mandant.</param>
        /// <returns>Result</returns>
        public Result GetLuGBeraterMandant(out int berater, out int mandant)
        {
            var returnResult = new Result { OpSucceeded = false };

            // Both numbers stay -1 when no row has both values set, yet OpSucceeded still becomes
            // true, so callers must check for -1.
            berater = -1;
            mandant = -1;
            var sqlstmt = " SELECT k714.Beraternr, k714.MDT_Nr " +
                            "FROM TORDEREL.k714 AS k714 " +
                            "ORDER BY k714.Beraternr, k714.MDT_Nr ";

            var returnReader = _lugDb.GetDataReader(sqlstmt);
            try
            {
                while (returnReader.Read())
                {
                    // Rows are sorted by adviser, then client number, so the first row with both
                    // values set gives the lowest pair.
                    if ((DBNull.Value != returnReader[0]) && (DBNull.Value != returnReader[1]))
                    {
                        berater = Convert.ToInt32(returnReader[0]);
                        mandant = Convert.ToInt32(returnReader[1]);
                        break;
                    }
                }

                returnResult.OpSucceeded = true;
            }
            catch (Exception ex)
            {
                returnResult.OpSucceeded = false;
                returnResult.ErrorMessage = ex.Message;
                LoggingService.Log(LogLevelEnum.Error, "GetLuGBeraterMandant(...) failed : " + ex);
            }
            finally
            {
                if (!returnReader.IsClosed)
                {
                    returnReader.Close();
                }
            }

            return returnResult;
        }

        /// <summary>
        /// Updates the meta data with l state.
        /// </summary>
        /// <param name="metaData">The meta data.</param>
        /// <returns>MetaData</returns>
        public MetaData UpdateMetaDataWithLsDate(MetaData metaData)
        {
            

            // Calls a table-valued function for the period and client. Only the first column of
            // the first row is read afterwards.
            var strSql = "SELECT * FROM [TORDEREL].[L2L_MDT_LST_ANMELDUNG_ZEITRAUM](@FromDate, @ToDate, @Berater, @Mandant)";

            try
            {
                var dt = new DataTable();
                using (var command = new SqlCommand(strSql, _lugDb.Connection.Connection))
                {
                    command.Parameters.AddWithValue("@FromDate", metaData.DateFrom);
                    command.Parameters.AddWithValue("@ToDate", metaData.DateTo);
                    command.Parameters.AddWithValue("@Berater", metaData.BeraterLuG);
                    command.Parameters.AddWithValue("@Mandant", metaData.MandantLuG);
                    using (var adapter = new SqlDataAdapter(command))
                    {
                        adapter.Fill(dt);
                    }
                }


                // No row: wage-tax data is not transferred, and the reporting period equals the
                // transfer period.
                if (dt.Rows.Count <= 0)
                {
                    metaData.LSTDataToLODAS = false;
                    metaData.LSTDateFrom = metaData.DateFrom;
                    metaData.LSTDateTo = metaData.DateTo;

                    return metaData;
                }

                var vonBis = dt.Rows[0][0].ToString();

                // The start month and year come from the day after DateTo, while the end month
                // comes from DateTo itself. mLongFrom stays 0 for any rhythm other than vjhl or
                // jhl.
                var mLongFrom = 0;
                var mLongTo = metaData.DateTo.Month;
                var selectToDate = metaData.DateTo.AddDays(1);

                if (vonBis == "vjhl")//quartal
                {
                    // vjhl picks the first month of the quarter that holds selectToDate. For
                    // example, May gives 4.
                    if (selectToDate.Month == 1 || selectToDate.Month == 2 || selectToDate.Month == 3)
                        mLongFrom = 1;
                    else if (selectToDate.Month == 4 || selectToDate.Month == 5 || selectToDate.Month == 6)
                        mLongFrom = 4;
                    else if (selectToDate.Month == 7 || selectToDate.Month == 8 || selectToDate.Month == 9)
                        mLongFrom = 7;
                    else if (selectToDate.Month == 10 || selectToDate.Month == 11 || selectToDate.Month == 12)
                        mLongFrom = 10;
                }
                else if (vonBis == "jhl")//jahr
                {
                    mLongFrom = 1;
                }

                // mLongTo is always between 1 and 12, so only an unknown rhythm reaches the else
                // branch.
                if(mLongFrom!=0 && mLongTo!=0)
                {
                   
                    if(metaData.DateTo.Month != 1)
                    {
                        // Example for jhl with DateTo on the 15th of May: selectToDate is the
                        // 16th, so the period runs from 1 January to the last day of May of that
                        // year, as returned by ControlsValidator.GetLastDay.
                        metaData.LSTDateFrom = new DateTime(selectToDate.Year, mLongFrom, 1);//für LST
                        metaData.LSTDateTo = new DateTime(selectToDate.Year, mLongTo, ControlsValidator.GetLastDay(mLongTo, selectToDate.Year));//für LST
                    }
                    else
                    {
                        // When DateTo falls in January, a period is set only if ApplyLA is true.
                        // Otherwise wage-tax transfer is switched off and both dates become
                        // NotDate.
                        if (metaData.ApplyLA)
                        {
                            metaData.LSTDateFrom = new DateTime(selectToDate.Year, mLongFrom, 1);//für LST
                            metaData.LSTDateTo = new DateTime(selectToDate.Year, mLongTo, ControlsValidator.GetLastDay(mLongTo, selectToDate.Year));//für LST
                        }
                        else
                        {
                            metaData.LSTDataToLODAS = false;
                            metaData.LSTDateFrom = ControlsValidator.NotDate;//für LST
                            metaData.LSTDateTo = ControlsValidator.NotDate;//für LST
                        }
                   
                    }
                }
                else
                {
                    metaData.LSTDataToLODAS = false;
                    metaData.LSTDateFrom = ControlsValidator.NotDate;//für LST
                    metaData.LSTDateTo = ControlsValidator.NotDate;//für LST
                }
                
            }
            catch (Exception ex)
            {
                // Errors are logged, and metaData is returned with whatever fields were set before
                // the failure.
                LoggingService.Log(LogLevelEnum.Error, "LugDbContext.UpdateMetaDataWithLsDate() failed : " + ex.Message);
            }

            return metaData;
        }

        /// <summary>
        /// Dispose: Closes the connection
        /// </summary>
        public void Dispose()
        {
            _lugDb?.Dispose();
        }
    }
}
