/*
 * Backs the network diagnostic screen. On construction it fills four status rows, reads the app
 * and OS versions, and starts the checks against the host and port of the app's base URL without
 * waiting for them. The checks run one after another on worker threads; each finds its row by
 * localized title and stores a pass or fail in Result and a text in Desc, and a summary line and
 * tip are then set from the combined results. RestartCheck resets the rows and runs the checks
 * again. CancelCheck labels rows that still have no result as canceled and cancels the token, and
 * DownloadLog copies the day's diagnostic log to a chosen folder.
 */
using Caliburn.Micro;
using NLog;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using TeltaDex.Managers.Interfaces;
using TeltaDex.Modules.MainWindow.Helper;
using TeltaDex.Modules.MainWindow.ViewModels;
using TeltaDex.Modules.Settings.Helpers;
using TeltaDex.Modules.Settings.Models;
using TeltaDex.Properties;

namespace TeltaDex.Modules.Settings.ViewModels
{
    /// <summary>
    /// Exported to MEF under its own type so it can be resolved from the container; because the
    /// constructor starts network activity, every created instance runs a full diagnosis.
    /// </summary>
    [Export(typeof(NetworkDiagnosticViewModel))]
    public class NetworkDiagnosticViewModel : Screen
    {
        private string _netResult;
        private string _version;
        private string _windowsVersion;
        /// <summary>
        /// Starts true because the constructor begins a check immediately.
        /// </summary>
        private bool _isChecking = true;
        private ILogger _netLogger;
        /// <summary>
        /// Replaced on every CheckNetwork run; CancelCheck cancels whichever source is current at
        /// that moment.
        /// </summary>
        private CancellationTokenSource _cancellationTokenSource;
        private string _netTip;
        public string NetTip
        {
            get
            {
                return _netTip;
            }
            set
            {
                _netTip = value;
                NotifyOfPropertyChange(() => NetTip);
            }
        }
        public bool IsChecking
        {
            get
            {
                return _isChecking;
            }
            set
            {
                _isChecking = value;
                NotifyOfPropertyChange(() => IsChecking);
            }
        }
        public string NetResult
        {
            get
            {
                return _netResult;
            }
            set
            {
                _netResult = value;
                NotifyOfPropertyChange(() => NetResult);
            }
        }
        public string Version
        {
            get
            {
                return _version;
            }
            set
            {
                _version = value;
                NotifyOfPropertyChange(() => Version);
            }
        }
        public string WindowsVersion
        {
            get
            {
                return _windowsVersion;
            }
            set
            {
                _windowsVersion = value;
                NotifyOfPropertyChange(() => WindowsVersion);
            }
        }
        private ObservableCollection<NetStatusInfo> _netStatusList = new ObservableCollection<NetStatusInfo>();
        public ObservableCollection<NetStatusInfo> NetStatusList
        {
            get
            {
                return _netStatusList;
            }
            set
            {
                _netStatusList = value;
                NotifyOfPropertyChange(() => NetStatusList);
            }
        }
        /// <summary>
        /// InitData must come before CheckNetwork, because the checks locate rows by title and do
        /// nothing for a title that is not in the list.
        /// </summary>
        public NetworkDiagnosticViewModel()
        {
            _netLogger = IoC.Get<ILogManager>().NetDiagnosticLogger;
            GetVersions();
            InitData();
            CheckNetwork();
        }

