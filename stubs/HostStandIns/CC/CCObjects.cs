/*
 * Stand-in for the host's communication centre (Torderel.CC), written for this project: the
 * objects behind the interfaces of CCInterfaces.cs (context, folder, order, data item, element of
 * order, task parameter, dialog request and response) and their XML form in folder.xml.
 * Text data items are stored as Windows-1252 bytes.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using Torderel.CC.Interfaces;

namespace Torderel.CC.StandIn
{
    internal sealed class CCElementOfOrder : ICCElementOfOrder
    {
        public int ConsultantNumber { get; set; }
        public int ClientNumber { get; set; }
        public int Year { get; set; }
        public int BaseNumber { get; set; }
        public long CustomNumber { get; set; }
        public string HostProgram { get; set; }

        public XElement ToXml()
        {
            return new XElement("Element",
                new XAttribute("Consultant", ConsultantNumber), new XAttribute("Client", ClientNumber),
                new XAttribute("Year", Year), new XAttribute("Base", BaseNumber),
                new XAttribute("Custom", CustomNumber), new XAttribute("HostProgram", HostProgram ?? ""));
        }

        public static CCElementOfOrder FromXml(XElement x)
        {
            return new CCElementOfOrder
            {
                ConsultantNumber = (int)x.Attribute("Consultant"), ClientNumber = (int)x.Attribute("Client"),
                Year = (int)x.Attribute("Year"), BaseNumber = (int)x.Attribute("Base"),
                CustomNumber = (long)x.Attribute("Custom"), HostProgram = (string)x.Attribute("HostProgram")
            };
        }
    }

    internal sealed class CCTechnicalContentDescription : ICCTechnicalContentDescription
    {
        public string Description { get; set; }
    }

    internal sealed class CCExecutionTime : ICCExecutionTime
    {
        public CCExecutionTimeType Type { get; set; }
        public string Value { get; set; }

        public override string ToString() { return Type + ":" + Value; }
    }

    /// <summary>
    /// The post-processing task's command line: "/CCFolderId=17 /CCOrderIds=21,22" (ids of the
    /// folder and of its orders). Parse also accepts a leading '-' and any letter case.
    /// </summary>
    internal sealed class CCTaskParameter : ICCTaskParameter
    {
        public int FolderId { get; set; }
        public int[] OrderIds { get; set; }

        public string[] ToArgs()
        {
            return new[]
            {
                "/CCFolderId=" + FolderId.ToString(CultureInfo.InvariantCulture),
                "/CCOrderIds=" + string.Join(",", OrderIds.Select(i => i.ToString(CultureInfo.InvariantCulture)))
            };
        }

        public static CCTaskParameter Parse(string[] args)
        {
            int? folderId = null;
            var orderIds = new int[0];
            foreach (var arg in args ?? new string[0])
            {
                var parts = arg.TrimStart('/', '-').Split(new[] { '=' }, 2);
                if (parts.Length != 2) continue;
                if (parts[0].Equals("CCFolderId", StringComparison.OrdinalIgnoreCase))
                {
                    folderId = int.Parse(parts[1], CultureInfo.InvariantCulture);
                }
                else if (parts[0].Equals("CCOrderIds", StringComparison.OrdinalIgnoreCase))
                {
                    orderIds = parts[1].Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries)
                                       .Select(s => int.Parse(s, CultureInfo.InvariantCulture)).ToArray();
                }
            }
            if (folderId == null)
            {
                throw new ArgumentException("Communication centre stand-in: the task parameters need /CCFolderId=<id> " +
                                            "(and /CCOrderIds=<id>,<id>...); got: " + string.Join(" ", args ?? new string[0]));
            }
            return new CCTaskParameter { FolderId = folderId.Value, OrderIds = orderIds };
        }
    }

    internal sealed class CCContext : ICContext
    {
        public CCContext(CCManager manager, string componentId, string name, string appVersion, CCTaskParameter task)
        {
            Manager = manager;
            ComponentId = componentId;
            Name = name;
            AppVersion = appVersion;
            TaskParameter = task;
        }

        public CCManager Manager { get; }
        public string ComponentId { get; }
        public string Name { get; }
        public string AppVersion { get; }
        /// <summary>Set when the context belongs to a post-processing task (FV).</summary>
        public CCTaskParameter TaskParameter { get; }

        public ICCFolder AddNewFolder(CCDirection direction, ICCExecutionTime executionTime, string name,
            ICCElementOfOrder initiator, string description, string postProcessingTask)
        {
            return new CCFolder(Manager.Store)
            {
                Name = name, Description = description, Direction = direction,
                ExecutionTime = Convert.ToString(executionTime, CultureInfo.InvariantCulture),
                Initiator = (CCElementOfOrder)initiator, PostProcessingTask = postProcessingTask,
                ComponentId = ComponentId, AppName = Name, AppVersion = AppVersion
            };
        }

        public ICCDialogOrderRequest AddNewDialogElement(ICCElementOfOrder element, string gateName,
            string gateVersion, TimeSpan? timeOut)
        {
            return new CCDialogRequest { Element = (CCElementOfOrder)element, GateName = gateName, GateVersion = gateVersion };
        }

        public void Dispose()
        {
        }
    }

    internal sealed class CCFolderStatus
    {
        public CCState State { get; set; }
        public int Progress { get; set; }
        public CCFolderErrorFlag ErrorFlag { get; set; }
        public string ErrorText { get; set; }
        public string TaskTerminated { get; set; }

        public void WriteTo(XElement x)
        {
            x.SetAttributeValue("State", State);
            x.SetAttributeValue("Progress", Progress);
            x.SetAttributeValue("ErrorFlag", ErrorFlag);
            x.SetAttributeValue("ErrorText", ErrorText ?? "");
            x.SetAttributeValue("TaskTerminated", TaskTerminated ?? "");
        }

        public static CCFolderStatus FromXml(XElement x)
        {
            return new CCFolderStatus
            {
                State = (CCState)Enum.Parse(typeof(CCState), (string)x.Attribute("State")),
                Progress = (int)x.Attribute("Progress"),
                ErrorFlag = (CCFolderErrorFlag)Enum.Parse(typeof(CCFolderErrorFlag), (string)x.Attribute("ErrorFlag")),
                ErrorText = (string)x.Attribute("ErrorText"),
                TaskTerminated = (string)x.Attribute("TaskTerminated")
            };
        }
    }

    internal sealed class CCFolder : ICCFolder
    {
        private readonly CCStore _store;

        public CCFolder(CCStore store)
        {
            _store = store;
            Status = new CCFolderStatus { State = CCState.CCS_UNDEFINED };
        }

        public int Id { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public CCDirection Direction { get; set; }
        public string ExecutionTime { get; set; }
        public CCElementOfOrder Initiator { get; set; }
        public string PostProcessingTask { get; set; }
        public string ComponentId { get; set; }
        public string AppName { get; set; }
        public string AppVersion { get; set; }
        public List<CCOrder> Orders { get; } = new List<CCOrder>();
        public byte[] CustomData { get; set; }
        /// <summary>The status as this object knows it; the interface properties read the store.</summary>
        public CCFolderStatus Status { get; set; }

        public int FolderId { get { return Id; } }

        // A stored folder's status belongs to the centre: read it fresh, as callers poll it on one open folder.
        public CCState FolderState { get { return CurrentStatus().State; } }
        public int FolderProgress { get { return CurrentStatus().Progress; } }
        public CCFolderErrorFlag FolderErrorFlag { get { return CurrentStatus().ErrorFlag; } }

        private CCFolderStatus CurrentStatus()
        {
            if (Id != 0) Status = _store.ReadStatus(Id); // Id != 0: the folder is in the store
            return Status;
        }

        public IEnumerable<ICCOrder> GetOrdersWithIds(CCOrderIteratorType iteratorType, IEnumerable<int> orderIds)
        {
            var ids = orderIds == null ? null : new HashSet<int>(orderIds);
            return Orders.Where(o => ids == null || ids.Contains(o.OrderId)).ToList();
        }

        public IEnumerable<ICCOrder> GetOrders(CCOrderIteratorType iteratorType)
        {
            return Orders.ToList();
        }

        public byte[] GetCustomData()
        {
            return CustomData == null ? null : (byte[])CustomData.Clone();
        }

        public void SetCustomData(byte[] data)
        {
            CustomData = data == null ? null : (byte[])data.Clone();
        }

        public ICCOrder AddNewOrder(CCOrderType orderType, string name, ICCElementOfOrder element,
            string appName, string appVersion, ICCTechnicalContentDescription technicalContentDescription)
        {
            var order = new CCOrder
            {
                Name = name, Type = orderType, Element = (CCElementOfOrder)element, AppName = appName, AppVersion = appVersion,
                Tcd = ((CCTechnicalContentDescription)technicalContentDescription)?.Description, State = CCOrder.Created
            };
            Orders.Add(order);
            return order;
        }

        public void Dispose()
        {
        }

        public XElement ToXml()
        {
            var x = new XElement("Folder",
                new XAttribute("Id", Id), new XAttribute("Name", Name ?? ""), new XAttribute("Description", Description ?? ""),
                new XAttribute("Direction", Direction), new XAttribute("ExecutionTime", ExecutionTime ?? ""),
                new XAttribute("PostProcessingTask", PostProcessingTask ?? ""), new XAttribute("ComponentId", ComponentId ?? ""),
                new XAttribute("AppName", AppName ?? ""), new XAttribute("AppVersion", AppVersion ?? ""),
                Initiator.ToXml(), Orders.Select(o => o.ToXml()));
            Status.WriteTo(x);
            return x;
        }

        public static CCFolder FromXml(XElement x, CCStore store)
        {
            var folder = new CCFolder(store)
            {
                Id = (int)x.Attribute("Id"), Name = (string)x.Attribute("Name"), Description = (string)x.Attribute("Description"),
                Direction = (CCDirection)Enum.Parse(typeof(CCDirection), (string)x.Attribute("Direction")),
                ExecutionTime = (string)x.Attribute("ExecutionTime"), PostProcessingTask = (string)x.Attribute("PostProcessingTask"),
                ComponentId = (string)x.Attribute("ComponentId"), AppName = (string)x.Attribute("AppName"),
                AppVersion = (string)x.Attribute("AppVersion"), Initiator = CCElementOfOrder.FromXml(x.Element("Element")),
                Status = CCFolderStatus.FromXml(x)
            };
            var dir = store.FolderDir(folder.Id);
            folder.Orders.AddRange(x.Elements("Order").Select(o => CCOrder.FromXml(o, dir)));
            return folder;
        }
    }

    internal sealed class CCOrder : ICCOrder
    {
        public const string Created = "Created", Completed = "Completed", Finished = "Finished";

        public int Id { get; set; }
        public string Name { get; set; }
        public CCOrderType Type { get; set; }
        public CCElementOfOrder Element { get; set; }
        public string AppName { get; set; }
        public string AppVersion { get; set; }
        public string Tcd { get; set; }
        public string State { get; set; }
        public List<CCDataItem> Items { get; } = new List<CCDataItem>();

        public int OrderId { get { return Id; } }
        public string OrderName { get { return Name; } }
        public ICCElementOfOrder ElementOfOrder { get { return Element; } }

        public void SetCompleted() { State = Completed; }

        public void SetFinished() { State = Finished; }

        public IEnumerable<ICCDataItem> GetDataItems(CCDataItemDirection direction)
        {
            return Items.Where(i => i.IsOutput).ToList();
        }

        public ICCDataItem AddNewDataItem(CCDataItemType type, ICCTechnicalContentDescription technicalContentDescription,
            string version, bool flag)
        {
            var item = new CCDataItem(false)
            {
                Type = type.ToString(), Version = version, Flag = flag,
                Tcd = ((CCTechnicalContentDescription)technicalContentDescription)?.Description
            };
            Items.Add(item);
            return item;
        }

        public XElement ToXml()
        {
            return new XElement("Order",
                new XAttribute("Id", Id), new XAttribute("Name", Name ?? ""), new XAttribute("Type", Type),
                new XAttribute("State", State), new XAttribute("AppName", AppName ?? ""),
                new XAttribute("AppVersion", AppVersion ?? ""), new XAttribute("Tcd", Tcd ?? ""),
                Element.ToXml(), Items.Select(i => i.ToXml()));
        }

        public static CCOrder FromXml(XElement x, string folderDir)
        {
            var order = new CCOrder
            {
                Id = (int)x.Attribute("Id"), Name = (string)x.Attribute("Name"),
                Type = (CCOrderType)Enum.Parse(typeof(CCOrderType), (string)x.Attribute("Type")),
                State = (string)x.Attribute("State"), AppName = (string)x.Attribute("AppName"),
                AppVersion = (string)x.Attribute("AppVersion"), Tcd = (string)x.Attribute("Tcd"),
                Element = CCElementOfOrder.FromXml(x.Element("Element"))
            };
            order.Items.AddRange(x.Elements("DataItem").Select(i => CCDataItem.FromXml(i, folderDir)));
            return order;
        }
    }

    internal sealed class CCDataItem : ICCDataItem
    {
        public static readonly Encoding TextEncoding = Encoding.GetEncoding(1252);

        private byte[] _data;
        private string _folderDir;

        public CCDataItem(bool isOutput)
        {
            IsOutput = isOutput;
        }

        public bool IsOutput { get; }
        public string Type { get; set; }
        public string Version { get; set; }
        public bool Flag { get; set; }
        public string Tcd { get; set; }
        /// <summary>File name in the folder's items directory; null while the item is not stored.</summary>
        public string File { get; private set; }

        public byte[] Data
        {
            get
            {
                if (_data == null && File != null) _data = System.IO.File.ReadAllBytes(Path.Combine(_folderDir, "items", File));
                return _data ?? new byte[0];
            }
            set
            {
                if (File != null) throw new InvalidOperationException("Communication centre stand-in: a stored data item cannot be changed.");
                _data = value;
            }
        }

        public void Stored(string file, string folderDir)
        {
            File = file;
            _folderDir = folderDir;
        }

        public byte[] ReadBinaryData() { return (byte[])Data.Clone(); }

        public ICCBinaryReader CreateCCBinaryReader() { return new CCBinaryReader(Data); }

        public void WriteTextData(string text) { Data = TextEncoding.GetBytes(text ?? ""); }

        public string ReadTextData() { return TextEncoding.GetString(Data); }

        public XElement ToXml()
        {
            return new XElement("DataItem",
                new XAttribute("Direction", IsOutput ? "Output" : "Input"), new XAttribute("Type", Type ?? ""),
                new XAttribute("Version", Version ?? ""), new XAttribute("Flag", Flag), new XAttribute("Tcd", Tcd ?? ""),
                new XAttribute("File", File));
        }

        public static CCDataItem FromXml(XElement x, string folderDir)
        {
            var item = new CCDataItem((string)x.Attribute("Direction") == "Output")
            {
                Type = (string)x.Attribute("Type"), Version = (string)x.Attribute("Version"),
                Flag = (bool)x.Attribute("Flag"), Tcd = (string)x.Attribute("Tcd")
            };
            item.Stored((string)x.Attribute("File"), folderDir);
            return item;
        }

        private sealed class CCBinaryReader : ICCBinaryReader
        {
            private readonly MemoryStream _stream;

            public CCBinaryReader(byte[] data) { _stream = new MemoryStream(data, false); }

            public int Read(byte[] buffer, int offset, int count) { return _stream.Read(buffer, offset, count); }

            public void Dispose() { _stream.Dispose(); }
        }
    }

    internal sealed class CCDialogRequest : ICCDialogOrderRequest
    {
        public CCElementOfOrder Element { get; set; }
        public string GateName { get; set; }
        public string GateVersion { get; set; }
        public List<CCDataItem> Items { get; } = new List<CCDataItem>();

        public ICCDataItem AddNewDataItem(CCDataItemType type)
        {
            var item = new CCDataItem(false) { Type = type.ToString() };
            Items.Add(item);
            return item;
        }
    }

    internal sealed class CCDialogResponse : ICCDialogOrderResponse
    {
        public CCDialogResponse(IEnumerable<ICCDataItem> items) { DataItems = items.ToList(); }

        public IEnumerable<ICCDataItem> DataItems { get; }
    }
}
