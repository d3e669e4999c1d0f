/*
 * Sends one dialog request through the CC manager and turns the reply into text. The constructor
 * takes ICCManager from the work item's services and keeps the DialogParams.
 * FetchSiinDialogOrderResponse builds and executes the request from those params.
 * FetchSiinResponse then reads the text of that response's first data item, so callers pass the
 * first method's result into the second.
 */
using Torderel.CC.Interfaces;
using Torderel.Framework.WorkItemModel;
using System;
using System.Linq;

namespace LugSicherungLib.LowLevelDialog
{
    public class DialogDriver : IDialogDriver
    {
        private readonly ICCManager _ccManager;
        private readonly DialogParams _dialogParams;

        public DialogDriver(WorkItem workItem, DialogParams dialogParams)
        {
            _ccManager = workItem.Services.Get<ICCManager>();
            _dialogParams = dialogParams;
        }

        /// <summary>
        /// Throws when the reply has no data items at all. Otherwise it reads the first item as
        /// text and strips every leading '0' character, so the caller gets the text from its first
        /// character other than '0'.
        /// </summary>
        public string FetchSiinResponse(ICCDialogOrderResponse dialogOrderResponse)
        {
            var siinResponse = string.Empty;

            if (!dialogOrderResponse.DataItems.Any())
            {
                throw new Exception("keine Daten von Rz zurückgekommen.");
            }

            var dataItem = dialogOrderResponse.DataItems.FirstOrDefault();
            if (dataItem != null)
            {
                siinResponse = dataItem.ReadTextData();
            }

            return siinResponse.TrimStart(new[] { '0' });
        }

        public ICCDialogOrderResponse FetchSiinDialogOrderResponse()
        {
            var clientAppDescriptor = _dialogParams.ClientAppDescriptor;
            var orderDescriptor = _dialogParams.OrderDescriptor;
            var hostProgramDescriptor = _dialogParams.HostProgramDescriptor;

            var cceltOfD = _ccManager.CreateElementOfOrder(
                orderDescriptor.BeraterNr,
                orderDescriptor.MandantNr,
                orderDescriptor.Jahr,
                hostProgramDescriptor.BaseNumber,
                hostProgramDescriptor.CustomNumber,
                hostProgramDescriptor.HostProgram);

            // The request carries one Technical data item holding CommandCodeString. The context
            // is disposed as soon as Execute returns, so the caller only ever uses the response
            // after the context is gone.
            using (var ccContext = _ccManager.CreateContext(
                clientAppDescriptor.ComponentId,
                clientAppDescriptor.AppName,
                clientAppDescriptor.AppVersion))
            {
                var timeOut = TimeSpan.MinValue;
                var timeSpan = new TimeSpan?(timeOut);

                var ccdialogOrderRequest = ccContext.AddNewDialogElement(
                    cceltOfD,
                    hostProgramDescriptor.GateName,
                    hostProgramDescriptor.GateVersion,
                    timeSpan);

                ccdialogOrderRequest.AddNewDataItem(CCDataItemType.Technical)
                    .WriteTextData(orderDescriptor.CommandCodeString);
                var response = _ccManager.DialogOrderOperations.Execute(ccdialogOrderRequest);
                return response;
            }
        }
    }
}
