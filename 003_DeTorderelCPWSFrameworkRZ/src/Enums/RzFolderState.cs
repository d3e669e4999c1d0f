/*
 * States of a folder; Unknown is zero, so an unassigned value reads as Unknown.
 */
namespace De.Torderel.CPWS.Framework.RZ.Enums
{
    public enum RzFolderState
    {
        Unknown,
        Complete,
        Sent,
        Pending,
        Terminated
    }
}
