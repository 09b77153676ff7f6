using QUAREFEN.Common.Tool.Interfaces;

namespace QUAREFEN.Common.Tool
{
    /// <summary>
    /// Selects the object-storage region UpdateDownloader downloads from (China by default): the web
    /// platform's object address for that region (IWebUrl.GetOssUrl + "/cn" or "/intl"), so it
    /// follows Config/Service.config.
    /// </summary>
    public static class AliYunOSSHelper
    {
        private static bool _international;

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
            return webUrl.GetOssUrl + (_international ? "/intl" : "/cn");
        }
    }
}
