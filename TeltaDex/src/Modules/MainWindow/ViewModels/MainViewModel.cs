/*
 * Runs the main window of a desktop client. It builds three navigation pages, loads the installed
 * applications from the registry and their JSON detail files, and keeps the home favourites, the
 * apps list and the remote-access list in step with them. A detail pane (app detail, remote detail
 * or settings) sits over the selected page; ActiveDetailItem tracks it, and it also sets the
 * header colour. Update work runs on a ten-minute System.Timers.Timer started by
 * StartCheckFunctions: each tick checks every application and, on a separate task, the client
 * itself. Favourite changes arrive as UpdateAppMessage and are saved to FavouriteFunctions.json,
 * and closing the window shows a confirmation dialog unless Exit was called.
 */
using Caliburn.Micro;
using QUAREFEN.Common.Tool.Implementations;
using QUAREFEN.Common.Tool.Interfaces;
using QUAREFEN.Common.Tool.Pipeline;
using QUAREFEN.Common.Tool.WebAPI;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using TeltaDex.Managers;
using TeltaDex.Managers.Interfaces;
using TeltaDex.Messages;
using TeltaDex.Modules.Login.ViewModels;
using TeltaDex.Modules.Login.Views;
using TeltaDex.Modules.MainWindow.Helper;
using TeltaDex.Modules.MainWindow.Models;
using TeltaDex.Modules.MainWindow.Views;
using TeltaDex.Modules.RemoteApps.ViewModels;
using TeltaDex.Modules.Settings.Models;
using TeltaDex.Modules.Settings.ViewModels;
using TeltaDex.Modules.SubModules.RemoteApps.Apps.MRTD.Models;
using TeltaDex.Modules.SubModules.RemoteApps.Apps.MRTD.ViewModels;
using TeltaDex.Modules.Update;
using User = TeltaDex.Modules.MainWindow.Models.User;
using VersionInfo = QUAREFEN.Common.Tool.WebAPI.VersionInfo;

namespace TeltaDex.Modules.MainWindow.ViewModels
{
    /// <summary>
    /// MEF exports the class with the Shared creation policy, so the container hands out one
    /// instance. As a Conductor&lt;object&gt; it keeps one page view model active at a time, and it
    /// also handles UpdateAppMessage.
    /// </summary>
    [Export]
    [Export(typeof(MainViewModel))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class MainViewModel : Conductor<object>, IHandle<UpdateAppMessage>
    {
        #region 属性

        /// <summary>
        /// Timer for the periodic update checks. The constructor attaches its Elapsed handler, but
        /// the timer only starts in StartCheckFunctions, and LoginOut stops it.
        /// </summary>
        private System.Timers.Timer _timer = new System.Timers.Timer();
        private ObservableCollection<FunctionPage> pages;
        private string _msgIconPath = "MainView/msg-default.png";
        /// <summary>
        /// Message store beside the executable; SaveMessages replaces its contents on every call.
        /// </summary>
        private string messageFilePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "MessageFile.json");
        /// <summary>
        /// Per-user folder that holds FavouriteFunctions.json; HandleAsync creates the folder on
        /// its first write.
        /// </summary>
        private string localPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "TeltaDex");
        private FunctionPage selectedPage;
        private User _user;
        /// <summary>
        /// Backing list of installed applications; assigning through UserFunctions also refreshes
        /// the apps page.
        /// </summary>
        private List<Function> _userFunctions;
        private bool _isTaskbar;
        private bool _isLogin;
        private bool _showMessage;
        private bool _isDropDownOpen;
        private int _msgCount;
        /// <summary>
        /// Set when a client update is found but automatic update is off, so the UI can offer it by
        /// hand.
        /// </summary>
        private bool _installerIsReady = false;
        /// <summary>
        /// Set only by Exit; it lets CanCloseAsync allow the close instead of showing the close
        /// dialog.
        /// </summary>
        private bool _isExit;
        /// <summary>
        /// Version found by CheckTeltaDex when automatic update is off, kept for a later manual
        /// install.
        /// </summary>
        private VersionInfo _updateVersion;
        /// <summary>
        /// Resolved once in the constructor and reused as the settings detail item by OpenSettings
        /// and ShowUpdateInfo.
        /// </summary>
        private MainSettingViewModel mainSettingViewModel;
        private IEventAggregator _eventAggregator;


        /// <summary>
        /// The same instance is handed to LoginController and CompilersHelper, so the language and
        /// address set in the constructor apply to them as well.
        /// </summary>
        public WebUrlManager WebUrlManager { get; set; }

        public LoginController LoginController { get; set; }

        /// <summary>
        /// Applications that need MRTD. It is loaded before the installed-app scan so that the
        /// matching functions can be flagged NeedMRTD.
        /// </summary>
        public List<MrtdDependencyInfo> MrtdDeps { get; set; }
        public List<ServiceAppInfo> ServiceApps { get; set; }

        public CompilersHelper CompilersHelper { get; set; }

        public string Version { get; set; }
        public bool IsForceUpdate { get; set; }

