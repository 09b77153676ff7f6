/*
 * Holds a node's type, name and master IP, as read by RTPCConfigViewModel.
 */
namespace TeltaDex.Modules.SubModules.RemoteApps.Apps.MRTD.Models
{
    public class RTPCConfigInfo
    {
        public string nodeType { get; set; }
        public string nodeName { get; set; }
        public string masterIP { get; set; }
    }
}
