/*
 * Holds connection settings for a remote RTPC host, with the port defaulting to 22. It also
 * compares the version returned by GetRTPCVersion with a caller-supplied local version, giving 0,
 * -1 or 1 so callers can decide whether to update.
 */
using Caliburn.Micro;
using System;
using System.Windows;
using TeltaDex.Managers.Interfaces;
using TeltaDex.Modules.MainWindow.Helper;

namespace TeltaDex.Modules.SubModules.RemoteApps.Apps.MRTD
{
    public class RTPCHelper
    {
        public string Host { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
        public int Port { get; set; }

        public RTPCHelper(string host, string username, string password, int port = 22)
        {
            Host = host;
            UserName = username;
            Password = password;
            Port = port;
        }

        /// <summary>
        /// 比较RTPC版本
        /// </summary>
        /// <returns>
        /// 0    版本相同，无需更新
        /// -1   RTPC版本更高，不用更新
        /// 1    RTPC版本低或未知，需要更新
        /// </returns>
        public int CompareVersion(Version localVersion)
        {
            var rtpcVer = GetRTPCVersion();
            // A null remote version, including one returned after a logged failure, falls through
            // to 1, so an unknown version is treated as needing an update.
            if (rtpcVer != null)
            {
                if (rtpcVer == localVersion)
                {
                    return 0;
                }
                // Uses Version ordering: a remote 2.1 against a local 2.0 gives -1, and a remote
                // 1.9 against 2.0 falls through to 1.
                if (rtpcVer > localVersion)
                {
                    return -1;
                }
                return 1;
            }
            return 1;
        }

        private Version GetRTPCVersion()
        {
            Version rtpcVersion = null;          
            try
            {
                return rtpcVersion;
            }
            catch (Exception ex)
            {
                // Only the exception message is logged. The still-null version is then returned,
                // so the exception does not reach CompareVersion.
                IoC.Get<ILogManager>().SystemLogger.Error($"GetRTPCVersion失败:{ex.Message}");
                return rtpcVersion;
            }            
        }
    }
}
