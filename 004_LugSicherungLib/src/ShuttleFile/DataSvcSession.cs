/*
 * Imports a shuttle file's tables into SQL Server as a DBMpro data-service session. AnalyzeAsync
 * reports whether a transmission carries the expected topic and step. ConfirmAsync reads the table
 * of contents, then copies every data stream of the first productivity content into its table. The
 * other members return empty Results. The connection is only borrowed: Dispose does nothing, and
 * the caller keeps ownership.
 */
using De.Torderel.CPWS.Framework.Utils.Logging;
using Torderel.DBMpro.Interface;
using Torderel.DBMpro.Interface.MultiStreams;
using Torderel.DBMpro.DataService.Interface;
using LugSicherungLib.Helper;
using System;
using System.Data.SqlClient;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading;
using System.Threading.Tasks;

namespace LugSicherungLib.ShuttleFile
{
    internal class DataSvcSession : IDataServiceSession2
    {
        public SqlConnection DbConnection { get; set; }

        public string DatabaseName { get; set; }

        public DataSvcSession(SqlConnection dbConnection, string databaseName)
        {
            DbConnection = dbConnection;
            DatabaseName = databaseName;
        }

        private void TransferProductivityContent(IReadableSubStream readable, ProductivityContent productivityContent)
        {
            // Walks the nested multistreams from the topic node to the sub-stream at
            // productivityContent.StreamIndex, then to that one's sub-stream 0. Each data stream's
            // StreamIndex then selects a table's stream there. For example, index 2 with a
            // data-stream index 5 follows the path 2, 0, 5.
            var multiStream = readable.OpenContentAsMultiStream().OpenSubStream(productivityContent.StreamIndex).OpenContentAsMultiStream().OpenSubStream(0).OpenContentAsMultiStream();

            foreach (DataStreamContent dsc in productivityContent.DataStreamContents)
            {
                IReadableSubStream stream = multiStream.OpenSubStream(dsc.StreamIndex);

                TransferDataStreamContent(DbConnection, DatabaseName, stream, dsc);
            }
        }

        private void TransferDataStreamContent(
            SqlConnection connection,
            string databaseName,
            IReadableSubStream stream,
            DataStreamContent dataStreamContent)
        {
            // Skips the stream without touching the database in three cases. These are: no
            // entities; no entity whose EntityType equals "Productive" under ordinal,
            // case-sensitive comparison; or fewer than one exported row.
            if (dataStreamContent.Package.PackageDescription.Entities == null) return;
            var databaseEntityDescription = dataStreamContent.Package.PackageDescription.Entities.FirstOrDefault(p => string.CompareOrdinal(p.EntityType, "Productive") == 0);
            if (databaseEntityDescription == null || dataStreamContent.Package.ExportedRows < 1) return;

            if (connection != null)
            {
                // Empties the target table first, quoting schema and table with QuoteIdentifier.
                // ExecuteNonQuery needs an open connection, and an error here is not caught, so it
                // faults the ConfirmAsync task.
                using (var command = connection.CreateCommand())
                {
                    var commandBuilder = new SqlCommandBuilder();
                    var truncateCommand =
                        $"TRUNCATE TABLE {commandBuilder.QuoteIdentifier(databaseEntityDescription.Schema)}.{commandBuilder.QuoteIdentifier(databaseEntityDescription.TableName)}";
                    command.CommandText = truncateCommand;
                    command.ExecuteNonQuery();
                }
            }
            // An error while reading or copying is only logged, as an error and a warning, and the
            // method returns normally. The remaining streams are still imported, even though this
            // table has already been emptied.
            try
            {
                using (var dr = new DataReader2StreamBase())
                {
                    using (var readStream = stream.OpenContentAsStream())
                    {
                        using (var reader =
                            dr.ReadCsv(
                                readStream,
                                connection,
                                null,
                                databaseName,
                                databaseEntityDescription.Schema,
                                databaseEntityDescription.TableName))
                        {
                            // TableLock takes a bulk update lock for the copy, and the timeout is
                            // 3600 seconds. EnableStreaming lets the copy stream data from the
                            // IDataReader.
                            using (var bulkCpy = new SqlBulkCopy(connection, SqlBulkCopyOptions.TableLock, null))
                            {
                                bulkCpy.BulkCopyTimeout = 3600;
                                bulkCpy.EnableStreaming = true;
                                bulkCpy.DestinationTableName =
                                    databaseEntityDescription.Schema + "." + databaseEntityDescription.TableName;
                                bulkCpy.WriteToServer(reader);
                            }
                        }
                    }
                }
            }
            catch
            {
                De.Torderel.CPWS.Framework.Utils.Logging.LoggingService.Log(LogLevelEnum.Error,
                    "ERROR writing to Table '" +
                    databaseEntityDescription.TableName + "'");
                De.Torderel.CPWS.Framework.Utils.Logging.LoggingService.Log(LogLevelEnum.Warn,
                    "Vermutlich paßt die Sich nich zur Sach. Ich mach trotzdem weiter.");
            }
        }

