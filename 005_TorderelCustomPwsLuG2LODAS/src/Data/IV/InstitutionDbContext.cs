/*
 * Wraps a connection to iv.mdf in the institution data directory and copies the select_KRB result
 * into the local LuG_tbl_Mapping_KRB table. The constructor connects at once, and GetDB connects
 * again whenever _db is null. CopyKRGTablesToLocalDB empties the target table first. It then
 * builds insert batches from the institution rows with DbHelper.CreateInsertString and runs them
 * on the local database.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using De.Torderel.CPWS.Framework.Utils.DB;
using De.Torderel.CPWS.Framework.Utils.Helpers;
using De.Torderel.CPWS.Framework.Utils.Logging;
using Torderel.Custom.Pws.LuG2LODAS.Business;
using Torderel.Custom.Pws.LuG2LODAS.Business.Enums;
using Torderel.Custom.Pws.LuG2LODAS.Business.Xml;
using System.IO;

namespace Torderel.Custom.Pws.LuG2LODAS.Data.IV
{
    public class InstitutionDbContext
    {
        private DBFunctions _db;
        private SqlConnection _sqlConnection;

        /// <summary>
        /// Holds the full path of the iv.mdf file rather than a folder. GetConnection passes it
        /// straight to DBFunctions.
        /// </summary>
        private readonly string _dbFolder;

        public InstitutionDbContext()
        {
            _dbFolder = Path.Combine(Common.AppIVConfig.CurrentActiveDataDir, "iv.mdf");
            _sqlConnection = GetConnection(_dbFolder);
        }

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

        /// <summary>
        /// Succeeds even when there is no connection. Only an exception while closing gives
        /// OpSucceeded false.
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
                LoggingService.Log(De.Torderel.CPWS.Framework.Utils.Logging.LogLevelEnum.Error, "DBSQL_Institutionsverwaltung.Close() failed : " + ex.Message);
            }
            return result;
        }

        /// <summary>
        /// Uses _db directly instead of going through GetDB. Any exception is logged and turned
        /// into a null return.
        /// </summary>
        public DataTable GetInstitutionDataTable(string sqlStatement)
        {
            try
            {
                return _db.GetDataTable(sqlStatement);

            }
            catch (Exception ex)
            {
                LoggingService.Log(De.Torderel.CPWS.Framework.Utils.Logging.LogLevelEnum.Error, "InstitutionDbContext.ExecuteQuery() failed : " + ex.Message);
                return null;
            }
        }

        public Result CopyKRGTablesToLocalDB(DBFunctions localDb, MetaData metaData)
        {
            var result = new Result(false, "");
            try
            {
                var xmlDataContext = new XmlDataContext();
                // Truncating first makes each call replace the table's content instead of adding
                // to it. If a later step fails, the table is left empty or only partly filled.
                result = localDb.TruncateTable("LuG_tbl_Mapping_KRB", "TORDEREL");
                if (!result.OpSucceeded)
                {
                    return result;
                }

                result = xmlDataContext.GetSqlQueryFromXmlDoc(XmlMode.Institution, "select_KRB", metaData, null, out System.Text.StringBuilder sqlQueryToImport);
                if (!result.OpSucceeded)
                {
                    return result;
                }
                // A missing select or insert query ends the copy early. The result still reports
                // the successful query lookup, and the table stays empty.
                if (sqlQueryToImport == null)
                {
                    return result;
                }

                if (sqlQueryToImport != null)
                {
                    result = xmlDataContext.GetSqlQueryFromXmlDoc(XmlMode.Institution, "insert_KRB", metaData, null, out System.Text.StringBuilder sqlQueryInsertString);
                    if (!result.OpSucceeded)
                    {
                        return result;
                    }
                    if (sqlQueryInsertString == null)
                    {
                        return result;
                    }

                    // Rows are read from the institution database through GetDB and written to
                    // localDb in batches of up to 2000 statements. Empty batches are skipped, and
                    // the first failing batch stops the copy.
                    var insertQueries = DbHelper.CreateInsertString(sqlQueryToImport, sqlQueryInsertString, "TORDEREL.LuG_tbl_Mapping_KRB", GetDB);
                    if (insertQueries is not null)
                    {
                        for (int i = 0; i < insertQueries.Count; i++)
                        {
                            if (!string.IsNullOrEmpty(insertQueries[i].ToString()))
                            {
                                result = localDb.ExecuteStmt(insertQueries[i].ToString());
                                if (!result.OpSucceeded)
                                {
                                    return result;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                result.OpSucceeded = false;
                result.ErrMsg = ex.Message;
                LoggingService.Log(De.Torderel.CPWS.Framework.Utils.Logging.LogLevelEnum.Error, $"CopyKRGTablesToLocalDB(...) failed : {ex}");
            }
            return result;
        }

        private SqlConnection GetConnection(string dbFolder)
        {
            SqlConnection sqlConnection = null;
            var dbConnection = "";
            _db = new DBFunctions(dbFolder, out dbConnection);
            sqlConnection = _db.Connection.Connection;
            return sqlConnection;
        }
    }
}
