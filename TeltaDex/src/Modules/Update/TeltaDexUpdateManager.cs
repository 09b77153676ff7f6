/*
 * Checks the server for a newer release of the application and downloads its installer, reporting
 * progress to the settings screen. The constructor takes the web URL manager from the shared
 * MainViewModel and hands it to a VersionController, which the version check uses; the downloader
 * gets the same manager separately. TeltadexVersionCheck sends the current version on the Release
 * branch and returns the last entry of the server's list. It also raises the main window's
 * force-update flag when the server asks for it. TryDownloadInstaller wires the downloader's
 * events to the settings view model and to a resume record file before it starts the download and
 * awaits it.
 */
using System;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Caliburn.Micro;
using System.Windows;
using QUAREFEN.Common.Tool.WebAPI;
using QUAREFEN.Common.Tool.Implementations;
using QUAREFEN.Common.Tool.Models;
using QUAREFEN.Common.Tool.Delegates;
using QUAREFEN.Common.Tool.Events;
using QUAREFEN.Common.Tool.Helpers;
using TeltaDex.Managers;
using QUAREFEN.Common.Tool.Interfaces;
using TeltaDex.Modules.MainWindow.ViewModels;
using TeltaDex.Modules.Settings.ViewModels;

namespace TeltaDex.Modules.Update
{
    [Export]
#pragma warning disable CS0101
    [Export(typeof(TeltaDexUpdateManager))]
    public class TeltaDexUpdateManager
#pragma warning restore CS0101
    {
        /// <summary>
        /// Created once in the constructor; every version check goes through this controller.
        /// </summary>
        VersionController _versionController;
        public string UpdaterInstallPath { get; set; }

        /// <summary>
        /// IoC must already be able to resolve MainViewModel when this runs, because its
        /// WebUrlManager is read at once.
        /// </summary>
        public TeltaDexUpdateManager()
        {
            MainViewModel mainViewModel = IoC.Get<MainViewModel>();
            _versionController = new VersionController();
            _versionController.WebUrl = mainViewModel.WebUrlManager;
        }

        /// <summary>
        /// 返回null表示没有新版本
        /// </summary>
        /// <returns></returns>
        public VersionInfo TeltadexVersionCheck()
        {
            VersionInfo newVersionInfo = null;
            var appSoftwareInfo = new AppSoftwareInfo();
            string currentVersion = VersionHelper.GetCurrentVersion();
            // Without a readable local version no request is sent, and null comes back, the same
            // result as "no update".
            if (string.IsNullOrEmpty(currentVersion))
            {
                return newVersionInfo;
            }
            appSoftwareInfo.SoftwareType = "teltadex";
            appSoftwareInfo.Branch.Name = "Release";
            appSoftwareInfo.Edition.Number = currentVersion;

            var versionCollection = _versionController.GetPublicVersionInfo(appSoftwareInfo, 5000);

            // Null is returned when the response or its data is missing, or when hasNewVersion is
            // false.
            if (versionCollection != null && versionCollection.data != null && versionCollection.data.hasNewVersion)
            {
                if (versionCollection.data != null && versionCollection.data.versionInfo.Count > 0)
                {
                    // The flag is nullable, so only an explicit true sets IsForceUpdate; null or
                    // false leave the main view model's flag as it was, and it is never cleared
                    // here.
                    if (versionCollection.data.hasForceUpdate != null)
                    {
                        if (versionCollection.data.hasForceUpdate.Value == true)
                        {
                            IoC.Get<MainViewModel>().IsForceUpdate = true;
                        }
                    }
                    // The last element of the server's list is returned; for a list of 2.0 then
                    // 2.1, the result is 2.1.
                    newVersionInfo = versionCollection.data.versionInfo.LastOrDefault();
                    return newVersionInfo;
                }
            }
            else
            {
                return newVersionInfo;
            }
            // Reached when the server reports a new version but sends an empty list, so the result
            // is null.
            return newVersionInfo;
        }

        /// <summary>
        /// Outcomes are reported through the handlers below, which set DownloadMessage and clear
        /// IsDownloading, not through the returned task; the caller's token source lets it cancel
        /// the transfer.
        /// </summary>
        public async Task TryDownloadInstaller(VersionInfo downloadInfo, string installerPath, CancellationTokenSource cancellationTokenSource, MainSettingViewModel settingViewModel)
        {
            UpdateDownloader downloader = new UpdateDownloader(IoC.Get<MainViewModel>().WebUrlManager);
            // The record under "TeltaDexInstaller" keeps the id, target path and checkpoint file
            // so an interrupted download can resume.
            downloader.DownloaderReady += delegate (object sender, QUAREFEN.Common.Tool.Events.EventArgs.DownloaderReadyArgs args)
            {
                DownloadRecorderHelper.AppendDownloadInfo(new DownloadRecorderInfo()
                {
                    AppName = "TeltaDexInstaller",
                    Id = downloadInfo.id,
                    InstallPath = installerPath,
                    CheckPointFilePath = args.Details
                }, TeltaDexTempHelper.GetTeltaDexDownloadRecordFilePath());
            };
            downloader.ProgressChanged += delegate (object sender, ProgressChangedEventArgs args)
            {
                // Progress is cast to int, which truncates it, so 42.7 shows as "42%".
                settingViewModel.DownloadMessage = "正在下载最新版本中......" + ((int)args.Progress).ToString() + "%";
            };

            downloader.Completed += delegate (object sender, CompletedEventArgs args)
            {
                settingViewModel.DownloadMessage = "下载完成";
                // Only success removes the resume record; the cancel and error paths keep it in
                // the record file.
                DownloadRecorderHelper.RemoveRecorderInfo(TeltaDexTempHelper.GetTeltaDexDownloadRecordFilePath(), "TeltaDexInstaller");
                settingViewModel.IsDownloading = false;
            };

            downloader.Canceled += delegate (object sender, QUAREFEN.Common.Tool.Events.CancelEventArgs args)
            {
                settingViewModel.DownloadMessage = "下载取消";
                settingViewModel.IsDownloading = false;
            };

            downloader.Error += delegate (object sender, QUAREFEN.Common.Tool.Events.ErrorEventArgs args)
            {
                settingViewModel.DownloadMessage = "下载失败";
                settingViewModel.IsDownloading = false;
            };
            try
            {
                  // The MD5 and id come from the server's version record, and checkpoint files go
                  // to the shared checkpoint directory; any exception is rethrown unchanged to the
                  // caller.
                  await downloader.DownloadPublic(installerPath, downloadInfo.fileMd5, downloadInfo.id, cancellationTokenSource.Token, TeltaDexTempHelper.GetTeltaDexCheckpointDir());
            }
            catch (Exception)
            {
                throw;
            }
        }
    }
}
