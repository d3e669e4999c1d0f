/*
 * Copies institution records listed in _ivTables from the institutions database into the payroll
 * database, and rebuilds a local health-insurer mapping table. UpdateInstitutionen opens the
 * payroll database for the length of one call and loads a versioned XML file of SQL templates. For
 * each table it reads the keys the payroll data refers to, fetches the matching rows from the
 * institutions database and inserts them into the payroll database with new object IDs. Templates
 * carry placeholders such as <todate>, <ID>, <OBJECTID> and numbered <1>, <2> slots, which the
 * private helpers fill with row values. The institutions connection opened in the constructor is
 * shared by both public methods and stays open until Dispose.
 */
namespace Torderel.Custom.Pws.LuG2LODAS.Data.IV
{
    #region Using Directives

    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.IO;
    using System.Text;
    using System.Xml;
    using Business;
    using Business.Extensions;
    using Business.Xml;
    using De.Torderel.CPWS.Framework.Utils.DB;
    using De.Torderel.CPWS.Framework.Utils.Helpers;
    using De.Torderel.CPWS.Framework.Utils.Logging;

    #endregion

    public class InstitutionsDataManager : IDisposable
    {
        private readonly XmlQueryProvider _xmlQueryProvider;

        private readonly DBFunctions _institutionsDb;

        /// <summary>
        /// Processing order of the tables. ZIBV and ZIBK have their own branches below, and every
        /// other name takes the default path. Entries on the default path need the XML keys
        /// select_&lt;name&gt;_NR, select_&lt;name&gt; and insert_&lt;name&gt;, because all three
        /// are built from this name.
        /// </summary>
        private readonly List<string> _ivTables = new List<string> { "ZIBV", "ZIAA", "ZIBG", "ZIBK", "ZIFA", "ZIGM", "ZIKK", "ZIVW" };

        /// <summary>
        /// First value written into &lt;OBJECTID&gt;. The counter restarts here on every
        /// UpdateInstitutionen call and rises by one for each attempted insert across all tables.
        /// For example, 3 rows in the first table and 2 in the next get 900000 to 900004.
        /// </summary>
        private const int InitialObjectId = 900000;

        private String _lugKey;

        #region Ctor

        /// <summary>
        /// Initializes a new instance of the <see cref="InstitutionsDataManager"/> class.
        /// </summary>
        public InstitutionsDataManager()
        {
            // The institutions database file sits in the active IV data directory. Its connection
            // lives as long as this object and is released only in Dispose.
            var path = Path.Combine(Common.AppIVConfig.CurrentActiveDataDir, string.Format("{0}", Constants.DBPath.IV));

            // create connection to common DAT Connection instance
            _institutionsDb = new DBFunctions(path, out string _);

            _xmlQueryProvider = new XmlQueryProvider();
        }

        #endregion

        #region Public Functions

