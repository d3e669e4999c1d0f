/*
 * Fetches the backup information text for one client through DialogDriver, either synchronously or
 * on a background task.
 */
using Torderel.Framework.WorkItemModel;
using LugSicherungLib.LowLevelDialog;
using LugSicherungLib.SIIN.Interfaces;
using System;
using System.Threading.Tasks;

namespace LugSicherungLib.SIIN
{
    public class LugSicherungInfoDialogDriver : ILugSicherungInfoDriver
    {
        private readonly IDialogDriver _dialogDriver;

        public LugSicherungInfoDialogDriver(WorkItem workItem, DialogParams dialogParams)
        {
            _dialogDriver = new DialogDriver(workItem, dialogParams);
        }

        public string FetchSicherungsInformation()
        {
            var dialogOrderResponse = _dialogDriver.FetchSiinDialogOrderResponse();
            var siinResponse = _dialogDriver.FetchSiinResponse(dialogOrderResponse);
            return siinResponse;
        }

        /// <summary>
        /// Runs FetchSicherungsInformation on a thread-pool task and calls callback on that thread.
        /// Any exception, including one thrown by callback itself, is wrapped and faults the task.
        /// The OnlyOnFaulted continuation then passes the task's AggregateException to
        /// exceptionHandler. Nothing is returned for the caller to wait on.
        /// </summary>
        public void FetchSicherungsInformationAsync(Action<string> callback, Action<Exception> exceptionHandler)
        {
            Task.Factory.StartNew(() =>
            {
                try
                {
                    var siinResponse = FetchSicherungsInformation();
                    callback(siinResponse);
                }
                catch (Exception ex)
                {
                    throw new Exception(ex.Message, ex);
                }
            }).ContinueWith((t) => { exceptionHandler(t.Exception); }, TaskContinuationOptions.OnlyOnFaulted);
        }
    }
}
