/*
 * Plain data holder that pairs an installer's file path and version with a list of message
 * strings.
 */
using System.Collections.Generic;

namespace TeltaDex.Modules.Update.Models
{
    public class InstallerDetail
    {
        public string UpdateInstallerPath { get; set; }
        public string UpdateInstallerVersion { get; set; }
        public List<string> UpdateInstallerMessages { get; set; }
    }
}
