/*
 * Names the kinds of file sources; Unknown is the default value 0, followed by Consult, Client and
 * La.
 */
#region

using Torderel.Custom.Pws.LuG2LODAS.Business.Xml;

#endregion

namespace Torderel.Custom.Pws.LuG2LODAS.Business.Enums
{
    public enum ControlType
    {
        Unknown,
        /// <summary>
        /// Aktuelle Dateien die in der Lodas gelesen werden
        /// </summary>
        Consult,
        Client,
        /// <summary>
        /// Gesicherte Dateien
        /// </summary>
        La
    }
}