        /// <summary>
        /// The table of contents is always the topic node's last sub-stream.
        /// </summary>
        private TableOfContent DeserializeTableOfContent(IReadableSubStream readableStreamNode)
        {
            var ms = readableStreamNode.OpenContentAsMultiStream();
            var index = ms.NoOfSubStreams - 1;

            using (var s = ms.OpenSubStream(index).OpenContentAsStream())
            {
                return new DataContractSerializer(typeof(TableOfContent)).ReadObject(s) as TableOfContent;
            }
        }

        public void Dispose()
        {
        }

        public Task<Results> AnalyzeAsync(TransmissionDescription td, IProgressEventHandler progress, IProgress<EstimationWithDiskSpace> estimationProgress, CancellationToken cancel)
        {
            // Match is true only when both fields equal these exact strings, which
            // ShuttleFileDbWriter.Write fills from topic and stepName. The token only stops the
            // task from starting.
            var match = td.CreatorAppTopic == "Torderel.Pws.LugW32.Dbm" && td.ScenarioStep == "Torderel.Pws.LugW32.Dbm.Import.Shuttle";
            return Task.Run(() =>
            {
                var result = new Result("Torderel.Pws.LugW32.Dbm", match, false, new ArbitraryData());
                return new Results(result);
            }, cancel);
        }

        public void Test()
        {

        }

        public Results Cancel()
        {
            return new Results();
        }

        public Results Close()
        {
            return new Results();
        }

        public Task<Results> CompensateAsync(IProgressEventHandler progress, IProgress<Estimation> estimationProgress)
        {
            return Task.Run(() => new Results());
        }

        public Task<Tuple<Results, System.Collections.Generic.IEnumerable<PersistentDataSvcData>>> ConfirmAsync(ITopicsAndStreams2 bridgeToShuttleFile, IProgressEventHandler progress, IProgress<EstimationWithDiskSpace> estimationProgress, CancellationToken cancel)
        {
            // Imports only the first ProductivityContent. The Results are always empty, so
            // per-table errors that were logged do not show up in them.
            return Task.Run(() =>
            {
                var readableStreamNode = bridgeToShuttleFile.GetReadableSubStream("Torderel.Pws.LugW32.Dbm");
                var tableOfContent = DeserializeTableOfContent(readableStreamNode);

                var productivityContent = tableOfContent.ProductivityContents.FirstOrDefault();

                TransferProductivityContent(readableStreamNode, productivityContent);

                return new Tuple<Results, System.Collections.Generic.IEnumerable<PersistentDataSvcData>>(new Results(), null);
            }, cancel);
        }

        public Task<Results> QueryChoicesAsync(TransmissionDescription td, IProgressEventHandler progress, IProgress<Estimation> estimationProgress)
        {
            return Task.Run(() => new Results());
        }

        public Results Reserve(System.Collections.Generic.IEnumerable<string> topics)
        {
            return new Results();
        }
    }
}
