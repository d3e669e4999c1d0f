/*
 * Identifies the client application when DialogDriver opens a dialog context.
 */
namespace LugSicherungLib.LowLevelDialog
{
    public struct ClientAppDescriptor
    {
        public string ComponentId { get; set; }
        public string AppName { get; set; }
        public string AppVersion { get; set; }
    }
}
