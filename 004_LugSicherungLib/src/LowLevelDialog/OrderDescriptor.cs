/*
 * Holds the Berater, Mandant and year of a request, plus the command code it sends.
 */
namespace LugSicherungLib.LowLevelDialog
{
    public struct OrderDescriptor
    {
        public int BeraterNr { get; set; }
        public int MandantNr { get; set; }
        public int Jahr { get; set; }
        public byte[] TechnicalDescription { get; set; }
        public string CommandCodeString { get; set; }
    }
}
