/*
 * Stand-in for the host's way of providing the communication centre manager (ICCManager), written
 * for this project. Returns the disk-backed stand-in manager (CCManager.cs) with its store folder
 * (setting CCStoreDir) and the computing-centre stand-in (RzStandIn.cs).
 */
namespace Torderel.CC.Interfaces
{
    public static class CCManagerFactory
    {
        public static ICCManager Create(Torderel.HostSettings settings)
        {
            return new Torderel.CC.StandIn.CCManager(settings);
        }
    }
}
