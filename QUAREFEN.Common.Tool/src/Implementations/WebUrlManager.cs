using QUAREFEN.Common.Tool.Interfaces;

namespace QUAREFEN.Common.Tool.Implementations
{
    /// <summary>
    /// Builds the web platform's endpoint URLs from one base address (the app sets it from
    /// Config/Service.config) and carries the UI language.
    /// </summary>
    public class WebUrlManager : IWebUrl
    {
        private string _baseUrl = "http://localhost:5080";

        public string? Language { get; set; }

        /// <summary>
        /// The whole base address, e.g. "http://host:5080"; a trailing '/' is dropped.
        /// </summary>
        public string BaseUrl
        {
            get => _baseUrl;
            set => _baseUrl = value?.TrimEnd('/');
        }

        public void Configure(string address, int port)
        {
            BaseUrl = $"http://{address}:{port}";
        }

        public string? GetLoginDataUrl => BaseUrl + "/api/login";

        public string? GetPublicVersionUrl => BaseUrl + "/api/version/public";

        public string? GetVersionUrl => BaseUrl + "/api/version";

        public string? GetOssInfoUrl => BaseUrl + "/api/oss";

        public string? GetOssUrl => BaseUrl + "/oss";
    }
}
