/*
 * Wraps the shared work database connection with logging and Result-based error handling, and
 * provides the status and bookkeeping queries the import runs against the TORDEREL schema. Most
 * SQL comes from named entries built by XmlQueryProvider, optionally filled from MetaData or a
 * placeholder dictionary, and is then run through ExecuteQuery, GetResultColumn or GetDataTable.
 * These low-level wrappers swallow exceptions: ExecuteQuery returns a failed Result and the
 * readers return null. The status and delete methods built on them convert a failed build or
 * execution into an exception. The cleanup methods list base tables from INFORMATION_SCHEMA and
 * act on those whose names contain LuG_map_ or TBL_TMP_.
 */
using System;
using System.Data;
using System.Text;
using De.Torderel.CPWS.Framework.Utils.DB;
using De.Torderel.CPWS.Framework.Utils.Helpers;
using De.Torderel.CPWS.Framework.Utils.Logging;
using Torderel.Custom.Pws.LuG2LODAS.Business;
using Torderel.Custom.Pws.LuG2LODAS.Business.Enums;
using Torderel.Custom.Pws.LuG2LODAS.Business.Xml;

namespace Torderel.Custom.Pws.LuG2LODAS.Data.LugToLodas
{
    public class LuGToLodasDbRepository
    {
        private readonly DBFunctions _db;
        private readonly XmlQueryProvider _xmlQueryProvider;

        public LuGToLodasDbRepository()
        {
            // The shared AppWorkDb instance is reused, so every repository and DbInitializer works
            // on the same connection object.
            _db = Common.AppWorkDb;
            _xmlQueryProvider = new XmlQueryProvider();
        }

        /// <summary>
        /// Returns a failed Result with a message when the query is null or empty, without touching
        /// the database. Otherwise it returns the Result from ExecuteStmt. An exception is turned
        /// into a failed Result whose message carries the exception text.
        /// </summary>
        public Result ExecuteQuery(string sqlQuery)
        {
            Result result = new Result(false, "");
            try
            {
                if (string.IsNullOrEmpty(sqlQuery))
                {
                    result.ErrorMessage = "LuGToLodasDbRepository.ExecuteQuery() failed : die Abfrage-String ist leer";
                    LoggingService.Log(LogLevelEnum.Error, "LuGToLodasDbRepository.ExecuteQuery() failed : die Abfrage-String ist leer");
                    return result;
                }
                result = _db.ExecuteStmt(sqlQuery);

            }
            catch (Exception e)
            {
                result.ErrorMessage = "LuGToLodasDbRepository.ExecuteQuery() failed : " + e.Message;
                LoggingService.Log(LogLevelEnum.Error, "LuGToLodasDbRepository.ExecuteQuery() failed : " + e.Message);
            }
            return result;
        }

        /// <summary>
        /// Returns null instead of throwing, so callers must check for null.
        /// GetHinweismeldungDataTable passes this null on unchanged.
        /// </summary>
        public DataTable GetDataTable(string sqlQuery)
        {
            try
            {
                return _db.GetDataTable(sqlQuery);
            }
            catch (Exception e)
            {
                LoggingService.Log(LogLevelEnum.Error, "LuGToLodasDbRepository.ExecuteQuery() failed : " + e.Message);
                return null;

            }
        }

        /// <summary>
        /// Yields null on any exception. GetBeraterMandantCurrentState throws on null, while other
        /// callers here treat null and an empty array the same way.
        /// </summary>
        public string[] GetResultColumn(string sqlQuery)
        {
            try
            {
                return _db.GetResultColumn(sqlQuery);
            }
            catch (Exception e)
            {
                LoggingService.Log(LogLevelEnum.Error, "LuGToLodasDbRepository.ExecuteQuery() failed : " + e.Message);
                return null;

            }
        }

        public string[] GetResultRow(string sqlQuery)
        {
            try
            {
                // Uses the same catch-log-return-null pattern as GetResultColumn.
                return _db.GetResultRow(sqlQuery);
            }
            catch (Exception e)
            {
                LoggingService.Log(LogLevelEnum.Error, "LuGToLodasDbRepository.ExecuteQuery() failed : " + e.Message);
                return null;
            }
        }

