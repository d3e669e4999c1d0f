/*
 * Opens the local LODASDB.MDF work database in the active LODAS data directory and checks whether
 * the consultant's client is set up there in time for the requested period. The constructor opens
 * the database at once. CheckConsultClient builds its query from the XML query store using the
 * metadata, reads it through GetDB, and reports the result through three out values. When the
 * database object is missing, GetDB rebuilds it through GetConnection.
 */
using System;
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
using Torderel.Custom.Pws.LuG2LODAS.Data;
using Torderel.Custom.Pws.LuG2LODAS.Presentation;
namespace Torderel.Custom.Pws.LuG2LODAS.Data.Lodas
{
    public class DbLodas
    {
        /// <summary>
        /// Created on the first call to CheckConsultClient and reused by later calls on the same
        /// instance.
        /// </summary>
        private XmlData _xmlData;

        private DBFunctions _db;
        private SqlConnection _sqlConnection;

        public DbLodas()
        {
            _sqlConnection = GetConnection();
        }

        public DBFunctions GetDB
        {
            get
            {
                // GetConnection assigns _db through the setter, so its return value can be ignored
                // here and _db is filled by the time it is returned.
                if (_db == null)
                    GetConnection();
                return _db;
            }
            set
            {
                _db = value;
            }
        }

        /// <summary>
        /// Sets exist and anlageOK to false and anlageDateTime to the default DateTime first. A
        /// successful query lookup leaves result successful, so when no row qualifies the call
        /// still succeeds and reports that the client does not exist.
        /// </summary>
        public Result CheckConsultClient(MetaData metaData, out bool exist, out bool anlageOK, out DateTime anlageDateTime)
        {
            Result result = new Result(false, "");

            exist = false;
            anlageOK = false;
            anlageDateTime = new DateTime();

            try
            {
                if (_xmlData == null)
                    _xmlData = new XmlData();

                StringBuilder stmtBuilder;
                result = _xmlData.GetSqlQuery(XmlMode.XML_LODAS, "select_consult_client", metaData, null, out stmtBuilder);
                if (!result.OpSucceeded)
                    return result;

                if (stmtBuilder == null)
                {
                    result.ErrMsg = "CheckConsultClient(...): Datenbank-Abfrage ist ungültig!";
                    return result;
                }

                using (SqlDataReader reader = GetDB.GetDataReader(stmtBuilder.ToString()))

                while (reader.Read())
                {
                    // Only the first row whose first three columns are all non-null counts. Both
                    // branches break, so later rows are ignored.
                    if (DBNull.Value != reader[0] && DBNull.Value != reader[1] && DBNull.Value != reader[2])
                    {
                        anlageDateTime = reader.GetDateTime(reader.GetOrdinal("ab#hist"));

                        // Suppose ab#hist is one day after DateFrom: exist is true and anlageOK
                        // stays false, because the client was set up after the period starts. An
                        // equal or earlier date sets both to true.
                        if (anlageDateTime > metaData.DateFrom)
                        {
                            exist = true;
                            result.OpSucceeded = true;
                            break;
                        }
                        else
                        {
                            exist = true;
                            anlageOK = true;
                            result.OpSucceeded = true;
                            break;
                        }
                    }
                }
            }
            catch (Exception Ex)
            {
                result.OpSucceeded = false;
                result.ErrMsg = Ex.Message;
                LoggingService.Log(LogLevelEnum.debug, "DBSQL_Lodas.Close() failed : " + Ex.Message);
            }
            return result;
        }

        protected SqlConnection GetConnection()
        {
            string err;
            // Builds the file path from the current LODAS data directory and ignores the error
            // text returned in err.
            GetDB = new DBFunctions(Path.Combine(Common.LODASConfig.CurrentActiveDataDir, "LODASDB.MDF"), out err);
            return GetDB.Connection.Connection;
        }
    }
}