        /// <summary>
        /// 是否使用托盘图标显示
        /// </summary>
        public bool IsTaskbar
        {
            get { return _isTaskbar; }
            set
            {
                _isTaskbar = value;
                NotifyOfPropertyChange("IsTaskbar");
            }
        }
        /// <summary>
        /// 是否显示消息气泡
        /// </summary>
        public bool ShowMessage
        {
            get { return _showMessage; }
            set
            {
                _showMessage = value;
                NotifyOfPropertyChange("ShowMessage");
            }
        }
        /// <summary>
        /// 是否消息气泡关闭
        /// </summary>
        public bool IsDropDownOpen
        {
            get { return _isDropDownOpen; }
            set
            {
                _isDropDownOpen = value;
                NotifyOfPropertyChange("IsDropDownOpen");
            }
        }
        /// <summary>
        /// 消息Icon
        /// </summary>
        public string MsgIconPath
        {
            get { return _msgIconPath; }
            set
            {
                _msgIconPath = value;
                NotifyOfPropertyChange("MsgIconPath");
            }
        }
        /// <summary>
        /// 未读消息数量
        /// </summary>
        public int MsgCount
        {
            get { return _msgCount; }
            set
            {
                _msgCount = value;
                NotifyOfPropertyChange("MsgCount");
            }
        }
        public User LoginedUser
        {
            get { return _user; }
            set
            {
                _user = value;
                NotifyOfPropertyChange("LoginedUser");
            }
        }

        public Brush HeaderForeground
        {
            get
            {
                // White only when the first page (home) is selected and no detail item is open.
                // Any other page, or an open detail, gives Black; for example, selecting Apps
                // (index 1) returns Black.
                if (pages.IndexOf(selectedPage) != 0 || ActiveDetailItem != null)
                    return System.Windows.Media.Brushes.Black;
                else
                    return System.Windows.Media.Brushes.White;
            }
        }

        public ObservableCollection<FunctionPage> Pages
        {
            get { return pages; }
            set
            {
                // Only the backing field is swapped here; no change notification is raised.
                pages = value;
            }
        }
        public FunctionPage SelectedPage
        {
            get { return selectedPage; }
            set
            {
                // Selecting a page activates its view model in the conductor, refreshes the header
                // colour and closes any open detail. The value must not be null, because its Page
                // is read.
                selectedPage = value;
                ActivateItemAsync(selectedPage.Page);
                NotifyOfPropertyChange("HeaderForeground");
                CloseDetail();
            }
        }

        /// <summary>
        /// Plain auto-property: every method that changes it raises the ActiveDetailItem and
        /// HeaderForeground notifications itself.
        /// </summary>
        public object ActiveDetailItem { get; set; }

        public bool IsLogin
        {
            get { return _isLogin; }
            set
            {
                _isLogin = value;
                NotifyOfPropertyChange("IsLogin");
            }
        }

        public List<Function> UserFunctions
        {
            get
            {
                return _userFunctions;
            }
            set
            {
                _userFunctions = value;
                // UpdateViewModel copies the new list into AppsViewModel.MyFunctions
                // asynchronously on the dispatcher, so the apps page updates a moment after this
                // assignment.
                UpdateViewModel();
            }
        }

        public bool InstallerIsReady
        {
            get => _installerIsReady;
            set
            {
                _installerIsReady = value;
                this.NotifyOfPropertyChange(() => InstallerIsReady);
            }
        }
        #endregion


