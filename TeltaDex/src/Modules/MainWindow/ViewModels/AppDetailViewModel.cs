/*
 * Backs the detail page of one tool. The constructor turns a SoftwareInfo into display properties
 * (title, tags, icon, shots, background path) and builds an AppActuator. The actuator's download
 * and update events are handled here, and they switch the Downloading, Installing, Installed and
 * related flags that the view binds to. User actions (install, open, select version, uninstall,
 * cancel, offline install) first check login or the main window's force-update state, then hand
 * the work to the actuator. On activation and on two aggregator messages, version strings are
 * fetched on worker threads and pushed into Info, LatestVersion and MrtdInfo.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Documents;
using Caliburn.Micro;
using TeltaDex.Modules.MainWindow.Models;
using TeltaDex.Managers;
using Newtonsoft.Json.Linq;
using TeltaDex.Modules.Settings.Models;
using TeltaDex.Modules.Settings.ViewModels;
using TeltaDex.Modules.MainWindow.Views;
using TeltaDex.Modules.SubModules.RemoteApps.Apps.MRTD.Messages;
using TeltaDex.Modules.MainWindow.Helper;
using System.Diagnostics;
using System.Windows.Media.Imaging;
using QUAREFEN.Common.Tool.WebAPI;
using QUAREFEN.Common.Tool;
using TeltaDex.Modules.SubModules.RemoteApps.Apps.MRTD.ViewModels;
using QUAREFEN.Common.Tool.Helpers;
using TeltaDex.Modules.SubModules.Apps.ViewModels;
using TeltaDex.Messages;
using TeltaDex.Modules.SubModules.Apps.Views;
using System.Windows.Media;
using Svg;

namespace TeltaDex.Modules.MainWindow.ViewModels
{
    public class AppTag
    {
        public string Title { get; set; }

        public AppTag(string title)
        {
            this.Title = title;
        }
    }
    /// <summary>
    /// One screenshot entry. ImagePath is typed object and takes each element of software.images as
    /// is. A new Shot starts with a relative path to the generic background image.
    /// </summary>
    public class Shot
    {
        public object ImagePath { get; set; } = "AppInfo\\f-bg.png";
    }
    /// <summary>
    /// Receives MRTDUpdatedMessage and UpdateAppinfoMessage from the shared event aggregator. It
    /// subscribes in its constructor, so an instance gets these messages only once it is
    /// constructed.
    /// </summary>
    public class AppDetailViewModel : Screen, IHandle<MRTDUpdatedMessage>, IHandle<UpdateAppinfoMessage>
    {
        private bool _downloading;
        private bool _installing;
        private double _installProgress;
        private bool _installed;
        private bool _canUpdate;
        private bool _haveNewVersion;
        private string _info;
        private string _mrtdInfo;
        private string _latestVersion;
        private string _mrtdLatestVersion;
        private string _updateLog;
        private bool _forceUpdate;

        /// <summary>
        /// When false, MRTDUpdatedMessage is ignored and MrtdInfo is not refreshed.
        /// </summary>
        public bool NeedMRTD { get; set; }
        /// <summary>
        /// Computed from Title on every read and true for "vcarem" or "vcardas2" in any letter
        /// case; assigning it has no effect. The constructor applies the same test when it builds
        /// the actuator.
        /// </summary>
        public bool NeedCompiler
        {
            get
            {
                return this.Title.ToLower() == "vcarem" || this.Title.ToLower() == "vcardas2";
            }
            set { }
        }
        public bool OfflineInstall { get; set; }

        public BitmapImage Icon { get; set; }

        public string BackgroundImgPath { get; set; }

        public string Title { get; set; }

        public string Info
        {
            get { return _info; }
            set
            {
                _info = value;
                NotifyOfPropertyChange("Info");
            }
        }

        public string MrtdInfo
        {
            get { return _mrtdInfo; }
            set
            {
                _mrtdInfo = value;
                NotifyOfPropertyChange("MrtdInfo");
            }
        }

        public string LatestVersion
        {
            get { return _latestVersion; }
            set
            {
                _latestVersion = value;
                NotifyOfPropertyChange("LatestVersion");
            }
        }

        public string MrtdLatestVersion
        {
            get { return _mrtdLatestVersion; }
            set
            {
                _mrtdLatestVersion = value;
                NotifyOfPropertyChange("MrtdLatestVersion");
            }
        }

        private bool _mainButtonEnable = true;

        public bool MainButtonEnable
        {
            get { return _mainButtonEnable; }
            set
            {
                _mainButtonEnable = value;
                NotifyOfPropertyChange("MainButtonEnable");
            }
        }

        private bool _cancelVisiable = true;

        public bool CancelVisiable
        {
            get { return _cancelVisiable; }
            set
            {
                _cancelVisiable = value;
                NotifyOfPropertyChange("CancelVisiable");
            }
        }

        /// <summary>
        /// Starts as the installing text. The completion handlers set it to the installing or done
        /// text, and both failure handlers clear it to an empty string.
        /// </summary>
        private string _downloadLabel = Properties.AppResources.InstallingText + "";

        public string DownloadLabel
        {
            get { return _downloadLabel; }
            set
            {
                _downloadLabel = value;
                NotifyOfPropertyChange("DownloadLabel");
            }
        }    

        /// <summary>
        /// 软件更新日志
        /// </summary>
        public string UpdateLog
        {
            get { return _updateLog; }
            set
            {
                _updateLog = value;
                NotifyOfPropertyChange("UpdateLog");
            }
        }

        /// <summary>
        /// A single record file in the tool's temp folder. Entries are read and removed by Title,
        /// so every detail page works on the same file.
        /// </summary>
        public string RecorderFilePath { get; set; } = System.IO.Path.Combine(TeltaDexTempHelper.GetTeltaDexTemp(), "LatestDownloadInfo.json");

        public IEnumerable<AppTag> Tags { get; set; }

        /// <summary>
        /// Five placeholder shots by default. The constructor replaces them with one shot per entry of
        /// software.images when that is non-null.
        /// </summary>
        public IEnumerable<Shot> Shots { get; set; } = new List<Shot>() { new Shot(), new Shot(), new Shot(), new Shot(), new Shot() };

        public string Description { get; set; }

        public Function Function { get; set; }

        public AppActuator Actuator { get; set; }

        /// <summary>
        /// Derived from Installing and Installed and raises no change event of its own. For that
        /// reason each handler that changes those flags notifies NotInstall explicitly afterwards.
        /// </summary>
        public bool NotInstall
        {
            get
            {
                return !Installing && !Installed;
            }
        }
        public bool Installing
        {
            get => _installing;
            set
            {
                _installing = value;
                NotifyOfPropertyChange(() => Installing);
            }
        }

        public bool CanUpdate
        {
            get => _canUpdate;
            set
            {
                _canUpdate = value;
                NotifyOfPropertyChange(() => CanUpdate);
            }
        }

      
        

        private bool _canCancel = true;
        public bool CanCancel
        {
            get => _canCancel;
            set
            {
                _canCancel = value;
                NotifyOfPropertyChange(() => CanCancel);
            }
        }
        public bool Installed
        {
            get => _installed;
            set
            {
                _installed = value;
                NotifyOfPropertyChange("Installed");
            }
        }

        public bool Downloading
        {
            get => _downloading;
            set { _downloading = value; NotifyOfPropertyChange("Downloading"); }
        }

        public double InstallProgress
        {
            get => _installProgress;
            set
            {
                _installProgress = value;
                NotifyOfPropertyChange("InstallProgress");
            }
        }

        public bool HaveNewVersion
        {
            get => _haveNewVersion;
            set
            {
                _haveNewVersion = value;
                NotifyOfPropertyChange("HaveNewVersion");
            }
        }

        /// <summary>
        /// 强制更新
        /// </summary>
        public bool ForceUpdate
        {
            get { return _forceUpdate; }
            set
            {
                _forceUpdate = value;
                NotifyOfPropertyChange("ForceUpdate");
            }
        }

        public string Branch { get; set; }

        /// <summary>
        /// Install sets this to the saved record when the user resumes, or to null when the user
        /// starts over.
        /// </summary>
        public DownloadRecorderInfo DownloadRecorderInfo { get; set; }
        IEventAggregator _eventAggregator;
        public AppDetailViewModel(Function function, SoftwareInfo software)
        {
            this.Function = function;

            // The recorder tool is shown under a different title. Every later use of Title sees
            // the mapped value, including NeedCompiler, record lookups, message box text and
            // process names; BackgroundImgPath still uses software.name.
            if (software.name == "VcarEERecorder")
            {
                this.Title = "VCarER";
            }
            else
            {
                this.Title = software.name;
            }
            this.Branch = software.branch;
            this.Description = software.intro;
            this.Icon = Base64ImageManager.Base64StringToBitmap(software.logo);

            // Splits desc on ';' and drops blank pieces; pieces are not trimmed. For example
            // "fast;;safe; " gives the tags "fast" and "safe", and "a; b" gives "a" and " b".
            this.Tags = software.desc.Split(";", StringSplitOptions.None).ToList().Where(x => !string.IsNullOrWhiteSpace(x)).ToList().Select(x => new AppTag(x)).ToList();

            _eventAggregator = IoC.Get<IEventAggregator>();
            // Subscribing here is what lets the two HandleAsync methods receive messages, and they
            // run on the UI thread.
            _eventAggregator.SubscribeOnUIThread(this);

            if (software.images != null)
            {
                this.Shots = software.images.Select(image => new Shot { ImagePath = image }).ToList();
            }
           
            // Same rule as NeedCompiler, evaluated once here and passed to the actuator.
            bool needCompiler = false;
            if (this.Title.ToLower() == "vcarem" || this.Title.ToLower() == "vcardas2")
            {
                needCompiler = true;
            }
            Actuator = new AppActuator(this, software, needCompiler);
            // The four handlers below only adjust flags and labels; the actuator does the
            // downloading and updating.
            Actuator.DownloadCompleted += Actuator_DownloadCompleted;
            Actuator.DownloadFailed += Actuator_DownloadFailed;
            Actuator.UpdateCompleted += Actuator_UpdateCompleted;
            Actuator.UpdateFailed += Actuator_UpdateFailed;

            // English UI cultures get the en_ prefixed image and any other language gets the plain
            // one. For a name "Foo" the result is AppInfo\Foo\en_f-bg.png or AppInfo\Foo\f-bg.png.
            if (System.Globalization.CultureInfo.CurrentUICulture.TwoLetterISOLanguageName == "en")
            {
                this.BackgroundImgPath = System.IO.Path.Combine("AppInfo", software.name + "", "en_f-bg.png");
            }
            else
            {
                this.BackgroundImgPath = System.IO.Path.Combine("AppInfo", software.name + "", "f-bg.png");
            }

        }

        /// <summary>
        /// An ErrorCode of "true" is treated as a failed update of a tool that is still installed:
        /// it stays installed, a new version stays flagged and updating remains possible. Any other
        /// code, null included, resets the page to not installed and clears the version info, the
        /// update log and the Function's flags.
        /// </summary>
        private void Actuator_UpdateFailed(object sender, QUAREFEN.Common.Tool.Events.ErrorEventArgs e)
        {
            if (e.ErrorCode == "true")
            {
                this.Function.Installed = true;
                Installed = true;
                Downloading = false;
                Installing = false;
                HaveNewVersion = true;
                CanUpdate = true;
                CanCancel = true;
                DownloadLabel = "";
                ForceUpdate = false;
                NotifyOfPropertyChange(() => this.NotInstall);
            }
            else
            {
                this.Function.Installed = false;
                Installed = false;
                Downloading = false;
                Installing = false;
                HaveNewVersion = false;
                CanUpdate = false;
                CanCancel = true;
                DownloadLabel = "";
                this.Info = string.Empty;
                this.ForceUpdate = false;
                this.Function.HaveNewVersion = false;
                this.UpdateLog = string.Empty;
                NotifyOfPropertyChange(() => this.NotInstall);
            }
        }

        /// <summary>
        /// Unlike DownloadCompleted, this restores the installing label rather than the done label.
        /// It also leaves HaveNewVersion and ForceUpdate as they were.
        /// </summary>
        private void Actuator_UpdateCompleted(object sender, QUAREFEN.Common.Tool.Events.CompletedEventArgs e)
        {
            Downloading = false;
            Installing = false;
            Installed = true;
            CanCancel = true;
            DownloadLabel = Properties.AppResources.InstallingText + "";
            NotifyOfPropertyChange(() => this.NotInstall);
        }

        /// <summary>
        /// Leaves Installed untouched, so a failed download of an installed tool keeps it shown as
        /// installed.
        /// </summary>
        private void Actuator_DownloadFailed(object sender, QUAREFEN.Common.Tool.Events.ErrorEventArgs e)
        {
            Downloading = false;
            Installing = false;
            CanCancel = true;
            DownloadLabel = "";
            NotifyOfPropertyChange(() => this.NotInstall);
        }

        private void Actuator_DownloadCompleted(object sender, QUAREFEN.Common.Tool.Events.CompletedEventArgs e)
        {
            Downloading = false;
            Installing = false;
            Installed = true;
            CanCancel = true;
            DownloadLabel = Properties.AppResources.InstallDone + "";
            NotifyOfPropertyChange(() => this.NotInstall);
        }

        /// <summary>
        /// Requires login. Background download may be enabled in settings, and the settings list
        /// may hold an entry for this Title that is not downloading and sits at progress exactly
        /// 100. When both hold, that version is applied through UpdateApp and no dialog appears.
        /// Otherwise the version selection dialog opens with this actuator.
        /// </summary>
        public void SelectVersion()
        {
            _eventAggregator.SubscribeOnUIThread(this);
            // Closes open popups in every window first, so none is left over the dialog.
            this.CloseAllPopups();
            if (IoC.Get<MainViewModel>().IsLogin)
            {
                MainSettingViewModel settingModel = IoC.Get<MainSettingViewModel>();
                var appInfoItem = settingModel.AppUpdateList.Where(p => p.Name == this.Title && !p.IsDownloading && p.InstallProgress == 100).FirstOrDefault();
                if (settingModel.IsDownloadAppBackground & appInfoItem != null)
                {
                    Actuator.UpdateApp(appInfoItem.VersionId, false, true);
                    return;
                }
                IoC.Get<IWindowManager>().ShowDialogAsync(new VersionSelectViewModel(Actuator, this));
            }
            else
            {
                NewMessageBox.Show(Properties.Resources.LoginRequired + "", "", MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }

        public void InstallEMCompilers()
        {
            Actuator.InstallEMCompilersAsync();
        }

        /// <summary>
        /// Requires login. Running processes are matched by Title without extension, and with none
        /// running the update dialog opens at once. If the main view model lists a service app with
        /// this Title, the user may confirm ending its processes; they are killed, given one second
        /// and rechecked, and any left abort with a notice. Without such a service, any matched
        /// process that has threads blocks the update with a notice; otherwise the dialog opens.
        /// </summary>
        public void MRTDUpdate()
        {
            if (IoC.Get<MainViewModel>().IsLogin)
            {
                Process[] matchprocess = Process.GetProcessesByName(System.IO.Path.GetFileNameWithoutExtension(Title));
                if (matchprocess.Length == 0)
                {
                    IoC.Get<IWindowManager>().ShowDialogAsync(new MRTDUpdateViewModel(Title));
                }
                else
                {
                    List<ServiceAppInfo> services = IoC.Get<MainViewModel>().ServiceApps;
                    if (services != null && services.Count > 0)
                    {
                        ServiceAppInfo service = services.Where(p => p.AppName == this.Title).FirstOrDefault();
                        if (service != null)
                        {
                            if (NewMessageBox.Show(string.Format(Properties.AppResources.ProcessCheckText + "", this.Title), Properties.Resources.Tip + "", MessageBoxButton.OKCancel, MessageBoxImage.Information))
                            {
                                foreach (Process process in matchprocess)
                                {
                                    // A process this user may not end (e.g. one running elevated)
                                    // is left; the recheck below tells the user.
                                    try { process.Kill(); } catch (Exception) { }
                                }
                                // Blocks the calling thread for one second so killed processes can
                                // exit before the recheck.
                                System.Threading.Thread.Sleep(1000);
                                matchprocess = Process.GetProcessesByName(System.IO.Path.GetFileNameWithoutExtension(Title));
                                if (matchprocess.Length != 0)
                                {
                                    NewMessageBox.Show(string.Format(Properties.AppResources.ProcessCheckText + "", this.Title), Properties.Resources.Tip + "", MessageBoxButton.OK, MessageBoxImage.Information);
                                    return;
                                }
                                IoC.Get<IWindowManager>().ShowDialogAsync(new MRTDUpdateViewModel(Title));
                            }
                        }
                        else
                        {
                            // A matched process that reports no threads does not block the update.
                            if (matchprocess.Any(x => { return x.Threads.Count > 0; }))
                            {
                                NewMessageBox.Show(string.Format(Properties.AppResources.ProcessCheckText1 + "", this.Title), Properties.Resources.Tip + "", MessageBoxButton.OK, MessageBoxImage.Information);
                            }
                            else
                            {
                                IoC.Get<IWindowManager>().ShowDialogAsync(new MRTDUpdateViewModel(Title));
                            }
                        }

                    }
                    else
                    {
                        // Same thread check as the branch for a Title with no service entry, used
                        // when the service list is null or empty.
                        if (matchprocess.Any(x => { return x.Threads.Count > 0; }))
                        {
                            NewMessageBox.Show(string.Format(Properties.AppResources.ProcessCheckText1 + "", this.Title), Properties.Resources.Tip + "", MessageBoxButton.OK, MessageBoxImage.Information);
                        }
                        else
                        {
                            IoC.Get<IWindowManager>().ShowDialogAsync(new MRTDUpdateViewModel(Title));
                        }
                    }
                }
            }
            else
            {
                NewMessageBox.Show(Properties.Resources.LoginRequired + "", "", MessageBoxButton.OK, MessageBoxImage.Information);
            }


        }

        /// <summary>
        /// Closes popups before the actuator removes the tool.
        /// </summary>
        public void Uninstall()
        {
            this.CloseAllPopups();
            Actuator.DeleteApp(true);
        }

        /// <summary>
        /// 获取下载记录信息
        /// </summary>
        /// <returns></returns>
        public DownloadRecorderInfo GetDownloadRecorderInfo()
        {
            // Returns the saved record for this Title from RecorderFilePath. Install treats null
            // as nothing to resume.
            return DownloadRecorderHelper.GetRecorderInfo(this.RecorderFilePath, this.Title);
        }

        /// <summary>
        /// The main window's force-update state takes priority. While it is set, nothing is
        /// downloaded and the update info is shown instead.
        /// </summary>
        public void Install()
        {
            MainViewModel mainModel = IoC.Get<MainViewModel>();
            if (mainModel.IsForceUpdate)
            {
                NewMessageBox.Show(Properties.AppResources.TeltaDexCheckTip + "", Properties.Resources.Tip + "", MessageBoxButton.OK, MessageBoxImage.Information);
                mainModel.ShowUpdateInfo();
            }
            else
            {
                // Resume is offered only when the tool is neither downloading nor installed. Yes
                // keeps the record, while No deletes it and clears DownloadRecorderInfo before
                // starting over.
                if (!Downloading && !Installed)
                {
                    var recordinfo = GetDownloadRecorderInfo();

                    if (recordinfo != null)
                    {
                        if (NewMessageBox.Show(string.Format(Properties.AppResources.ResumeDownloadTip + "", this.Title), Properties.Resources.Tip + "", MessageBoxButton.YesNo, MessageBoxImage.Information))
                        {
                            this.DownloadRecorderInfo = recordinfo;
                            Actuator.DownloadApp();
                        }
                        else
                        {
                            DownloadRecorderHelper.RemoveRecorderInfo(this.RecorderFilePath, this.Title);
                            this.DownloadRecorderInfo = null;
                            Actuator.DownloadApp();
                        }
                    }
                    else
                    {
                        Actuator.DownloadApp();
                    }
                }
                else
                {
                    // While downloading or once installed, no record is consulted and the actuator
                    // is called directly.
                    Actuator.DownloadApp();
                }
            }
        }

        /// <summary>
        /// 离线下载
        /// </summary>
        public void OfflineDownload()
        {
            Actuator.DownloadOfflineApp();
        }

        /// <summary>
        /// 离线安装
        /// </summary>
        public void OpenFileDictionary()
        {
            Actuator.OpenFileDictionary();
        }
        /// <summary>
        /// Checks run in order. The main window's force update blocks everything; then this tool's
        /// ForceUpdate sends the user to SelectVersion; only when neither applies does the actuator
        /// start the tool.
        /// </summary>
        public void OpenApp()
        {
            MainViewModel mainModel = IoC.Get<MainViewModel>();
            if (mainModel.IsForceUpdate)
            {
                NewMessageBox.Show(Properties.AppResources.TeltaDexCheckTip + "", "", MessageBoxButton.OK, MessageBoxImage.Information);
                mainModel.ShowUpdateInfo();
            }
            else
            {
                if (ForceUpdate)
                {
                    NewMessageBox.Show(Properties.AppResources.TeltaDexCheckTip + "", Properties.Resources.Warning + "", MessageBoxButton.OK, MessageBoxImage.Warning);
                    this.SelectVersion();
                }
                else
                {
                    Actuator.StartApp();
                }
            }
        }

        public void DownloadCancel()
        {
            Actuator.CancelDownload();
        }

        /// <summary>
        /// Starts two fire-and-forget tasks and returns without awaiting them, so activation does
        /// not wait for the version lookups.
        /// </summary>
        protected override Task OnActivateAsync(System.Threading.CancellationToken cancellationToken)
        {
            Task.Run(() =>
            {
                // For HILTest a notice dialog is shown on the UI thread each time this page
                // activates.
                if (this.Title == "HILTest")
                {
                    Caliburn.Micro.Execute.OnUIThread(() =>
                    {
                        HILTestNotSupportViewModel model = new HILTestNotSupportViewModel();
                        IoC.Get<IWindowManager>().ShowDialogAsync(model);
                    });
                }
            });
            Task.Run(new System.Action(() =>
                 {
                     // Info and LatestVersion are assigned from the worker thread, one after the
                     // other, before they are compared.
                     Info = Actuator.GetVersion();
                     LatestVersion = Actuator.GetLatestVersion();
                     try
                     {
                         if (!string.IsNullOrEmpty(Info) && !string.IsNullOrEmpty(LatestVersion))
                         {
                             // Takes the text before the first '_' and then the text after the
                             // first '：'. For example, "Version：1.2.0_main" becomes
                             // "Version：1.2.0" and then "1.2.0". A value without '：' throws, and
                             // the empty catch swallows it, so no warning appears.
                             string cv = Info.Split("_")[0].Split("：")[1].Trim();
                             string lv = LatestVersion.Split("_")[0].Split("：")[1].Trim();
                             // Any difference between the two extracted versions produces the
                             // branch-mismatch warning. The owner window is fetched before the
                             // call is marshalled to the UI thread.
                             if (cv != lv)
                             {
                                 var owner = IoC.Get<MainViewModel>().GetView() as Window;
                                 Caliburn.Micro.Execute.OnUIThread(() =>
                                  {
                                      NewMessageBox.Show(owner, Properties.AppResources.BranchNotMatch + "", Properties.Resources.Warning + "", MessageBoxButton.OK, MessageBoxImage.Warning);
                                  });

                             }
                         }
                     }
                     catch
                     {

                     }

                     // MrtdLatestVersion is fetched only when an MRTD version is present;
                     // otherwise it keeps its previous value.
                     MrtdInfo = Actuator.GetMrtdVersion();
                     if (!string.IsNullOrEmpty(MrtdInfo))
                     {
                         MrtdLatestVersion = Actuator.GetLatestVersion("MRTD");
                     }
                 }));
            return base.OnActivateAsync(cancellationToken);
        }

        #region 更新信息同步

        #region MRTD安装完成信息更新
        /// <summary>
        /// MRTD安装完成信息更新
        /// </summary>
        /// <param name="message"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public Task HandleAsync(MRTDUpdatedMessage message, System.Threading.CancellationToken cancellationToken)
        {
            // Refreshes MrtdInfo in the background only for tools with NeedMRTD and leaves
            // MrtdLatestVersion as is. The method returns at once.
            if (NeedMRTD)
            {

                Task.Run(new System.Action(() =>
                {
                    this.MrtdInfo = Actuator.GetMrtdVersion();
                }));
            }
            return Task.CompletedTask;
        }
        #endregion
        #region 更新软件版本时后台更新最新版本信息
        /// <summary>
        /// Any non-null message refreshes LatestVersion in the background. Info is not re-read and
        /// no branch check is made.
        /// </summary>
        public Task HandleAsync(UpdateAppinfoMessage message, System.Threading.CancellationToken cancellationToken)
        {
            if (message != null)
            {
                Task.Run(new System.Action(() =>
                {
                    this.LatestVersion = Actuator.GetLatestVersion();
                }));
            }
            return Task.CompletedTask;
        }
        #endregion
        #endregion
        public void UpdateBackground(string versionId)
        {
        }

        /// <summary>
        /// 关闭Popup
        /// </summary>
        public void CloseAllPopups()
        {
            // Walks each open window of the application. Popups are closed by clearing IsOpen;
            // nothing is removed from the tree.
            foreach (Window w in Application.Current.Windows)
            {
                ClosePopupsInWindow(w);
            }
        }
        /// <summary>
        /// 关闭Popup
        /// </summary>
        /// <param name="window"></param>
        private static void ClosePopupsInWindow(Window window)
        {
            if (window != null)
            {
                // 获取窗口中所有Popup控件
                var popups = FindVisualChildren<System.Windows.Controls.Primitives.Popup>(window);

                // 关闭所有Popup 
                foreach (var popup in popups)
                {
                    popup.IsOpen = false;
                }
            }
        }

        /// <summary>
        /// 查找 
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="depObj"></param>
        /// <returns></returns>
        private static IEnumerable<T> FindVisualChildren<T>(DependencyObject depObj) where T : DependencyObject
        {
            // A lazy depth-first walk. Each child is yielded if it is a T, and then its own
            // subtree is searched, so matches nested inside other matches are returned as well. A
            // null root yields nothing.
            if (depObj != null)
            {
                for (int i = 0; i < VisualTreeHelper.GetChildrenCount(depObj); i++)
                {
                    DependencyObject child = VisualTreeHelper.GetChild(depObj, i);
                    if (child != null && child is T)
                    {
                        yield return (T)child;
                    }
                    foreach (T childOfChild in FindVisualChildren<T>(child))
                    {
                        yield return childOfChild;
                    }
                }
            }
        }
    }
}
