/*
 * Pulls one advisor's and one client's imported payroll rows out of SQL Server, turns them into
 * typed DataTables in the target layout, and prepares editable mapping tables together with the
 * adapter commands a grid needs to save the user's choices. All database work goes through one
 * DBFunctions instance and the single SqlConnection it exposes, which is captured at construction
 * and shared by every SqlCommand handed out. A typical run reads the import table list, then
 * passes each table to GetMappingDataLuGToLodas. That method looks up per-column metadata and
 * value mappings and logs values too large for their target width. Staging tables are later
 * cleared per advisor and client, or all at once. Methods report through Result objects or null
 * returns and log exceptions instead of throwing them.
 */
using De.Torderel.CPWS.Framework.Utils.DB;
using De.Torderel.CPWS.Framework.Utils.Helpers;
using De.Torderel.CPWS.Framework.Utils.Logging;
using Torderel.Custom.Pws.LuG2LODAS.Business;
using Torderel.Custom.Pws.LuG2LODAS.Data.Utils;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Text.RegularExpressions;

namespace Torderel.Custom.Pws.LuG2LODAS.Data.LugToLodas
{
    /// <summary>
    /// Apart from the constructor and GetConnection, every public method catches its own
    /// exceptions, logs them and signals failure through a Result flag or a null return, so callers
    /// must check those.
    /// </summary>
    public class LugToLodasDbContext
    {
        #region Ctor

        /// <summary>
        /// Takes the database helper and caches its connection once; a null helper throws here.
        /// </summary>
        public LugToLodasDbContext(DBFunctions db)
        {
            _db = db;
            // Order matters: GetConnection reads _db through the GetDB property, so _db must be
            // assigned first.
            _sqlConnection = GetConnection();
        }

        #endregion Ctor

        #region Attribute

        /// <summary>
        /// Replacing the helper through this setter does not change the readonly _sqlConnection, so
        /// commands built later by GetLuGMappingTables still bind to the connection captured in the
        /// constructor, while other methods use the new helper.
        /// </summary>
        public DBFunctions GetDB
        {
            get { return _db; }
            set { _db = value; }
        }

        #endregion Attribute

        #region Functionen

        /// <summary>
        /// Returns the live connection owned by the current helper, not a new one; closing it
        /// affects every command and adapter built on it.
        /// </summary>
        public SqlConnection GetConnection()
        {
            return GetDB.Connection.Connection;
        }

        /// <summary>
        /// Closes the shared connection in any state other than Closed; a null helper counts as
        /// nothing to close and still reports success.
        /// </summary>
        public Result Close()
        {
            var result = new Result(false, "");
            try
            {
                if (_db != null && _db.Connection.Connection.State != ConnectionState.Closed)
                    _db.Connection.Connection.Close();

                result.OpSucceeded = true;
            }
            catch (Exception ex)
            {
                result.ErrMsg = ex.Message;
                LoggingService.Log(LogLevelEnum.Error, "DBSQL_CurrentDB.Close() failed : " + ex.Message);
            }
            return result;
        }