        #region MethodName
        public MainViewModel()
        {
            // Subscribing first lets HandleAsync receive UpdateAppMessage as soon as the instance
            // exists.
            _eventAggregator = IoC.Get<IEventAggregator>();
            _eventAggregator.SubscribeOnPublishedThread(this);
            WebUrlManager = new WebUrlManager();
            var cultureInfo = System.Globalization.CultureInfo.CurrentUICulture;
            // Two-letter ISO code of the UI culture, such as "en" for English or "zh" for Chinese.
            WebUrlManager.Language = cultureInfo.TwoLetterISOLanguageName;
            // The service config is applied before the manager is handed to LoginController and
            // CompilersHelper below.
            WebConfigCheck();
            LoginController = new LoginController();
            LoginController.WebUrl = WebUrlManager;
            CompilersHelper = new CompilersHelper(WebUrlManager);
            mainSettingViewModel = IoC.Get<MainSettingViewModel>();
            // Page order matters: index 0 is the home page that HeaderForeground checks for the
            // white header.
            pages = new ObservableCollection<FunctionPage>()
            {
                new FunctionPage(){Title=Properties.Resources.HomeText,IconPath="MainView/icon-home.png",IconPathSelect="MainView/icon-home-select.png",Page=IoC.Get<HomeViewModel>()},
                new FunctionPage(){Title=Properties.Resources.AppText,IconPath="MainView/icon-app.png",IconPathSelect="MainView/icon-app-select.png",Page=IoC.Get<AppsViewModel>()},
                new FunctionPage(){Title=Properties.Resources.RTPCText,IconPath="MainView/icon-remoteapps.png",IconPathSelect="MainView/icon-remoteapps-select.png",Page=IoC.Get<MRTDViewModel>()}
            };
            LoginedUser = new User();
            // Sets the field directly rather than through SelectedPage. This skips CloseDetail and
            // the header notification during construction, so the first page is activated
            // explicitly next.
            selectedPage = pages[0];
            //启动加载Page
            ActivateItemAsync(selectedPage.Page);

            // Must run before the scan below, which reads MrtdDeps to set NeedMRTD.
            MrtdDeps = LoadMrtdDependency();
            ServiceApps = LoadServiceAppInfo();
            var apps = RegistryKeyManager.Instance.GetApps();
            List<Function> appFuns = new List<Function>();
            foreach (var app in apps)
            {
                try
                {
                    string jsonPath = Path.Combine(Environment.CurrentDirectory, "Resources", "AppDetails", app.Name ?? "", app.Name + ".json");
                    var softwareInfo = JsonConvert.DeserializeObject<SoftwareInfo>(File.ReadAllText(jsonPath));
                    Function function = new Function(softwareInfo);
                    // Compares names after lowering both, so "VCarER" in the registry matches
                    // "vcarer" in the dependency file.
                    if (MrtdDeps != null && MrtdDeps.Any(p => p.AppName.ToLower() == app.Name.ToLower()))
                    {
                        function.appDetailViewModel.NeedMRTD = true;
                    }
                    function.Installed = true;
                    appFuns.Add(function);
                }
                catch (Exception e)
                {
                    IoC.Get<ILogManager>().SystemLogger.Error($"加载本地失败:{e.Message}");
                    IoC.Get<ILogManager>().Logger.Error($"加载本地失败{e.Message}");
                }
            }
            // Must be assigned before updateHomePageFunctions, which looks up the saved favourite
            // titles in UserFunctions.
            UserFunctions = appFuns;
            //加载首页应用列表
            updateHomePageFunctions();
            //加载远程访问列表
            var remoteAppsViewModel = IoC.Get<RemoteAppsViewModel>();
            var remoteFunctions = remoteAppsViewModel.RemoteFunctions;
            // Appends one default RemoteFunction entry to the remote-access list owned by
            // RemoteAppsViewModel.
            UpdateRemoteFunctions(remoteFunctions);

            // Only the handler is attached here; the timer is not started until
            // StartCheckFunctions.
            _timer.Elapsed += _timer_Elapsed;


            //新功能：后台更新模组
            Task.Run(() =>
            {
                // Runs the client version check once on a pool thread at startup; CheckTeltaDex
                // catches and logs its own errors.
                CheckTeltaDex();
            });
        }

        public async void CheckEMCompilers()
        {
            // Starts the compiler download in the background through CompilersHelper; nothing here
            // waits for it.
            CompilersHelper.BackgroundDownloadCompilers();
        }

        protected override void OnViewReady(object view)
        {
            if (view is not null)
            {
                // View stays null when the view is not a MainView. CheckFunctionsUpdate uses
                // View.notify to show balloon tips.
                View = view as MainView;
            }
            base.OnViewReady(view);
        }

        public MainView View { get; set; }

        public Window GetWindow()
        {
            // Returns null when no view is attached yet or when the view is not a Window.
            return GetView() as Window;
        }


        public void updateHomePageFunctions()
        {
            // With no saved file, the home page falls back to the first four installed apps. An
            // empty file leaves the favourites untouched, and a list that parses as null or empty
            // also falls back to the defaults.
            string settingFile = Path.Combine(localPath, "FavouriteFunctions.json");
            if (!File.Exists(settingFile))
            {
                DefaultFavouriteFunctions();
                return;
            }

            string content = File.ReadAllText(settingFile);
            if (!string.IsNullOrEmpty(content))
            {
                var list = IoC.Get<HomeViewModel>().FavouriteFunctions;
                list.Clear();
                List<UpdateAppMessage> functions = JsonConvert.DeserializeObject<List<UpdateAppMessage>>(content);
                if (functions != null && functions.Count > 0)
                {
                    foreach (var item in functions)
                    {
                        // Saved names with no installed app of the same title are dropped.
                        // UpdateFavouriteFunctions then tops the list back up to four.
                        var appFun = UserFunctions.Where(p => p.Title == item.AppName).FirstOrDefault();
                        if (appFun != null)
                        {
                            list.Add(appFun);
                        }
                    }
                    UpdateFavouriteFunctions(list);
                }
                else
                {
                    DefaultFavouriteFunctions();
                }
            }

        }
        public List<MrtdDependencyInfo> LoadMrtdDependency()
        {
            List<MrtdDependencyInfo> list = new List<MrtdDependencyInfo>();
            string settingFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "MrtdDependencies.json");
            // A missing file gives an empty list. Content that deserializes to null is returned as
            // null, and the app scans check MrtdDeps for null.
            if (File.Exists(settingFile))
            {
                list = Newtonsoft.Json.JsonConvert.DeserializeObject<List<MrtdDependencyInfo>>(File.ReadAllText(settingFile));
            }

