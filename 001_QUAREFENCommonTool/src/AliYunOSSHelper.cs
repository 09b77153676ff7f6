using QUAREFEN.Common.Tool.Interfaces;

namespace QUAREFEN.Common.Tool
{
    /// <summary>
    /// Selects the object-storage region UpdateDownloader downloads from (China by default). A
    /// region's endpoint is its setting below; left null it is the web platform's object address
    /// for that region (IWebUrl.GetOssUrl + "/cn" or "/intl"), so it follows Config/Service.config.
    /// </summary>
    public static class AliYunOSSHelper
    {
        private static bool _international;

        public static string? ChinaEndpoint { get; set; }

        public static string? InternationalEndpoint { get; set; }

        public static void SetChinaLocation()
        {
            _international = false;
        }

        public static void SetInternational()
        {
            _international = true;
        }

        internal static string GetEndpoint(IWebUrl webUrl)
        {
            return _international ? InternationalEndpoint ?? webUrl.GetOssUrl + "/intl" : ChinaEndpoint ?? webUrl.GetOssUrl + "/cn";
        }
    }
}
