/*
 * Bundles the three descriptors that DialogDriver reads on every request.
 */
namespace LugSicherungLib.LowLevelDialog
{
    public class DialogParams
    {
        public ClientAppDescriptor ClientAppDescriptor { get; set; }
        public HostProgramDescriptor HostProgramDescriptor { get; set; }
        public OrderDescriptor OrderDescriptor { get; set; }
    }
}
