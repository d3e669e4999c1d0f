/*
 * Stand-in for the host's communication centre (Torderel.CC), written for this project: the disk
 * store that two processes (LuG2LODAS and the FV post-processing task) share.
 *
 * Layout under the folder of the setting CCStoreDir (default %HOSTROOT%/CC):
 *   ids.xml                    counters: <Ids Folder="n" Order="n" Item="n"/>; ids only increase
 *   store.lock                 present while one process/thread reads or writes the store
 *   centre.log                 what the computing-centre stand-in did, one line per step
 *   folders/<id>/folder.xml    folder description: status, initiator, orders, data item list
 *   folders/<id>/custom.bin    the folder's custom data, byte for byte as SetCustomData got it
 *   folders/<id>/items/*.bin   one file per data item (written once, never changed)
 *   folders/<id>/postprocessing.log   command line, output and exit code of the started FV
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using Torderel.CC.Interfaces;

namespace Torderel.CC.StandIn
{
    internal sealed class CCStore
    {
        public CCStore(string root)
        {
            Root = root;
            Directory.CreateDirectory(Path.Combine(root, "folders"));
        }

        public string Root { get; }

        public string FolderDir(int id)
        {
            return Path.Combine(Root, "folders", id.ToString(CultureInfo.InvariantCulture));
        }

        private string FolderFile(int id)
        {
            return Path.Combine(FolderDir(id), "folder.xml");
        }

        public CCFolder Load(int id)
        {
            using (new StoreLock(Root))
            {
                var file = FolderFile(id);
                if (!File.Exists(file))
                {
                    throw new InvalidOperationException(string.Format(
                        "Communication centre stand-in: folder {0} does not exist in {1}.", id, Root));
                }
                var folder = CCFolder.FromXml(XDocument.Load(file).Root, this);
                var custom = Path.Combine(FolderDir(id), "custom.bin");
                folder.CustomData = File.Exists(custom) ? File.ReadAllBytes(custom) : null;
                return folder;
            }
        }

        public CCFolderStatus ReadStatus(int id)
        {
            using (new StoreLock(Root))
            {
                return CCFolderStatus.FromXml(XDocument.Load(FolderFile(id)).Root);
            }
        }

        public void ChangeStatus(int id, Action<CCFolderStatus> change)
        {
            using (new StoreLock(Root))
            {
                var doc = XDocument.Load(FolderFile(id));
                var status = CCFolderStatus.FromXml(doc.Root);
                change(status);
                status.WriteTo(doc.Root);
                doc.Save(FolderFile(id));
            }
        }

        /// <summary>
        /// Writes a folder. New folders and orders get their ids here. Data items already on disk
        /// and orders the object does not know are kept (another process may have added them).
        /// With keepStoredStatus the stored status wins over the object's (Update by a caller);
        /// then a COMPLETED folder whose orders are all finished becomes FINISHED.
        /// </summary>
        public void Save(CCFolder folder, bool keepStoredStatus)
        {
            using (new StoreLock(Root))
            {
                if (folder.FolderId == 0) folder.Id = NextId("Folder");
                foreach (var order in folder.Orders.Where(o => o.OrderId == 0)) order.Id = NextId("Order");

                var dir = FolderDir(folder.FolderId);
                Directory.CreateDirectory(Path.Combine(dir, "items"));
                var file = FolderFile(folder.FolderId);
                if (File.Exists(file))
                {
                    var stored = CCFolder.FromXml(XDocument.Load(file).Root, this);
                    if (keepStoredStatus) folder.Status = stored.Status;
                    foreach (var storedOrder in stored.Orders)
                    {
                        var order = folder.Orders.FirstOrDefault(o => o.OrderId == storedOrder.OrderId);
                        if (order == null)
                        {
                            folder.Orders.Add(storedOrder);
                            continue;
                        }
                        foreach (var item in storedOrder.Items.Where(i => order.Items.All(o => o.File != i.File)))
                        {
                            order.Items.Add(item);
                        }
                    }
                }
                if (keepStoredStatus && folder.Status.State == CCState.CCS_COMPLETED && folder.Orders.Count > 0 &&
                    folder.Orders.All(o => o.State == CCOrder.Finished))
                {
                    folder.Status.State = CCState.CCS_FINISHED;
                }

                foreach (var item in folder.Orders.SelectMany(o => o.Items).Where(i => i.File == null))
                {
                    var name = "item" + NextId("Item").ToString(CultureInfo.InvariantCulture) + ".bin";
                    File.WriteAllBytes(Path.Combine(dir, "items", name), item.Data);
                    item.Stored(name, dir);
                }
                if (folder.CustomData != null) File.WriteAllBytes(Path.Combine(dir, "custom.bin"), folder.CustomData);
                new XDocument(folder.ToXml()).Save(file);
            }
        }

        public void Log(string text)
        {
            lock (this)
            {
                File.AppendAllText(Path.Combine(Root, "centre.log"),
                    DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture) + " [" +
                    System.Diagnostics.Process.GetCurrentProcess().Id + "] " + text + Environment.NewLine);
            }
        }

        /// <summary>Caller holds the store lock.</summary>
        private int NextId(string kind)
        {
            var file = Path.Combine(Root, "ids.xml");
            var doc = File.Exists(file) ? XDocument.Load(file) : new XDocument(new XElement("Ids"));
            var next = ((int?)doc.Root.Attribute(kind) ?? 0) + 1;
            doc.Root.SetAttributeValue(kind, next);
            doc.Save(file);
            return next;
        }

        /// <summary>
        /// A lock between processes and threads: the lock file is created exclusively (CreateNew
        /// is atomic on every file system used here) and deleted on Dispose. A lock file older
        /// than 30 seconds is taken as left behind by a process that died and is removed.
        /// </summary>
        private sealed class StoreLock : IDisposable
        {
            private readonly string _file;

            public StoreLock(string root)
            {
                _file = Path.Combine(root, "store.lock");
                var start = DateTime.UtcNow;
                while (true)
                {
                    try
                    {
                        using (new FileStream(_file, FileMode.CreateNew, FileAccess.Write, FileShare.None)) { }
                        return;
                    }
                    catch (IOException)
                    {
                        try
                        {
                            if (DateTime.UtcNow - File.GetLastWriteTimeUtc(_file) > TimeSpan.FromSeconds(30)) File.Delete(_file);
                        }
                        catch (IOException) { }
                        if (DateTime.UtcNow - start > TimeSpan.FromSeconds(60))
                        {
                            throw new TimeoutException("Communication centre stand-in: store lock not free: " + _file);
                        }
                        Thread.Sleep(10);
                    }
                }
            }

            public void Dispose()
            {
                File.Delete(_file);
            }
        }
    }
}