        /// <summary>
        /// UpdateIV : Fills the Copied Iv tables from the IV DB into the local OBL1
        /// </summary>
        /// <param name="lugDbDir">The lug database dir.</param>
        /// <param name="metaData">The meta data.</param>
        public Result UpdateInstitutionen(string lugDbDir, MetaData metaData)
        {
            // Starts as a failure. Only a pass through every table without an exception sets
            // OpSucceeded; single failed inserts or updates are only logged and do not change the
            // result.
            var returnResult = new Result(false, "");

            DBFunctions lugDb;
            try
            {
                // The key that DBFunctions hands back for the payroll database is kept in _lugKey.
                // If opening fails, the call ends with error code 113.
                lugDb = new DBFunctions(lugDbDir + $"\\{Constants.DBPath.LuGMDF}", out _lugKey);
            }
            catch (Exception ex)
            {
                LoggingService.Log(LogLevelEnum.Error,
                                   "InstitutionsDataManager.UpdateInstitutionen(...) failed : " + ex.Message);
                returnResult.ErrorMessage = "113"; // Datenbankzugriff nicht möglich
                return returnResult;
            }

            // The template file name contains metaData.LuGVersion, so each payroll version needs
            // its own DB_Institutionsdaten_V_ file. A load failure is returned unchanged.
            var result = _xmlQueryProvider.LoadXmlFile($"DBSQL\\DB_Institutionsdaten_V_{metaData.LuGVersion}.xml");
            if (!result.OpSucceeded)
            {
                lugDb.Dispose();
                return result;
            }

            try
            {
                var objectId = InitialObjectId;
                foreach (var table in _ivTables)
                {
                    // The first query of each table runs against the payroll database and collects
                    // the keys it references.
                    var selectNrQueryKey = "select_" + table + "_NR";
                    XmlNodeList selectNrNodeList = _xmlQueryProvider.Xmldoc.GetElementsByTagName(selectNrQueryKey);
                    StringBuilder selectNrSqlstmt = new StringBuilder();
                    selectNrSqlstmt.Append(selectNrNodeList[0].InnerText);
                    // <todate> becomes metaData.DateTo in the current culture's default text
                    // format, so the template must accept that form.
                    selectNrSqlstmt = selectNrSqlstmt.Replace("<todate>", metaData.DateTo.ToString());

                    string results;
                    switch (table)
                    {
                        case "ZIKF":
                            results = GetDataTableDaten(lugDb.GetDataTable(selectNrSqlstmt.ToString()));
                            break;

                        case "ZIBV":
                            
                            // ZIBV rows are read from the payroll database and written back into
                            // it through insert_ZIBV. This branch never queries the institutions
                            // database.
                            var ibanDataTable = lugDb.GetDataTable(selectNrSqlstmt.ToString());
                            var insertQueryKey = "insert_" + table;
                            XmlNodeList zibvInsertNodeList = _xmlQueryProvider.Xmldoc.GetElementsByTagName(insertQueryKey);
                            foreach (DataRow zibvRow in ibanDataTable.Rows)
                            {
                                var sqlstmt = new StringBuilder();
                                sqlstmt.Append(zibvInsertNodeList[0].InnerText);
                                sqlstmt = CreateInsertStatement(sqlstmt, zibvRow);
                                sqlstmt = sqlstmt.Replace("<OBJECTID>", objectId.ToString());
                                objectId++;
                                var resultTmp = lugDb.ExecuteStmt(sqlstmt.ToString());
                                if (!resultTmp.OpSucceeded)
                                {
                                    LoggingService.Log(LogLevelEnum.Error,
                                       "InstitutionsDataManager.updateInstitutionen(...) failed : " + resultTmp.ErrorMessage);
                                }
                            }

                            // The IBAN pass starts only after all ZIBV inserts. Each row of
                            // select_ZIBV_IBAN is then filled into update_ZIBV_IBAN.
                            var selectIbanQueryKey = "select_ZIBV_IBAN";
                            XmlNodeList selectIbanNOdeList =
                                _xmlQueryProvider.Xmldoc.GetElementsByTagName(selectIbanQueryKey);
                            var selectIbanSqlstmt = new StringBuilder();
                            selectIbanSqlstmt.Append(selectIbanNOdeList[0].InnerText);

                            var ibanTable = lugDb.GetDataTable(selectIbanSqlstmt.ToString());
                            var updateIbanQueryKey = "update_ZIBV_IBAN";
                            XmlNodeList updateIbanNOdeList =
                                _xmlQueryProvider.Xmldoc.GetElementsByTagName(updateIbanQueryKey);

                            foreach (DataRow zibvRow in ibanTable.Rows)
                            {
                                var sqlstmt = new StringBuilder();
                                sqlstmt.Append(updateIbanNOdeList[0].InnerText);
                                // CreateUpdateStatement inserts values without adding quotes, so
                                // update_ZIBV_IBAN has to supply its own quotes.
                                sqlstmt = CreateUpdateStatement(sqlstmt, zibvRow);
                                var resultTmp = lugDb.ExecuteStmt(sqlstmt.ToString());
                                if (!resultTmp.OpSucceeded)
                                {
                                    LoggingService.Log(LogLevelEnum.Error,
                                       "InstitutionsDataManager.updateInstitutionen(...) failed : " + resultTmp.ErrorMessage);
                                }
                            }

                            // An empty results makes the shared select-and-insert step below skip
                            // ZIBV, because its rows were handled here.
                            results = "";
                            break;

                        case "ZIBK":

                            // ZIBK builds two quoted lists, sort codes and BICs, from the payroll
                            // rows. It then shapes the WHERE clause of select_ZIBK from whichever
                            // lists are non-empty.
                            var selectQueryKey = "select_ZIBK";
                            var selecZIBKQuery = (_xmlQueryProvider.Xmldoc.GetElementsByTagName(selectQueryKey))[0].InnerText;
                            var zibkDataTable = lugDb.GetDataTable(selectNrSqlstmt.ToString());
                            GetStringDataZibk(zibkDataTable, out var bankleitzahl, out var bic);

                            if (bankleitzahl != string.Empty)
                            {
                                if (bic != string.Empty)
                                {
                                    // Both lists present: <BLZ> becomes a WHERE NR IN condition
                                    // followed by OR, and <BIC> becomes the BIC IN condition. The
                                    // tokens written back inside them are filled with the lists
                                    // further down.
                                    selecZIBKQuery = selecZIBKQuery.Replace("<BLZ>", " WHERE NR IN (<BLZ>) OR ");
                                    selecZIBKQuery = selecZIBKQuery.Replace("<BIC>", $"BIC in (<BIC>)");
                                }
                                else
                                {
                                    selecZIBKQuery = selecZIBKQuery.Replace("<BLZ>", " WHERE NR IN (<BLZ>)");
                                    selecZIBKQuery = selecZIBKQuery.Replace("<BIC>", "");
                                }
                            }
                            else
                            {
                                if (bic == string.Empty)
                                {
                                    // Neither list present: a fixed literal NR filter replaces
                                    // <BLZ>, so the select keeps a WHERE clause rather than
                                    // running unfiltered.
                                    selecZIBKQuery = selecZIBKQuery.Replace("<BLZ>", " WHERE NR IN ('1234567')");
                                    selecZIBKQuery = selecZIBKQuery.Replace("<BIC>", "");

                                }
                                else
                                { 
                                // Only BICs present: the NR part is dropped and the WHERE moves
                                // onto the BIC condition.
                                selecZIBKQuery = selecZIBKQuery.Replace("<BLZ>", "");
                                selecZIBKQuery = selecZIBKQuery.Replace("<BIC>", $" WHERE BIC in (<BIC>)");
                                }
                            }

                            // Second pass: fills any <BLZ> or <BIC> token left by the branches
                            // above with the quoted lists. For example, lists 'A','B' and 'X' give
                            // NR IN ('A','B') and BIC in ('X'). In the branches that dropped a
                            // token, this replaces nothing.
                            selecZIBKQuery = selecZIBKQuery.Replace("<BLZ>", bankleitzahl);
                            selecZIBKQuery = selecZIBKQuery.Replace("<BIC>", bic);

                            // Runs against the institutions database. If the query fails, the null
                            // it returns makes the loop below throw, and the outer catch reports
                            // that as error 115.
                            var resultTable = GetInstitutionDataTable(selecZIBKQuery);

                            XmlNodeList zibkInsertNodeList = _xmlQueryProvider.Xmldoc.GetElementsByTagName("insert_" + table);
                            foreach (DataRow zibkRow in resultTable.Rows)
                            {
                                var sqlstmt = new StringBuilder();
                                sqlstmt.Append(zibkInsertNodeList[0].InnerText);
                                sqlstmt = CreateInsertStatement(sqlstmt, zibkRow);
                                sqlstmt = sqlstmt.Replace("<OBJECTID>", objectId.ToString());
                                objectId++;
                                // ZIBK rows go into the payroll database one by one. A failed
                                // insert is logged and the loop carries on.
                                var resultTmp = lugDb.ExecuteStmt(sqlstmt.ToString());
                                if (!resultTmp.OpSucceeded)
                                {
                                    LoggingService.Log(LogLevelEnum.Error,
                                       "InstitutionsDataManager.updateInstitutionen(...) failed : " + resultTmp.ErrorMessage);
                                }
                            }

                            results = "";
                            break;

                        default:
                            results = GetStringData(lugDb.GetResultColumn(selectNrSqlstmt.ToString()));
                            break;
                    }

                    // Skips the shared step when no keys were found. GetStringData returns "" for
                    // no rows, and "''" for a single null or empty key.
                    if (string.IsNullOrEmpty(results) || results == "''")
                    {
                        continue;
                    }

                    var selectQueryKey2 = "select_" + table;
                    var selectNodeList = _xmlQueryProvider.Xmldoc.GetElementsByTagName(selectQueryKey2);
                    var selectSqlstmt = new StringBuilder();
                    selectSqlstmt.Append(selectNodeList[0].InnerText);
                    // Shared path: the quoted key list replaces <ID> in select_<table>. That query
                    // runs on the institutions database, and its rows are inserted below.
                    selectSqlstmt = selectSqlstmt.Replace("<ID>", results);

                    var selTable = GetInstitutionDataTable(selectSqlstmt.ToString());

                    var insertQueryKey2 = "insert_" + table;
                    var insertNodeList = _xmlQueryProvider.Xmldoc.GetElementsByTagName(insertQueryKey2);
                    foreach (DataRow row in selTable.Rows)
                    {
                        var sqlstmt = new StringBuilder();
                        sqlstmt.Append(insertNodeList[0].InnerText);

                        // create SQL statement
                        sqlstmt = CreateInsertStatement(sqlstmt, row);
                        // The object ID is consumed before the insert runs, so an ID belonging to
                        // a failed insert is never reused.
                        sqlstmt = sqlstmt.Replace("<OBJECTID>", objectId.ToString());
                        objectId++;

                        // Insert data
                        var resultTmp = lugDb.ExecuteStmt(sqlstmt.ToString());
                        // A failed insert is only logged. Rows already inserted for earlier tables
                        // stay in place.
                        if (!resultTmp.OpSucceeded)
                        {
                            LoggingService.Log(LogLevelEnum.Error,
                               "InstitutionsDataManager.updateInstitutionen(...) failed : " + resultTmp.ErrorMessage);
                        }
                    }
                }

                returnResult.OpSucceeded = true;
            }
            catch (Exception exception)
            {
                LoggingService.Log(LogLevelEnum.Error,
                                   "InstitutionsDataManager.updateInstitutionen(...) failed : " + exception.Message);
                // Any exception inside the table loop stops the remaining tables. Rows inserted
                // before it stay in the payroll database.
                returnResult.ErrorMessage = "115"; //Fehler bei der Datenübernahme
            }
            finally
            {
                // The payroll connection is disposed on every exit from the try block, including
                // after an exception. A failure while closing is logged and leaves the result
                // unchanged.
                try
                {
                    lugDb.Dispose();
                }
                catch (Exception exception)
                {
                    LoggingService.Log(LogLevelEnum.Error, "Fehler beim Schließen der Datenbankverbindung: " + exception.StackTrace);
                }
            }

            return returnResult;
        }

