/*
 * Runs a select query and turns each returned row into a SQL insert statement. It appends the
 * row's values as a literal VALUES list after an insert prefix that the caller supplies.
 * Statements are grouped into batches of up to 2000 rows. Each batch is one StringBuilder of
 * semicolon-separated statements, so a caller can execute it as a single command. The reader is
 * closed on every exit.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Globalization;
using System.Text;
using De.Torderel.CPWS.Framework.Utils.DB;
using De.Torderel.CPWS.Framework.Utils.Logging;
using Torderel.Custom.Pws.LuG2LODAS.Business.Extensions;

namespace Torderel.Custom.Pws.LuG2LODAS.Data
{
    public static class DbHelper
    {
        /// <summary>
        /// Returns null when the select yields no rows. For 4500 rows it returns three builders
        /// holding 2000, 2000 and 500 statements. On an exception the error is logged, and only the
        /// batches already completed are returned.
        /// </summary>
        public static List<StringBuilder> CreateInsertString(StringBuilder selectQuery, StringBuilder insertColumns, string destinationTableName, DBFunctions db)
        {
            List<StringBuilder> insertList = null;
            var value = new StringBuilder();
            string row = "";

            string insertColumnList = null;
            var dr = db.GetDataReader(selectQuery.ToString());
            try
            {
                var selectColumns = new StringBuilder();
                int rdbCounter = 0;
                while (dr.Read())
                {
                    rdbCounter++;

                    var dataRows = new StringBuilder();
                    for (int i = 0; i < dr.FieldCount; i++)
                    {
                        if (insertColumnList == null)
                        {
                            selectColumns.Append(", ");
                            selectColumns.Append(dr.GetName(i));
                        }

                        // DBNull becomes the SQL keyword NULL. Strings and dates are wrapped in
                        // single quotes, and other values are written bare.
                        row = "NULL";
                        if (DBNull.Value != dr[i])
                        {
                            if (dr[i].GetType().FullName == "System.String")
                            {
                                // The string is passed through RemoveNonAlphaNumericChars before
                                // it is quoted. No other escaping is applied here.
                                var nonAlpha = dr[i].ToString().RemoveNonAlphaNumericChars();
                                row = $"'{nonAlpha}'";
                            }
                            else if (dr[i].GetType().FullName == "System.DateTime")
                            {
                                row = $"'{Convert.ToDateTime(dr[i]).ToString("yyyy-MM-ddTHH:mm:ss.fff", CultureInfo.InvariantCulture)}'";
                            }
                            else if (dr[i].GetType().FullName == "System.Boolean")
                            {
                                row = (bool)dr[i] ? "1" : "0";
                            }
                            else if (dr[i].GetType().FullName == "System.Double" || dr[i].GetType().FullName == "System.Decimal")
                            {
                                // Under a culture that uses a comma decimal separator, the value
                                // prints as 12,5. Replacing the comma gives 12.5, so SQL reads one
                                // number instead of two list items.
                                row = $"{dr[i]}".Replace(',', '.');
                            }
                            else
                            {
                                row = $"{dr[i]}";
                            }
                        }
                        dataRows.Append(", ");
                        dataRows.Append(row);
                    }

                    if (insertColumnList == null)
                    {
                        if (selectColumns.Length > 1)
                            
                        {
                            selectColumns.Remove(0, 1);
                        }
                        insertColumnList = selectColumns.ToString();
                    }

                    // Drops the leading comma left by writing ", " before every value, so ", 1,
                    // 'A'" becomes " 1, 'A'".
                    if (dataRows.Length > 1)
                    {
                        dataRows.Remove(0, 1);
                    }

                    value.Append($"{insertColumns} VALUES ({dataRows.ToString()}); ");

                    // At 2000 rows the current batch is stored and a new builder is started.
                    // Resetting the counter makes the check fire again after every further 2000
                    // rows.
                    if (rdbCounter == 2000)
                    {
                        insertList ??= new List<StringBuilder>();

                        insertList.Add(value);

                        value = new StringBuilder();
                        rdbCounter = 0;
                    }
                }
                // Stores the last partial batch. A count of zero here means that batch was already
                // stored or there were no rows.
                if (rdbCounter != 0)
                {
                    insertList ??= new List<StringBuilder>();

                    insertList.Add(value);
                }
            }
            catch (Exception ex)
            {
                LoggingService.Log(De.Torderel.CPWS.Framework.Utils.Logging.LogLevelEnum.Error, "DaliDatabase.CreateInsert(...) failed : " + ex.Message);
            }
            finally
            {
                if (!dr.IsClosed)
                {
                    dr.Close();
                }
            }

            return insertList;
        }
    }
}
