/*
 * Current is 0 and therefore the default value; Institution is 1.
 */
namespace Torderel.Custom.Pws.LuG2LODAS.Business.Enums
{
    public enum XmlFileEnum
    {
        Current = 0,
        Institution = 1
    }
}