        /// <summary>
        /// Rebuilds four mapping tables from their source views for the given client and advisor,
        /// then rebuilds the miscellaneous wage-type table from fixed rows. For each table it
        /// returns, through the ref parameters, a select command and an update command meant for a
        /// SqlDataAdapter that shows the table and writes back the mapped numbers. A failing step
        /// returns at once with OpSucceeded false: its commands and all later ones stay null, and
        /// tables already rebuilt keep their new contents.
        /// </summary>
        public Result GetLuGMappingTables(int mandant, int berater, ref SqlCommand selectDTableCmdKK, ref SqlCommand selectDTableCmdLA, ref SqlCommand selectDTableCmdNBA, ref SqlCommand selectDTableCmdBAV, ref SqlCommand selectDTableCmdSonsigeLA, ref SqlCommand updateDTableCmdKK, ref SqlCommand updateDTableCmdLA, ref SqlCommand updateDTableCmdNBA, ref SqlCommand updateDTableCmdBAV, ref SqlCommand updateDTableCmdSonstigeLA)
        {
            Result result = new Result();
            result.OpSucceeded = false;
            // Clearing every out command first means an early return or an exception leaves null,
            // never a command left over from an earlier call.
            selectDTableCmdKK = null;
            selectDTableCmdLA = null;
            selectDTableCmdNBA = null;
            selectDTableCmdBAV = null;
            selectDTableCmdSonsigeLA = null;
            updateDTableCmdKK = null;
            updateDTableCmdLA = null;
            updateDTableCmdNBA = null;
            updateDTableCmdBAV = null;
            updateDTableCmdSonstigeLA = null;
            try
            {
                // The select list must match KKTableColumns column for column, because UpdateTable
                // places it after INSERT INTO with that column list, and values are matched by
                // position.
                string insertQuery = string.Format("SELECT LuGBerater, LuGMandant, KK_Betriebsnummer, KK_Gesch_stellen_Nr, KK_Art, KK_Name, KK_GS_Name, KK_GF, KK_Beitragskontonummer, Zahlungsart, KK_Konto, KK_BLZ, KK_Bankname, KK_IBAN, KK_BIC, KK_IBANkorrekt, UmlageArt, VW, VB " +
                                                    "FROM         TORDEREL.LuG_qry_Map_KK_Liste " +
                                                    "WHERE     (KK_Betriebsnummer <> 0 AND KK_Betriebsnummer IS NOT NULL) AND (KK_Gesch_stellen_Nr IS NOT NULL AND KK_Gesch_stellen_Nr <> 0) AND (LuGMandant = '{0}') AND (LuGBerater = '{1}') " +
                                                    "ORDER BY LuGBerater, LuGMandant, KK_Betriebsnummer", mandant, berater);
                // UpdateTable truncates the whole map table before inserting, so rows belonging to
                // any other advisor or client are removed each time this runs.
                if (!UpdateTable(KKMapTable, KKTableColumns, insertQuery).OpSucceeded)
                {
                    return result;
                }
                else
                {
                    // The aliases become the DataTable column names when an adapter fills it, and
                    // the update parameters below name those exact alias strings as source
                    // columns; renaming one side alone breaks saving.
                    selectDTableCmdKK = new SqlCommand(string.Format("SELECT ID 'Nr.', KK_Betriebsnummer 'Betriebs-Nr. KK', KK_Gesch_stellen_Nr 'Geschäftsstelle', VB 'KK. f. Vers.bezug', KK_Name 'Bezeichnung',  LodasNummer 'KK-Nr. LODAS' FROM {0} ORDER BY LuGBerater, LuGMandant, KK_Betriebsnummer", KKMapTable), _sqlConnection);
                    // Only LodasNummer is written. ID plus the other key columns pick the row, so
                    // a key value edited in the grid makes the update match no row.
                    updateDTableCmdKK = new SqlCommand(string.Format("UPDATE {0} SET LodasNummer = @LodasNummer  WHERE (ID = @ID AND KK_Gesch_stellen_Nr = @KK_Gesch_stellen_Nr AND KK_Betriebsnummer = @KK_Betriebsnummer and VB = @KK_VB)", KKMapTable), _sqlConnection);
                    // A parameter with a sourceColumn makes SqlDataAdapter.Update copy that
                    // column's value from each changed DataRow into the parameter.
                    updateDTableCmdKK.Parameters.Add(@"@ID", SqlDbType.Int, 5, "Nr.");
                    updateDTableCmdKK.Parameters.Add(@"@KK_Betriebsnummer", SqlDbType.Int, 9, "Betriebs-Nr. KK");
                    updateDTableCmdKK.Parameters.Add(@"@LodasNummer", SqlDbType.Int, 5, "KK-Nr. LODAS");
                    updateDTableCmdKK.Parameters.Add(@"@KK_Gesch_stellen_Nr", SqlDbType.Int, 5, "Geschäftsstelle");
                    updateDTableCmdKK.Parameters.Add(@"@KK_VB", SqlDbType.VarChar, 1, "KK. f. Vers.bezug");
                }

                // LATableColumns is both the SELECT list here and the INSERT column list inside
                // UpdateTable, so every name in it must exist in the source view and in the map
                // table. DISTINCT collapses repeated wage types of one client.
                insertQuery = string.Format("SELECT DISTINCT {0} " +
                                                    "FROM TORDEREL.LuG_qry_Map_LA_Liste " +
                                                    "WHERE (LuGMandant = '{1}' AND LuGBerater = '{2}' AND (LuGLANummer <> 0 AND LuGLANummer IS NOT NULL)) " +
                                                    "ORDER BY LuGBerater, LuGMandant, LuGLANummer", LATableColumns, mandant, berater);
                if (!UpdateTable(LAMapTable, LATableColumns, insertQuery).OpSucceeded)
                {
                    return result;
                }
                else
                {
                    // Two target values are editable per wage type, and each update writes both.
                    selectDTableCmdLA = new SqlCommand(string.Format("SELECT ID 'Nr.', LuGLANummer 'LA.-Nr', LuGLAName 'Bezeichnung', LodasLANummer 'LA-Nr. LODAS', LodasLAStamm 'Stammlohnart' FROM {0} ORDER BY LuGBerater, LuGMandant, LuGLANummer ", LAMapTable), _sqlConnection);
                    updateDTableCmdLA = new SqlCommand(string.Format("UPDATE {0} SET  LodasLANummer = @LodasLANummer, LodasLAStamm = @LodasLAStamm WHERE (ID = @ID  AND  LuGLANummer = @LuGLANummer AND LuGLAName = @LuGLAName)", LAMapTable), _sqlConnection);
                    updateDTableCmdLA.Parameters.Add(@"@ID", SqlDbType.Int, 5, "Nr.");
                    updateDTableCmdLA.Parameters.Add(@"@LuGLANummer", SqlDbType.Int, 9, "LA.-Nr");
                    updateDTableCmdLA.Parameters.Add(@"@LuGLAName", SqlDbType.VarChar, 50, "Bezeichnung");
                    updateDTableCmdLA.Parameters.Add(@"@LodasLANummer", SqlDbType.Int, 5, "LA-Nr. LODAS");
                    updateDTableCmdLA.Parameters.Add(@"@LodasLAStamm", SqlDbType.Int, 5, "Stammlohnart");
                }

                insertQuery = string.Format("SELECT DISTINCT {0} " +
                                                    "FROM TORDEREL.LuG_qry_Map_NBA_Liste " +
                                                    "WHERE (LuGMandant = '{1}' AND LuGBerater = '{2}' AND (LuGNBANummer <> 0 AND LuGNBANummer IS NOT NULL)) " +
                                                    "ORDER BY LuGBerater, LuGMandant, LuGNBANummer", NBATableColumns, mandant, berater);
                if (!UpdateTable(NBAMapTable, NBATableColumns, insertQuery).OpSucceeded)
                {
                    return result;
                }
                else
                {
                    selectDTableCmdNBA = new SqlCommand(string.Format("SELECT ID 'Nr.', LuGNBANummer 'NB/NA-Nummer', LuGNBAName 'Nettobezug/ -abzug-Bezeichnung', LodasNBANummer 'Nr. LODAS' FROM {0} ORDER BY LuGBerater, LuGMandant, LuGNBANummer ", NBAMapTable), _sqlConnection);
                    updateDTableCmdNBA = new SqlCommand(string.Format("UPDATE {0} SET LodasNBANummer = @LodasNBANummer WHERE (ID = @ID AND LuGNBANummer = @LuGNBANummer AND LuGNBAName = @LuGNBAName )", NBAMapTable), _sqlConnection);
                    updateDTableCmdNBA.Parameters.Add(@"@ID", SqlDbType.Int, 5, "Nr.");
                    updateDTableCmdNBA.Parameters.Add(@"@LuGNBANummer", SqlDbType.Int, 9, "NB/NA-Nummer");
                    updateDTableCmdNBA.Parameters.Add(@"@LuGNBAName", SqlDbType.VarChar, 50, "Nettobezug/ -abzug-Bezeichnung");
                    updateDTableCmdNBA.Parameters.Add(@"@LodasNBANummer", SqlDbType.Int, 5, "Nr. LODAS");
                }

                // These columns are spelled out rather than taken from BAVTableColumns, so the two
                // lists must be kept in the same order by hand.
                insertQuery = string.Format("SELECT DISTINCT  LuGBerater, LuGMandant, BAVName, Vertragsart " +
                                             "FROM TORDEREL.LuG_qry_Map_BAV_Liste " +
                                             "WHERE (LuGMandant = '{0}' AND LuGBerater = '{1}' AND (Vertragsart <> 0 AND Vertragsart IS NOT NULL)) " +
                                             "ORDER BY LuGBerater, LuGMandant, Vertragsart ", mandant, berater);
                if (!UpdateTable(BAVMapTable, BAVTableColumns, insertQuery).OpSucceeded)
                {
                    return result;
                }
                else
                {
                    // With no third sort key, rows of the same advisor and client come back in
                    // whatever order the server picks.
                    selectDTableCmdBAV = new SqlCommand(string.Format("SELECT ID 'Nr.', BAVName 'Vertragstyp der Betrieblichen Altersvorsorge', BAVNummer 'Nettoabzug LODAS' FROM {0} ORDER BY LuGBerater, LuGMandant ", BAVMapTable), _sqlConnection);
                    updateDTableCmdBAV = new SqlCommand(string.Format("UPDATE {0} SET BAVNummer = @BAVNummer WHERE (ID = @ID AND BAVName = @BAVName )", BAVMapTable), _sqlConnection);
                    updateDTableCmdBAV.Parameters.Add(@"@ID", SqlDbType.Int, 5, "Nr.");
                    updateDTableCmdBAV.Parameters.Add(@"@BAVNummer", SqlDbType.Int, 9, "Nettoabzug LODAS");
                    updateDTableCmdBAV.Parameters.Add(@"@BAVName", SqlDbType.VarChar, 50, "Vertragstyp der Betrieblichen Altersvorsorge");
                }

                // The truncate goes through ExecuteQuery and its Result is ignored, so a failed
                // truncate does not stop the method.
                ExecuteQuery(@"TRUNCATE TABLE " + LASonstigeMapTable);
                // Both insert statements are only prepared here. Each runs further down only if
                // its staging table holds rows, and the numbers in the last column are written
                // exactly as given.
                insertQuery = string.Format(@"Insert into {2}
                        ( LuGMandant, LuGBerater, LuGLAName, LodasLANummer, LodasLAStamm)
                        VALUES ( {0}, {1}, 'Az-Konto manuell', NULL, 460),
	                           ( {0}, {1}, 'Ausgleich Az-Konto', NULL, 461),
	                           ( {0}, {1}, 'Automatik Az-Konto', NULL, 462)", mandant, berater, LASonstigeMapTable);
                string insertQuery1 = string.Format(@"Insert into {2}
                        ( LuGMandant, LuGBerater, LuGLAName, LodasLANummer, LodasLAStamm)
                        VALUES ( {0}, {1}, 'Privatfahrten', NULL, 873),
	                           ( {0}, {1}, 'Whg/Arbeit ST+SV pfl', NULL, 874),
	                           ( {0}, {1}, 'Whg/Arbeit p. St.', NULL, 875),
	                           ( {0}, {1}, 'Familienheimfahrten', NULL, 876),
	                           ( {0}, {1}, 'Zuzahl. Firmenw. stpfl.', NULL, 881),
	                           ( {0}, {1}, 'Zuzahl. Firmenw. p.St.', NULL, 882)", mandant, berater, LASonstigeMapTable);

                // Both staging tables are read in full, not filtered by advisor or client; only
                // whether they contain any rows is used.
                DataTable TBL_TMP_MDT_AZK = new DataTable("AZK");
                using (SqlDataAdapter sda = new SqlDataAdapter(string.Format("SELECT * FROM TORDEREL.TBL_TMP_MDT_AZK"), _sqlConnection))
                {
                    sda.Fill(TBL_TMP_MDT_AZK);
                }

                DataTable TBL_TMP_MDT_FIRMENWAGEN = new DataTable("Firmenwagen");
                using (SqlDataAdapter sda = new SqlDataAdapter(string.Format(@"SELECT *  FROM TORDEREL.TBL_TMP_MDT_FIRMENWAGEN"), _sqlConnection))
                {
                    sda.Fill(TBL_TMP_MDT_FIRMENWAGEN);
                }



                // With both staging tables empty, the method reports success but leaves
                // selectDTableCmdSonsigeLA and updateDTableCmdSonstigeLA null, so callers must
                // test those two for null even on success.
                if (TBL_TMP_MDT_AZK.Rows.Count == 0 && TBL_TMP_MDT_FIRMENWAGEN.Rows.Count == 0)
                {
                    result.OpSucceeded = true;
                    return result;
                }
                // Example: rows in the first staging table and none in the second insert only the
                // three rows of the first statement, giving three editable rows.
                if (TBL_TMP_MDT_AZK.Rows.Count != 0)
                {
                    result = ExecuteQuery(insertQuery);
                    if (!result.OpSucceeded)
                        return result;
                }
                if (TBL_TMP_MDT_FIRMENWAGEN.Rows.Count != 0)
                {
                    result = ExecuteQuery(insertQuery1);
                    if (!result.OpSucceeded)
                        return result;
                }


                selectDTableCmdSonsigeLA = new SqlCommand(string.Format("SELECT ID 'Nr.', LuGLAName 'Bezeichnung',  LodasLAStamm 'Stammlohnart', LodasLANummer 'LA- Nr. LODAS' FROM {0} ORDER BY LuGBerater, LuGMandant ", LASonstigeMapTable), _sqlConnection);
                // Rows are matched by ID and their fixed LodasLAStamm value, and only
                // LodasLANummer is written back.
                updateDTableCmdSonstigeLA = new SqlCommand(string.Format("UPDATE {0} SET LodasLANummer = @LodasLANummer WHERE (ID = @ID AND LodasLAStamm = @LodasLAStamm )", LASonstigeMapTable), _sqlConnection);
                updateDTableCmdSonstigeLA.Parameters.Add(@"@ID", SqlDbType.Int, 5, "Nr.");
                updateDTableCmdSonstigeLA.Parameters.Add(@"@LodasLANummer", SqlDbType.Int, 5, "LA- Nr. LODAS");
                updateDTableCmdSonstigeLA.Parameters.Add(@"@LodasLAStamm", SqlDbType.VarChar, 50, "Stammlohnart");


                result.OpSucceeded = true;
            }
            catch (Exception ex)
            {
                result.ErrMsg = ex.Message;
                LoggingService.Log(LogLevelEnum.Error, "GetLUGMappingTables(...) failed : " + ex.Message);
            }
            return result;
        }

        /// <summary>
        /// Picks the list of import tables by the installed software version, reads each listed
        /// table filtered by advisor and client, and returns the non-empty ones renamed to
        /// tblImport_ followed by an id. CreateMappingTablesInfos later splits that name on the
        /// underscore to find its metadata, so the id taken from the fourth list column must not
        /// contain an underscore itself.
        /// </summary>
        public Result GetLuGImportTableList(out List<DataTable> importDataTableList, MetaData metaData)
        {
            var result = new Result { OpSucceeded = false };
            // The list is only created when the list query returns rows, so importDataTableList
            // can be null even when OpSucceeded is true.
            importDataTableList = null;
            try
            {
                double curSoftwareVersion;
                try
                {
                    // A failed version lookup is rethrown with a readable message; the outer
                    // handler then logs it and returns failure with that message.
                    curSoftwareVersion = Common.GetVersionAsDouble(Common.LODASConfig.ComponentId, "1.0", "DATA");
                }
                catch (Exception ex)
                {
                    throw new Exception("LODAS Version konnte nicht ermittelt werden.", ex);
                }
                // Example: a value of 10.6 or higher selects rows flagged Version1060, while 10.5
                // selects rows flagged Version1040_1050. Sorting by TableType and then TabImportID
                // sets the order of the returned list.
                var sqlQuery = curSoftwareVersion >= 10.6 ? "SELECT * FROM TORDEREL.LuG_tbl_ImportList where Version1060 = 1 ORDER BY TableType, TabImportID " : "SELECT * FROM TORDEREL.LuG_tbl_ImportList where Version1040_1050 = 1 ORDER BY TableType, TabImportID ";
                var importTabList = _db.GetDataTable(sqlQuery);
                if (null != importTabList)
                {
                    if (importTabList.Rows.Count > 0)
                        importDataTableList = new List<DataTable>();
                    for (var i = 0; i < importTabList.Rows.Count; i++)
                    {
                        // The second column of each list row holds the table name; rows where it
                        // is empty are skipped.
                        if (!string.IsNullOrEmpty(importTabList.Rows[i].ItemArray[1].ToString()))
                        {
                            sqlQuery = "";
                            // The table name goes into the query unquoted, so it must be a plain
                            // identifier in the fixed schema. Advisor and client are compared
                            // unquoted as numbers.
                            sqlQuery = string.Format("SELECT * FROM TORDEREL.{0} WHERE LuGBerater = {1} AND LuGMandant = {2}", importTabList.Rows[i].ItemArray[1].ToString(), metaData.BeraterLuG, metaData.MandantLuG);
                            if (!string.IsNullOrEmpty(sqlQuery))
                            {
                                DataTable sourceDataTable = null;
                                try
                                {
                                    // A table that cannot be read is logged and skipped without
                                    // failing the whole list.
                                    sourceDataTable = _db.GetDataTable(sqlQuery);
                                }
                                catch (Exception ex)
                                {
                                    LoggingService.Log(LogLevelEnum.Error, "GetLuGImportTableList(...) failed : Die Tabelle " + importTabList.Rows[i].ItemArray[1] + "  konnte nicht eingelesen werden. " + ex.Message);
                                }
                                // Tables with no rows for this advisor and client are left out, so
                                // the list can be shorter than the number of listed tables.
                                if (null != sourceDataTable && 0 < sourceDataTable.Rows.Count)
                                {
                                    sourceDataTable.TableName = string.Format("tblImport_{0}", importTabList.Rows[i].ItemArray[3]);
                                    importDataTableList.Add(new DataTable());
                                    importDataTableList[importDataTableList.Count - 1] = sourceDataTable;
                                }
                            }
                        }
                    }
                }
                result.OpSucceeded = true;
            }
            catch (Exception ex)
            {
                result.ErrMsg = ex.Message;
                LoggingService.Log(LogLevelEnum.Error, "GetLuGImportTableList(...) failed : " + result.ErrMsg);
            }
            return result;
        }

        /// <summary>
        /// Empties every base table whose name contains TBL_TMP_ or LuG_map_, for all advisors and
        /// clients at once; DeleteTempTables removes only one pair's rows.
        /// </summary>
        public Result TruncateTempTables()
        {
            var result = new Result();
            result.OpSucceeded = false;
            try
            {

                #region TRUNCATE TEMP TABLES
                Result failedResult = null;
                //Temp-Tabellen in der Datenbank.
                string sqlQuery = string.Format("SELECT table_name as Name FROM INFORMATION_SCHEMA.TABLES where TABLE_TYPE = 'BASE TABLE'");
                DataTable tableNames = _db.GetDataTable(sqlQuery);
                string tableName = "";
                for (int i = 0; i < tableNames.Rows.Count; i++)
                {
                    tableName = tableNames.Rows[i].ItemArray[0].ToString();
                    // IndexOf finds the marker anywhere in the name, not only at its start, so any
                    // table containing either text is cleared.
                    if (0 <= tableName.IndexOf(@"TBL_TMP_") || 0 <= tableName.IndexOf(@"LuG_map_"))
                    {
                        // INFORMATION_SCHEMA returns bare table names, so the schema prefix has to
                        // be added before truncating.
                        result = _db.TruncateTable("TORDEREL." + tableName);
                        if (!result.OpSucceeded)
                            failedResult = result;
                    }
                }

                #endregion TRUNCATE TEMP TABLES

                // A failed TruncateTable result is returned after all tables were tried; otherwise
                // the flag is set here.
                if (null != failedResult)
                    return failedResult;
                result.OpSucceeded = true;
            }
            catch (Exception ex)
            {
                result.ErrMsg = ex.Message;
                LoggingService.Log(LogLevelEnum.Error, "TruncateTempTables(...) failed : " + ex.Message);
            }
            return result;
        }

        /// <summary>
        /// Takes the advisor first, then the client, the reverse of GetLuGMappingTables. Deletes
        /// only that pair's rows from every staging and mapping table and leaves other clients'
        /// data in place.
        /// </summary>
        public Result DeleteTempTables(int berater, int mandant)
        {
            var result = new Result();
            result.OpSucceeded = false;
            try
            {

                #region TRUNCATE TEMP TABLES
                string sqlQuery = string.Format("SELECT table_name as Name FROM INFORMATION_SCHEMA.TABLES where TABLE_TYPE = 'BASE TABLE'");
                DataTable tableNames = _db.GetDataTable(sqlQuery);
                string tableName = "";
                string deleteQuery = "";
                Result failedResult = null;
                for (int i = 0; i < tableNames.Rows.Count; i++)
                {
                    deleteQuery = "";
                    tableName = tableNames.Rows[i].ItemArray[0].ToString();
                    // The two table families use different key columns: staging tables have
                    // temp_berater and temp_mandant, mapping tables have LuGBerater and
                    // LuGMandant. A name containing both markers counts as a staging table because
                    // this test runs first.
                    if (0 <= tableName.IndexOf("TBL_TMP_"))
                    {
                        deleteQuery = string.Format("DELETE FROM TORDEREL.{0} WHERE temp_berater = {1} AND temp_mandant = {2};", tableName, berater, mandant);
                    }
                    else if (0 <= tableName.IndexOf("LuG_map_"))
                    {
                        deleteQuery = string.Format("DELETE FROM TORDEREL.{0} WHERE LuGBerater = {1} AND LuGMandant= {2};", tableName, berater, mandant);
                    }
                    // Tables matching neither marker leave deleteQuery empty and are skipped.
                    if ("" != deleteQuery)
                    {
                        result = _db.ExecuteStmt(deleteQuery);
                        if (!result.OpSucceeded)
                            failedResult = result;
                    }
                }

                #endregion TRUNCATE TEMP TABLES

                // As in TruncateTempTables, a failed ExecuteStmt result is returned after all
                // tables were tried; otherwise the flag ends true.
                if (null != failedResult)
                    return failedResult;
                result.OpSucceeded = true;
            }
            catch (Exception ex)
            {
                result.ErrMsg = ex.Message;
                LoggingService.Log(LogLevelEnum.Error, "DeleteTempTables(...) failed : " + ex.Message);
            }
            return result;

        }

        /// <summary>
        /// Converts one import table to the target layout. It looks up metadata for the table's
        /// columns, builds a new table with target column names and types, and copies every
        /// distinct source row cell by cell through value mappings, overflow checks and a few
        /// special-cased fields. The result is appended to exportDataTableList only if it got rows,
        /// and the caller must pass an initialised list.
        /// </summary>
        public Result GetMappingDataLuGToLodas(DataTable sourceDataTable, ref List<DataTable> exportDataTableList)
        {
            var result = new Result();
            result.OpSucceeded = false;
            try
            {
                List<LuGToLodasMappingField> tableInfo = new List<LuGToLodasMappingField>();
                bool bLKMonth = false;
                string mappingTableName;
                // Fails when the source table name does not split into exactly two parts on the
                // underscore; nothing is then added to the list.
                result = CreateMappingTablesInfos(sourceDataTable, out mappingTableName, out tableInfo, out bLKMonth);
                if (!result.OpSucceeded)
                {
                    return result;
                }
                // Only null is rejected here; an empty metadata list passes this check.
                if (tableInfo == null)
                {
                    result.OpSucceeded = false;
                    result.ErrMsg = "Keine Infos über den Feldern!";
                    return result;
                }
                DataTable createMappingTable = new DataTable(mappingTableName);

                // One extra slot is reserved for temp_monat, which has no metadata row. Example:
                // five mapped fields plus a month column give an array of six, with temp_monat
                // last.
                int icount = tableInfo.Count;
                if (bLKMonth)
                    icount++;
                string[] largeMappingColumns = new string[icount];
                for (int i = 0; i < tableInfo.Count; i++)
                {
                    // The new columns take the target short names and types in the same order as
                    // the source names collected beside them, so column i of both tables describes
                    // the same field.
                    CreateTableColumn(tableInfo[i], ref createMappingTable);
                    largeMappingColumns[i] = tableInfo[i].FieldNameFS;
                }
                if (bLKMonth)
                {
                    // temp_monat always goes last, and the row loop relies on that position to
                    // pass its value through unchanged.
                    largeMappingColumns[largeMappingColumns.Length - 1] = "temp_monat";
                    createMappingTable.Columns.Add(largeMappingColumns[largeMappingColumns.Length - 1], Type.GetType("System.String"));
                }
                DataView dv = sourceDataTable.DefaultView;
                // ToTable with distinct set keeps only the listed source columns, in array order,
                // and drops duplicate rows; two import rows differing only in an unlisted column
                // become one. A listed name missing from the source table makes it throw.
                DataTable dataTable = dv.ToTable(sourceDataTable.TableName, true, largeMappingColumns);

                // rowExist is reset for each row, so a row is added only when one of its own
                // cells holds a value.
                Boolean rowExist = false;

                for (int row = 0; row < dataTable.Rows.Count; row++)
                {

                    int countColumn = 0;
                    rowExist = false;
                    DataRow newRow = createMappingTable.NewRow();
                    // countColumn rises in step with column, so both index the same field in the
                    // new row and in the source row.
                    for (int column = 0; column < dataTable.Columns.Count; column++)
                    {
                        // DBNull values and values with empty text both end in the final else and
                        // become DBNull.
                        if (!(System.DBNull.Value == dataTable.Rows[row].ItemArray[column]) && !string.IsNullOrEmpty(dataTable.Rows[row].ItemArray[column].ToString()))
                        {
                            if (!rowExist)
                                rowExist = true;

                            // The month value is copied unchanged. The continue skips the
                            // countColumn increment, which has no effect only because this is the
                            // last column.
                            if (column == (dataTable.Columns.Count - 1) & bLKMonth)
                            {
                                newRow[countColumn] = dataTable.Rows[row].ItemArray[column];
                                continue;
                            }

                            // Fields flagged as having a value range are translated through the
                            // stored value mappings. When no mapping is found, the cell is not
                            // assigned and keeps its column default, DBNull.
                            if (tableInfo[column].WerteBereich)
                            {

                                object mappingObjectValue = null;
                                if (GetFieldMappingValue(tableInfo[column], dataTable.Rows[row].ItemArray[column], out mappingObjectValue).OpSucceeded)
                                {
                                    if (null != mappingObjectValue)
                                    {
                                        newRow[countColumn] = mappingObjectValue;
                                    }
                                    else
                                    {
                                        newRow[countColumn] = System.DBNull.Value;
                                    }
                                }
                            }
                            else if (1 <= tableInfo[column].ConvertProblem)
                            {
                                //ConvertProblem = 1-DatVon, 2-MonJahr
                                if (1 == tableInfo[column].ConvertProblem)
                                {
                                    // The allowed integer digits are Stellen minus NKStellen.
                                    // Example: Stellen 7 and NKStellen 2 give 5, so the limit is
                                    // 10^5 = 100000; 123456.78 is logged as a conversion problem
                                    // and replaced by 0, while 99999.99 is copied as is.
                                    // double.Parse uses the current culture, and non-numeric text
                                    // throws and fails the whole table.
                                    int peges = tableInfo[column].Stellen - tableInfo[column].NKStellen;
                                    if (Math.Pow(10, peges) <= double.Parse(dataTable.Rows[row].ItemArray[column].ToString()))
                                    {
                                        // The logged row holds the first source column as key, a
                                        // fixed period text, the field's long target name and the
                                        // offending value, each with its quotes doubled.
                                        ExecuteQuery(string.Format("insert into TORDEREL.LuG_tbl_Konvertierungsproblem values ('{0}','01/1900','{1}','{2}')", EscapeSqlString(dataTable.Rows[row].ItemArray[0].ToString()), EscapeSqlString(tableInfo[column].FieldLngNameLS), EscapeSqlString(dataTable.Rows[row].ItemArray[column].ToString())));
                                        //zeitweilig Wert auf Null setzen
                                        newRow[countColumn] = Convert.ToInt32(0);
                                    }
                                    else
                                    {
                                        newRow[countColumn] = dataTable.Rows[row].ItemArray[column];
                                    }

                                }
                                else if (2 == tableInfo[column].ConvertProblem)
                                {
                                    // Same digit limit as above; here the logged period is built
                                    // from the second source column.
                                    int pegs = tableInfo[column].Stellen - tableInfo[column].NKStellen;
                                    if (Math.Pow(10, pegs) <= double.Parse(dataTable.Rows[row].ItemArray[column].ToString()))
                                    {
                                        // The period is made of the first two characters and the
                                        // four characters from index 6 of the second column's
                                        // text, joined by a slash. That text must be at least ten
                                        // characters long, or Substring throws and the whole
                                        // conversion fails.
                                        ExecuteQuery(string.Format("insert into TORDEREL.LuG_tbl_Konvertierungsproblem values ('{0}','{1}','{2}','{3}')", EscapeSqlString(dataTable.Rows[row].ItemArray[0].ToString()), EscapeSqlString(dataTable.Rows[row].ItemArray[1].ToString().Substring(0, 2) + "/" + dataTable.Rows[row].ItemArray[1].ToString().Substring(6, 4)), EscapeSqlString(tableInfo[column].FieldLngNameLS), EscapeSqlString(dataTable.Rows[row].ItemArray[column].ToString())));
                                        //zeitweilig Wert auf Null setzen
                                        newRow[countColumn] = Convert.ToInt32(0);
                                    }
                                    else
                                    {
                                        newRow[countColumn] = dataTable.Rows[row].ItemArray[column];
                                    }
                                }
                                else
                                {
                                    // Any other ConvertProblem value uses the same limit but logs
                                    // 0 as the first field and the first source column's value
                                    // where the other branches log the offending value.
                                    int pegs = tableInfo[column].Stellen - tableInfo[column].NKStellen;
                                    if (Math.Pow(10, pegs) <= double.Parse(dataTable.Rows[row].ItemArray[column].ToString()))
                                    {
                                        ExecuteQuery(string.Format("insert into TORDEREL.LuG_tbl_Konvertierungsproblem values (0,'01/1900','{0}','{1}')", EscapeSqlString(tableInfo[column].FieldLngNameLS), EscapeSqlString(dataTable.Rows[row].ItemArray[0].ToString())));
                                        //zeitweilig Wert auf Null setzen
                                        newRow[countColumn] = Convert.ToInt32(0);
                                    }
                                    else
                                    {
                                        newRow[countColumn] = dataTable.Rows[row].ItemArray[column];
                                    }
                                }


                            }
                            else if ("LK_MONAT" == tableInfo[column].FieldNameFS)
                            {
                                // The value is parsed as a date and only its month is kept as a
                                // number; for example, a date in March gives "03" and then 3.
                                newRow[countColumn] = Convert.ToInt32(Convert.ToDateTime(dataTable.Rows[row].ItemArray[column]).ToString("MM"));
                            }
                            else if ("FIBU_MA_GRUPPE" == tableInfo[column].FieldNameFS)
                            {
                                // A zero group number is replaced by the text Standard, so this
                                // target column must accept strings for that assignment to
                                // succeed.
                                if (Convert.ToInt32(dataTable.Rows[row].ItemArray[column]) == 0)
                                {
                                    newRow[countColumn] = "Standard";
                                }
                                else
                                {
                                    newRow[countColumn] = dataTable.Rows[row].ItemArray[column];
                                }
                            }
                            else if ("System.DateTime" == createMappingTable.Columns[column].DataType.FullName)
                            {
                                // A date column whose text is the literal NULL becomes DBNull. Any
                                // other text is left to DataRow conversion, which throws on text
                                // it cannot read as a date.
                                if ("NULL" == dataTable.Rows[row].ItemArray[column].ToString())
                                {
                                    newRow[countColumn] = System.DBNull.Value;
                                }
                                else
                                {
                                    newRow[countColumn] = dataTable.Rows[row].ItemArray[column];
                                }
                            }
                            else
                            {
                                newRow[countColumn] = dataTable.Rows[row].ItemArray[column];
                            }
                        }
                        else
                        {
                            newRow[countColumn] = System.DBNull.Value;
                        }
                        countColumn++;
                    }
                    if (rowExist)
                        createMappingTable.Rows.Add(newRow);
                }
                // A table that got no rows is not exported, so each call adds at most one table to
                // the list.
                if (createMappingTable.Rows.Count > 0)
                {
                    exportDataTableList.Add(createMappingTable);
                }
                // Only the intermediate copy and the view are disposed. createMappingTable now
                // belongs to the list, and the source table stays with the caller.
                dataTable.Dispose();
                dv.Dispose();
                result.OpSucceeded = true;
            }
            catch (Exception ex)
            {
                result.ErrMsg = ex.Message;
                LoggingService.Log(LogLevelEnum.Error, "GetMappingLuGToLodas(DataTable sourceDataTable, ref  List<DataTable> exportDataTableList) failed : " + ex.Message);
            }
            return result;
        }

        /// <summary>
        /// Runs a statement through the helper. An empty string fails with a message without
        /// touching the database. An exception is only logged, and the caller then gets the initial
        /// failed Result with an empty message.
        /// </summary>
        public Result ExecuteQuery(string sqlQuery)
        {
            var result = new Result(false, "");
            try
            {
                if (string.IsNullOrEmpty(sqlQuery))
                {
                    result.ErrMsg = "LugToLodasDbContext.ExecuteQuery() failed : die Abfrage-String ist leer";
                    LoggingService.Log(LogLevelEnum.Error, "LugToLodasDbContext.ExecuteQuery() failed : die Abfrage-String ist leer");
                    return result;
                }

                result = _db.ExecuteStmt(sqlQuery);
            }
            catch (Exception ex)
            {
                LoggingService.Log(LogLevelEnum.Error, "LugToLodasDbContext.ExecuteQuery() failed : " + ex.Message);
            }
            return result;
        }

        /// <summary>
        /// Any exception is logged and turned into a null return, so callers must test for null
        /// instead of catching.
        /// </summary>
        public DataTable GetDataTable(string sqlQuery)
        {
            try
            {
                return _db.GetDataTable(sqlQuery);
            }
            catch (Exception ex)
            {
                LoggingService.Log(LogLevelEnum.Error, "LugToLodasDbContext.ExecuteQuery() failed : " + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Returns null on failure, like GetDataTable.
        /// </summary>
        public string[] GetResultColumn(string sqlQuery)
        {
            try
            {
                return _db.GetResultColumn(sqlQuery);
            }
            catch (Exception ex)
            {
                LoggingService.Log(LogLevelEnum.Error, "LugToLodasDbContext.ExecuteQuery() failed : " + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Returns null on failure, like GetDataTable.
        /// </summary>
        public string[] GetResultRow(string sqlQuery)
        {
            try
            {
                return _db.GetResultRow(sqlQuery);
            }
            catch (Exception ex)
            {
                LoggingService.Log(LogLevelEnum.Error, "LugToLodasDbContext.ExecuteQuery() failed : " + ex.Message);
                return null;
            }
        }

        #endregion Functionen

        #region Funktionen

        /// <summary>
        /// Loads metadata for the columns of a source table named as a prefix, an underscore and an
        /// id. It builds an OR filter of the upper-cased column names, limits it to the id found
        /// after the underscore, and reads one LuGToLodasMappingField per matching row, ordered by
        /// ID and TblName. GetMappingDataLuGToLodas orders its columns by this list.
        /// </summary>
        private Result CreateMappingTablesInfos(DataTable sourceDataTable, out string tableName, out List<LuGToLodasMappingField> tableInfo, out bool bLKMonth)
        {
            var result = new Result(false, "");
            tableInfo = null;
            tableName = "";
            bLKMonth = false;
            string sqlQuery = "";
            // Example: columns Nr and temp_monat produce "OR FldNameFS = 'NR' OR FldNameFS =
            // 'TEMP_MONAT' " and set bLKMonth to true.
            for (int i = 0; i < sourceDataTable.Columns.Count; i++)
            {
                sqlQuery += string.Format("OR FldNameFS = '{0}' ", EscapeSqlString(sourceDataTable.Columns[i].ColumnName.ToUpper()));
                // The month test is case-sensitive and needs the exact lower-case name, while the
                // filter above matches upper-cased names.
                if (@"temp_monat" == sourceDataTable.Columns[i].ColumnName)
                {
                    bLKMonth = true;
                }
            }
            // Removing two characters drops the leading OR. A table with no columns leaves an
            // empty string, and Remove then throws outside the try, so the exception reaches the
            // caller's handler.
            sqlQuery = sqlQuery.Remove(0, 2);
            string[] sArray = Regex.Split(sourceDataTable.TableName, "_");
            // A name without exactly one underscore returns failure with tableInfo still null and
            // no message.
            if (2 != sArray.Length)
                return result;
            string meta = sArray[1];
            try
            {
                sqlQuery = string.Format("SELECT  ID, TblName, FldNameFS, FldKrzNameLS," +
                                            "FldLngNameLS, Feld_de_id, WB, Ums, Typ, Stellen, NKStellen, KonvertProblem " +
                                            "FROM  TORDEREL.LuG_tbl_Mapping " +
                                            "WHERE ((TabImportID = '{0}') AND ({1})) " +
                                            "ORDER BY ID, TblName", EscapeSqlString(meta), sqlQuery);
                // Fields are read by position below, so the SELECT list above must stay in the
                // same order as those indexes.
                SqlDataReader sqlReader = _db.GetDataReader(sqlQuery);
                tableInfo = new List<LuGToLodasMappingField>();
                tableName = "";
                // Each value is copied only when it is not DBNull, so a missing metadata value
                // leaves that property as the new object had it.
                while (sqlReader.Read())
                {
                    LuGToLodasMappingField iB = new LuGToLodasMappingField();
                    if (DBNull.Value != sqlReader[0])
                    {
                        iB.Id = Convert.ToInt32(sqlReader[0]);
                    }
                    if (DBNull.Value != sqlReader[1])
                    {
                        iB.TblName = sqlReader[1].ToString().Trim();
                    }
                    if (DBNull.Value != sqlReader[2])
                    {
                        iB.FieldNameFS = sqlReader[2].ToString().Trim();
                    }
                    if (DBNull.Value != sqlReader[3])
                    {
                        iB.FieldKrzNameLS = sqlReader[3].ToString();
                    }
                    if (DBNull.Value != sqlReader[4])
                    {
                        iB.FieldLngNameLS = sqlReader[4].ToString();
                    }
                    if (DBNull.Value != sqlReader[5])
                    {
                        iB.FieldDeId = Convert.ToInt32(sqlReader[5]);
                    }
                    if (DBNull.Value != sqlReader[6])
                    {
                        iB.WerteBereich = Convert.ToBoolean(sqlReader[6]);
                    }
                    if (DBNull.Value != sqlReader[7])
                    {
                        iB.UmsTyp = Convert.ToInt32(sqlReader[7]);
                    }
                    if (DBNull.Value != sqlReader[8])
                    {
                        iB.TypName = sqlReader[8].ToString();
                    }
                    if (DBNull.Value != sqlReader[9])
                    {
                        iB.Stellen = Convert.ToInt32(sqlReader[9]);
                    }
                    if (DBNull.Value != sqlReader[10])
                    {
                        iB.NKStellen = Convert.ToInt32(sqlReader[10]);
                    }
                    if (DBNull.Value != sqlReader[11])
                    {
                        iB.ConvertProblem = Convert.ToInt32(sqlReader[11]);
                    }
                    // The first row's TblName becomes the table name; GetMappingDataLuGToLodas
                    // names its result table with it.
                    if (tableName == "")
                    {
                        tableName = iB.TblName;
                    }
                    tableInfo.Add(iB);
                }
                if (!sqlReader.IsClosed)
                {
                    sqlReader.Close();
                    sqlReader.Dispose();
                }
                result.OpSucceeded = true;
            }
            catch (Exception ex)
            {
                result.ErrMsg = ex.Message;
                LoggingService.Log(LogLevelEnum.Error, "CreateMappingTablesInfos(...) failed : " + ex.Message);
            }
            return result;
        }

        /// <summary>
        /// Doubles single quotes so the value can sit inside a quoted SQL literal; for example,
        /// it's becomes it''s, and null becomes an empty string.
        /// </summary>
        private static string EscapeSqlString(string value)
        {
            return value == null ? "" : value.Replace("'", "''");
        }

        /// <summary>
        /// Adds one column named by the target short name, with its type chosen from UmsTyp; an
        /// unmatched UmsTyp keeps the string type set first. Two fields with the same short name
        /// make Add throw.
        /// </summary>
        private void CreateTableColumn(LuGToLodasMappingField luGToLodasMappingField, ref DataTable dataTable)
        {
            Type dataType = Type.GetType("System.String");
            switch (luGToLodasMappingField.UmsTyp)
            {
                case (int)LuGToLodasDataTypeEnum.Int32:
                    dataType = typeof(Int32);
                    break;
                case (int)LuGToLodasDataTypeEnum.Char:
                    dataType = Type.GetType("System.Char");
                    break;
                case (int)LuGToLodasDataTypeEnum.Byte:
                    dataType = Type.GetType("System.Byte");
                    break;
                case (int)LuGToLodasDataTypeEnum.String:
                    dataType = Type.GetType("System.String");
                    break;
                case (int)LuGToLodasDataTypeEnum.Decimal:
                    dataType = Type.GetType("System.Decimal");
                    break;
                case (int)LuGToLodasDataTypeEnum.DateTime:
                    dataType = Type.GetType("System.DateTime");
                    break;
            }
            dataTable.Columns.Add(luGToLodasMappingField.FieldKrzNameLS, dataType);
        }

        /// <summary>
        /// Looks up the target value for one source value of a field, keyed by the metadata row id,
        /// the field id and the source value as text. A missing mapping and a failed read both
        /// report failure, and the caller treats the two alike.
        /// </summary>
        private Result GetFieldMappingValue(LuGToLodasMappingField luGToLodasMappingField, object sourceObjectValue, out object mappingObjectValue)
        {
            var result = new Result();
            result.OpSucceeded = false;
            mappingObjectValue = null;
            // ToString would throw on null, but the caller only passes values that are neither
            // DBNull nor empty.
            string sqlQuery = string.Format("SELECT WertBerLS FROM TORDEREL.LuG_tbl_MappingWb WHERE tblMappingId = {0} AND feld_de_id = {1} AND WertBerFS='{2}'", luGToLodasMappingField.Id, luGToLodasMappingField.FieldDeId, sourceObjectValue.ToString().Replace("'", "''"));
            var sqlreader = ExecuteReaderObject(sqlQuery, out mappingObjectValue);
            if (sqlreader.OpSucceeded && (null != mappingObjectValue))
            {
                result.OpSucceeded = true;
                return result;
            }

            return result;
        }

        /// <summary>
        /// Reads every result row and keeps the first column of the last row that is not DBNull, so
        /// among several matching mappings the last one returned wins. GetDataReader is called
        /// before the try, so a failure to open the reader reaches the caller.
        /// </summary>
        private Result ExecuteReaderObject(string query, out object objectValue)
        {
            var result = new Result();
            result.OpSucceeded = false;
            objectValue = null;
            SqlDataReader sqlReader = _db.GetDataReader(query);
            try
            {
                while (sqlReader.Read())
                {
                    if (DBNull.Value != sqlReader[0])
                    {
                        objectValue = new Object();
                        objectValue = sqlReader[0];
                    }
                }
                result.OpSucceeded = true;
            }
            catch (Exception ex)
            {
                result.ErrMsg = ex.Message;
            }
            finally
            {
                // Once the reader is open, it is closed here on every path.
                if (!sqlReader.IsClosed) sqlReader.Close();
            }
            return result;
        }

        /// <summary>
        /// Replaces all of tableName's contents with the rows produced by insertQuery. If the
        /// truncate fails, the old rows remain and no insert is tried; if the insert fails, the
        /// table is left empty.
        /// </summary>
        private Result UpdateTable(string tableName, string insertTableColumns, string insertQuery)
        {
            var result = new Result();
            result.OpSucceeded = false;
            try
            {
                result = _db.TruncateTable(tableName);
                if (!result.OpSucceeded)
                {
                    return result;
                }
                else
                {
                    // Example: the LA table and its four columns give INSERT INTO the table
                    // (LuGBerater, LuGMandant, LuGLANummer, LuGLAName) followed by SELECT DISTINCT
                    // of the same four, so the select must return exactly these columns in this
                    // order.
                    string query = string.Format("INSERT INTO {0} ({1}) {2}", tableName, insertTableColumns, insertQuery);
                    result = _db.ExecuteStmt(query);
                    if (!result.OpSucceeded)
                        return result;
                }
                result.OpSucceeded = true;
            }
            catch (Exception ex)
            {
                result.ErrMsg = ex.Message;
                LoggingService.Log(LogLevelEnum.Error, "UpdateTable(...) failed : " + ex.Message);
            }
            return result;
        }

        #endregion Funktionen

        #region MappingTables
        /// <summary>
        /// These names contain LuG_map_, so TruncateTempTables and DeleteTempTables also clear
        /// these tables.
        /// </summary>
        private const string KKMapTable = @"TORDEREL.LuG_map_KK";
        private const string LAMapTable = @"TORDEREL.LuG_map_LA";
        private const string NBAMapTable = @"TORDEREL.LuG_map_NBA";
        private const string BAVMapTable = @"TORDEREL.LuG_map_BAV";
        private const string LASonstigeMapTable = @"TORDEREL.LuG_map_LAsonstige";

        /// <summary>
        /// Column lists serve as the INSERT targets in UpdateTable. For LA and NBA they are also
        /// the SELECT list, so each name must exist in both the source view and the map table.
        /// </summary>
        private const string KKTableColumns = @"LuGBerater, LuGMandant, KK_Betriebsnummer, KK_Gesch_stellen_Nr, KK_Art, KK_Name, KK_GS_Name, KK_GF, KK_Beitragskontonummer, Zahlungsart, KK_Konto, KK_BLZ, KK_Bankname, KK_IBAN, KK_BIC, KK_IBANkorrekt, UmlageArt, VW, VB ";

        private const string LATableColumns = @"LuGBerater, LuGMandant, LuGLANummer, LuGLAName";
        private const string NBATableColumns = @"LuGBerater, LuGMandant, LuGNBANummer, LuGNBAName";
        private const string BAVTableColumns = @"LuGBerater, LuGMandant, BAVName, Vertragsart ";
        #endregion

        #region Attributen
        /// <summary>
        /// The helper through which all statements run; GetDB can replace it.
        /// </summary>
        private DBFunctions _db;
        /// <summary>
        /// Captured once in the constructor; the commands and adapters that GetLuGMappingTables
        /// creates are bound to it.
        /// </summary>
        private readonly SqlConnection _sqlConnection;
        #endregion Attributen
    }
}
