/*
 * States of a backup request. Unknown is the default value, and requests and responses fail
 * separately.
 */
namespace LugSicherungLib
{
    public enum LugSicherungState
    {
        Unknown,

        Request,

        Response,

        Succeeded,

        RequestFailed,

        ResponseFailed,

        Complete,

        // names of the same states as the fetch driver raises them and the form reads them
        Undefined = Unknown,
        InProgress = Request,
        RZAnswerReceived = Response,
        Completed = Succeeded,
        Successful = Succeeded,
        Error = RequestFailed,
        Canceled = RequestFailed
    }
}
