/*
 * Opens LODASDB.MDF in the configured data directory. It runs the select_consult_client query to
 * check whether a matching record exists and whether that record's ab#hist date lies on or before
 * MetaData.DateFrom.
 */
using System;
using System.Data.SqlClient;
using System.IO;
using De.Torderel.CPWS.Framework.Utils.DB;
using De.Torderel.CPWS.Framework.Utils.Helpers;
using De.Torderel.CPWS.Framework.Utils.Logging;
using Torderel.Custom.Pws.LuG2LODAS.Business;
using Torderel.Custom.Pws.LuG2LODAS.Business.Enums;
using Torderel.Custom.Pws.LuG2LODAS.Business.Xml;
using static Torderel.Custom.Pws.LuG2LODAS.Common;

namespace Torderel.Custom.Pws.LuG2LODAS.Data.Lodas
{
    public class LodasDataContext
    {
        private readonly XmlDataContext _xmlDataContext;
        private readonly DBFunctions _dbFunctions;

        private const string LodasDb = "LODASDB.MDF";

        public LodasDataContext()
        {
            var dbConnection = "";
            _dbFunctions = new DBFunctions(Path.Combine(LODASConfig.CurrentActiveDataDir, LodasDb), out dbConnection);
            _xmlDataContext = new XmlDataContext();
        }

        /// <summary>
        /// Uses the first row whose first three columns are all non-null. exist becomes true and
        /// anlageDateTime takes the ab#hist column. anlageOK is true only when that date is not
        /// after DateFrom: equal to DateFrom gives true, one day later gives false. With no such
        /// row, exist stays false and the result reports failure with an empty message.
        /// </summary>
        public Result CheckIfConsultClientExistInLodas(MetaData metaData, out bool exist, out bool anlageOK, out DateTime anlageDateTime)
        {
            var result = new Result(false, "");
            exist = false;
            anlageOK = false;
            anlageDateTime = new DateTime();

            try
            {
                result = _xmlDataContext.GetSqlQueryFromXmlDoc(
                    XmlMode.LODAS,
                    "select_consult_client",
                    metaData,
                    null,
                    out System.Text.StringBuilder sqlQuery);
                if (!result.OpSucceeded)
                {
                    return result;
                }
                result = new Result(false, "");

                if (sqlQuery == null)
                {
                    // A missing query fails with its own message, whereas a failed lookup passes
                    // on the lookup's message.
                    result.ErrMsg = "CheckIfConsultClientExistInLodas(...): Datenbank-Abfrage ist ungültig!";
                    return result;
                }

                using (var dr = _dbFunctions.GetDataReader(sqlQuery.ToString()))
                {
                    while (dr.Read())
                    {
                        if (DBNull.Value != dr[0] && DBNull.Value != dr[1] && DBNull.Value != dr[2])
                        {
                            anlageDateTime = dr.GetDateTime(dr.GetOrdinal("ab#hist"));
                            result.OpSucceeded = true;
                            if (anlageDateTime > metaData.DateFrom)
                            {
                                exist = true;
                                return result;
                            }
                            else
                            {
                                exist = true;
                                anlageOK = true;
                                return result;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception sets the message but leaves OpSucceeded false and the outputs at
                // their defaults.
                result.ErrMsg = ex.Message;
                LoggingService.Log(De.Torderel.CPWS.Framework.Utils.Logging.LogLevelEnum.Error, "LodasDataContext.Close() failed : " + ex.Message);
            }
            return result;
        }
    }
}
