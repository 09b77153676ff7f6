/*
 * Contract to download, start and delete an app, check for newer versions and report its version.
 */
using System;
using System.Windows;
using QUAREFEN.Common.Tool.WebAPI;

namespace TeltaDex.Modules.MainWindow.Interface
{
    public interface IAppActuator
    {
        void DownloadApp();
        void StartApp();
        void DeleteApp(bool needToCheck = true);
        Tuple<bool, VersionInfo> HasNewVersion();
        string GetVersion();
    }
}
