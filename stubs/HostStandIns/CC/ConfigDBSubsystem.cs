/*
 * Stand-in for the host's Torderel.CC.Main.ConfigDBSubsystem namespace, written for this project.
 * 001's DBAccess.cs imports the namespace but uses none of its types. A namespace without any type
 * does not exist in the compiled assembly, so one empty marker type keeps the using valid.
 */
namespace Torderel.CC.Main.ConfigDBSubsystem
{
    internal static class NamespaceMarker
    {
    }
}
