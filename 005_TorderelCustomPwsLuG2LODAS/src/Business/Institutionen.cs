/*
 * Copies institution data, such as banks and bank account records, from the master institution
 * database into the client's LuG database. Initialize must run first: it loads the
 * version-specific XML file of SQL templates, opens the institution database context, opens
 * lug.mdf in the given folder and keeps the MetaData for the report date. UpdateInstitutionen then
 * walks the table list in order. For each table it reads the referenced numbers from the LuG
 * database, selects the matching rows from the institution database and inserts them into the LuG
 * database. The inserts fill numbered placeholders in templates with escaped row values and a
 * running object id. Failed statements are only logged, and both connections are closed at the end
 * in every case.
 */
using System.Collections.Generic;
using System.Data;
using System.Text;
using Torderel.Custom.Pws.LuG2LODAS.Business.Xml;
using Torderel.Custom.Pws.LuG2LODAS.Data.IV;
using De.Torderel.CPWS.Framework.Utils.DB;
using De.Torderel.CPWS.Framework.Utils.Helpers;
using De.Torderel.CPWS.Framework.Utils.Logging;



namespace Torderel.Custom.Pws.LuG2LODAS.Business
{
    /// <summary>
    /// Business object for getting informations from IV datatabases (Table ZIAA, ZIBG, ZIBK, ZIBV, ZIFA, ZIGM, ZIKF, ZIKK, ZIVW)
    /// </summary>
    public class Institutionen
    {
        /// <summary>
        /// Die Liste enthält die abzufragenden Tabellen der IV-Datenbank
        /// </summary>
        private readonly List<string> _ivTables = new List<string>
            {
                "ZIBV",
                "ZIAA",
                "ZIBG",
                "ZIBK",
                "ZIFA",
                "ZIGM",
                "ZIKK",
                "ZIVW"
            };

        /// <summary>
        /// Object ids start here and rise by one for every row inserted in one UpdateInstitutionen
        /// run, across all tables: three ZIBV rows take 900000 to 900002, and the next inserted row
        /// gets 900003.
        /// </summary>
        private const int InitialObjectId = 900000;

        /// <summary>
        /// Holds the loaded SQL templates, looked up by tag name such as select_ZIBK_NR,
        /// select_ZIBK and insert_ZIBK.
        /// </summary>
        private XmlDataContext _xmlDataContext;
        /// <summary>
        /// Source of the institution rows that are copied.
        /// </summary>
        private InstitutionDbContext _institutionDbContext;
        /// <summary>
        /// Connection to the client's lug.mdf; it is both the source of the numbers to look up and
        /// the target of all inserts and updates.
        /// </summary>
        private DBFunctions _luGDatabase;
        private string _lugKey;

        /// <summary>
        /// Supplies DateTo for the todate placeholder in every number query.
        /// </summary>
        MetaData _currentMetaData;

