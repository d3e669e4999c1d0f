/*
 * Identifies the host program, and the gate with its version, that dialog requests address.
 */
namespace LugSicherungLib.LowLevelDialog
{
    public struct HostProgramDescriptor
    {
        public int BaseNumber { get; set; }
        public long CustomNumber { get; set; }
        public string HostProgram { get; set; }
        public string GateName { get; set; }
        public string GateVersion { get; set; }
    }
}
