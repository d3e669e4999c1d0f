/*
 * Fixed identifiers for importing data transfer packages into the Dbm data service. The domain
 * key, step name and topic share one prefix, alongside an XML namespace and the entity type
 * "Productive".
 */
namespace LugSicherungLib.ShuttleFile
{
    internal static class Constants
    {
        internal static class Dbm
        {
            internal const string DomainKey = "Torderel.Pws.LugW32.Dbm.DataService.Import";

            internal const string StepName = "Torderel.Pws.LugW32.Dbm.Import.Shuttle";

            internal const string Topic = "Torderel.Pws.LugW32.Dbm";

            internal const string Xmlns = "http://xml.vendor.example/pws/lug/dbm";

            internal const string ProductivityEntityType = "Productive";
        }
    }
}
