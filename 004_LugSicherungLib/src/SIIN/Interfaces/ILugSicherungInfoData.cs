/*
 * Describes one backup record by adviser, client and sequence number. Its date and time come as
 * separate strings, and the combined nullable date can only be read.
 */
using System;

namespace LugSicherungLib.SIIN.Interfaces
{
    public interface ILugSicherungInfoData
    {
        string BeraterNr { get; set; }

        string LfdNummer { get; set; }

        string LugVersion { get; set; }

        string Mandantenname { get; set; }

        string MandantenNr { get; set; }

        string OB5 { get; set; }

        string Sicherungsdatum { get; set; }

        string Sicherungszeit { get; set; }

        DateTime? FullSicherungsdatum { get; }
    }
}
