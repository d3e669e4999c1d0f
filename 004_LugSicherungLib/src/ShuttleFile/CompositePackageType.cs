/*
 * Kind of composite package, either chancery data or client data. Unknown is the default value.
 */
namespace LugSicherungLib.ShuttleFile
{
    public enum CompositePackageType
    {
        Unknown,

        ChanceryData,

        ClientData
    }
}
