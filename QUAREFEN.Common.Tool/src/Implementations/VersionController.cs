using Newtonsoft.Json;
using QUAREFEN.Common.Tool.Interfaces;
using QUAREFEN.Common.Tool.Models;
using QUAREFEN.Common.Tool.WebAPI;

namespace QUAREFEN.Common.Tool.Implementations
{
    /// <summary>
    /// Asks the web platform for versions newer than the one given; versionInfo runs from oldest
    /// to newest, so callers take the last entry.
    /// </summary>
    public class VersionController
    {
        public IWebUrl WebUrl { get; set; }

        public VersionStatus? GetPublicVersionInfo(AppSoftwareInfo software, int timeout)
        {
            return PlatformRequest.Send<VersionStatus>(WebUrl.GetPublicVersionUrl!, JsonConvert.SerializeObject(software), WebUrl.Language, null, timeout);
        }

        /// <summary>
        /// Sends an installed app's softwareInfo.json as it is; status "400" when the token or the
        /// software is not accepted.
        /// </summary>
        public VersionStatus? GetVersionInfo(string softwareInfoJsonPath, string token)
        {
            string body = File.ReadAllText(softwareInfoJsonPath);
            return PlatformRequest.Send<VersionStatus>(WebUrl.GetVersionUrl!, body, WebUrl.Language, token, 10000);
        }
    }
}
