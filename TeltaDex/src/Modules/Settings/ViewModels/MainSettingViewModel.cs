/*
 * Backs the settings screen: it holds the auto-update, background-download and region switches,
 * saving the first two to AppSettings, and drives the self-update flow. OpenUpdateCheck shows the
 * update dialog, builds the installer path from the chosen version and hands it to StartUpdate,
 * which downloads through TeltaDexUpdateManager, runs UpdateCheck and only then launches the
 * installer silently. The view model also listens for UpdateAppMessage; when an app reports a
 * finished update, its entry leaves AppUpdateList, ShowList is recomputed and the app's downloaded
 * archive is deleted. Cancel and re-download requests are matched by name against
 * MainViewModel.UserFunctions and routed to that app's Actuator.
 */
using Caliburn.Micro;
using QUAREFEN.Common.Tool;
using QUAREFEN.Common.Tool.Implementations;
using QUAREFEN.Common.Tool.WebAPI;
using TeltaDex.Managers;
using TeltaDex.Managers.Interfaces;
using TeltaDex.Messages;
using TeltaDex.Modules.MainWindow.Helper;
using TeltaDex.Modules.Settings.Models;
using TeltaDex.Modules.Update;
using TeltaDex.Modules.Update.ViewModels;
using TeltaDex.Properties;
using NLog;
using Syncfusion.Windows.Tools.Controls;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using TeltaDex.Modules.MainWindow.ViewModels;