        public Result TruncateLuGMapTables()
        {
            var result = new Result { OpSucceeded = false };
            try
            {
                // The catalog query lists every base table visible to the connection. Names are
                // matched by case-sensitive substring, and the TORDEREL schema is always
                // prepended.
                string query = "SELECT table_name as Name FROM INFORMATION_SCHEMA.TABLES where TABLE_TYPE = 'BASE TABLE'";
                var dt = _db.GetDataTable(query);
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    var tablename = dt.Rows[i].ItemArray[0].ToString();
                    if (tablename.Contains("LuG_map_"))
                    {
                        // The first failed truncate returns that Result immediately, leaving later
                        // matching tables untouched. If no table matches, the loop does nothing
                        // and the method reports success.
                        result = _db.TruncateTable("TORDEREL." + tablename);
                        if (!result.OpSucceeded)
                        {
                            return result;
                        }
                    }
                }
                result.OpSucceeded = true;
            }
            catch (Exception e)
            {
                // A null table list or a database error lands here, and the method returns
                // OpSucceeded false with the exception message.
                result.ErrorMessage = e.Message;
                LoggingService.Log(LogLevelEnum.Error, "TruncateLuGMapTables(...) failed : " + e.Message);
            }
            return result;
        }

        public Result TruncateTempTables()
        {
            var result = new Result { OpSucceeded = false };
            try
            {
                string query = "SELECT table_name as Name FROM INFORMATION_SCHEMA.TABLES where TABLE_TYPE = 'BASE TABLE'";
                var dt = _db.GetDataTable(query);
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    var tablename = dt.Rows[i].ItemArray[0].ToString();
                    // Works like TruncateLuGMapTables but for tables whose names contain TBL_TMP_.
                    if (tablename.Contains("TBL_TMP_"))
                    {
                        result = _db.TruncateTable("TORDEREL." + tablename);
                        if (!result.OpSucceeded)
                        {
                            return result;
                        }
                    }
                }
                result.OpSucceeded = true;
            }
            catch (Exception e)
            {
                result.ErrorMessage = e.Message;
                LoggingService.Log(LogLevelEnum.Error, "TruncateLuGTempTables(...) failed : " + e.Message);
            }
            return result;
        }
        /// <summary>
        /// Removes only the rows belonging to one advisor/client pair from the temporary and
        /// mapping tables. Tables matching neither marker are skipped.
        /// </summary>
        public Result DeleteFromTempTables(int berater, int mandant)
        {
            var result = new Result { OpSucceeded = false };
            try
            {
                string query = "SELECT table_name as Name FROM INFORMATION_SCHEMA.TABLES where TABLE_TYPE = 'BASE TABLE'";
                DataTable dt = _db.GetDataTable(query);
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    string deleteQuery = "";
                    var tablename = dt.Rows[i].ItemArray[0].ToString();
                    // TBL_TMP_ is tested first, so a name containing both markers uses the
                    // temp_berater/temp_mandant columns. For example, berater 1234 and mandant 56
                    // give "DELETE FROM TORDEREL.TBL_TMP_X WHERE temp_berater = 1234 AND
                    // temp_mandant = 56".
                    if (tablename.IndexOf("TBL_TMP_", StringComparison.Ordinal) >= 0)
                    {
                        deleteQuery = $"DELETE FROM TORDEREL.{tablename} WHERE temp_berater = {berater} AND temp_mandant = {mandant}";
                    }
                    else if (tablename.IndexOf("LuG_map_", StringComparison.Ordinal) >= 0)
                    {
                        deleteQuery = $"DELETE FROM TORDEREL.{tablename} WHERE LuGBerater = {berater} AND LuGMandant= {mandant}";
                    }
                    if (deleteQuery != string.Empty)
                    {
                        result = _db.ExecuteStmt(deleteQuery);
                        // The first failed delete stops the loop and its failed Result is
                        // returned. Tables already processed keep their deletions.
                        if (!result.OpSucceeded)
                        {
                            return result;
                        }
                    }
                }
                result.OpSucceeded = true;
            }
            catch (Exception e)
            {
                result.ErrorMessage = e.Message;
                LoggingService.Log(LogLevelEnum.Error, "DeleteFromTempTables(...) failed : " + e.Message);
            }
            return result;
        }
        public string GetLuGVersionMapping(MetaData currentMetaData)
        {
            StringBuilder sqlQuery;
            // The query is filled from currentMetaData, and only the first value of the returned
            // column is used.
            var result = _xmlQueryProvider.GetSqlQueryFromXmlDoc(XmlFileEnum.Current, "select_RZ_Berater_Mandantenuebernahme_VersionMapping",currentMetaData, out sqlQuery);
            if (!result.OpSucceeded || sqlQuery == null)
            {
                throw new Exception(result.ErrorMessage);
            }

            var resultRow = GetResultColumn(sqlQuery.ToString());
            // Null, an empty array, and an empty first value all count as "no mapping" and throw.
            if (resultRow == null || resultRow.Length == 0 || string.IsNullOrEmpty(resultRow[0]))
            {
                throw new Exception("GetLuGVersionMapping konnte keine VersionMapping ermitteln.");
            }
            return resultRow[0];
        }

        public string GetLuGVersion(MetaData metaData)
        {
            StringBuilder sqlQuery;
            var result = _xmlQueryProvider.GetSqlQueryFromXmlDoc(XmlFileEnum.Current, "select_RZ_Berater_Mandantenuebernahme_Version", metaData, out sqlQuery);
            if (!result.OpSucceeded || sqlQuery == null)
            {
                throw new Exception(result.ErrorMessage);
            }
            var resultRow = GetResultColumn(sqlQuery.ToString());
            // Unlike GetLuGVersionMapping, an empty string in the first value is returned as is;
            // only null or an empty array throws.
            if (resultRow == null || resultRow.Length == 0)
            {
                throw new Exception("GetLuGVersion konnte keine Version ermitteln.");
            }
            return resultRow[0];
        }

        public void UpdateStatusWorking(MetaData metaData, string dbKey, string dbPath)
        {
            // Key and path are supplied through the "<dbkey>" and "<dbpfad>" placeholders,
            // together with the MetaData, for the Status3 entry.
            var paramsDic = new System.Collections.Generic.Dictionary<string, string>{ { "<dbkey>",dbKey }, { "<dbpfad>", dbPath } };
            var sqlQuery = new StringBuilder();
            var result = _xmlQueryProvider.GetSqlQueryFromXmlDoc(XmlFileEnum.Current, "update_Anwendung_Berater_Mandantenuebernahme_Status3", metaData, out sqlQuery, paramsDic);
            if (!result.OpSucceeded || sqlQuery == null)
            {
                throw new Exception(result.ErrorMessage);
            }
            // A failed build or execution throws with the provider's or executor's message, so the
            // caller never receives a failed Result.
            result = ExecuteQuery(sqlQuery.ToString());
            if (!result.OpSucceeded)
            {
                throw new Exception(result.ErrorMessage);
            }
        }

        /// <summary>
        /// Alle Einträge aus tbl_RZ_Berater_Mandantenuebernahme löschen
        /// </summary>
        public Result DeleteExistingOBs()
        {
            // The initial Result is overwritten. The method only ever returns a successful Result,
            // because every failure throws.
            var result = new Result(false, "");
            StringBuilder sqlQuery;
            result = _xmlQueryProvider.GetSqlQueryFromXmlDoc(XmlFileEnum.Current, "delete_RZ_Berater_Mandantenuebernahme", null, out sqlQuery);
            if (!result.OpSucceeded || sqlQuery == null)
            {
                throw new Exception(result.ErrorMessage);
            }
            result = ExecuteQuery(sqlQuery.ToString());
            if (!result.OpSucceeded)
            {
                throw new Exception(result.ErrorMessage);
            }
            return result; 
        }

        /// <summary>
        /// GetCurrentStateOfUeb:
        //  Status 1: Übernahme aller Vorbelegungen sowie der Einträge in tbl_RZ_Berater_Mandantenuebernahme
        //  Status 2: Erstellung des Sicherungslaufes, ggf. Warten auf und zurücksetzen der Datenbank
        //  Status 3. Sicherung der bestehenden Datenbank (z.B. in den Vorversionsordner) mittels Lodas-NET.(DbSicherungArt = 0 )
        //  Status 4: Es sind alle Habenkonten, Sachkontentypen und Formulare vorhanden.
        //  Status 5: Es sind nicht alle Habenkonten, Sachkontentypen und Formulare übernommen worden; Update des Status nicht möglich (alte LuG-Version).
       /// </summary>
        public int GetBeraterMandantCurrentState(MetaData metaData)
        {
            // Stays 0 when the status column comes back empty, which is outside the documented
            // states 1 to 5.
            int currentState = 0;
            StringBuilder sqlQuery;
            var result = _xmlQueryProvider.GetSqlQueryFromXmlDoc(XmlFileEnum.Current, "select_Anwendung_Berater_Mandantenuebernahme_Status", metaData, out sqlQuery);
            if (!result.OpSucceeded)
            {
                throw new Exception(result.ErrorMessage);
            }
            if (sqlQuery == null)
            {
                throw new Exception(result.ErrorMessage);
            }
            var resultRow = GetResultColumn(sqlQuery.ToString());
            // Null means the query itself failed, and that is raised as an exception instead of
            // being reported as state 0.
            if (resultRow == null)
            {
                throw new Exception("GetBeraterMandantCurrentState konnte den Status nicht ermitteln.");
            }
            if (resultRow.Length != 0)
            {
                // A non-numeric first value makes Convert.ToInt32 throw a FormatException.
                currentState = Convert.ToInt32(resultRow[0]);
            }
            return currentState;
        }

        public void UpdateStatusComplete(MetaData metaData)
        {
            StringBuilder sqlQuery;
            // Uses the Status4 entry, filled from the MetaData, and follows the same
            // throw-on-failure pattern as UpdateStatusWorking.
            var result = _xmlQueryProvider.GetSqlQueryFromXmlDoc(XmlFileEnum.Current, "update_Anwendung_Berater_Mandantenuebernahme_Status4", metaData, out sqlQuery);
            if (!result.OpSucceeded || sqlQuery == null)
            {
                throw new Exception(result.ErrorMessage);
            }
            result = ExecuteQuery(sqlQuery.ToString());
            if (!result.OpSucceeded)
            {
                throw new Exception(result.ErrorMessage);
            }
        }

        public void UpdateStatusOpen()
        {
            StringBuilder sqlQuery;
            // Null is passed instead of MetaData, so the query text comes from the XML entry
            // alone.
            var result = _xmlQueryProvider.GetSqlQueryFromXmlDoc(XmlFileEnum.Current, "update_Anwendung_Berater_Mandantenuebernahme_Status1", null, out sqlQuery);
            if (!result.OpSucceeded || sqlQuery == null)
            {
                throw new Exception(result.ErrorMessage);
            }
            result = ExecuteQuery(sqlQuery.ToString());
            if (!result.OpSucceeded)
            {
                throw new Exception(result.ErrorMessage);
            }
        }

        public void UpdateStatusOldVersion()
        {
            StringBuilder sqlQuery;
            // Uses the Status5 entry with null MetaData and the same throw-on-failure pattern as
            // UpdateStatusOpen.
            var result = _xmlQueryProvider.GetSqlQueryFromXmlDoc(XmlFileEnum.Current, "update_Anwendung_Berater_Mandantenuebernahme_Status5", null, out sqlQuery);
            if (!result.OpSucceeded || sqlQuery == null)
            {
                throw new Exception(result.ErrorMessage);
            }
            result = ExecuteQuery(sqlQuery.ToString());
            if (!result.OpSucceeded)
            {
                throw new Exception(result.ErrorMessage);
            }

        }

        public void UpdateAnwendungBeraterMandantUebernahme(MetaData metaData)
        {
            StringBuilder sqlQuery;
            // Uses the update entry for the LuG advisor and client numbers, filled from the
            // MetaData. A failed build or execution throws.
            var result = _xmlQueryProvider.GetSqlQueryFromXmlDoc(XmlFileEnum.Current, "update_Anwendung_Berater_Mandantenuebernahme_LuG_Brt_Mdt", metaData, out sqlQuery);
            if (!result.OpSucceeded)
            {
                throw new Exception(result.ErrorMessage);
            }
            if (sqlQuery == null)
            {
                throw new Exception(result.ErrorMessage);
            }
            result = ExecuteQuery(sqlQuery.ToString());
            if (!result.OpSucceeded)
            {
                throw new Exception(result.ErrorMessage);
            }
        }

        public DataTable GetHinweismeldungDataTable()
        {
            StringBuilder sqlQuery;
            // A failed build throws. A failure while reading the data is swallowed by GetDataTable
            // and yields null.
            var result = _xmlQueryProvider.GetSqlQueryFromXmlDoc(XmlFileEnum.Current, "erstelle_Hinweismeldung", null, out sqlQuery);
            if (!result.OpSucceeded)
            {
                throw new Exception(result.ErrorMessage);
            }
            if (sqlQuery == null)
            {
                throw new Exception(result.ErrorMessage);
            }

            return GetDataTable(sqlQuery.ToString());
        }

        public void DeleteAllFromDbTableMandantenuebernahme()
        {
            StringBuilder sqlQuery;
            // Uses the delete-all entry without MetaData. A failed build or execution throws.
            var result = _xmlQueryProvider.GetSqlQueryFromXmlDoc(XmlFileEnum.Current, "delete_Anwendung_Berater_Mandantenuebernahme_all", null, out sqlQuery);
            if (!result.OpSucceeded)
            {
                throw new Exception(result.ErrorMessage);
            }
            if (sqlQuery == null)
            {
                throw new Exception(result.ErrorMessage);
            }
            result = ExecuteQuery(sqlQuery.ToString());
            if (!result.OpSucceeded)
            {
                throw new Exception(result.ErrorMessage);
            }
        }

        public void InsertSicherungsdataToDb(string sicherungsInfoData)
        {
            // The argument is appended directly after "values" with no space and no escaping. It
            // must therefore be complete value-list text, such as "(...), (...)", in the table's
            // column order, because no column list is given.
            string defaultSql =
                "insert into [TORDEREL].[LuG_tbl_RZ_Berater_Mandantenuebernahme] values" + sicherungsInfoData;
            Result res = ExecuteQuery(defaultSql);
            // Failures from ExecuteQuery, including an empty statement, are raised as exceptions
            // carrying its message.
            if (!res.OpSucceeded)
            {
                throw new Exception(res.ErrorMessage);
            }
        }
    }
}
