/*
 * Callback signature for reporting backup progress, a message, an error id and the current state.
 */
namespace LugSicherungLib
{
    public delegate void LugSicherungEventHandler(
            int progress,
            string message,
            string errorId,
            LugSicherungState state);
}
