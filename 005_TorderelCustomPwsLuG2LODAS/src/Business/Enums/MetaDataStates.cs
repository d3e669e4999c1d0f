/*
 * Unknown and NotExist share the value 2 and compare equal, while 0 names no state.
 */
namespace Torderel.Custom.Pws.LuG2LODAS.Business.Enums
{
    public enum MetaDataStates
    {
        Unknown = 2,
        NotExist = 2,
        Open = 1, 
        InWork = 3, 
        Complete = 4, 
        OldVersion = 5
    }
}
