/*
 * Stand-in for the host's way of providing the communication centre manager (ICCManager), written
 * for this project. The implementation comes later; for now Create returns null.
 */
namespace Torderel.CC.Interfaces
{
    public static class CCManagerFactory
    {
        public static ICCManager Create(Torderel.HostSettings settings)
        {
            return null;
        }
    }
}