            return list;
        }
        public List<ServiceAppInfo> LoadServiceAppInfo()
        {
            List<ServiceAppInfo> list = new List<ServiceAppInfo>();
            // Same rules as LoadMrtdDependency, applied to ServiceSoftware.json beside the
            // executable.
            string settingFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ServiceSoftware.json");
            if (File.Exists(settingFile))
            {
                list = Newtonsoft.Json.JsonConvert.DeserializeObject<List<ServiceAppInfo>>(File.ReadAllText(settingFile));
            }

            return list;
        }

        public void RefreshFavouriteFunctions()
        {
            // Takes a snapshot first, because the collection is cleared before it is refilled.
            // Re-adding the same items raises reset and add notifications, so bound views redraw
            // even when the contents did not change.
            List<Function> list = IoC.Get<HomeViewModel>().FavouriteFunctions.ToList();
            IoC.Get<HomeViewModel>().FavouriteFunctions.Clear();
            foreach (var item in list)
            {
                IoC.Get<HomeViewModel>().FavouriteFunctions.Add(item);
            }
        }

        public void DefaultFavouriteFunctions()
        {
            IoC.Get<HomeViewModel>().FavouriteFunctions.Clear();
            // Takes the first four installed apps in registry order, or all of them when there are
            // four or fewer. For example, 6 apps give indexes 0 to 3, and 2 apps give both.
            if (UserFunctions.Count > 4)
            {
                for (int i = 0; i < 4; i++)
                {
                    IoC.Get<HomeViewModel>().FavouriteFunctions.Add(UserFunctions[i]);
                }
            }
            else
            {
                foreach (var item in UserFunctions)
                {
                    IoC.Get<HomeViewModel>().FavouriteFunctions.Add(item);
                }
            }
        }

        public void UpdateRemoteFunctions(ObservableCollection<RemoteFunction> funs)
        {
            // Appends one default-constructed RemoteFunction; the constructor passes
            // RemoteAppsViewModel.RemoteFunctions here.
            RemoteFunction func = new RemoteFunction();
            funs.Add(func);
        }

        public void UpdateFavouriteFunctions(ObservableCollection<Function> funs)
        {
            var appNames = funs.Select(p => p.Title).ToList();
            // Topping up happens only when fewer than four favourites exist and at least four apps
            // are installed. It takes installed apps whose titles are not already present, in
            // order; for example, 1 favourite and 6 apps give existCount 1, and the loop adds
            // list[0] to list[2] to reach four.
            if (funs.Count < 4 && UserFunctions.Count >= 4)
            {
                List<Function> list = UserFunctions.Where(p => !appNames.Contains(p.Title)).ToList();
                var existCount = funs.Count;
                for (int i = 0; i < 4 - existCount; i++)
                {
                    funs.Add(list[i]);
                }
            }
            // Refreshes the home collection whether or not anything was added.
            RefreshFavouriteFunctions();
        }


        /// <summary>
        /// 打开登录窗口
        /// </summary>
        public void OpenLogin()
        {
            if (!IsLogin)
            {
                // The dialog is shown without awaiting it; nothing happens when the user is
                // already logged in.
                IoC.Get<IWindowManager>().ShowDialogAsync(new LoginViewModel());
            }
        }
        /// <summary>
        /// 退出登录
        /// </summary>
        public void LoginOut()
        {
            if (NewMessageBox.Show(Properties.Resources.LogoutCheck ?? "", Properties.Resources.Tip ?? "",
                System.Windows.MessageBoxButton.OKCancel,
                System.Windows.MessageBoxImage.Information,180,360))
            {
                // On confirmation the session is reset. The user is cleared, and the installed
                // apps are reloaded from the registry with the same rules as the constructor.
                LoginedUser = new User();
                IsLogin = false;
                var apps = RegistryKeyManager.Instance.GetApps();
                List<Function> appFuns = new List<Function>();
                foreach (var app in apps)
                {
                    try
                    {
                        string jsonPath = Path.Combine(Environment.CurrentDirectory, "Resources", "AppDetails", app.Name ?? "", app.Name + ".json");
                        var softwareInfo = JsonConvert.DeserializeObject<SoftwareInfo>(File.ReadAllText(jsonPath));
                        Function function = new Function(softwareInfo);
                        if (MrtdDeps != null && MrtdDeps.Any(p => p.AppName.ToLower() == app.Name.ToLower()))
                        {
                            function.appDetailViewModel.NeedMRTD = true;
                        }
                        function.Installed = true;
                        appFuns.Add(function);
                    }
                    catch (Exception e)
                    {
                        IoC.Get<ILogManager>().SystemLogger.Error($"加载本地失败:{e.Message}");
                        IoC.Get<ILogManager>().Logger.Error($"加载本地失败{e.Message}");
                    }
                }
                UserFunctions = appFuns;

                // Rebuilds the favourites from the new app list, then clears the MRTD versions,
                // their selection and the background update list.
                updateHomePageFunctions();
                ObservableCollection<SoftwareVersion> mrtdVersions = IoC.Get<MRTDViewModel>().MRTDVersions;
                if (mrtdVersions != null)
                {
                    mrtdVersions.Clear();

                    IoC.Get<MRTDViewModel>().SelectedVersion = null;
                }

                IoC.Get<MainSettingViewModel>().AppUpdateList.Clear();
                IoC.Get<MainSettingViewModel>().UpdateShowList();
                // Stopping the timer ends the periodic update checks until StartCheckFunctions
                // runs again.
                _timer.Stop();
                // Clearing IsAutoLogin keeps OnViewLoaded from opening the login dialog at the
                // next start.
                Properties.AppSettings.Default.IsAutoLogin = false;
                Properties.AppSettings.Default.Save();
                CloseDetail();
            }
        }
        /// <summary>
        /// 打开应用详情窗口
        /// </summary>
        /// <param name="appDetailViewModel"></param>
        public void OpenDetail(AppDetailViewModel appDetailViewModel)
        {
            // Only OpenDetail activates its item; OpenRemoteDetail and OpenSettings just assign
            // theirs. CloseDetail deactivates whichever one implements IDeactivate.
            ActiveDetailItem = appDetailViewModel;
            appDetailViewModel.ActivateAsync();
            NotifyOfPropertyChange("ActiveDetailItem");
            NotifyOfPropertyChange("HeaderForeground");
        }
        /// <summary>
        /// 打开远程访问详情窗口
        /// </summary>
        /// <param name="appDetailViewModel"></param>
        public void OpenRemoteDetail(MRTDViewModel appDetailViewModel)
        {
            ActiveDetailItem = appDetailViewModel;
            NotifyOfPropertyChange("ActiveDetailItem");
            NotifyOfPropertyChange("HeaderForeground");
        }
        /// <summary>
        /// 打开设置窗口
        /// </summary>
        public void OpenSettings()
        {
            ActiveDetailItem = mainSettingViewModel;
            NotifyOfPropertyChange("ActiveDetailItem");
            NotifyOfPropertyChange("HeaderForeground");
        }

        public void StartCheckFunctions()
        {
            // 600000 ms is ten minutes. The first checks run at once on the caller's thread, and
            // later ones come from _timer_Elapsed.
            _timer.Interval = 600000;
            _timer.Start();
            CheckFunctionsUpdate();
            CheckLatestVersions();
        }

        public void CheckLatestVersions()
        {
            foreach (var function in UserFunctions)
            {
                AppDetailViewModel viewmodel = function.appDetailViewModel;
                // Only installed functions flagged NeedMRTD ask their Actuator for the latest
                // "MRTD" version.
                if (viewmodel.Installed && viewmodel.NeedMRTD)
                {
                    viewmodel.MrtdLatestVersion = viewmodel.Actuator.GetLatestVersion("MRTD");
                }
            }
        }

        public void CheckFunctionsUpdate()
        {
            //先加载已经下载的
            var favouriteFunctions = IoC.Get<HomeViewModel>().FavouriteFunctions;
            //检查更新
            foreach (var function in UserFunctions)
            {
                try
                {
                    // HasNewVersion returns a pair: Item1 says whether a newer version exists, and
                    // Item2 carries its VersionInfo. An exception for one function is logged and
                    // the loop moves on to the next.
                    var item = function.appDetailViewModel.Actuator.HasNewVersion();
                    var setting = IoC.Get<MainSettingViewModel>();
                    var isAutoUpdate = setting.IsDownloadAppBackground;
                    // Only the China location acts on results. For every other location
                    // nothing is downloaded and HaveNewVersion is left unchanged.
                    if (setting.SelectedLocationType == LocationType.China)
                    {
                        // With background download off, only the HaveNewVersion flag is set. With
                        // it on, the download bookkeeping below runs instead.
                        if (isAutoUpdate)
                        {
                            if (item.Item1)
                            {
                                // Dispatcher.Invoke blocks this worker thread until the UI thread
                                // has finished with AppUpdateList and the update display.
                                Application.Current.Dispatcher.Invoke(new System.Action(() =>
                                {
                                    VersionInfo version = item.Item2;
                                    var data = setting.AppUpdateList;
                                    // A record is matched on both title and branch, so each branch
                                    // of one app keeps its own download entry.
                                    var info = data.Where(p => p.Name == function.Title && p.Branch == function.appDetailViewModel.Branch).FirstOrDefault();
                                    // No record yet: create one, add it to the settings list,
                                    // refresh the display and start the download.
                                    if (info == null)
                                    {
                                        info = new AppBackUpdateInfo();
                                        info.Name = function.Title;
                                        info.Version = version.versionName;
                                        info.VersionId = version.id;
                                        info.Branch = function.appDetailViewModel.Branch;
                                        IoC.Get<MainSettingViewModel>().AppUpdateList.Add(info);
                                        setting.UpdateShowList();
                                        function.appDetailViewModel.Actuator.BackgroundDownloadUpdate(info);
                                    }
                                    else
                                    {
                                        // Same version as the record: restart a cancelled
                                        // download, notify once install progress has reached 100,
                                        // or otherwise keep downloading.
                                        if (info.Version == version.versionName)
                                        {
                                            if (info.IsCancel)
                                            {
                                                function.appDetailViewModel.Actuator.BackgroundDownloadUpdate(info);
                                            }
                                            else if (info.InstallProgress == 100)
                                            {
                                                // For VCarEM the balloon appears only when
                                                // CompilersCheckLocalFile returns true;
                                                // HaveNewVersion is set in either case.
                                                if (info.Name == "VCarEM")
                                                {
                                                    if (CompilersHelper.CompilersCheckLocalFile())
                                                        Execute.OnUIThread(() => View.notify.ShowBalloonTip(3000, "", info.Name + Properties.Resources.CanupdateText, Syncfusion.Windows.Tools.Controls.BalloonTipIcon.Info));
                                                }
                                                else
                                                    Execute.OnUIThread(() => View.notify.ShowBalloonTip(3000, "", info.Name + Properties.Resources.CanupdateText, Syncfusion.Windows.Tools.Controls.BalloonTipIcon.Info));
                                                function.HaveNewVersion = item.Item1;
                                            }
                                            else
                                            {
                                                function.appDetailViewModel.Actuator.BackgroundDownloadUpdate(info);
                                            }
                                        }
                                        else
                                        {
                                            // A newer version has replaced the recorded one, so
                                            // the old record and its downloaded zip are discarded.
                                            // A fresh record is added before its download starts.
                                            IoC.Get<MainSettingViewModel>().AppUpdateList.Remove(info);
                                            function.appDetailViewModel.Actuator.DeleteBackUpdateZip(info);
                                            AppBackUpdateInfo updateInfo = new AppBackUpdateInfo();
                                            updateInfo.Name = function.Title;
                                            updateInfo.Version = version.versionName;
                                            updateInfo.VersionId = version.id;
                                            updateInfo.Branch = function.appDetailViewModel.Branch;
                                            IoC.Get<MainSettingViewModel>().AppUpdateList.Add(updateInfo);
                                            setting.UpdateShowList();
                                            function.appDetailViewModel.Actuator.BackgroundDownloadUpdate(updateInfo);
                                        }

                                    }

                                }));
                            }

                        }
                        else
                        {
                            function.HaveNewVersion = item.Item1;
                        }
                    }
                }
                catch (Exception e)
                {
                    IoC.Get<ILogManager>().SystemLogger.Error($"检查更新Error:{e.Source}|{e.StackTrace}{e.Message}");
                }
            }
        }

        private void HasNewVersionHandler(PipelineMessage message)
        {
            // Marks as updatable the function whose title equals the message's first argument.
            string appname = message.Args[0];
            Function function = UserFunctions.Where(x => x.Title == appname).FirstOrDefault();
            function.HaveNewVersion = true;
        }

        public void UpdateViewModel()
        {
            // InvokeAsync queues the copy, so MyFunctions reflects UserFunctions as it stands when
            // the queued action runs.
            Application.Current.Dispatcher.InvokeAsync(new Action(() =>
            {
                //刷新AppsViewModel
                IoC.Get<AppsViewModel>().MyFunctions.Clear();
                foreach (Function item in UserFunctions)
                {
                    IoC.Get<AppsViewModel>().MyFunctions.Add(item);
                }
            }));
        }

        /// <summary>
        /// 关闭应用详情窗口
        /// </summary>
        public void CloseDetail()
        {
            if (ActiveDetailItem is IDeactivate deactivate)
            {
                // Deactivates with close set to true before the item is cleared; the header colour
                // then refreshes to match the page alone.
                deactivate.DeactivateAsync(true);
            }
            ActiveDetailItem = null;
            NotifyOfPropertyChange("ActiveDetailItem");
            NotifyOfPropertyChange("HeaderForeground");
        }
        /// <summary>
        /// 更新请求域名
        /// </summary>
        private void WebConfigCheck()
        {
            // Service.config is read as JSON. Port 0 means Address is used as the whole base URL,
            // and any other port goes to Configure together with the address. With no file,
            // WebUrlManager keeps its defaults.
            string configPath = Path.Combine(Environment.CurrentDirectory, "Config", "Service.config");
            if (File.Exists(configPath))
            {
                QUAREFEN.Common.Tool.Models.WebServiceConfig config = Newtonsoft.Json.JsonConvert.DeserializeObject<QUAREFEN.Common.Tool.Models.WebServiceConfig>(File.ReadAllText(configPath));
                if (config.Port == 0)
                {
                    WebUrlManager.BaseUrl = config.Address;
                }
                else
                {
                    WebUrlManager.Configure(config.Address, config.Port);
                }
            }
        }


        /// <summary>
        /// 跳转至主主界面
        /// </summary>
        public void ShowMainWindow()
        {
            var window = Application.Current.MainWindow;
            if (window != null)
            {
                // Restores a minimized window, keeps it on top and shows it, for example when it
                // was hidden to the tray.
                window.WindowState = WindowState.Normal;
                window.Topmost = true;
                window.Show();
            }
        }
        /// <summary>
        /// 打开设置更新页面
        /// </summary>
        public void ShowUpdateInfo()
        {
            OpenSettings();
            // Clears the ready flag so the indicator goes away once the update page is open.
            InstallerIsReady = false;
            mainSettingViewModel.OpenUpdateCheck();
        }
        /// <summary>
        /// 如果正在下载则询问是否关闭应用
        /// </summary>
        public void CloseWindow()
        {
            var windows = new Dictionary<string, object>();
            windows.Add("Owner", this);
            // Shows the close dialog; reading Result waits until the dialog task has completed.
            var result = IoC.Get<IWindowManager>().ShowDialogAsync(new CloseViewModel(), null, null);
            _ = result.Result;
        }

        public void Exit()
        {
            // The flag must be set before Shutdown so that CanCloseAsync lets the close through.
            _isExit = true;
            System.Windows.Application.Current.Shutdown();
        }

        /// <summary>
        /// The title bar's close asks the same question as the Close button; Exit closes without asking.
        /// </summary>
        public override Task<bool> CanCloseAsync(CancellationToken cancellationToken = default)
        {
            if (_isExit)
            {
                return base.CanCloseAsync(cancellationToken);
            }
            // The close is refused at once, and CloseWindow is queued to run afterwards; the
            // dialog then decides whether Exit runs.
            Application.Current.Dispatcher.InvokeAsync(CloseWindow);
            return Task.FromResult(false);
        }
        #endregion


        #region Private Method

        private void _timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // System.Timers.Timer raises Elapsed on a pool thread. The app check and the message
            // run in order in one task, while the client check runs in a second task alongside it.
            Task.Run(() =>
            {
                CheckFunctionsUpdate();
                SendUpdateAppMessage();
            });

            Task.Run(() =>
            {
                CheckTeltaDex();
            });
        }

        private void SendUpdateAppMessage()
        {
            UpdateAppinfoMessage updateAppinfoMessage = new UpdateAppinfoMessage();
            // Published on the current pool thread once the app check has finished, so subscribers
            // handle it on that thread.
            _eventAggregator.PublishOnCurrentThreadAsync(updateAppinfoMessage);
        }

        private async void CheckTeltaDex()
        {
            try
            {
                var item = IoC.Get<TeltaDexUpdateManager>().TeltadexVersionCheck();
                // A non-null result from TeltadexVersionCheck means an update is available; it is
                // ignored while settings report a download in progress.
                if (item != null && IoC.Get<MainSettingViewModel>().IsDownloading == false)
                {
                    // The automatic path installs only between 02:00 and 05:00 local time and
                    // after ten minutes without input. Otherwise it logs and returns, and a later
                    // timer tick tries again.
                    if (Properties.AppSettings.Default.TeltadexAutoUpdate)
                    {
                        // 如果正在下载也直接跳过，避免重复下载
                        if (!IsNightTimeWindow())
                        {
                            IoC.Get<ILogManager>().SystemLogger.Info("非夜间时段，跳过TeltaDex自动更新");
                            return;
                        }

                        if (!IsUserIdle(TimeSpan.FromMinutes(10)))
                        {
                            IoC.Get<ILogManager>().SystemLogger.Info("用户未空闲，延迟TeltaDex自动更新");
                            return;
                        }

                        // This builds the installer file name from the version, for example
                        // "1.2.3" gives TeltadexUpdate_1.2.3.exe.
                        var installerFileName = $"TeltadexUpdate_{item.versionName}.exe";

                        // The installer is placed in the client's install-package directory
                        // returned by TeltaDexTempHelper, and StartUpdate receives the version
                        // along with that full path.
                        string updateInstallerPath = Path.Combine(
                            TeltaDexTempHelper.GetTeltaDexAppInstallPackageDir("TeltaDex", ""),
                            installerFileName);
                        IoC.Get<MainSettingViewModel>().StartUpdate(item, updateInstallerPath);
                    }
                    else
                    {
                        // Manual path: signal readiness and keep the version, which ShowUpdateInfo
                        // leads the user to install.
                        InstallerIsReady = true;
                        _updateVersion = item;
                    }
                }
            }
            catch (System.Exception ex)
            {
                IoC.Get<ILogManager>().SystemLogger.Error("TeltaDex更新检查失败:" + ex.Message);
            }
        }

        private bool IsUserIdle(TimeSpan threshold)
        {
            LASTINPUTINFO lii = new LASTINPUTINFO();
            // cbSize must hold the struct size before the call, or the API does not fill the
            // struct.
            lii.cbSize = (uint)Marshal.SizeOf(typeof(LASTINPUTINFO));

            // If the API call fails, the user counts as not idle, which defers the update.
            if (!GetLastInputInfo(ref lii))
                return false;

            // Both values are millisecond tick counts, and unsigned subtraction keeps the
            // difference right when TickCount wraps. For example, 1,000,000 minus 400,000 is
            // 600,000 ms, exactly ten minutes, which counts as idle.
            uint idleTime = (uint)Environment.TickCount - lii.dwTime;
            return idleTime >= threshold.TotalMilliseconds;
        }

        private bool IsNightTimeWindow()
        {
            DateTime now = DateTime.Now;

            TimeSpan start = new TimeSpan(2, 0, 0);   // 凌晨2点
            TimeSpan end = new TimeSpan(5, 0, 0);     // 凌晨5点

            TimeSpan current = now.TimeOfDay;

            // Half-open range: 02:00:00 is inside and 05:00:00 is not. So 04:59 returns true and
            // 05:00 returns false.
            return current >= start && current < end;
        }

        // 定义结构体
        [StructLayout(LayoutKind.Sequential)]
        private struct LASTINPUTINFO
        {
            /// <summary>
            /// Sequential layout of two 32-bit fields, matching what GetLastInputInfo fills. dwTime
            /// receives the tick count of the last input event.
            /// </summary>
            public uint cbSize;
            public uint dwTime;
        }

        // 导入Windows API函数
        [DllImport("user32.dll")]
        private static extern bool GetLastInputInfo(ref LASTINPUTINFO plii);


        void RunInstaller(string installerPath)
        {
            Process process = new Process();
            string currentPath = Environment.CurrentDirectory;
            process.StartInfo.FileName = installerPath;
            // Starts the installer with silent switches and returns at once, without waiting for
            // it to exit.
            process.StartInfo.Arguments = $"/silent /suppressmsgboxes";
            process.Start();
        }

        protected override void OnViewLoaded(object view)
        {
            base.OnViewLoaded(view);
            // When auto-login is saved, the login dialog opens as soon as the main view has
            // loaded.
            if (Properties.AppSettings.Default.IsAutoLogin)
            {
                IoC.Get<IWindowManager>().ShowDialogAsync(new LoginViewModel());
            }
        }



        /// <summary>
        /// 保存消息到文件
        /// </summary>
        public void SaveMessages(ObservableCollection<MessageInfo> messages)
        {
            if (!File.Exists(messageFilePath))
            {
                // 如果文件不存在，创建一个新的文件
                using (File.Create(messageFilePath))
                {
                    // 创建文件后不写入任何内容
                }
            }
            // Serializes the whole collection and replaces the file's previous contents each time.
            string jsonString = JsonConvert.SerializeObject(messages);
            File.WriteAllText(messageFilePath, jsonString);
        }

        /// <summary>
        /// 处理将app添加到首页
        /// </summary>
        /// <param name="message"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public Task HandleAsync(UpdateAppMessage message, CancellationToken cancellationToken)
        {
            // The work is queued to the UI thread, and the method returns a completed task at
            // once, before the favourites change.
            Application.Current.Dispatcher.InvokeAsync(new Action(() =>
            {
                ObservableCollection<Function> list = IoC.Get<HomeViewModel>().FavouriteFunctions;
                if (message.AppName == "VcarEERecorder")                //客户端名字更改为VCarER
                    message.AppName = "VCarER";
                var fun = list.Where(p => p.Title == message.AppName).FirstOrDefault();
                // An app already among the favourites is removed first. Adding it again then moves
                // it to the front instead of duplicating it, and a remove request leaves it out.
                if (fun != null)
                {
                    list.Remove(fun);
                }
                else
                {
                    fun = UserFunctions.Where(p => p.Title == message.AppName).FirstOrDefault();
                }
                // Adding inserts at index 0 and drops the entry past the fourth. With four
                // favourites plus a new one, the new one and the first three old ones remain.
                if (!message.IsRemove)
                {
                    list.Insert(0, fun);
                    if (list.Count > 4)
                    {
                        list.RemoveAt(list.Count - 1);
                    }
                }


                //持久化到json文件
                List<UpdateAppMessage> items = new();
                // Only installed functions are saved. The list is captured before
                // UpdateFavouriteFunctions tops it up, so filler apps are not written to the file.
                foreach (var item in list)
                {
                    if (item.Installed)
                    {
                        UpdateAppMessage updateAppMessage = new UpdateAppMessage() { AppName = item.Title };
                        items.Add(updateAppMessage);
                    }
                }
                UpdateFavouriteFunctions(list);
                if (!Directory.Exists(localPath))
                {
                    Directory.CreateDirectory(localPath);
                }
                string settingFile = Path.Combine(localPath, "FavouriteFunctions.json");
                if (!File.Exists(settingFile))
                {
                    // 如果文件不存在，创建一个新的文件
                    using (File.Create(settingFile))
                    {
                        // 创建文件后不写入任何内容
                    }
                }
                string jsonString = JsonConvert.SerializeObject(items);
                File.WriteAllText(settingFile, jsonString);

                // Apps page order follows the change: an added app moves to the front and a
                // removed app moves to the end.
                ObservableCollection<Function> functions = IoC.Get<AppsViewModel>().MyFunctions;
                var function = functions.Where(p => p.Title == message.AppName).FirstOrDefault();
                if (function != null)
                {
                    functions.Remove(function);
                    if (message.IsRemove)
                    {
                        functions.Add(function);
                    }
                    else
                    {
                        functions.Insert(0, function);
                    }
                }
            }));
            return Task.CompletedTask;
        }


        #endregion
    }
}
