namespace TeltaDex
{
    /// <summary>
    /// The launcher's own version, as the web platform compares it (for example "1.2.3").
    /// </summary>
    public static class VersionHelper
    {
        public static string GetCurrentVersion()
        {
            return typeof(VersionHelper).Assembly.GetName().Version?.ToString(3) ?? string.Empty;
        }
    }
}