        /// <summary>
        /// Initialisiert die verschiedenen Objekte zum Zugriff auf die Datenbank
        /// und die XML-Datei mit den abzufragenden Werten.
        /// Sollte vor allem in anderen Zugriffsmethoden auf dieser Klasse aufgerufen werden.
        /// </summary>
        /// <param name="lugDbDir"></param>
        /// <param name="metaData"></param>
        /// <returns></returns>
        public Result Initialize(string lugDbDir, MetaData metaData)
        {
            _xmlDataContext = new XmlDataContext();
            // The template file name includes the LuG version, e.g. version 12 loads
            // DBSQL\DB_Institutionsdaten_V_12.xml. A failed load returns that Result unchanged
            // before any connection is opened.
            var result = _xmlDataContext.LoadXmlFile("DBSQL\\DB_Institutionsdaten_V_"+metaData.LuGVersion+".xml");

            var ret = new Result(false, "");

            if (!result.OpSucceeded)
            {
                return result;
            }

            try
            {
                // A failure here returns code 114 and leaves _luGDatabase and _currentMetaData
                // unset.
                _institutionDbContext = new InstitutionDbContext();
            }
            catch (System.Exception ex)
            {
                LoggingService.Log(LogLevelEnum.Error, "Institutionen.Institutionen(...) failed : " + ex.Message);
                ret.ErrMsg = "114";
                return ret;
            }

            try
            {
                // Expects lug.mdf directly inside lugDbDir; a failure returns code 113. _lugKey
                // receives the key that DBFunctions derives from the path.
                _luGDatabase = new DBFunctions(lugDbDir + "\\lug.mdf", out _lugKey);
            }
            catch (System.Exception ex)
            {
                LoggingService.Log(LogLevelEnum.Error, "Institutionen.Institutionen(...) failed : " + ex.Message);
                _institutionDbContext.Close();
                ret.ErrMsg = "113";
                return ret;
            }

            // Stored only after both connections were opened.
            _currentMetaData = metaData;

            ret.OpSucceeded = true;
            return ret;
        }
        /// <summary> 
        /// Aktualisiert die LuG-Datenbank
        /// </summary> 
        /// <returns></returns>
        public Result UpdateInstitutionen()
        {
            var result = new Result(false, "");
            try
            {
                // The counter spans the whole run and is not reset per table, so ids stay unique
                // within one call.
                int objectId = InitialObjectId;

                foreach (string table in _ivTables)
                {
                    // Each listed table needs a select_{table}_NR template, of which only the
                    // first matching node is used. A missing node throws and ends the run with
                    // code 115.
                    var xmlSelectNode = _xmlDataContext.Xmldoc.GetElementsByTagName("select_" + table + "_NR");

                    var selectStmt = new StringBuilder();
                    selectStmt.Append(xmlSelectNode[0].InnerText);
                    // Fills the todate placeholder with the ToString text of DateTo from MetaData.
                    selectStmt = selectStmt.Replace("<todate>",_currentMetaData.DateTo.ToString());

                    string results;

                    switch (table)
                    {
                        #region ZIKF
                        case "ZIKF":
                            results = GetDataTableDaten(_luGDatabase.GetDataTable(selectStmt.ToString()));
                            break;
                        #endregion
                        #region ZIBV
                        // ZIBV rows are read from the LuG database itself and written back through
                        // insert_ZIBV with new object ids, then the IBAN update runs. results is
                        // set to empty, so the shared select and insert block below is skipped for
                        // this table.
                        case "ZIBV":

                            //Bankverbindungen
                            var bankData = _luGDatabase.GetDataTable(selectStmt.ToString());

                            var insertSqlQueryNodeList = _xmlDataContext.Xmldoc.GetElementsByTagName("insert_" + table);

                            foreach (DataRow drBank in bankData.Rows)
                            {
                                selectStmt = new StringBuilder();
                                selectStmt.Append(insertSqlQueryNodeList[0].InnerText);
                                selectStmt = CreateInsertStatement(selectStmt, drBank);
                                selectStmt = selectStmt.Replace("<OBJECTID>", objectId.ToString());
                                objectId++;

                                // A failed insert is logged and the loop continues, so one bad row
                                // does not stop the others.
                                Result resultLuG = _luGDatabase.ExecuteStmt(selectStmt.ToString());

                                if (!resultLuG.OpSucceeded)
                                {
                                    LoggingService.Log(LogLevelEnum.Error,
                                        "Institutionen.updateInstitutionen(...) failed : " + resultLuG.ErrMsg);
                                }
                            }

                            //Sonderbehandlung bei Tabelle ZIBV - IBAN: die Felder ZIBV.BLZ und ZIBK.BLZ werden auf ZIBV.IBAN upgedatet.
                            var xmlIbanNode = _xmlDataContext.Xmldoc.GetElementsByTagName("select_ZIBV_IBAN");

                            // IBAN step: every row from select_ZIBV_IBAN fills update_ZIBV_IBAN
                            // through CreateUpdateStatement. Those values are escaped but not
                            // quoted, so the template must supply its own quotes.
                            selectStmt = new StringBuilder();
                            selectStmt.Append(xmlIbanNode[0].InnerText);

                            var ibanData = _luGDatabase.GetDataTable(selectStmt.ToString());

                            var updateSqlQueryNodeList = _xmlDataContext.Xmldoc.GetElementsByTagName("update_ZIBV_IBAN");

                            foreach (DataRow dr in ibanData.Rows)
                            {
                                selectStmt = new StringBuilder();
                                selectStmt.Append(updateSqlQueryNodeList[0].InnerText);
                                selectStmt = CreateUpdateStatement(selectStmt, dr);

                                Result resultLuG = _luGDatabase.ExecuteStmt(selectStmt.ToString());

                                if (!resultLuG.OpSucceeded)
                                {
                                    LoggingService.Log(LogLevelEnum.Error,
                                        "Institutionen.updateInstitutionen(...) failed : " + resultLuG.ErrMsg);
                                }
                            }

                            results = "";

                            break;
                        #endregion
                        #region ZIBK
                        // Banks are matched by bank code (column 0) or BIC (column 1) taken from
                        // the LuG rows. The select_ZIBK template carries BLZ and BIC tokens that
                        // first become a WHERE clause and are then filled with the quoted lists.
                        case "ZIBK":

                            //Banken
                            var xmlInZIBKNode = _xmlDataContext.Xmldoc.GetElementsByTagName("select_ZIBK");
                            var insertInZIBKSqlQueryNodeList = xmlInZIBKNode[0].InnerText;

                            var zibkBlzBic = _luGDatabase.GetDataTable(selectStmt.ToString());
                            string bankleitzahl;
                            string bic;
                            GetStringDataZibk(zibkBlzBic, out bankleitzahl, out bic);

                            // Trace with codes '1','2' and BIC 'A': the BLZ token becomes " WHERE
                            // NR IN (<BLZ>) OR " and the BIC token becomes "BIC in (<BIC>)". The
                            // final replacements then give WHERE NR IN ('1','2') OR BIC in ('A').
                            // With only codes, the OR and the BIC part are dropped; with only
                            // BICs, the WHERE goes on the BIC part.
                            if (bankleitzahl != string.Empty)
                            {
                                if (bic != string.Empty)
                                {
                                    insertInZIBKSqlQueryNodeList = insertInZIBKSqlQueryNodeList.Replace("<BLZ>", " WHERE NR IN (<BLZ>) OR ");
                                    insertInZIBKSqlQueryNodeList = insertInZIBKSqlQueryNodeList.Replace("<BIC>", "BIC in (<BIC>)");
                                }
                                else
                                {
                                    insertInZIBKSqlQueryNodeList = insertInZIBKSqlQueryNodeList.Replace("<BLZ>", " WHERE NR IN (<BLZ>)");
                                    insertInZIBKSqlQueryNodeList = insertInZIBKSqlQueryNodeList.Replace("<BIC>", "");

                                }
                            }
                            else
                            {
                                if (bic == string.Empty)
                                {
                                    // With neither list, a fixed NR filter keeps the statement
                                    // complete.
                                    insertInZIBKSqlQueryNodeList = insertInZIBKSqlQueryNodeList.Replace("<BLZ>", " WHERE NR IN ('1234567')");
                                    insertInZIBKSqlQueryNodeList = insertInZIBKSqlQueryNodeList.Replace("<BIC>", "");
                                }
                                else
                                {
                                    insertInZIBKSqlQueryNodeList = insertInZIBKSqlQueryNodeList.Replace("<BLZ>", "");
                                    insertInZIBKSqlQueryNodeList = insertInZIBKSqlQueryNodeList.Replace("<BIC>", " WHERE BIC in (<BIC>)");
                                }
                            }

                            // The second pass fills the tokens reintroduced by the WHERE text.
                            // When a list is empty, its token was already removed, so the
                            // replacement changes nothing.
                            insertInZIBKSqlQueryNodeList = insertInZIBKSqlQueryNodeList.Replace("<BLZ>", bankleitzahl);
                            insertInZIBKSqlQueryNodeList = insertInZIBKSqlQueryNodeList.Replace("<BIC>", bic);

                            // Bank rows come from the institution database and are inserted into
                            // the LuG database with fresh object ids. results is then set empty,
                            // so the shared block is skipped.
                            var bankTable = _institutionDbContext.GetInstitutionDataTable(insertInZIBKSqlQueryNodeList);

                            var insertZibkNodeList = _xmlDataContext.Xmldoc.GetElementsByTagName("insert_" + table);

                            foreach (DataRow drZibk in bankTable.Rows)
                            {
                                var insertStmt = new StringBuilder();
                                insertStmt.Append(insertZibkNodeList[0].InnerText);
                                insertStmt = CreateInsertStatement(insertStmt, drZibk);
                                insertStmt = insertStmt.Replace("<OBJECTID>", objectId.ToString());
                                objectId++;

                                Result resultLuG = _luGDatabase.ExecuteStmt(insertStmt.ToString());

                                if (!resultLuG.OpSucceeded)
                                {
                                    LoggingService.Log(LogLevelEnum.Error,
                                        "Institutionen.updateInstitutionen(...) failed : " + resultLuG.ErrMsg);
                                }
                            }

                            results = "";

                            break;
                        #endregion
                        #region default
                        // Other tables read one column of numbers and turn it into a quoted comma
                        // list, e.g. A and B give 'A','B'.
                        default:
                            results = GetStringData(_luGDatabase.GetResultColumn(selectStmt.ToString()));
                            break;
                        #endregion
                    }


                    // Skips the lookup when nothing was found; a single empty value becomes '' and
                    // is skipped as well.
                    if (!string.IsNullOrEmpty(results) && results != "''")
                    {
                        var xmlNodeList = _xmlDataContext.Xmldoc.GetElementsByTagName("select_" + table);

                        selectStmt = new StringBuilder();
                        selectStmt.Append(xmlNodeList[0].InnerText);
                        // The list goes into the IN clause of select_{table} through the ID token.
                        // The matching institution rows are fetched, and each is inserted into the
                        // LuG database with the next object id.
                        selectStmt = selectStmt.Replace("<ID>", results);

                        var dataTable = _institutionDbContext.GetInstitutionDataTable(selectStmt.ToString());

                        xmlNodeList = _xmlDataContext.Xmldoc.GetElementsByTagName("insert_" + table);

                        foreach (DataRow dataRow in dataTable.Rows)
                        {
                            selectStmt = new StringBuilder();
                            selectStmt.Append(xmlNodeList[0].InnerText);
                            selectStmt = CreateInsertStatement(selectStmt, dataRow);
                            selectStmt = selectStmt.Replace("<OBJECTID>", objectId.ToString());
                            objectId++;

                            Result res = _luGDatabase.ExecuteStmt(selectStmt.ToString());

                            if (!res.OpSucceeded)
                            {
                                LoggingService.Log(LogLevelEnum.Error,
                                    "Institutionen.updateInstitutionen(...) failed : " + res.ErrMsg);
                            }
                        }

                    }

                }

                // Success is reported even when single statements failed, since those failures are
                // only logged.
                result.OpSucceeded = true;
            }
            catch (System.Exception ex)
            {
                LoggingService.Log(LogLevelEnum.Error,
                   "Institutionen.updateInstitutionen(...) failed : " + ex.Message);
                // A thrown exception aborts the remaining tables and returns code 115. This method
                // does not undo rows that were already inserted.
                result.ErrMsg = "115";
                return result;
            }
            finally
            {
                // Runs on success and failure, including the early return in the catch, so closing
                // both connections is always attempted after an update.
                CloseConnection();
            }
            return result;
        }

