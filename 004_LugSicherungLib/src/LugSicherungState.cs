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

        ResponseFailed
    }
}
