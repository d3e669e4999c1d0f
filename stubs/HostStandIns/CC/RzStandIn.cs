/*
 * Stand-in for the computing centre (RZ) behind the host's communication centre, written for this
 * project. It answers from the store folder of the setting RzStoreDir (default %APPDIR%/RzStore,
 * see stubs/RzStore/README.md): <advisor>/<client>/backup.xml describes a client's backup,
 * <advisor>/<client>/SIHO.dvsdpws is the backup file (or, when it is missing, built from the CSV files
 * in <advisor>/<client>/Sicherung/), <advisor>/<client>/<basis>.txt the reply of any other basis
 * (advisor and client as plain numbers).
 *  - SIIN dialog: XML RZDialogelementSicherungErgebnis with one RZSicherungsinformation per client
 *    of the advisor that has a backup.xml (none: an empty root element).
 *  - Executed folder: after a short delay (setting RzAnswerDelayMs) SENT, then every order gets one
 *    OUTPUT data item; the folder becomes COMPLETED (progress 100), or TERMINATED with error flag
 *    when a reply file is missing. A folder whose post-processing task is
 *    "CCTask.StandardPostProcessingTask" then starts the FV program (setting FvProgram) with the
 *    task parameters /CCFolderId=<id> /CCOrderIds=<id>,<id>... and waits for it on this thread.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Xml.Linq;
using Torderel.CC.Interfaces;

namespace Torderel.CC.StandIn
{
    internal sealed class RzStandIn
    {
        public const string StandardPostProcessingTask = "CCTask.StandardPostProcessingTask";

        // SIHO reply = 93 bytes before the file and 4 after it: 003 (PersistAllOrderResponsesSIHO)
        // keeps bytes [93 .. length-4). What stands in these bytes is this stand-in's own choice.
        private const int SihoHeaderLength = 93;
        private const string SihoTrailer = "END\u00B3";

        private readonly CCStore _store;
        private readonly string _rzStoreDir;
        private readonly string _fvProgram;
        private readonly int _delayMs;

        public RzStandIn(HostSettings settings, CCStore store)
        {
            _store = store;
            _rzStoreDir = HostSettings.ExpandPath(settings.Get("RzStoreDir", "%APPDIR%/RzStore"));
            _fvProgram = Path.GetFullPath(HostSettings.ExpandPath(settings.Get("FvProgram", "%APPDIR%/De.Torderel.CPWS.Framework.FV.exe")));
            _delayMs = int.Parse(settings.Get("RzAnswerDelayMs", "1500"), CultureInfo.InvariantCulture);
        }

        // ------------------------------------------------------------ SIIN dialog

        public ICCDialogOrderResponse AnswerDialog(CCDialogRequest request)
        {
            if (request.Element.HostProgram != "SIIN")
            {
                throw new NotSupportedException(string.Format(
                    "Computing-centre stand-in: no dialog for host program '{0}' (gate {1} {2}); only SIIN is answered.",
                    request.Element.HostProgram, request.GateName, request.GateVersion));
            }
            var advisor = request.Element.ConsultantNumber;
            var result = new XElement("RZDialogelementSicherungErgebnis");
            var advisorDir = Path.Combine(_rzStoreDir, advisor.ToString(CultureInfo.InvariantCulture));
            if (Directory.Exists(advisorDir))
            {
                foreach (var clientDir in Directory.GetDirectories(advisorDir).OrderBy(d => d, StringComparer.Ordinal))
                {
                    int client;
                    var description = Path.Combine(clientDir, "backup.xml");
                    if (!int.TryParse(Path.GetFileName(clientDir), NumberStyles.None, CultureInfo.InvariantCulture, out client) ||
                        !File.Exists(description))
                    {
                        continue;
                    }
                    var backup = XDocument.Load(description).Root;
                    result.Add(new XElement("RZSicherungsinformation",
                        new XElement("Beraternummer", advisor),
                        new XElement("Mandantennummer", client),
                        new XElement("Sicherungsdatum", (string)backup.Attribute("Date")),
                        new XElement("Sicherungszeit", (string)backup.Attribute("Time")),
                        new XElement("LfdNummer", (string)backup.Attribute("RunningNumber")),
                        new XElement("PCVersion", (string)backup.Attribute("LugVersion")),
                        new XElement("OB5", (string)backup.Attribute("OB5")),
                        new XElement("Mandantenname", (string)backup.Attribute("ClientName"))));
                }
            }
            _store.Log(string.Format("SIIN dialog for advisor {0}: {1} backup(s) from {2}",
                advisor, result.Elements().Count(), advisorDir));
            var item = new CCDataItem(true) { Type = CCDataItemType.Technical.ToString() };
            item.WriteTextData(result.ToString(SaveOptions.DisableFormatting));
            return new CCDialogResponse(new[] { item });
        }

        // ------------------------------------------------------------ folders

        /// <summary>Answers the folder on a thread of its own (a foreground thread, so that a
        /// sender that ends early does not lose the answer).</summary>
        public void Accept(int folderId)
        {
            new Thread(() => Answer(folderId)) { Name = "RzStandIn folder " + folderId, IsBackground = false }.Start();
        }

        private void Answer(int folderId)
        {
            CCFolder folder = null;
            try
            {
                Thread.Sleep(_delayMs);
                _store.ChangeStatus(folderId, s => { s.State = CCState.CCS_SENT; s.Progress = 50; });
                Thread.Sleep(_delayMs);

                folder = _store.Load(folderId);
                var missing = folder.Orders.Select(AddReply).Where(m => m != null).ToList();
                folder.Status.Progress = 100;
                if (missing.Count == 0)
                {
                    folder.Status.State = CCState.CCS_COMPLETED;
                }
                else
                {
                    folder.Status.State = CCState.CCS_TERMINATED;
                    folder.Status.ErrorFlag = CCFolderErrorFlag.Error;
                    folder.Status.ErrorText = "no reply in the RZ store: " + string.Join(", ", missing);
                }
                _store.Save(folder, false);
                _store.Log(string.Format("folder {0} answered: {1} {2}", folderId, folder.Status.State, folder.Status.ErrorText));
            }
            catch (Exception ex)
            {
                _store.Log(string.Format("folder {0} could not be answered: {1}", folderId, ex));
                try
                {
                    _store.ChangeStatus(folderId, s =>
                    {
                        s.State = CCState.CCS_TERMINATED; s.ErrorFlag = CCFolderErrorFlag.Error; s.ErrorText = ex.Message;
                    });
                }
                catch (Exception inner)
                {
                    _store.Log("  and its status could not be set: " + inner.Message);
                }
                return;
            }

            if (folder.Status.ErrorFlag == CCFolderErrorFlag.NoError && folder.PostProcessingTask == StandardPostProcessingTask)
            {
                StartPostProcessingTask(folder);
            }
        }

        /// <summary>Adds the order's reply as an OUTPUT data item; returns the missing store file, else null.</summary>
        private string AddReply(CCOrder order)
        {
            var element = order.Element;
            var clientDir = Path.Combine(_rzStoreDir, element.ConsultantNumber.ToString(CultureInfo.InvariantCulture),
                                         element.ClientNumber.ToString(CultureInfo.InvariantCulture));
            var isSiho = element.HostProgram == "SIHO";
            var file = Path.Combine(clientDir, isSiho ? "SIHO.dvsdpws" : element.HostProgram + ".txt");
            // No SIHO.dvsdpws but a Sicherung/ folder of <schema>.<table>.csv beside it: the file is built
            // from that folder (DBMpro/ShuttleFileBuilder.cs), in memory only.
            var built = isSiho && !File.Exists(file)
                ? Torderel.DBMpro.StandIn.ShuttleFileBuilder.TryBuildFromFolder(Path.Combine(clientDir, "Sicherung"))
                : null;
            if (built == null && !File.Exists(file)) return file;

            var bytes = built ?? File.ReadAllBytes(file);
            if (isSiho)
            {
                var header = string.Format(CultureInfo.InvariantCulture, "SIHO{0:D7}{1:D5}{2:D12}",
                    element.ConsultantNumber, element.ClientNumber, bytes.Length).PadRight(SihoHeaderLength);
                bytes = CCDataItem.TextEncoding.GetBytes(header).Concat(bytes)
                                  .Concat(CCDataItem.TextEncoding.GetBytes(SihoTrailer)).ToArray();
            }
            order.Items.Add(new CCDataItem(true) { Type = "Output", Version = "1 ", Tcd = order.Tcd, Data = bytes });
            return null;
        }

        private void StartPostProcessingTask(CCFolder folder)
        {
            var args = new CCTaskParameter { FolderId = folder.FolderId, OrderIds = folder.Orders.Select(o => o.OrderId).ToArray() }.ToArgs();
            var logFile = Path.Combine(_store.FolderDir(folder.FolderId), "postprocessing.log");
            if (!File.Exists(_fvProgram))
            {
                _store.Log(string.Format("folder {0}: FV program not found: {1} (setting FvProgram / TORDEREL_FVPROGRAM)",
                    folder.FolderId, _fvProgram));
                return;
            }

            var onMono = Type.GetType("Mono.Runtime") != null;
            var argLine = string.Join(" ", args);
            var psi = onMono
                ? new ProcessStartInfo("mono", "\"" + _fvProgram + "\" " + argLine)
                : new ProcessStartInfo(_fvProgram, argLine);
            psi.UseShellExecute = false;
            psi.WorkingDirectory = Path.GetDirectoryName(_fvProgram);
            psi.RedirectStandardInput = true;   // closed at once: FV's Console.ReadLine after an error returns
            psi.RedirectStandardOutput = true;
            psi.RedirectStandardError = true;
            psi.EnvironmentVariables["MONO_IOMAP"] = "all";

            _store.Log(string.Format("folder {0}: starting {1} {2}", folder.FolderId, psi.FileName, psi.Arguments));
            var log = new StringBuilder();
            log.AppendLine(psi.FileName + " " + psi.Arguments);
            try
            {
                using (var process = Process.Start(psi))
                {
                    process.StandardInput.Close();
                    process.OutputDataReceived += (s, e) => { if (e.Data != null) lock (log) log.AppendLine(e.Data); };
                    process.ErrorDataReceived += (s, e) => { if (e.Data != null) lock (log) log.AppendLine("stderr: " + e.Data); };
                    process.BeginOutputReadLine();
                    process.BeginErrorReadLine();
                    if (process.WaitForExit(10 * 60 * 1000))
                    {
                        process.WaitForExit();   // lets the output handlers finish
                        lock (log) log.AppendLine("exit code " + process.ExitCode);
                    }
                    else
                    {
                        lock (log) log.AppendLine("still running after 10 minutes; no longer waited for");
                    }
                }
            }
            catch (Exception ex)
            {
                lock (log) log.AppendLine("start failed: " + ex.Message);
            }
            lock (log) File.WriteAllText(logFile, log.ToString());
            _store.Log(string.Format("folder {0}: post-processing task ended, see {1}", folder.FolderId, logFile));
        }
    }
}
