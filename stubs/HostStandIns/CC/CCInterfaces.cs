/*
 * Stand-in for the host's communication centre interfaces (Torderel.CC.Interfaces), written for
 * this project. Declares only the types and members that 002, 003, 004 and 005 call; the behaviour
 * comes from the implementation that CCManagerFactory will return.
 */
using System;
using System.Collections.Generic;

namespace Torderel.CC.Interfaces
{
    // ---------------------------------------------------------------- enums

    public enum CCState
    {
        CCS_UNDEFINED,
        CCS_PENDING,
        CCS_SENT,
        CCS_COMPLETED,
        CCS_COMPLETED_WRITESETS,
        CCS_FINISHED,
        CCS_TERMINATED
    }

    /// <summary>Only ToString() is read by the callers ("NoError" when the folder is fine).</summary>
    public enum CCFolderErrorFlag
    {
        NoError,
        Error
    }

    public enum CCDirection
    {
        CCD_SEND
    }

    public enum CCExecutionTimeType
    {
        CCX_EXECUTION_AFTER_TIME
    }

    public enum CCOrderType
    {
        CCORT_INFORMATION
    }

    public enum CCOrderIteratorType
    {
        CCOIT_ALL,
        CCOIT_REQUEST,
        CCOIT_RESPONSE
    }

    public enum CCDataItemType
    {
        Technical,
        CCDIT_INPUT
    }

    public enum CCDataItemDirection
    {
        CCDIR_OUTPUT
    }

    // ---------------------------------------------------------------- manager

    public interface ICCManager
    {
        ICCTaskParameter CreateTaskParameter(string[] args);

        ICContext CreateContext(ICCTaskParameter taskParameter, string appKey, string registryVersion);

        ICContext CreateContext(string componentId, string name, string appVersion);

        ICCExecutionTime CreateExecutionTime(CCExecutionTimeType type, string value);

        ICCElementOfOrder CreateElementOfOrder(int consultant, int client, int year, int baseNumber, long customNumber, string hostProgram);

        ICCTechnicalContentDescription CreateTechnicalContentDescription(string description);

        ICCFolderOperations FolderOperations { get; }

        ICCTaskOperations TaskOperations { get; }

        ICCSystemOperations SystemOperations { get; }

        ICCDialogOrderOperations DialogOrderOperations { get; }
    }

    public interface ICCFolderOperations
    {
        ICCFolder OpenFolder(ICContext context, int folderId, bool forUpdate);

        void Update(ICCFolder folder);

        /// <summary>Sends the folder and returns its id.</summary>
        int Execute(ICCFolder folder);

        void CloseFolder(ICCFolder folder);
    }

    public interface ICCTaskOperations
    {
        /// <summary>The callers always pass null as the second argument; its real type is not visible.</summary>
        void SendTaskTerminated(ICContext context, object taskResult);
    }

    public interface ICCSystemOperations
    {
        void StartCommunicationSystem(ICContext context, int consultant);
    }

    public interface ICCDialogOrderOperations
    {
        ICCDialogOrderResponse Execute(ICCDialogOrderRequest request);
    }

    // ---------------------------------------------------------------- parameters and descriptors

    public interface ICCTaskParameter
    {
        int FolderId { get; }

        int[] OrderIds { get; }
    }

    public interface ICCExecutionTime
    {
    }

    public interface ICCTechnicalContentDescription
    {
    }

    public interface ICCElementOfOrder
    {
        int ConsultantNumber { get; }

        int ClientNumber { get; }

        int Year { get; }
    }

    // ---------------------------------------------------------------- context, folder, order, data

    public interface ICContext : IDisposable
    {
        ICCFolder AddNewFolder(CCDirection direction, ICCExecutionTime executionTime, string name,
            ICCElementOfOrder initiator, string description, string postProcessingTask);

        ICCDialogOrderRequest AddNewDialogElement(ICCElementOfOrder element, string gateName,
            string gateVersion, TimeSpan? timeOut);
    }

    public interface ICCFolder : IDisposable
    {
        int FolderId { get; }

        CCState FolderState { get; }

        int FolderProgress { get; }

        CCFolderErrorFlag FolderErrorFlag { get; }

        IEnumerable<ICCOrder> GetOrdersWithIds(CCOrderIteratorType iteratorType, IEnumerable<int> orderIds);

        IEnumerable<ICCOrder> GetOrders(CCOrderIteratorType iteratorType);

        byte[] GetCustomData();

        void SetCustomData(byte[] data);

        ICCOrder AddNewOrder(CCOrderType orderType, string name, ICCElementOfOrder element,
            string appName, string appVersion, ICCTechnicalContentDescription technicalContentDescription);
    }

    public interface ICCOrder
    {
        int OrderId { get; }

        string OrderName { get; }

        ICCElementOfOrder ElementOfOrder { get; }

        void SetCompleted();

        void SetFinished();

        IEnumerable<ICCDataItem> GetDataItems(CCDataItemDirection direction);

        ICCDataItem AddNewDataItem(CCDataItemType type, ICCTechnicalContentDescription technicalContentDescription,
            string version, bool flag);
    }

    public interface ICCDataItem
    {
        byte[] ReadBinaryData();

        ICCBinaryReader CreateCCBinaryReader();

        void WriteTextData(string text);

        string ReadTextData();
    }

    public interface ICCBinaryReader : IDisposable
    {
        int Read(byte[] buffer, int offset, int count);
    }

    public interface ICCDialogOrderRequest
    {
        ICCDataItem AddNewDataItem(CCDataItemType type);
    }

    public interface ICCDialogOrderResponse
    {
        IEnumerable<ICCDataItem> DataItems { get; }
    }
}
