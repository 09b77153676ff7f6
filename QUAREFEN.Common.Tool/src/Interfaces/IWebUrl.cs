namespace QUAREFEN.Common.Tool.Interfaces
{
    /// <summary>
    /// Addresses of the web platform's endpoints and the UI language sent with each request.
    /// </summary>
    public interface IWebUrl
    {
        string? GetLoginDataUrl { get; }

        /// <summary>
        /// Two-letter UI language; "en" adds the header "language: en" to requests.
        /// </summary>
        string? Language { get; }

        /// <summary>
        /// POST AppSoftwareInfo, answered with VersionStatus; no token.
        /// </summary>
        string? GetPublicVersionUrl { get; }

        /// <summary>
        /// POST an installed app's softwareInfo.json with the token, answered with VersionStatus.
        /// </summary>
        string? GetVersionUrl { get; }

        /// <summary>
        /// GET ?versionId=&amp;cloud= (token unless public), answered with the package's OSSDetail.
        /// </summary>
        string? GetOssInfoUrl { get; }

        /// <summary>
        /// Object-storage address; each region is a path below it (see AliYunOSSHelper).
        /// </summary>
        string? GetOssUrl { get; }
    }
}
