/*
 * Selects which set of XML statements a lookup uses. BulkCopyRzSicherung.Initialize uses LODAS to
 * fetch its rights, bulk-copy and signature queries by name.
 */
#region

using Torderel.Custom.Pws.LuG2LODAS.Business.Xml;

#endregion

namespace Torderel.Custom.Pws.LuG2LODAS.Business.Enums
{
    /// <summary>
    /// Values are implicit and run from 0 to 4 in the order shown.
    /// </summary>
    public enum XmlMode
    {
        /// <summary>
        /// Anweisungen für die LodasDB
        /// </summary>
        LODAS,
        /// <summary>
        /// Anweisungen (von LuG) für die LuGDB zugeschnitten
        /// </summary>
        LuG,
        /// <summary>
        /// Anweisungen für die LuG-DB die den aktuellen LuG-Stand widerspiegeln
        /// </summary>
        Current,
        /// <summary>
        /// Anweisungen für die Prüfung der Belegung der Berater-Mandanten-verbinung in LuG
        /// </summary>
        Institution,
        /// <summary>
        /// Anweisungen für die LuG- (V besteht aus allen LuG Tabellen)
        /// </summary>
        LugV
    }
}
