/*
 * Stand-in for the host's DBMpro data-service interfaces (Torderel.DBMpro.Interface.Custom,
 * Torderel.DBMpro.Interface.MultiStreams, Torderel.DBMpro.DataService.Interface), written for this
 * project. The signatures are those that 004's DataServiceFactory.cs and DataSvcSession.cs implement.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Torderel.DBMpro.DataService.Interface;
using Torderel.DBMpro.Interface;
using Torderel.DBMpro.Interface.MultiStreams;

namespace Torderel.DBMpro.Interface.Custom
{
    public interface ICustomDataSvcFactory
    {
        IEnumerable<CustomDataSvcSession> CreateDataSvcSessions(IEnumerable<string> domainKeys);

        IEnumerable<IDataSvcDescription> GetAllDataSvcDescriptions();
    }

    public class CustomDataSvcSession
    {
        public IDataServiceSession2 DataSvcSession2 { get; set; }

        public string DomainKey { get; set; }
    }

    public interface IDataSvcDescription
    {
        IEnumerable<string> AdditionalReadTopics { get; }

        string DomainKey { get; }

        IEnumerable<string> MainTopics { get; }

        IEnumerable<string> StepNames { get; }
    }
}

namespace Torderel.DBMpro.Interface.MultiStreams
{
    public interface ITopicsAndStreams2
    {
        IReadableSubStream GetReadableSubStream(string topic);
    }

    public interface IReadableSubStream
    {
        IReadableMultiStream OpenContentAsMultiStream();

        Stream OpenContentAsStream();
    }

    public interface IReadableMultiStream
    {
        int NoOfSubStreams { get; }

        IReadableSubStream OpenSubStream(int index);
    }
}

namespace Torderel.DBMpro.DataService.Interface
{
    public interface IDataServiceSession2 : IDisposable
    {
        Task<Results> AnalyzeAsync(TransmissionDescription td, IProgressEventHandler progress,
            IProgress<EstimationWithDiskSpace> estimationProgress, CancellationToken cancel);

        Results Cancel();

        Results Close();

        Task<Results> CompensateAsync(IProgressEventHandler progress, IProgress<Estimation> estimationProgress);

        Task<Tuple<Results, IEnumerable<PersistentDataSvcData>>> ConfirmAsync(ITopicsAndStreams2 bridgeToShuttleFile,
            IProgressEventHandler progress, IProgress<EstimationWithDiskSpace> estimationProgress, CancellationToken cancel);

        Task<Results> QueryChoicesAsync(TransmissionDescription td, IProgressEventHandler progress,
            IProgress<Estimation> estimationProgress);

        Results Reserve(IEnumerable<string> topics);
    }

    public class PersistentDataSvcData
    {
    }
}
