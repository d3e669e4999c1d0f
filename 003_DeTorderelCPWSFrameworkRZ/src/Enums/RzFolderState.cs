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
        Terminated,

        // names that the fetch driver waits for: stored at the centre, or sent and waiting for the reply
        In_DB = Complete,
        RZ_Antwort_warten = Sent
    }
}
