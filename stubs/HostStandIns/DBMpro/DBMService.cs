/*
 * Stand-in for the host's DBMpro service (Torderel.DBMpro.Interface.DBMService), written for this
 * project from how 004's ShuttleFileDbWriter, DataServiceFactory and DataSvcSession call it.
 *
 * OpenExecuteCloseReadingTransmission reads the payload file named by td.Source (the shuttle file
 * after ShuttleFileDbWriter has cut off its 643-byte header), checks the password and drives the
 * factory eagerly, before it returns: GetAllDataSvcDescriptions -> CreateDataSvcSessions (their
 * domain keys) -> AnalyzeAsync on every session -> ConfirmAsync(streams of the payload) on each
 * session that answered a successful Result -> Close -> Dispose. Errors are thrown (with the
 * sessions cancelled), not returned, because 005 ignores the returned results. A wrong password,
 * an unreadable payload or no session accepting the topic/step throw as well.
 *
 * The payload format (a ZIP archive; see ShuttleFileBuilder.cs and stubs/RzStore/README.md):
 *   password.sha256                    lowercase hex SHA-256 of the password (ShuttleFileBuilder.PasswordHash)
 *   <topic>/<i>[_name]/<j>[_name]/...  one leaf stream of the topic's stream tree; every segment after
 *                                      the topic starts with the decimal sub-stream index, "_name" is
 *                                      only a readable label. A node with entries below it is a
 *                                      multi-stream of (highest index + 1) sub-streams.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security;
using System.Threading;
using System.Threading.Tasks;
using Torderel.DBMpro.Interface.Custom;
using Torderel.DBMpro.Interface.MultiStreams;
using Torderel.DBMpro.StandIn;

namespace Torderel.DBMpro.Interface
{
    /// <summary>The DBMpro service (stand-in): reads a payload file and lets the factory's sessions import it.</summary>
    public class DBMService : IDBMService
    {
        public IEnumerable<Result> OpenExecuteCloseReadingTransmission(
            TransmissionDescription transmissionDescription,
            SecureString password,
            object target,
            ICustomDataSvcFactory customDataSvcFactory,
            bool flag,
            ExecutionParams executionParams,
            IProgressEventHandler progress,
            IProgress<EstimationWithDiskSpace> estimationProgress)
        {
            var td = transmissionDescription ?? throw new ArgumentNullException(nameof(transmissionDescription));
            if (customDataSvcFactory == null) throw new ArgumentNullException(nameof(customDataSvcFactory));
            if (td.Source == null || !td.Source.IsFileName)
                throw new NotSupportedException("DBMpro stand-in: only a file can be the source of a transmission.");

            var results = new List<Result>();
            using (var payload = new PayloadStreams(td.Source.Value, ToPlainText(password)))
            {
                var descriptions = customDataSvcFactory.GetAllDataSvcDescriptions().ToList();
                var sessions = customDataSvcFactory.CreateDataSvcSessions(descriptions.Select(d => d.DomainKey).ToList()).ToList();
                try
                {
                    var accepted = new List<CustomDataSvcSession>();
                    foreach (var session in sessions)
                    {
                        var analysis = Wait(session.DataSvcSession2.AnalyzeAsync(td, progress, estimationProgress, CancellationToken.None)).ToList();
                        results.AddRange(analysis);
                        if (analysis.Any(r => r.Success && !r.IsError)) accepted.Add(session);
                    }
                    if (accepted.Count == 0)
                    {
                        throw new InvalidOperationException(string.Format(
                            "DBMpro stand-in: no data service accepts topic '{0}' with step '{1}' (domain keys: {2}).",
                            td.CreatorAppTopic, td.ScenarioStep, string.Join(", ", sessions.Select(s => s.DomainKey))));
                    }
                    foreach (var session in accepted)
                    {
                        var confirmed = Wait(session.DataSvcSession2.ConfirmAsync(payload, progress, estimationProgress, CancellationToken.None));
                        if (confirmed?.Item1 != null) results.AddRange(confirmed.Item1);
                    }
                    foreach (var session in sessions) results.AddRange(session.DataSvcSession2.Close());
                }
                catch
                {
                    foreach (var session in sessions)
                    {
                        try { session.DataSvcSession2.Cancel(); } catch { /* the first error is the one to report */ }
                    }
                    throw;
                }
                finally
                {
                    foreach (var session in sessions) session.DataSvcSession2.Dispose();
                }
            }
            return results;
        }

        /// <summary>Waits for the task; a fault is thrown as its own exception, not as AggregateException.</summary>
        private static T Wait<T>(Task<T> task)
        {
            return task.GetAwaiter().GetResult();
        }

        private static string ToPlainText(SecureString secure)
        {
            if (secure == null) return string.Empty;
            var ptr = Marshal.SecureStringToGlobalAllocUnicode(secure);
            try { return Marshal.PtrToStringUni(ptr, secure.Length); }
            finally { Marshal.ZeroFreeGlobalAllocUnicode(ptr); }
        }
    }
}

