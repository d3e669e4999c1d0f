/*
 * Gives DBMpro one data-service session that imports shuttle files into the given database, plus a
 * description of that session.
 */
using Torderel.DBMpro.Interface;
using Torderel.DBMpro.Interface.Custom;
using Torderel.DBMpro.DataService.Interface;
using System.Collections.Generic;
using System.Data.SqlClient;

namespace LugSicherungLib.ShuttleFile
{
    public class DataServiceFactory : ICustomDataSvcFactory
    {
        public SqlConnection DbConnection { get; set; }

        public string DatabaseName { get; set; }

        public DataServiceFactory(SqlConnection dbConnection, string databaseName)
        {
            DbConnection = dbConnection;
            DatabaseName = databaseName;
        }

        /// <summary>
        /// Ignores domainKeys and always returns one session bound to the stored connection and
        /// database name. Its DomainKey must stay equal to the one DataSvcDescription reports.
        /// </summary>
        public IEnumerable<CustomDataSvcSession> CreateDataSvcSessions(IEnumerable<string> domainKeys)
        {
            var customDataService = new CustomDataSvcSession
            {
                DataSvcSession2 =
                    new DataSvcSession(DbConnection, DatabaseName),
                DomainKey =
                    "Torderel.Pws.LugW32.Dbm.DataService.Import"
            };
            return new[] { customDataService };
        }

        public IEnumerable<IDataSvcDescription> GetAllDataSvcDescriptions()
        {
            return new[] { new DataSvcDescription() };
        }
    }


    /// <summary>
    /// Reports the domain key, main topic and step name that match the strings DataSvcSession
    /// checks and the sub-stream it opens. Each property builds a new array on every read.
    /// </summary>
    internal class DataSvcDescription : IDataSvcDescription
    {
        public IEnumerable<string> AdditionalReadTopics
        {
            get { return new string[0]; }
        }

        public string DomainKey
        {
            get { return "Torderel.Pws.LugW32.Dbm.DataService.Import"; }
        }

        public IEnumerable<string> MainTopics
        {
            get { return new[] { "Torderel.Pws.LugW32.Dbm" }; }
        }

        public IEnumerable<string> StepNames
        {
            get { return new[] { "Torderel.Pws.LugW32.Dbm.Import.Shuttle" }; }
        }
    }
}
