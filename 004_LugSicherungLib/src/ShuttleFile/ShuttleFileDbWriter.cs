/*
 * Loads a shuttle file into the SQL Server database behind the given connection by handing it to
 * the DBMpro service. The path-based Write first takes the password out of the file's fixed-size
 * header, which also rewrites the file without that header. It then builds the transmission
 * description itself. The other Write takes both ready-made. In both cases DataServiceFactory
 * supplies the session that copies the tables.
 */
using Torderel.DBMpro.Interface;
using Torderel.DBMpro.Interface.Custom;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.Security;
using System.Text;
using De.Torderel.CPWS.Framework.Utils.Logging;

namespace LugSicherungLib.ShuttleFile
{
    public class ShuttleFileDbWriter
    {
        private readonly IDBMService _dbmService;
        private readonly SqlConnection _sqlConnection;
        private const int PasswordLength = 32;
        private const int LuGHeaderLength = 643;

        public ShuttleFileDbWriter(IDBMService dbmService, SqlConnection sqlConnection)
        {
            _dbmService = dbmService;
            _sqlConnection = sqlConnection;
        }

        /// <summary>
        /// topic and stepName become CreatorAppTopic and ScenarioStep. DataSvcSession.AnalyzeAsync
        /// compares these with its own fixed strings to decide whether the transmission matches.
        /// </summary>
        public IEnumerable<Result> Write(string shuttleFilepath, string topic, string stepName)
        {
            var sc = ProvideShuttleFilePassword(shuttleFilepath);

            TransmissionDescription td = new TransmissionDescription()
            {
                Source = new DatenBestandOrFileName(true, shuttleFilepath),
                CreatorComputerName = System.Environment.MachineName,
                CreatorUserId = System.Environment.UserName,
                CreatorAppTopic = topic,
                ScenarioStep = stepName
            };
            De.Torderel.CPWS.Framework.Utils.Logging.LoggingService.Log(LogLevelEnum.Error, "Save Shuttle File ");

            return WriteShuttleFileIntoDb(td, sc);
        }

        public IEnumerable<Result> Write(TransmissionDescription transmissionDescription, SecureString password)
        {
            return WriteShuttleFileIntoDb(transmissionDescription, password);
        }

        private IEnumerable<Result> WriteShuttleFileIntoDb(TransmissionDescription transmissionDescription, SecureString password)
        {
            // The target database is the connection string's Initial Catalog; it is passed to the
            // factory together with the connection itself.
            var sqlConnStrBuilder = new SqlConnectionStringBuilder(_sqlConnection.ConnectionString);
            var customDataSvcFactory = new DataServiceFactory(_sqlConnection, sqlConnStrBuilder.InitialCatalog);
            var execParams = new ExecutionParams();
            var results = _dbmService.OpenExecuteCloseReadingTransmission(
                transmissionDescription,
                password,
                null,
                customDataSvcFactory,
                false,
                execParams,
                null,
                null);
            return results;
        }

        /// <summary>
        /// Reads the first LuGHeaderLength bytes and takes the password from their tail. It then
        /// copies everything after the header into a temporary file in the same directory, which
        /// FileMode.Create overwrites if it already exists.
        /// </summary>
        private SecureString ProvideShuttleFilePassword(string shuttleFilePath)
        {
            var filePath = Path.Combine(Path.GetDirectoryName(shuttleFilePath), "SIHOencrypted.dvsdpws");
            var secureString = new SecureString();
            using (var wfs = new FileStream(filePath, FileMode.Create))
            using (var rfs = new FileStream(shuttleFilePath, FileMode.Open))
            using (var br = new BinaryReader(rfs))
            {
                byte[] all = br.ReadBytes(LuGHeaderLength);
                var bytes = new byte[PasswordLength];
                var j = 0;
                // With a full header, the loop copies bytes 611 to 642, which is exactly
                // PasswordLength bytes. A file shorter than the header yields fewer copied bytes
                // or none.
                for (int i = 611; i < all.Length; i++)
                {
                    bytes[j++] = all[i];
                }

                // Code page 1252 maps each byte to one character, so the SecureString gets one
                // character per password byte.
                var password = Encoding.GetEncoding(1252).GetString(bytes);
                foreach (var t in password)
                {
                    secureString.AppendChar(t);
                }

                using (var bw = new BinaryWriter(wfs))
                {
                    var buffer = new byte[8192];
                    int count;
                    // The reader is already past the header, so this loop copies only the payload,
                    // 8192 bytes at a time.
                    while ((count = br.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        bw.Write(buffer, 0, count);
                    }
                }
            }

            // All streams are closed before the original is deleted and replaced by the copy
            // without a header. Run this only once per file, because a second call would cut
            // another header's length off the payload.
            File.Delete(shuttleFilePath);
            File.Move(filePath, shuttleFilePath);
            return secureString;
        }
    }
}
