/*
 * Reads mapping data from the iv.mdf database in the active data directory and copies it into a
 * local database. The constructor opens iv.mdf, and GetDB rebuilds the database object on demand.
 * CopyKRGTablesToLocalDB first empties the local LuG_tbl_Mapping_KRB table. It then takes a select
 * and an insert template from the XML query store and lets DbHelper turn the rows read from iv.mdf
 * into insert statements. Those statements run against the caller's local database. Close shuts
 * the connection, and the two query helpers return null instead of throwing.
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

using Torderel.Custom.Pws.LuG2LODAS.Business.Enums;
using Torderel.Custom.Pws.LuG2LODAS.Business.Xml;
using Torderel.Custom.Pws.LuG2LODAS.Business;

namespace Torderel.Custom.Pws.LuG2LODAS.Data.IV
{
    class DbInstitution
    {
        private DBFunctions _db;
        private SqlConnection _sqlConnection;

        /// <summary>
        /// Holds the full path of iv.mdf, which GetDB uses to rebuild the database object.
        /// </summary>
        readonly string _dbFolder;

        public DbInstitution()
        {
            _dbFolder = Path.Combine(Common.AppIVConfig.CurrentActiveDataDir, "iv.mdf");
            _sqlConnection = GetConnection(_dbFolder);
        }

        public DBFunctions GetDB
        {
            get
            {
                // GetConnection stores the new object through the GetDB setter, so _db is filled
                // after this call unless opening iv.mdf failed.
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
        /// Closes only a connection that is not already closed. _db is kept, so later GetDB calls
        /// return the same object instead of building a new one.
        /// </summary>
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
                LoggingService.Log(LogLevelEnum.debug, "DBSQL_Institutionsverwaltung.Close() failed : " + Ex.Message);
            }

            return result;
        }

        public SqlConnection GetConnection(string dbFolder)
        {
            string err;
            GetDB = new DBFunctions(dbFolder, out err);
            if (!string.IsNullOrEmpty(err))
            {
                LoggingService.Log(LogLevelEnum.debug, "DbInstitution.GetConnection() failed : " + err);
                GetDB = null;
                return null;
            }
            return GetDB.Connection.Connection;
        }

        /// <summary>
        /// Uses _db directly and never rebuilds it. Any exception, including a missing _db, is
        /// logged and turned into null, so callers must check for null.
        /// </summary>
        public DataTable GetDataTable(string stmt)
        {
            try
            {
                return _db.GetDataTable(stmt);
            }
            catch (Exception ex)
            {
                LoggingService.Log(LogLevelEnum.debug, "IVDatabase.ExecuteQuery() failed : " + ex.Message);
                return null;
            }
        }

        public string[] GetResultRow(string stmt)
        {
            try
            {
                return _db.GetResultRow(stmt);
            }
            catch (Exception ex)
            {
                LoggingService.Log(LogLevelEnum.debug, "IVDatabase.ExecuteQuery() failed : " + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// The source rows are read through GetDB from iv.mdf, and the inserts run on localDb. Each
        /// step stops at the first failed Result and returns it.
        /// </summary>
        public Result CopyKRGTablesToLocalDB(DBFunctions localDb, MetaData metaData)
        {
            Result result = new Result(false, "");

            try
            {
                XmlData xmlData = new XmlData();

                // Emptying the table first keeps a rerun from adding the same rows twice. Because
                // this happens before any query is looked up, a later early return leaves the
                // table empty.
                result = localDb.TruncateTable("LuG_tbl_Mapping_KRB", "TORDEREL");
                if (!result.OpSucceeded)
                    return result;

                StringBuilder stmtBuilder = new StringBuilder();
                result = xmlData.GetSqlQuery(XmlMode.XML_INSTITUTION, "select_KRB", metaData, null, out stmtBuilder);
                if (!result.OpSucceeded)
                    return result;

                // When no select statement is configured, the method returns the lookup's Result
                // with the table already truncated and nothing copied.
                if (stmtBuilder == null)
                    return result;

                if (stmtBuilder != null)
                {
                    StringBuilder insert = new StringBuilder();

                    result = xmlData.GetSqlQuery(XmlMode.XML_INSTITUTION, "insert_KRB", metaData, null, out insert);
                    if (!result.OpSucceeded)
                        return result;

                    if (insert == null)
                        return result;

                    List<StringBuilder> list = new List<StringBuilder>();

                    // Runs the select against the source database and builds insert statements for
                    // TORDEREL.LuG_tbl_Mapping_KRB from the insert template.
                    list = DbHelper.CreateInsertString(stmtBuilder, insert, "TORDEREL.LuG_tbl_Mapping_KRB", GetDB);

                    if (list != null)
                    {
                        for (int i = 0; i < list.Count; i++)
                        {
                            // Empty builders are skipped. Any statement that fails stops the copy,
                            // and the rows already inserted stay in place.
                            if (!string.IsNullOrEmpty(list[i].ToString()))
                            {
                                result = localDb.ExecuteStmt(list[i].ToString());
                                if (!result.OpSucceeded)
                                    return result;
                            }
                        }
                    }
                }
            }
            catch (Exception Ex)
            {
                result.OpSucceeded = false;
                result.ErrMsg = Ex.Message;
                LoggingService.Log(LogLevelEnum.debug, "CopyKRGTablesToLocalDB(...) failed : " + Ex);
            }
            return result;
        }
    }
}
