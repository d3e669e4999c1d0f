/*
 * Stand-in for the host's communication centre manager (ICCManager), written for this project.
 * Folders live in the disk store (CCStore.cs, setting CCStoreDir) so that LuG2LODAS and the FV
 * post-processing task see the same folders; the computing-centre stand-in (RzStandIn.cs) answers
 * executed folders and dialog requests.
 */
using System;
using Torderel.CC.Interfaces;

namespace Torderel.CC.StandIn
{
    internal sealed class CCManager : ICCManager, ICCFolderOperations, ICCTaskOperations, ICCSystemOperations,
        ICCDialogOrderOperations
    {
        public CCManager(HostSettings settings)
        {
            Store = new CCStore(HostSettings.ExpandPath(settings.Get("CCStoreDir", "%HOSTROOT%/CC")));
            Centre = new RzStandIn(settings, Store);
        }

        public CCStore Store { get; }
        public RzStandIn Centre { get; }

        public ICCFolderOperations FolderOperations { get { return this; } }
        public ICCTaskOperations TaskOperations { get { return this; } }
        public ICCSystemOperations SystemOperations { get { return this; } }
        public ICCDialogOrderOperations DialogOrderOperations { get { return this; } }

        public ICCTaskParameter CreateTaskParameter(string[] args)
        {
            return CCTaskParameter.Parse(args);
        }

        public ICContext CreateContext(ICCTaskParameter taskParameter, string appKey, string registryVersion)
        {
            return new CCContext(this, null, appKey, registryVersion, (CCTaskParameter)taskParameter);
        }

        public ICContext CreateContext(string componentId, string name, string appVersion)
        {
            return new CCContext(this, componentId, name, appVersion, null);
        }

        public ICCExecutionTime CreateExecutionTime(CCExecutionTimeType type, string value)
        {
            return new CCExecutionTime { Type = type, Value = value };
        }

        public ICCElementOfOrder CreateElementOfOrder(int consultant, int client, int year, int baseNumber, long customNumber, string hostProgram)
        {
            return new CCElementOfOrder
            {
                ConsultantNumber = consultant, ClientNumber = client, Year = year,
                BaseNumber = baseNumber, CustomNumber = customNumber, HostProgram = hostProgram
            };
        }

        public ICCTechnicalContentDescription CreateTechnicalContentDescription(string description)
        {
            return new CCTechnicalContentDescription { Description = description };
        }

        // ------------------------------------------------------------ folder operations

        public ICCFolder OpenFolder(ICContext context, int folderId, bool forUpdate)
        {
            return Store.Load(folderId);
        }

        public void Update(ICCFolder folder)
        {
            Store.Save((CCFolder)folder, true);
        }

        /// <summary>Stores the folder as PENDING, hands it to the computing centre and returns its id.</summary>
        public int Execute(ICCFolder folder)
        {
            var f = (CCFolder)folder;
            if (f.FolderId != 0)
            {
                throw new InvalidOperationException("Communication centre stand-in: folder " + f.FolderId + " was already executed.");
            }
            f.Status = new CCFolderStatus { State = CCState.CCS_PENDING, Progress = 0, ErrorFlag = CCFolderErrorFlag.NoError };
            Store.Save(f, false);
            Store.Log(string.Format("folder {0} '{1}' executed: {2} order(s), post-processing task '{3}'",
                f.FolderId, f.Name, f.Orders.Count, f.PostProcessingTask));
            Centre.Accept(f.FolderId);
            return f.FolderId;
        }

        public void CloseFolder(ICCFolder folder)
        {
        }

        // ------------------------------------------------------------ task, system, dialog

        /// <summary>The post-processing task reports its end; noted in the folder of its context.</summary>
        public void SendTaskTerminated(ICContext context, object taskResult)
        {
            var task = ((CCContext)context).TaskParameter;
            if (task == null) return;
            Store.ChangeStatus(task.FolderId, s => s.TaskTerminated = DateTime.Now.ToString("s"));
            Store.Log(string.Format("folder {0}: post-processing task terminated", task.FolderId));
        }

        public void StartCommunicationSystem(ICContext context, int consultant)
        {
        }

        public ICCDialogOrderResponse Execute(ICCDialogOrderRequest request)
        {
            return Centre.AnswerDialog((CCDialogRequest)request);
        }
    }
}
