/*
 * Result of a backup query: the list of backup records that were found.
 */
using System.Collections.Generic;

namespace LugSicherungLib.SIIN.Interfaces
{
    public interface ILugSicherungInfoResult
    {
        List<LugSicherungInfoData> LugSicherungInfoDataCollection { get; set; }
    }
}