namespace TeltaDex.Modules.Settings.ViewModels
{
    /// <summary>
    /// Exported to the container so IoC.Get&lt;MainSettingViewModel&gt;() can resolve it, which
    /// HandleAsync relies on to refresh ShowList; IHandle lets the event aggregator deliver
    /// UpdateAppMessage once the constructor subscribes.
    /// </summary>
    [Export(typeof(MainSettingViewModel))]
    public class MainSettingViewModel : Screen,
        IHandle<UpdateAppMessage>
    {
        private IWindowManager _windowManager;

        private ILogger _logger;
        private ILogger _systemLogger;

        private bool _teltadexAutoUpdate = true; // 是否自动更新
        private string _teltadexVersion; // 当前版本
        /// <summary>
        /// Created once and passed to every StartUpdate download; nothing in this class cancels or
        /// replaces it.
        /// </summary>
        private CancellationTokenSource _teltadexcancellationTokenSource = new CancellationTokenSource(); // 软件更新取消操作
        private string _downloadMessage = ""; // 下载消息提示
        private bool _isDownloading;
        private string _downloadErrorMessage = ""; // 下载过程中的异常错误消息提示
        public bool _showList;
        private string _AppSavePath = "";
        private bool _checkInstallPath = true;
        private bool _isdownloadAppBackground = true;
        private bool _isenableShowNotification = true;
        /// <summary>
        /// Backing field for AppUpdateList; UpdateShowList reads its Count directly.
        /// </summary>
        public ObservableCollection<AppBackUpdateInfo> _appUpdateList = new ObservableCollection<AppBackUpdateInfo>();

        private IEventAggregator _eventAggregator;
        private LocationType _locationType;

        public LocationType SelectedLocationType
        {
            get { return _locationType; }
            // Every assignment reconfigures AliYunOSSHelper's region, including the one made in
            // the constructor; any value other than China selects the international setting.
            set
            {
                _locationType = value;
                if (value == LocationType.China)
                {
                    AliYunOSSHelper.SetChinaLocation();
                }
                else
                {
                    AliYunOSSHelper.SetInternational();
                }
                NotifyOfPropertyChange(() => SelectedLocationType);
            }
        }


        /// <summary>
        /// 显示后台More列表
        /// </summary>
        public bool ShowList
        {
            get { return _showList; }
            set
            {
                _showList = value;
                NotifyOfPropertyChange(() => ShowList);
            }
        }

        /// <summary>
        /// 应用程序更新List
        /// </summary>
        public ObservableCollection<AppBackUpdateInfo> AppUpdateList
        {
            get { return _appUpdateList; }
            set
            {
                _appUpdateList = value;
                NotifyOfPropertyChange(() => AppUpdateList);
            }
        }
        /// <summary>
        /// ShowList does not follow the collection by itself, so this must be called after entries
        /// are added or removed; for example, removing the last entry leaves Count at 0 and sets
        /// ShowList to false.
        /// </summary>
        public void UpdateShowList()
        {
            if(_appUpdateList.Count>0)
            {
                ShowList = true;
            }
            else
            {
                ShowList = false;
            }
        }

        /// <summary>
        /// 系统是否自动更新
        /// </summary>
        public bool TeltadexAutoUpdate
        {
            get { return _teltadexAutoUpdate; }
            set
            {
                // Each assignment writes and saves the setting, so the constructor sets the field
                // directly to avoid saving the value it just loaded.
                _teltadexAutoUpdate = value;

                Properties.AppSettings.Default.TeltadexAutoUpdate = value;
                Properties.AppSettings.Default.Save();

                NotifyOfPropertyChange(() => TeltadexAutoUpdate);
            }
        }

        /// <summary>
        /// 当前软件版本
        /// 格式：0.0.0.0000
        /// </summary>
        public string TeltadexVersion
        {
            get { return _teltadexVersion; }
            set
            {
                _teltadexVersion = value;
                NotifyOfPropertyChange(() => TeltadexVersion);
            }
        }

        /// <summary>
        /// 软件是否正在下载中
        /// </summary>
        public bool IsDownloading
        {
            get { return _isDownloading; }
            set
            {
                _isDownloading = value;
                NotifyOfPropertyChange(() => IsDownloading);
            }
        }

        /// <summary>
        /// 下载消息提示
        /// </summary>
        public string DownloadMessage
        {
            get { return _downloadMessage; }
            set
            {
                _downloadMessage = value;
                NotifyOfPropertyChange(() => DownloadMessage);
            }
        }

        public bool IsDownloadAppBackground
        {
            get { return _isdownloadAppBackground; }
            set
            {
                // Persisted to AppUpdateBackground on every assignment, the same way
                // TeltadexAutoUpdate is.
                _isdownloadAppBackground = value;
                Properties.AppSettings.Default.AppUpdateBackground = value;
                Properties.AppSettings.Default.Save();

                NotifyOfPropertyChange(() => IsDownloadAppBackground);
            }
        }

        /// <summary>
        /// 下载过程中的网络异常错误提示消息
        /// </summary>
        public string DownloadErrorMessage
        {
            get { return _downloadErrorMessage; }
            set
            {
                _downloadErrorMessage = value;
                NotifyOfPropertyChange(() => DownloadErrorMessage);
            }
        }

        public MainSettingViewModel()
        {
            // Fields are assigned directly rather than through their setters so that loading
            // values does not write them back to AppSettings.
            _windowManager = IoC.Get<IWindowManager>();


            _teltadexVersion = VersionHelper.GetCurrentVersion();
            _teltadexAutoUpdate = Properties.AppSettings.Default.TeltadexAutoUpdate; // 是否自动更新

            //是否自动下载
            if (Properties.AppSettings.Default.AppUpdateBackground == true)
            {
                // A stored true is reset to false and saved, so after construction both the
                // setting and _isdownloadAppBackground are false until the setter is used.
                Properties.AppSettings.Default.AppUpdateBackground = false;
                Properties.AppSettings.Default.Save();
            }
            _isdownloadAppBackground = Properties.AppSettings.Default.AppUpdateBackground;

            _eventAggregator = IoC.Get<IEventAggregator>();
            // Subscribing on the published thread means HandleAsync runs on whatever thread
            // publishes the message, which is why it marshals its work to the dispatcher.
            _eventAggregator.SubscribeOnPublishedThread(this);

            // Goes through the property rather than the field so AliYunOSSHelper's region is
            // configured as soon as the view model is built.
            SelectedLocationType = GetLocation();
        }

        /// <summary>
        /// 打开更新页面
        /// </summary>
        public async void OpenUpdateCheck()
        {
            DownloadErrorMessage = "";
            var updateDetailViewModel = new UpdateDetailViewModel();
            // Reading Result waits here until the dialog closes; only a true result continues,
            // while false or null does nothing.
            var result = _windowManager.ShowDialogAsync(updateDetailViewModel).Result;

            if (result == true)
            {
                // With versionName "1.2.3" this gives TeltadexUpdate_1.2.3.exe inside the
                // install-package directory; RunInstaller later uses this file name without its
                // extension as the process name, so the two formats must stay in step.
                var InstallerName = "TeltadexUpdate_" + updateDetailViewModel.InstallerVersion.versionName + ".exe";
                var InstallerPath = TeltaDexTempHelper.GetTeltaDexAppInstallPackageDir("TeltaDex", "");
                InstallerPath = Path.Combine(InstallerPath, InstallerName);
                await StartUpdate(updateDetailViewModel.InstallerVersion, InstallerPath);

            }
        }

        /// <summary>
        /// 系统下载更新
        /// </summary>
        public async Task StartUpdate(VersionInfo InstallerVersion, string InstallerPath)
        {
            IsDownloading = true;
            DownloadErrorMessage = "";
            try
            {
                // This instance is passed to the manager together with the shared token source.
                await IoC.Get<TeltaDexUpdateManager>().TryDownloadInstaller(InstallerVersion, InstallerPath, _teltadexcancellationTokenSource, this);
                // The installer runs only when the download returned without throwing and both
                // self-checks pass.
                if (UpdateCheck())
                {
                    RunInstaller(InstallerPath);
                }
            }
            catch (System.Net.WebException ex)
            {
                // Any exception, WebException included, ends up in DownloadErrorMessage with the
                // resource prefix, and the installer is not started.
                this.DownloadErrorMessage = TeltaDex.Properties.Resources.UpdateErrorText + ":" + ex.Message;
            }
            catch (Exception ex)
            {
                this.DownloadErrorMessage = TeltaDex.Properties.Resources.UpdateErrorText + ":" + ex.Message;
            }

        }

        /// <summary>
        /// 感应器升级自检
        /// </summary>
        private bool UpdateCheck()
        {
            string Message = "";
            // AppUpdateCheck runs first and RTPCUpdateCheck only if it passes; the helper fills
            // Message through ref, and the first failure shows that text with the ManuallyUpdate
            // hint and returns false.
            if (!UpdateHelper.AppUpdateCheck(ref Message))
            {
                NewMessageBox.Show(Message + "，" + TeltaDex.Properties.Resources.ManuallyUpdate, Resources.Tip ?? "", MessageBoxButton.OK, MessageBoxImage.Information);
                return false;
            }
            else if (!UpdateHelper.RTPCUpdateCheck(ref Message))
            {
                NewMessageBox.Show(Message + "，" + TeltaDex.Properties.Resources.ManuallyUpdate, Resources.Tip ?? "", MessageBoxButton.OK, MessageBoxImage.Information);
                return false;
            }

            return true;
        }

        /// <summary>
        /// 运行安装程序
        /// </summary>
        /// <param name="InstallerPath"></param>
        private void RunInstaller(string InstallerPath)
        {
            // Check if the installer process is running
            string InstallerRunningName = Path.GetFileNameWithoutExtension(InstallerPath);
            // For TeltadexUpdate_1.2.3.exe the name searched is TeltadexUpdate_1.2.3; any match
            // means an installer is already running, so a tip is shown on the UI thread and
            // nothing else changes.
            Process[] Installerprocesses = Process.GetProcessesByName(InstallerRunningName ?? "");

            if (Installerprocesses.Length > 0)
            {
                Execute.OnUIThread(() =>
                {
                    NewMessageBox.Show(TeltaDex.Properties.Resources.InstallerRuningText ?? "", Resources.Tip ?? "", MessageBoxButton.OK, MessageBoxImage.Information);
                });

                return;
            }

            // The new-version flag is cleared and saved only on the path that actually launches
            // the installer.
            Properties.AppSettings.Default.UpdateHaveNewVersion = false;
            Properties.AppSettings.Default.Save();

            using Process InstallerProcess = new Process();
            InstallerProcess.StartInfo.FileName = InstallerPath;
            // The arguments ask the installer to run silently without message boxes; the using
            // declaration disposes the Process object at method exit, which releases the handle
            // but does not stop the installer.
            InstallerProcess.StartInfo.Arguments = "/silent /suppressmsgboxes";
            InstallerProcess.Start();
        }

        /// <summary>
        /// 清除缓存
        /// </summary>
        public void CleanCache()
        {
            var cacheViewModel = new CleanCacheViewModel();
            // The dialog task is not awaited, so this method returns as soon as the dialog is
            // opened.
            _windowManager.ShowDialogAsync(cacheViewModel);
        }

        /// <summary>
        /// 重置后台下载信息
        /// </summary>
        public void OpenResetDownload()
        {
            var reset = new ResetDownloadInfoViewModel();
            _windowManager.ShowDialogAsync(reset);
        }

        public LocationType GetLocation()
        {
            // BaseUtcOffset ignores daylight saving, so any zone at UTC+8 returns China and every
            // other offset, such as +9 or 0, returns International.
            if (TimeZoneInfo.Local.BaseUtcOffset == TimeSpan.FromHours(8))
            {
                return LocationType.China;
            }
            else
            {
                return LocationType.International;
            }
        }

        /// <summary>
        /// 打开官方网站
        /// </summary>
        public void OpenWeb()
        {
            string websiteUrl = "";
            // Language "en" picks the English page and any other value the Chinese page.
            if (App.Language == "en")
            {
                websiteUrl = "http://www.product-site.example/en/index.html";
            }
            else
            {
                websiteUrl = "http://www.product-site.example/cn/index.html";
            }

            if (!string.IsNullOrEmpty(websiteUrl))
            {
                try
                {
                    // UseShellExecute must be true for a URL to open in the default browser on
                    // .NET Core, where the default is false; failures are only logged, not shown
                    // to the user.
                    Process.Start(new ProcessStartInfo
                    {
                        FileName = websiteUrl,
                        UseShellExecute = true
                    });
                }
                catch (Exception e)
                {
                    IoC.Get<ILogManager>().SystemLogger.Error("无法打开URL: " + e.Message);
                }
            }
        }

        /// <summary>
        /// 技术支持
        /// </summary>
        public void OpenSupport()
        {
            string websiteUrl = "";
            if (App.Language == "en")
            {
                // Same language choice and shell launch as OpenWeb, pointing at the support page.
                websiteUrl = "http://www.product-site.example/en/technicalSupport.html";
            }
            else
            {
                websiteUrl = "http://www.product-site.example/cn/technicalSupport.html";
            }

            if (!string.IsNullOrEmpty(websiteUrl))
            {
                try
                {
                    Process.Start(new ProcessStartInfo
                    {
                        FileName = websiteUrl,
                        UseShellExecute = true
                    });
                }
                catch (Exception e)
                {
                    IoC.Get<ILogManager>().SystemLogger.Error("无法打开URL: " + e.Message);
                }
            }
        }

        /// <summary>
        /// 网络诊断
        /// </summary>
        public void NetDiagnostic()
        {
            var networkDiagnosticViewModel = new NetworkDiagnosticViewModel();
            IoC.Get<IWindowManager>().ShowDialogAsync(networkDiagnosticViewModel);
        }

        /// <summary>
        /// 取消单个后台下载更新
        /// </summary>
        /// <param name="name">App名称</param>
        public void CancelAppBackUpdate(string name)
        {
            // Both lookups take the first item whose title or name equals the given name; if no
            // app matches, nothing changes, even when a list entry exists.
            var BackFunctionInfo = IoC.Get<MainViewModel>().UserFunctions.Where(p => p.Title == name).FirstOrDefault();

            var item = AppUpdateList.Where(p => p.Name == name).FirstOrDefault();

            if (BackFunctionInfo != null)
            {
                BackFunctionInfo.appDetailViewModel.Actuator.CancelBackUpdate();  
                if (item != null)
                {
                    // The entry is marked cancelled and no longer downloading so the list shows
                    // the cancelled label.
                    item.IsCancel = true;
                    item.DownloadLabel = Resources.DonwloadCanceled;
                    item.IsDownloading = false;
                }
            }
        }

        /// <summary>
        /// 重新下载后台App
        /// </summary>
        /// <param name="name"></param>
        public void ReDownloadBackApp(string name)
        {
            var BackFunctionInfo = IoC.Get<MainViewModel>().UserFunctions.Where(p => p.Title == name).FirstOrDefault();

            var item = AppUpdateList.Where(p => p.Name == name).FirstOrDefault();

            // Both the app and its list entry must exist; progress is reset to 0 before the
            // download restarts with reDownload set.
            if (BackFunctionInfo != null && item != null)
            {
                item.InstallProgress = 0;
                BackFunctionInfo.appDetailViewModel.Actuator.BackgroundDownloadUpdate(item,reDownload: true);  
            }

        }

        public Task HandleAsync(UpdateAppMessage message, CancellationToken cancellationToken)
        {
            // Only messages with IsUpdate set do anything; others are ignored.
            if (message.IsUpdate)
            {
                // The bound ObservableCollection must change on the UI thread, so the work is
                // queued on the dispatcher and the method returns a completed task without waiting
                // for it.
                Application.Current.Dispatcher.InvokeAsync(() =>
                {
                    var BackFunctionInfo = IoC.Get<MainViewModel>().UserFunctions.Where(p => p.Title == message.AppName).FirstOrDefault();

                    var appUpdateInfo = AppUpdateList.Where(p => p.Name == message.AppName).FirstOrDefault();
                    // Without a matching list entry nothing happens, including no archive
                    // deletion; with one, the entry is removed, ShowList is refreshed on the
                    // exported instance and the archive is deleted only if the app is still found.
                    if (appUpdateInfo != null)
                    {
                        AppUpdateList.Remove(appUpdateInfo);
                        IoC.Get<MainSettingViewModel>().UpdateShowList();
                        if (BackFunctionInfo != null)
                        {
                            BackFunctionInfo.appDetailViewModel.Actuator.DeleteBackUpdateZip(appUpdateInfo);
                        }
                    }
                }
                );

            }

            return Task.CompletedTask;
        }

    }
}