        /// <summary>
        /// Copy KRG Table from IVDwb To Local DB
        /// </summary>
        /// <returns></returns>
        public Result CopyKRGTablesFromIVDbToLocalDB(MetaData metaData)
        {
            var localDb = Common.AppWorkDb;
            var returnResult = new Result(false, "");

            try
            {
                // Empties the mapping table on the shared work database first, so every call
                // rebuilds it from scratch. If a later batch fails, the table holds only the
                // batches inserted before that point.
                returnResult = localDb.TruncateTable("LuG_tbl_Mapping_KRB", "TORDEREL");
                if (!returnResult.OpSucceeded)
                {
                    return returnResult;
                }

                // Joins each KRG entry with its main KRK entry and its address row. Entries that
                // lack either are left out by the inner joins.
                string strSql = @"select b.nr Betriebsnummer,a.nr GSNummer, a.BEZ_1 Bezeichnung,c.ort Ort, c.strasse Strasse,c.plz PLZ from TORDEREL.u_iv_KRG a
                inner join TORDEREL.u_iv_KRK b on a.inst_id_hauptkrk = b.inst_id
                inner join TORDEREL.u_iv_KRGADR c on a.inst_id = c.inst_id";
                // The column order here must match the select's column order. CreateIvInsertList
                // appends values in reader order and writes no column names.
                string strInsert = $@"insert into TORDEREL.LuG_tbl_Mapping_KRB (Betriebsnummer, GSNummer, Bezeichnung, Ort, Strasse, PLZ)";
                var list = CreateIvInsertList(strSql, strInsert, $"TORDEREL.LuG_tbl_Mapping_KRB");
                // A null list means no batch was built, because the select returned no rows. In
                // that case the table stays empty and the truncate result is returned.
                if (list != null)
                {
                    foreach (var strQuery in list)
                    {
                        if (!string.IsNullOrEmpty(strQuery))
                        {
                            // Each entry holds up to 2000 INSERT statements sent in one call. The
                            // first failing batch ends the method with its result.
                            returnResult = localDb.ExecuteStmt(strQuery);
                            if (!returnResult.OpSucceeded)
                            {
                                return returnResult;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                returnResult.OpSucceeded = false;
                returnResult.ErrorMessage = ex.Message;
                LoggingService.Log(LogLevelEnum.Error, "CopyKRGTablesFromIVDbToLocalDB(...) failed : " + ex);
            }

            return returnResult;
        }

        /// <summary>
        /// Dispose
        /// </summary>
        public void Dispose()
        {
            // Only the institutions connection belongs to this object. UpdateInstitutionen closes
            // its payroll connection itself.
            _institutionsDb?.Dispose();
        }

        #endregion

        #region Private Functions

        /// <summary>
        /// Get a Datatable from an Sqlstatement
        /// </summary>
        /// <param name="sqlStatement">The SQL statement</param>
        /// <returns>Datatable</returns>
        private DataTable GetInstitutionDataTable(string sqlStatement)
        {
            // Any exception is logged and turned into null, so callers have to cope with a null
            // table.
            try
            {
                return _institutionsDb.GetDataTable(sqlStatement);
            }
            catch (Exception ex)
            {
                LoggingService.Log(LogLevelEnum.Error, "InstitutionDbProvider.GetInstitutionDataTable() failed : " + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Create a INSERT statement for a table
        /// </summary>
        /// <param name="selectQuery">The select query</param>
        /// <param name="insertQuery">The insert query</param>
        /// <param name="destinationTableName">Destination name of the Table</param>
        /// <returns></returns>
        private List<string> CreateIvInsertList(string selectQuery, string insertQuery, string destinationTableName)
        {
            // Reads the select row by row and renders each row as "<insertQuery> VALUES (...); ".
            // Statements are grouped 2000 to a list entry, and the method returns null when no
            // entry was stored.
            List<string> returnList = null;
            var sb = new StringBuilder();
            var sqlValue = "";
            string sqlInto = null;

            var returnReader = _institutionsDb.GetDataReader(selectQuery);
            try
            {
                var into = new StringBuilder();
                var counter = 0;
                while (returnReader.Read())
                {
                    counter++;
                    var values = new StringBuilder();
                    for (var i = 0; i < returnReader.FieldCount; i++)
                    {
                        // Column names are gathered from the first row only. sqlInto stays null
                        // until that row is done.
                        if (sqlInto == null)
                        {
                            into.Append(", ");
                            into.Append(returnReader.GetName(i));
                        }

                        // Value rendering: DBNull becomes NULL, and strings pass through
                        // RemoveNonAlphaNumericChars before being wrapped in single quotes. Dates
                        // are quoted in the current culture's format. Doubles and decimals have
                        // their comma turned into a dot, so 12,5 becomes 12.5, and all other types
                        // are written as ToString gives them.
                        sqlValue = "NULL";
                        if (DBNull.Value != returnReader[i])
                        {
                            if (returnReader[i].GetType().FullName == "System.String")
                            {
                                var str = returnReader[i].ToString().RemoveNonAlphaNumericChars();
                                sqlValue = $"'{str}'";
                            }
                            else
                            {
                                if (returnReader[i].GetType().FullName == "System.DateTime")
                                {
                                    sqlValue = $"'{Convert.ToDateTime(returnReader[i])}'";
                                }
                                else
                                {
                                    if (returnReader[i].GetType().FullName == "System.Double" ||
                                        returnReader[i].GetType().FullName == "System.Decimal")
                                    {
                                        sqlValue = $"{returnReader[i]}".Replace(',', '.');
                                    }
                                    else
                                    {
                                        sqlValue = $"{returnReader[i]}";
                                    }
                                }
                            }
                        }

                        values.Append(", ");
                        values.Append(sqlValue);
                    }

                    if (sqlInto == null)
                    {
                        if (into.Length > 1)
                        {
                            into.Remove(0, 1);
                        }

                        sqlInto = into.ToString();
                    }

                    if (values.Length > 1)
                    {
                        // Every value is prefixed with ", ". Removing the first character leaves a
                        // leading space, so values 1 and 'A' end up as " 1, 'A'" inside VALUES
                        // (...).
                        values.Remove(0, 1);
                    }

                    sb.Append($"{insertQuery} VALUES ({values}); ");
                    // Every 2000th row closes a batch: its text goes into the list, and the
                    // counter and builder start over.
                    if (counter != 2000)
                    {
                        continue;
                    }

                    if (returnList == null)
                    {
                        returnList = new List<string>();
                    }

                    returnList.Add(sb.ToString());
                    sb = new StringBuilder();
                    counter = 0;
                }

                // Stores the last, partly filled batch. For example, 4500 rows give three entries
                // holding 2000, 2000 and 500 statements.
                if (counter != 0)
                {
                    if (returnList == null)
                    {
                        returnList = new List<string>();
                    }

                    returnList.Add(sb.ToString());
                }
            }
            catch (Exception ex)
            {
                // On a read error, the error is logged and passed on to the caller.
                LoggingService.Log(LogLevelEnum.Error, "DaliDatabase.CreateInsert(...) failed : " + ex.Message);
                throw;
            }
            finally
            {
                // The reader is closed on every path, so the shared institutions connection is
                // free for the next command.
                if (!returnReader.IsClosed)
                {
                    returnReader.Close();
                }
            }

            return returnList;
        }

        /// <summary>
        /// Joins all rows into one OR'd condition built from their first two columns, unquoted.
        /// Rows (1,2) and (3,4) give "(a.NR = 1 and (b.NR= 2 or b.NR is null)) OR (a.NR = 3 and
        /// (b.NR= 4 or b.NR is null))", and an empty table gives "".
        /// </summary>
        private string GetDataTableDaten(DataTable resultDataTable)
        {
            var i = 0;
            var constrans = "";

            foreach (DataRow row in resultDataTable.Rows)
            {
                var arr = row.ItemArray;
                i++;
                if (row.Table.Rows.Count == i)
                {
                    constrans = constrans + "(" + "a.NR = " + arr.GetValue(0) + " and " + "(b.NR= " + arr.GetValue(1) + " or b.NR is null))";
                }
                else
                {
                    constrans = constrans + "(" + "a.NR = " + arr.GetValue(0) + " and " + "(b.NR= " + arr.GetValue(1) + " or b.NR is null))" + " OR ";
                }
            }

            return constrans;
        }
        /// <summary>
        /// Create the insert statement
        /// </summary>
        /// <param name="insertData">Insert Statement</param>
        /// <param name="insertDataRow">Insert Data</param>
        /// <returns>The insert statement with data</returns>
        private StringBuilder CreateInsertStatement(StringBuilder insertData, DataRow insertDataRow)
        {
            StringBuilder tmpString;
            var columns = insertDataRow.Table.Columns.Count;

            var arr = insertDataRow.ItemArray;

            // StringBuilder.Replace changes the builder in place and returns it, so tmpString,
            // insertData and the caller's builder are one object. Placeholders are 1-based: column
            // 0 fills <1>.
            tmpString = insertData;
            for (var j = 0; j < columns; j++)
            {
                // The type decides the quoting. DBNull gives NULL and Int32 is written bare.
                // Everything else, including other numeric types, is quoted with inner single
                // quotes doubled, so O'Neil becomes 'O''Neil'.
                switch (arr.GetValue(j).GetType().ToString())
                {
                    case "System.DBNull":
                        insertData = insertData.Replace($"<{j + 1}>", "NULL");
                        break;

                    case "System.Int32":
                        insertData = insertData.Replace($"<{j + 1}>", arr.GetValue(j).ToString());
                        break;

                    default:
                        insertData = insertData.Replace($"<{j + 1}>", "'" + arr.GetValue(j).ToString().Replace("'", "''") + "'");
                        break;
                }
            }

            return tmpString;
        }
        /// <summary>
        /// Create the update statement
        /// </summary>
        /// <param name="updateData">Insert Statement</param>
        /// <param name="updateDataRow">Insert Data</param>
        /// <returns>The update statement with data</returns>
        private StringBuilder CreateUpdateStatement(StringBuilder updateData, DataRow updateDataRow)
        {
            StringBuilder tmpString;
            var columns = updateDataRow.Table.Columns.Count;

            var arr = updateDataRow.ItemArray;

            tmpString = updateData;
            for (var j = 0; j < columns; j++)
            {
                // Values go in without surrounding quotes; only inner single quotes are doubled.
                // DBNull becomes an empty string through ToString.
                updateData = updateData.Replace($"<{j + 1}>", arr.GetValue(j).ToString().Replace("'", "''"));
            }

            return tmpString;
        }

        /// <summary>
        /// Builds a quoted, comma-separated list for an SQL IN clause. ["A", "O'B"] gives
        /// 'A','O''B', an empty array gives "", and a null entry gives ''.
        /// </summary>
        private string GetStringData(string[] results)
        {
            var returnValue = "";

            for (var i = 0; i < results.Length; i++)
            {
                if (i != results.Length - 1)
                {
                    returnValue = returnValue + "'" + results[i]?.Replace("'", "''") + "'" + ',';
                }
                else
                {
                    returnValue = returnValue + "'" + results[i]?.Replace("'", "''") + "'";
                }
            }

            return returnValue;
        }

        /// <summary>
        /// Collects non-empty values of column 0 into one quoted list and of column 1 into another,
        /// with inner quotes doubled. Rows ('1', null) and ('2', 'X') give '1','2' and 'X'. A list
        /// stays "" when no value was found, and that choice drives the WHERE clause built in the
        /// ZIBK branch.
        /// </summary>
        private void GetStringDataZibk(DataTable zibk, out string bankleitzahl, out string bic)
        {
            bankleitzahl = "";
            bic = "";
            foreach (DataRow row in zibk.Rows)
            {
                if (!string.IsNullOrEmpty(row[0].ToString()))
                {
                    bankleitzahl = bankleitzahl + "'" + row[0].ToString().Replace("'", "''") + "'" + ','; 
                }

                if (!string.IsNullOrEmpty(row[1].ToString()))
                {
                    bic = bic + "'" + row[1].ToString().Replace("'", "''") + "'" + ',';
                }
            }

            if (!string.IsNullOrEmpty(bankleitzahl))
            {
                // Cuts off the trailing comma left by the loop.
                bankleitzahl = bankleitzahl.Substring(0,bankleitzahl.Length-1);
            }

            if (!string.IsNullOrEmpty(bic))
            {
                bic = bic.Substring(0, bic.Length - 1);
            }

        }

        #endregion
    }
}
