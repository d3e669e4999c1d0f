/*
 * Maps the root of the XML backup answer. Each RZSicherungsinformation element becomes one entry;
 * when there are none, the list stays empty rather than null.
 */
using LugSicherungLib.SIIN.Interfaces;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace LugSicherungLib.SIIN
{
    [XmlRoot("RZDialogelementSicherungErgebnis")]
    public class LugSicherungInfoResult : ILugSicherungInfoResult
    {
        public LugSicherungInfoResult()
        {
            LugSicherungInfoDataCollection = new List<LugSicherungInfoData>();
        }

        [XmlElement("RZSicherungsinformation")]
        public List<LugSicherungInfoData> LugSicherungInfoDataCollection { get; set; }
    }
}
