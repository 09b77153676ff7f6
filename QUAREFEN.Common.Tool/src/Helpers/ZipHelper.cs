using System.IO.Compression;

namespace QUAREFEN.Common.Tool.Helpers
{
    public static class ZipHelper
    {
        /// <summary>
        /// With overwrite false an existing file makes the call fail (IOException).
        /// </summary>
        public static void ExtractToDirectory(string zipPath, string destDir, bool overwrite)
        {
            ZipFile.ExtractToDirectory(zipPath, destDir, overwrite);
        }
    }
}