namespace Torderel.DBMpro.StandIn
{
    /// <summary>The topics of a payload file (ZIP), each a tree of sub-streams.</summary>
    internal sealed class PayloadStreams : ITopicsAndStreams2, IDisposable
    {
        private readonly ZipArchive _zip;
        private readonly Dictionary<string, StreamNode> _topics = new Dictionary<string, StreamNode>(StringComparer.Ordinal);

        public PayloadStreams(string path, string password)
        {
            try
            {
                _zip = new ZipArchive(File.OpenRead(path), ZipArchiveMode.Read);
            }
            catch (InvalidDataException ex)
            {
                throw new InvalidDataException("DBMpro stand-in: '" + path + "' is no shuttle payload (ZIP archive expected after the 643-byte header).", ex);
            }
            try
            {
                var check = _zip.GetEntry(ShuttleFileBuilder.PasswordEntry);
                if (check == null) throw new InvalidDataException("DBMpro stand-in: the payload has no " + ShuttleFileBuilder.PasswordEntry + " entry.");
                string expected;
                using (var reader = new StreamReader(check.Open())) expected = reader.ReadToEnd().Trim();
                if (!string.Equals(expected, ShuttleFileBuilder.PasswordHash(password), StringComparison.OrdinalIgnoreCase))
                    throw new UnauthorizedAccessException("DBMpro stand-in: wrong password for the shuttle file '" + path + "'.");

                foreach (var entry in _zip.Entries.Where(e => e.FullName != ShuttleFileBuilder.PasswordEntry && !e.FullName.EndsWith("/")))
                {
                    var segments = entry.FullName.Split('/');
                    StreamNode node;
                    if (!_topics.TryGetValue(segments[0], out node)) _topics.Add(segments[0], node = new StreamNode(segments[0]));
                    for (int i = 1; i < segments.Length; i++) node = node.Child(segments[i]);
                    node.Entry = entry;
                }
            }
            catch
            {
                _zip.Dispose();
                throw;
            }
        }

        public IReadableSubStream GetReadableSubStream(string topic)
        {
            StreamNode node;
            if (topic == null || !_topics.TryGetValue(topic, out node))
                throw new KeyNotFoundException("DBMpro stand-in: the payload has no topic '" + topic + "' (it has: " + string.Join(", ", _topics.Keys) + ").");
            return node;
        }

        public void Dispose()
        {
            _zip.Dispose();
        }

        /// <summary>A node of the tree: a leaf (one ZIP entry, read as a stream) or a multi-stream.</summary>
        private sealed class StreamNode : IReadableSubStream, IReadableMultiStream
        {
            private readonly string _name;
            private readonly SortedDictionary<int, StreamNode> _children = new SortedDictionary<int, StreamNode>();

            public StreamNode(string name)
            {
                _name = name;
            }

            public ZipArchiveEntry Entry { get; set; }

            public StreamNode Child(string segment)
            {
                int digits = 0;
                while (digits < segment.Length && char.IsDigit(segment[digits])) digits++;
                if (digits == 0 || (digits < segment.Length && segment[digits] != '_'))
                    throw new InvalidDataException("DBMpro stand-in: payload entry segment '" + segment + "' under '" + _name + "' does not start with <index> or <index>_<name>.");
                var index = int.Parse(segment.Substring(0, digits));
                StreamNode child;
                if (!_children.TryGetValue(index, out child)) _children.Add(index, child = new StreamNode(_name + "/" + segment));
                return child;
            }

            public int NoOfSubStreams
            {
                get { return _children.Count == 0 ? 0 : _children.Keys.Last() + 1; }
            }

            public IReadableMultiStream OpenContentAsMultiStream()
            {
                if (_children.Count == 0) throw new InvalidOperationException("DBMpro stand-in: '" + _name + "' is a stream, not a multi-stream.");
                return this;
            }

            public IReadableSubStream OpenSubStream(int index)
            {
                StreamNode child;
                if (!_children.TryGetValue(index, out child))
                    throw new ArgumentOutOfRangeException(nameof(index), index, "DBMpro stand-in: '" + _name + "' has no sub-stream " + index + ".");
                return child;
            }

            /// <summary>The entry's bytes as a stream of its own (a copy, so that several can be open at once).</summary>
            public Stream OpenContentAsStream()
            {
                if (Entry == null) throw new InvalidOperationException("DBMpro stand-in: '" + _name + "' is a multi-stream, not a stream.");
                var copy = new MemoryStream();
                using (var s = Entry.Open()) s.CopyTo(copy);
                copy.Position = 0;
                return copy;
            }
        }
    }
}
