/*
 * Resolves the application's working folders and creates each one on demand, so every getter
 * returns a path that exists. Temporary data lives under TeltadexTemp in the user's temp folder,
 * with a Checkpoints folder, package folders per app and branch, and a download record file.
 * Per-app environment data lives under TeltaDexEnvirments in local application data.
 */
using QUAREFEN.Common.Tool.Helpers;
using System;
using System.IO;

namespace TeltaDex.Managers
{
    public static class TeltaDexTempHelper
    {
        /// <summary>
        /// Both root paths are computed once, when the class is first used.
        /// </summary>
        static string TeltaDexTempPath { get; set; } = Path.Combine(Path.GetTempPath(), "TeltadexTemp");
        public static string GetTeltaDexTemp()
        {
            if (!Directory.Exists(TeltaDexTempPath))
            {
                Directory.CreateDirectory(TeltaDexTempPath);
            }
           return TeltaDexTempPath;

        }
        static string TeltaDexEnvironmentInfoPath { get; set; } = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "TeltaDexEnvirments");
        public static string GetTeltaDexEnvironmentPath()
        {
            if (!Directory.Exists(TeltaDexEnvironmentInfoPath))
            {
                Directory.CreateDirectory(TeltaDexEnvironmentInfoPath);
            }
            return TeltaDexEnvironmentInfoPath;

        }
        /// <summary>
        /// 版本控制checkpoinis存储路径
        /// </summary>
        /// <returns></returns>
        public static string GetTeltaDexCheckpointDir()
        {
            var checkpointPath = Path.Combine(GetTeltaDexTemp(), "Checkpoints");
            if (!Directory.Exists(checkpointPath))
            {
                Directory.CreateDirectory(checkpointPath);
            }
            return checkpointPath;
        }

        /// <summary>
        /// APP下载位置路径
        /// </summary>
        /// <param name="appname"></param>
        /// <param name="branch"></param>
        /// <returns></returns>
        public static string GetTeltaDexAppInstallPackageDir(string appname, string branch)
        {
            // For example, ("EMCompilers", "Master") gives TeltadexTemp\EMCompilers\Master under
            // the temp folder, and both levels are created if needed.
            var appInstallPath = Path.Combine(GetTeltaDexTemp(), appname, branch);
            if (!Directory.Exists(appInstallPath))
            {
                Directory.CreateDirectory(appInstallPath);
            }
            return appInstallPath;
        }
        /// <summary>
        /// 获取APP环境变量文件路径【用于编译工具，透传Tool变量，保存在TeltaDexEnvirments/appname】
        /// </summary>
        /// <param name="appName"></param>
        /// <returns></returns>
        public static string GetTeltadexAppEnvironmentInfoPath(string appName)
        {
            // For example, "VCarEM" gives TeltaDexEnvirments\VCarEM under local application data.
            var appEnvironmentInfoPath = Path.Combine(GetTeltaDexEnvironmentPath(), appName);
            if (!Directory.Exists(appEnvironmentInfoPath))
            {
                Directory.CreateDirectory(appEnvironmentInfoPath);
            }
            return appEnvironmentInfoPath;
        }
        /// <summary>
        /// 记录TeltaDex下载保存在tempfile中TeltaDex信息
        /// </summary>
        /// <returns></returns>
        public static string GetTeltaDexDownloadRecordFilePath()
        {
            var installerRecord = Path.Combine(GetTeltaDexTemp(), "LatestDownloadInfo.json");
            // A missing record file is created empty, so readers get an empty string rather than a
            // missing file. An existing file is left untouched.
            if (!File.Exists(installerRecord))
            {
                File.WriteAllText(installerRecord, "");
            }
            return installerRecord;
        }
    }
}