        /// <summary>
        /// Declared async void, so callers cannot await it and its exceptions never reach them;
        /// every failure is handled by the catch blocks below.
        /// </summary>
        private async void CheckNetwork()
        {
            try
            {
                // Every row probes the platform address the app itself uses.
                string baseUrl = IoC.Get<MainViewModel>().WebUrlManager.BaseUrl;
                var server = new Uri(baseUrl);
                string ip = server.Host;
                int port = server.Port;
                // The token only stops Task.Run calls that have not started yet, so a probe
                // already running finishes and updates its row. A cancelled token makes the next
                // await throw OperationCanceledException, which skips the remaining probes and the
                // summary.
                this._cancellationTokenSource = new CancellationTokenSource();
                await Task.Run(() =>
                {
                    var item = NetStatusList.Where(p => p.Title == SettingResources.NetworkDiagnosisText).FirstOrDefault();
                    if (item != null)
                    {
                        // Result is nullable: null marks a row with no outcome yet, which
                        // CancelData relies on, and true or false records the probe's answer.
                        item.Result = NetworkDiagnosticHelper.CheckNetworkStatus(ip, port);
                        item.IsChecking = false;
                        if (item.Result == true)
                        {
                            item.Desc = SettingResources.NormalText ?? "";
                        }
                        else
                        {
                            item.Desc = SettingResources.NetworkErrorText ?? "";
                        }
                        // Holds the worker thread for one second before the next probe starts.
                        // Only the connection and DNS probes have this pause; the proxy and
                        // stability probes do not.
                        Thread.Sleep(1000);
                    }
                }, _cancellationTokenSource.Token);
               
                await Task.Run(() =>
                {
                    var item = NetStatusList.Where(p => p.Title == SettingResources.NetworkproxyText).FirstOrDefault();
                    if (item != null)
                    {
                        // Gets the full base URL rather than the host, because the proxy probe
                        // issues a request to it.
                        item.Result = NetworkDiagnosticHelper.CheckNetworkProxy(baseUrl);
                        item.IsChecking = false;
                        if (item.Result == true)
                        {
                            item.Desc = SettingResources.NormalText ?? "";
                        }
                        else

                        {
                            item.Desc = SettingResources.NetworkErrorText ?? "";
                        }
                    }
                }, _cancellationTokenSource.Token);

                await Task.Run(() =>
                {
                    var item = NetStatusList.Where(p => p.Title == SettingResources.DNSserviceText).FirstOrDefault();
                    if (item != null)
                    {
                        // Gets only the host, so the lookup covers the same name the other probes
                        // connect to.
                        item.Result = NetworkDiagnosticHelper.CheckDNSServer(ip);
                        item.IsChecking = false;
                        if (item.Result == true)
                        {
                            item.Desc = SettingResources.NormalText ?? "";
                        }
                        else
                        {
                            item.Desc = SettingResources.NetworkErrorText ?? "";
                        }
                        Thread.Sleep(1000);
                    }
                }, _cancellationTokenSource.Token);
                await Task.Run(() =>
                {
                    var item = NetStatusList.Where(p => p.Title == SettingResources.Serverstability).FirstOrDefault();
                    if (item != null)
                    {
                        // The helper returns text rather than a flag, so Result is derived by
                        // comparing that text with the same Resources strings the helper returned.
                        // The good text maps to true, and the poor or unavailable text maps to
                        // false.
                        item.Desc = NetworkDiagnosticHelper.CheckNetworkStabilityBySocket(ip, port);
                        item.IsChecking = false;

                        if (item.Desc == Resources.PoorText)
                        {
                            item.Result = false;
                        }
                        else if (item.Desc == Resources.GoodText)
                        {
                            item.Result = true;
                        }
                        else
                        {
                            item.Result = false;
                        }

                    }
                }, _cancellationTokenSource.Token);
                // A null Result also counts as a failure here, since null != true. The summary has
                // three cases: all rows pass; only the stability row fails (connected but slow);
                // or anything else (a connection problem). Example: status, proxy and DNS pass and
                // stability is poor, so exactly one row fails, it is the stability row, and the
                // slow-speed text is shown.
                if (NetStatusList.Where(p => p.Result != true).Any())
                {
                    var item = NetStatusList.Where(p => p.Title == SettingResources.Serverstability).FirstOrDefault();
                    if (NetStatusList.Where(p => p.Result != true).Count() == 1 && item != null)
                    {
                        // Exactly one row failed. If it is the stability row the connection itself
                        // works; otherwise one of the other three probes failed.
                        if (item.Result != true)
                        {
                            NetResult = "网络连接正常";
                            NetTip = "当前网速过慢，可能影响软件使用";
                        }
                        else
                        {
                            NetResult = "网络连接异常";
                            NetTip = "网络连接好像有点问题，请按照上方的指引尝试解决";
                        }
                    }
                    else
                    {
                        NetResult = "网络连接异常";
                        NetTip = "网络连接好像有点问题，请按照上方的指引尝试解决";
                    }
                }
                else
                {
                    NetResult = "网络连接正常";
                    NetTip = "若仍然无法连接到网络，请联系企业的网络管理员";
                }
                // Reached only when all four awaits complete; after a cancellation IsChecking is
                // left to CancelCheck, which has already cleared it.
                IsChecking = false;
            }
            catch (OperationCanceledException exCancel)
            {
                // A cancellation is only logged, with no message box, and the rows keep the
                // canceled text CancelData gave them.
                _netLogger.Error("取消: " + exCancel.Message);
            }
            catch (Exception ex)
            {
                _netLogger.Error("Error: " + ex.Message);
                // Any other failure, such as a base URL that the Uri constructor rejects, is
                // logged and shown to the user, and IsChecking keeps its current value.
                NewMessageBox.Show(ex.Message, "", MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }

        /// <summary>
        /// Takes the app version from VersionHelper and maps Environment.OSVersion to a display
        /// name: the Win32Windows family by minor number and the NT family by major number. Every
        /// NT version with major 10 shows as Windows 10, and unlisted numbers show as Unknown. Any
        /// other platform leaves WindowsVersion unchanged.
        /// </summary>
        private void GetVersions()
        {
            Version = VersionHelper.GetCurrentVersion();
            //获取当前操作系统的版本信息
            var os = Environment.OSVersion;
            var version = os.Version;
            //判断系统平台信息
            if (os.Platform == PlatformID.Win32Windows)//桌面操作系统
            {
                switch (version.Minor)
                {
                    case 0:
                        WindowsVersion = "Windows 95";
                        break;
                    case 10:
                        if (version.Revision.ToString() == "2222A")
                            WindowsVersion = "Windows 98 SE";
                        else if (version.Revision.ToString() == "2183")
                            WindowsVersion = "Windows 98";
                        else
                            WindowsVersion = "Unknown";
                        break;
                    case 90:
                        WindowsVersion = "Windows ME";
                        break;
                    default:
                        WindowsVersion = "Unknown";
                        break;
                }
            }
            else if (os.Platform == PlatformID.Win32NT)
            {
                switch (version.Major)
                {
                    case 3:
                        WindowsVersion = "Windows NT 3.51";
                        break;
                    case 4:
                        WindowsVersion = "Windows NT 4.0";
                        break;
                    case 5:
                        if (version.Minor == 0)
                            WindowsVersion = "Windows 2000";
                        else if (version.Minor == 1)
                            WindowsVersion = "Windows XP";
                        else if (version.Minor == 2)
                            WindowsVersion = "Windows Server 2003";
                        else
                            WindowsVersion = "Unknown";
                        break;
                    case 6:
                        if (version.Minor == 0)
                            WindowsVersion = "Windows Vista";
                        else if (version.Minor == 1)
                            WindowsVersion = "Windows 7";
                        else if (version.Minor == 2)
                            WindowsVersion = "Windows 8";
                        else if (version.Minor == 3)
                            WindowsVersion = "Windows 8.1";
                        else
                            WindowsVersion = "Unknown";
                        break;
                    case 10:
                        WindowsVersion = "Windows 10";
                        break;
                    default:
                        WindowsVersion = "Unknown";
                        break;
                }
            }
        }

        /// <summary>
        /// Resets the summary to the in-progress texts and builds a new list with four rows in
        /// fixed order. The titles here must be the same resource strings that CheckNetwork matches
        /// on.
        /// </summary>
        private void InitData()
        {
            NetResult = SettingResources.undergoingdiagnosisText ?? "";
            NetTip = SettingResources.NetworkdiagnosisTip ?? "";
            NetStatusList = new ObservableCollection<NetStatusInfo>();
            NetStatusInfo networkDiagnosis = new NetStatusInfo();
            networkDiagnosis.Title = SettingResources.NetworkDiagnosisText ?? "";
            networkDiagnosis.Desc = SettingResources.undergoingdiagnosisText ?? "";
            NetStatusList.Add(networkDiagnosis);

            NetStatusInfo networkProxyDiagnosis = new NetStatusInfo();
            networkProxyDiagnosis.Title = SettingResources.NetworkproxyText ?? "";
            networkProxyDiagnosis.Desc = SettingResources.undergoingdiagnosisText ?? "";
            NetStatusList.Add(networkProxyDiagnosis);

            NetStatusInfo DNSServiceDiagnosis = new NetStatusInfo();
            DNSServiceDiagnosis.Title = SettingResources.DNSserviceText ?? "";
            DNSServiceDiagnosis.Desc = SettingResources.undergoingdiagnosisText ?? "";
            NetStatusList.Add(DNSServiceDiagnosis);

            NetStatusInfo serverstabilityDiagnosis = new NetStatusInfo();
            serverstabilityDiagnosis.Title = SettingResources.Serverstability ?? "";
            serverstabilityDiagnosis.Desc = SettingResources.undergoingdiagnosisText ?? "";
            NetStatusList.Add(serverstabilityDiagnosis);
        }
        /// <summary>
        /// Sets every row back to no result with the in-progress text and starts a fresh run with a
        /// new token source. The existing rows are reused rather than rebuilt, so the NetStatusList
        /// instance stays the same.
        /// </summary>
        public void RestartCheck()
        {
            IsChecking = true;
            NetResult = SettingResources.undergoingdiagnosisText ?? "";
            NetTip = SettingResources.NetworkdiagnosisTip ?? "";
            foreach (var item in NetStatusList)
            {
                item.Result = null;
                item.IsChecking = true;
                item.Desc = SettingResources.undergoingdiagnosisText ?? "";
            }
            CheckNetwork();
        }
        /// <summary>
        /// CancelData runs first and labels every row that still has no Result; cancelling the
        /// token then stops the probes that have not started.
        /// </summary>
        public void CancelCheck()
        {
            IsChecking = false;
            CancelData();
            if (_cancellationTokenSource != null)
            {
                _cancellationTokenSource.Cancel();
            }
        }

        private void CancelData()
        {
            IsChecking = false;
            // ToList never returns null, so the count test alone decides. The summary texts change
            // only when at least one row still had no result, so a finished diagnosis keeps its
            // summary.
            var list = NetStatusList.Where(p => p.Result == null).ToList();
            if (list != null && list.Count > 0)
            {
                list.ForEach(info =>
                {
                    info.IsChecking = false;
                    info.Desc = SettingResources.NetworkDiagnosticCanceled ?? "";
                });
                NetResult = SettingResources.ResultText ?? "";
                NetTip = SettingResources.NetworkDiagnosticIncomplete ?? "";
            }
        }
        /// <summary>
        /// Copies the current day's log into the chosen folder as NetDiagnostic_ plus the date,
        /// overwriting any file of that name. The log is looked up by a yyyy-MM-dd file name under
        /// NetDiagnosticLog in the app folder. Closing the dialog without OK does nothing, and any
        /// I/O error is shown in a message box.
        /// </summary>
        public void DownloadLog()
        {
            try
            {
                System.Windows.Forms.FolderBrowserDialog folder = new System.Windows.Forms.FolderBrowserDialog();
                folder.Description = "请选择保存路径文件夹";
                folder.ShowNewFolderButton = false;
                System.Windows.Forms.DialogResult result = folder.ShowDialog();
                if (result == System.Windows.Forms.DialogResult.OK)
                {
                    string folderPath = folder.SelectedPath;
                    if (folderPath != null)
                    {
                        string originLogPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "NetDiagnosticLog/" + DateTime.Now.ToString("yyyy-MM-dd") + ".log");
                        if (File.Exists(originLogPath))
                        {
                            string filename = "NetDiagnostic_" + DateTime.Now.ToString("yyyy-MM-dd") + ".log";
                            string toFilePath = Path.Combine(folderPath, filename);
                            File.Copy(originLogPath, toFilePath, true);
                            // NewMessageBox.Show returns a bool here; true opens Explorer on the
                            // target folder.
                            if (NewMessageBox.Show(filename + "日志文件下载完成，是否查看？", "提示", MessageBoxButton.OKCancel, MessageBoxImage.Information))
                            {
                                Process.Start("explorer.exe", folderPath);
                            }
                        }
                        else
                        {
                            NewMessageBox.Show("没有产生有效的日志文件", "", MessageBoxButton.OK, MessageBoxImage.Information);
                        }
                    }
                    else
                    {
                        NewMessageBox.Show("未选择有效路径", "", MessageBoxButton.OK, MessageBoxImage.Information);
                    }
                }
            }
            catch (Exception ex)
            {
                NewMessageBox.Show("下载日志出错:" + ex.Message, "", MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }
    }
}
