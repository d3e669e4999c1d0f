/*
 * Stand-in for the host's DBMpro service interface (Torderel.DBMpro.Interface), written for this
 * project. Declares only what 004's ShuttleFile code and 005 call. The result types live in
 * Torderel.DBMpro.Interface.Custom and Torderel.DBMpro.DataService.Interface (see DBMproResults.cs)
 * so that 005's FrmConsultClientSelect.cs, which imports this namespace together with 001's
 * Helpers, keeps an unambiguous Result. The service itself is in DBMService.cs.
 */
using System;
using System.Collections.Generic;
using System.Security;
using Torderel.DBMpro.Interface.Custom;

namespace Torderel.DBMpro.Interface
{
    public interface IDBMService
    {
        /// <summary>
        /// Opens the transmission, lets the factory's sessions read it and closes it again. The
        /// callers pass null for the third, seventh and eighth argument; their real types are not
        /// visible in the code.
        /// </summary>
        IEnumerable<Result> OpenExecuteCloseReadingTransmission(
            TransmissionDescription transmissionDescription,
            SecureString password,
            object target,
            ICustomDataSvcFactory customDataSvcFactory,
            bool flag,
            ExecutionParams executionParams,
            IProgressEventHandler progress,
            IProgress<EstimationWithDiskSpace> estimationProgress);
    }

    public class TransmissionDescription
    {
        public DatenBestandOrFileName Source { get; set; }

        public string CreatorComputerName { get; set; }

        public string CreatorUserId { get; set; }

        public string CreatorAppTopic { get; set; }

        public string ScenarioStep { get; set; }
    }

    /// <summary>Either a data stock or a file name; the code only uses (true, path).</summary>
    public class DatenBestandOrFileName
    {
        public DatenBestandOrFileName(bool isFileName, string value)
        {
            IsFileName = isFileName;
            Value = value;
        }

        public bool IsFileName { get; private set; }

        public string Value { get; private set; }
    }

    public class ExecutionParams
    {
    }

    public interface IProgressEventHandler
    {
    }

    public class Estimation
    {
    }

    public class EstimationWithDiskSpace
    {
    }
}