        #region Helper functions
        private string GetDataTableDaten(DataTable resultDataTable)
        {
            int tt = 0;
            string zikk = "";
            foreach (DataRow data in resultDataTable.Rows)
            {
                var datarow = data.ItemArray;
                tt++;
                if (data.Table.Rows.Count == tt)

                    zikk = zikk + "(a.NR = " + datarow.GetValue(0) + " and (b.NR= " + datarow.GetValue(1) + " or b.NR is null))";
                else
                    zikk = zikk + "(a.NR = " + datarow.GetValue(0) + " and (b.NR= " + datarow.GetValue(1) + " or b.NR is null)) OR ";
            }
            return zikk;
        }


        /// <summary>
        /// Erstellt den INSERT-SQL-Befehl für die Tabelle [INSTITUTIONEN]
        /// </summary>
        /// <param name="insertData">SQL-INSERT-Statement</param>
        /// <param name="insertDataRow">beinhaltet die Werte für den INSERT-Befehl</param>
        /// <returns>SQL-INSERT-Statement</returns>
        private StringBuilder CreateInsertStatement(
            StringBuilder insertData,
            DataRow insertDataRow
            )
        {
            // sb ends up as the same builder as insertData, so the caller's builder is changed in
            // place and also returned. Placeholder n takes column n-1 by position: a row (5,
            // O'Neil, DBNull) fills 1 with 5, 2 with 'O''Neil' and 3 with NULL.
            var sb = new StringBuilder();
            sb = insertData;
            int datarowLength = insertDataRow.Table.Columns.Count;
            var datarow = insertDataRow.ItemArray;
            for (int i = 0; i < datarowLength; i++)
            {
                // Switches on the full type name. Any type other than Int32 and DBNull, such as
                // decimals or dates, is inserted as quoted ToString text.
                switch (datarow.GetValue(i).GetType().ToString())
                {
                    case "System.DBNull":
                        insertData = insertData.Replace("<" + (i + 1) + ">", "NULL");
                        break;
                    case "System.Int32":
                        insertData = insertData.Replace("<" + (i + 1) + ">", datarow.GetValue(i).ToString());
                        break;
                    default:
                        insertData = insertData.Replace("<" + (i + 1) + ">", "'" + EscapeSqlValue(datarow.GetValue(i)) + "'");
                        break;
                }
            }

            return sb;
        }

