/*
 * Unknown comes first and is therefore the default value 0.
 */
namespace Torderel.Custom.Pws.LuG2LODAS.Business.Enums
{
    public enum ControlTypes
    {
        Unknown,
        Consult,
        Client,
        La,
        Pruefer,
        IdentMittel,

        // the grid's advisor and client columns are formatted as numbers
        Betreuer = Consult,
        Mandantennr = Client
    }
}
