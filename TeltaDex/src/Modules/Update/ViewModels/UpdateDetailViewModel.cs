/*
 * Update screen that shows a busy indicator while it checks the server for a newer version once
 * its view is ready. The check runs on a worker task after a two-second wait. A result fills
 * InstallerVersion, UpdateDetails and InstallerPath; no result sets UpdateText to the "already
 * latest" message. Download and Close only close the screen with a true or false result, so the
 * caller decides what to do and reads InstallerPath and InstallerVersion from here. Failures are
 * written to both loggers, shown in a message box, and close the screen.
 */
using Caliburn.Micro;
using QUAREFEN.Common.Tool.Delegates;
using QUAREFEN.Common.Tool.Events;
using QUAREFEN.Common.Tool.Helpers;
using QUAREFEN.Common.Tool.Implementations;
using QUAREFEN.Common.Tool.WebAPI;
using System;
using System.ComponentModel.Composition;
using System.Threading;
using System.Threading.Tasks;
using TeltaDex.Interface;
using TeltaDex.Managers;
using TeltaDex.Managers.Interfaces;
using TeltaDex.Modules.MainWindow.Helper;
using TeltaDex.Properties;

namespace TeltaDex.Modules.Update.ViewModels
{
    /// <summary>
    /// 升级界面
    /// </summary>
    [Export]
#pragma warning disable CS0101 // 命名空间中已包含“UpdateDetailViewModel”的定义
    [Export(typeof(UpdateDetailViewModel))]
#pragma warning restore CS0101 // 命名空间中已包含“UpdateDetailViewModel”的定义
    public class UpdateDetailViewModel : Screen, IBusyIndicatorWindow
    {

        /// <summary>
        /// 安装包路径
        /// </summary>
        public string InstallerPath { get; set; }
        private bool _isBusy = false;
        private bool _downloading = false;
        /// <summary>
        /// 服务器的安装包信息
        /// </summary>
        private VersionInfo _installerVersion;
        public VersionInfo InstallerVersion
        {
            get
            {
                return _installerVersion;
            }
            set
            {
                _installerVersion = value;
                NotifyOfPropertyChange(() => InstallerVersion);
            }
        }

        public string UpdateText
        {
            get
            {
                return _updateText;
            }
            set
            {
                _updateText = value;
                NotifyOfPropertyChange(() => UpdateText);
            }
        }
        /// <summary>
        /// 忙碌窗体显示消息
        /// </summary>
        public string BusyMessage
        {
            get
            {
                return _busyMessage;
            }
            set
            {
                _busyMessage = value;
                NotifyOfPropertyChange(() => BusyMessage);
            }
        }
        public bool IsBusy
        {
            get
            {
                return _isBusy;
            }
            set
            {
                _isBusy = value;
                NotifyOfPropertyChange(() => IsBusy);
            }
        }
        string _busyMessage = "";
        string _updateText = "";
        string _buttonContent = AppResources.UpdateText;
        public string ButtonContent
        {
            get { return _buttonContent; }
            set
            {
                _buttonContent = value;
                NotifyOfPropertyChange(() => ButtonContent);
            }
        }
        private bool _cancelCheck = true;
        public CancellationTokenSource _tokenSource;

        private string _updateDetails = "";
        public string UpdateDetails
        {
            get
            {
                return _updateDetails;
            }
            set
            {
                _updateDetails = value;
                this.NotifyOfPropertyChange("UpdateDetails");
            }
        }

        /// <summary>
        /// The base call runs first; the version check is started but not awaited, because
        /// TryGetVersion is async void.
        /// </summary>
        protected override void OnViewReady(object view)
        {
            base.OnViewReady(view);

            TryGetVersion();
        }

        /// <summary>
        /// Closing with true tells the caller the user chose to download; Close below passes false.
        /// </summary>
        public async void Download()
        {
            await this.TryCloseAsync(true);
        }
        public async void Close()
        {
            await this.TryCloseAsync(false);
        }

        /// <summary>
        /// Being async void, this method must catch its own failures; the try block below catches
        /// any exception thrown by the check.
        /// </summary>
        private async void TryGetVersion()
        {
            this.IsBusy = true;
            this.BusyMessage = AppResources.Retrievinginformation + "....";

            try
            {
                await Task.Run(() =>
                {
                    // Runs on the worker thread, so the busy message stays up for at least two
                    // seconds before the server is asked.
                    Thread.Sleep(2000);
                    var versionInfo = IoC.Get<TeltaDexUpdateManager>().TeltadexVersionCheck();

                    // Null means either no newer version exists or the local version could not be
                    // read.
                    if (versionInfo != null)
                    {
                        this.InstallerVersion = versionInfo;
                        this.UpdateDetails = versionInfo.versionDetailInfo;

                        // For versionName "2.1.0" the file is "TeltaDex_2.1.0.exe" in the
                        // installer directory.
                        this.InstallerPath = System.IO.Path.Combine(TeltaDexTempHelper.GetTeltaDexAppInstallPackageDir("TeltaDexInstaller", ""), "TeltaDex_" + versionInfo.versionName + ".exe");
                    }
                    else
                    {
                        this.UpdateText = AppResources.AlreadyLatestVersion;
                    }
                });
            }
            catch (Exception ex)
            {
                // The busy text is cleared before the error message box appears.
                this.BusyMessage = "";
                IoC.Get<ILogManager>().SystemLogger.Error(ex.Message);
                IoC.Get<ILogManager>().Logger.Error(ex.Message);
                this.UpdateText = AppResources.GetVersionError;
                NewMessageBox.Show(ex.Message, "", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information, 180d, 360d);
                // Closed without a dialog result and without awaiting, so the caller does not see
                // a true result from Download.
                this.TryCloseAsync();
            }

            // Runs after both the success and the failure paths, because the catch block does not
            // rethrow.
            this.IsBusy = false;
        }
    }
}