        /// <summary>
        /// Erstellt den UPDATE-SQL-Befehl für die Tabelle [INSTITUTION] aus den IV-Daten
        /// </summary>
        /// <param name="updateData">Statement für den UPDATE-Befehl</param>
        /// <param name="updateDataRow">enthält die Werte für den UPDATE-Befehl</param>
        /// <returns></returns>
        private StringBuilder CreateUpdateStatement(
            StringBuilder updateData,
            DataRow updateDataRow
            )
        {
            // Uses the same in-place replacement as the insert builder, but every value is only
            // escaped. No quotes are added and DBNull becomes empty text, so the update template
            // decides the quoting.
            var sb = new StringBuilder();
            sb = updateData;
            int datarowLength = updateDataRow.Table.Columns.Count;
            var datarow = updateDataRow.ItemArray;
            for (int i = 0; i < datarowLength; i++)
            {
                updateData = updateData.Replace("<" + (i + 1) + ">", EscapeSqlValue(datarow.GetValue(i)));
            }
            return sb;
        }

        /// <summary>
        /// Beendet die DB-Connections
        /// </summary>
        private void CloseConnection()
        {
            // Both closes share one try, so if closing the LuG connection throws, the institution
            // context is not closed. The exception is only logged because this runs from a finally
            // block.
            try
            {
                _luGDatabase.CloseConnection();
                _institutionDbContext.Close();
            }
            catch (System.Exception ex)
            {
                LoggingService.Log(LogLevelEnum.Error, "Fehler beim Schließen der Datenbankverbindung: " + ex.StackTrace);
            }
        }
        /// <summary>
        /// Formatiert die Ergebnisse aus der Abfrage nach Komma 
        /// getrennt, von 'Hochkomma' umgeben mit Ausnahme der letzt
        /// Zeile
        /// </summary>
        /// <param name="results">Abrufergebnis aus der IV-Datebank</param>
        /// <returns></returns>
        private string GetStringData(string[] results)
        {
            // Builds the IN list: every value is quoted and escaped, with commas between values
            // and none after the last; an empty array gives an empty string.
            string value = "";
            for (int index = 0; index < results.Length; index++)
            {
                if (index != results.Length - 1)
                {
                    value = value + "'" + EscapeSqlValue(results[index]) + "'" + ",";
                }
                else
                {
                    value = value + "'" + EscapeSqlValue(results[index]) + "'";
                }
            }
            return value;
        }

