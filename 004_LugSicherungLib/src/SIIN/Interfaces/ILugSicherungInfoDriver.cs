/*
 * Fetches backup information as a string, either blocking or asynchronously through a result
 * callback and an exception callback.
 */
using System;

namespace LugSicherungLib.SIIN.Interfaces
{
    public interface ILugSicherungInfoDriver
    {
        string FetchSicherungsInformation();

        void FetchSicherungsInformationAsync(Action<string> callback, Action<Exception> exceptionHandler);
    }
}
