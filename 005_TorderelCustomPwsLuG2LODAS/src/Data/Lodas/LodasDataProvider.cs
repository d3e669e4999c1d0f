/*
 * Reads a client's record from the target payroll database to check that the client exists and
 * that its first accounting date fits the transfer period. Both checks go through
 * GetOBDataFromLodas, which runs a parameterised query on the connection opened in the
 * constructor. Each check therefore runs its own query, and both must be called before Dispose.
 */
namespace Torderel.Custom.Pws.LuG2LODAS.Data.Lodas
{
    using System;
    using System.Data;
    using System.Data.SqlClient;
    using System.IO;
    using De.Torderel.CPWS.Framework.Utils.DB;
    using De.Torderel.CPWS.Framework.Utils.Logging;
    using Business;

    public class LodasDataProvider : IDisposable
    {
        private readonly DBFunctions _dbFunctions;

        /// <summary>
        /// Initializes a new instance of the <see cref="LodasDataProvider"/> class.
        /// </summary>
        public LodasDataProvider()
        {
            var st = string.Empty;
            // The out value from DBFunctions is not used. The connection stays open until Dispose.
            _dbFunctions = new DBFunctions(Path.Combine(Common.LODASConfig.CurrentActiveDataDir, Constants.DBPath.LODAS), out st);
        }

        /// <summary>
        /// Check if the OB in LODAS exists  whether exist or not 
        /// </summary>
        /// <param name="metaData">The metadata.</param>
        /// <returns>bool - true/false</returns>
        public bool CheckIfOBExistsInLodas(MetaData metaData)
        {
            // A query exception is not caught here and reaches the caller.
            var resultTable = GetOBDataFromLodas(metaData);

            if (resultTable == null || resultTable.Rows.Count == 0)//OB doesn't exist
                return false;
            return true;
        }

        /// <summary>
        /// Check if the AnlageDatum is valid 
        /// </summary>
        /// <param name="metaData">The metadata.</param>
        public bool CheckIfAnlageDatumIsValid(MetaData metaData, out DateTime anlageDatum)
        {
            anlageDatum = new DateTime();
            var resultTable = GetOBDataFromLodas(metaData);

            var dateValue= string.Empty;
            var returnVal = false;

            var msg = $"Anlagedatum von dem Mandanten {metaData.MandantLODAS} konnte nicht ermittelt werden.";

            try
            {  
                    // With no matching row, Rows[0] throws. The method then logs and returns
                    // false, with anlageDatum left at DateTime's default.
                    dateValue = resultTable.Rows[0]["AnlageDatum"].ToString();
            }
            catch (Exception ex)
            {
                LoggingService.Log(LogLevelEnum.Error,msg+ex.Message);
                return returnVal;
            }
               
            // Parsed with the current culture. Text that cannot be parsed also yields false.
            if (!DateTime.TryParse(dateValue, out anlageDatum))
            {
                LoggingService.Log(LogLevelEnum.Error,msg);
                return returnVal;
            }

            // Valid when the client starts no later than one day after DateTo. An AnlageDatum one
            // day after DateTo passes; two days after fails.
            if (anlageDatum.AddDays(-1) <= metaData.DateTo)
            { 
                returnVal=true; 
            }
            
            return returnVal;
        }

        /// <summary>
        /// Gets the data OB from lodas.
        /// </summary>
        /// <param name="metaData">The meta data.</param>
        /// <returns>DataTable</returns>
        private DataTable GetOBDataFromLodas(MetaData metaData)
        {
            // A positive MandantLODASSpec overrides MandantLODAS; zero or a negative value falls
            // back to MandantLODAS.
            var mandantLodas = metaData.MandantLODASSpec > 0 ? metaData.MandantLODASSpec : metaData.MandantLODAS;
            var beraterLodas = metaData.BeraterLODAS;

            var strSql =
                @"SELECT bnr as Berater , mnr as Mandant , datum_erste_abr#mpd as AnlageDatum
                                FROM [TORDEREL].[u_lod_mv_mandant_verwaltung] where bnr = @Berater and mnr = @Mandant";

            var dt = new DataTable();
            using (var command = new SqlCommand(strSql, _dbFunctions.Connection.Connection))
            {
                command.Parameters.AddWithValue("@Berater", beraterLodas);
                command.Parameters.AddWithValue("@Mandant", mandantLodas);
                using (var adapter = new SqlDataAdapter(command))
                {
                    adapter.Fill(dt);
                }
            }

            return dt;
        }



        /// <summary>
        /// Dispose
        /// </summary>
        public void Dispose()
        {
            _dbFunctions?.Dispose();
        }
    }
}