        /// <summary>
        /// Collects bank codes from column 0 and BICs from column 1 as separate quoted lists,
        /// skipping null or empty cells and trimming the trailing comma. Rows (100, ABC) and (200,
        /// empty) give '100','200' and 'ABC'. Either list stays empty when no row has a value.
        /// </summary>
        private void GetStringDataZibk(DataTable zibk, out string bankleitzahl, out string bic)
        {
            bankleitzahl = "";
            bic = "";
            foreach (DataRow dr in zibk.Rows)
            {
                if(!string.IsNullOrEmpty(dr[0].ToString()))
                    bankleitzahl = bankleitzahl + "'" + EscapeSqlValue(dr[0]) + "'" + ",";
                if(!string.IsNullOrEmpty(dr[1].ToString()))
                    bic = bic + "'" + EscapeSqlValue(dr[1]) + "'" + ",";
            }
            if (!string.IsNullOrEmpty(bankleitzahl))
                bankleitzahl = bankleitzahl.Substring(0, bankleitzahl.Length - 1);

            if (!string.IsNullOrEmpty(bic))
                bic = bic.Substring(0, bic.Length - 1);

        }

        /// <summary>
        /// Verdoppelt Hochkommas, damit der Wert als SQL-Zeichenkette eingesetzt werden kann
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        private static string EscapeSqlValue(object value)
        {
            // Doubling quotes keeps a value inside its SQL string literal, so O'Neil becomes
            // O''Neil; null gives empty text.
            return value == null ? "" : value.ToString().Replace("'", "''");
        }
        #endregion
    }
}
