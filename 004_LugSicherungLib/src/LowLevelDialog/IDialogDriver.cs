/*
 * Two-step dialog with the communication center: first obtain the order response, then pass it in
 * to fetch the response string.
 */
using Torderel.CC.Interfaces;

namespace LugSicherungLib.LowLevelDialog
{
    public interface IDialogDriver
    {
        ICCDialogOrderResponse FetchSiinDialogOrderResponse();

        string FetchSiinResponse(ICCDialogOrderResponse dialogOrderResponse);
    }
}
