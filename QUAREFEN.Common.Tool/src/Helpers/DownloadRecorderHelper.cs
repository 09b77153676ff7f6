using Newtonsoft.Json;

namespace QUAREFEN.Common.Tool.Helpers
{
    /// <summary>
    /// The unfinished download of one app: version id, install path and checkpoint file.
    /// </summary>
    public class DownloadRecorderInfo
    {
        public string AppName { get; set; }

        public string Id { get; set; }

        public string InstallPath { get; set; }

        public string CheckPointFilePath { get; set; }
    }

    /// <summary>
    /// Keeps one record per AppName as a JSON list in one file; a missing or empty file holds none.
    /// </summary>
    public static class DownloadRecorderHelper
    {
        private static readonly object _lock = new object();

        /// <summary>
        /// Replaces the record with the same AppName, or adds it.
        /// </summary>
        public static void AppendDownloadInfo(DownloadRecorderInfo info, string recordFilePath)
        {
            lock (_lock)
            {
                var records = Read(recordFilePath);
                records.RemoveAll(p => p.AppName == info.AppName);
                records.Add(info);
                File.WriteAllText(recordFilePath, JsonConvert.SerializeObject(records));
            }
        }

        public static void RemoveRecorderInfo(string recordFilePath, string appName)
        {
            lock (_lock)
            {
                var records = Read(recordFilePath);
                if (records.RemoveAll(p => p.AppName == appName) > 0)
                {
                    File.WriteAllText(recordFilePath, JsonConvert.SerializeObject(records));
                }
            }
        }

        /// <summary>
        /// Null when the app has no record.
        /// </summary>
        public static DownloadRecorderInfo? GetRecorderInfo(string recordFilePath, string appName)
        {
            lock (_lock)
            {
                return Read(recordFilePath).FirstOrDefault(p => p.AppName == appName);
            }
        }

        private static List<DownloadRecorderInfo> Read(string recordFilePath)
        {
            List<DownloadRecorderInfo>? records = File.Exists(recordFilePath)
                ? JsonConvert.DeserializeObject<List<DownloadRecorderInfo>>(File.ReadAllText(recordFilePath)) : null;
            return records ?? new List<DownloadRecorderInfo>();
        }
    }
}
