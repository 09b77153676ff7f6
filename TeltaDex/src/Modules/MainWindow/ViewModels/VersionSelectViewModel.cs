/*
 * Loads an app's versions through AppActuator on a background task, turning each API entry into a
 * VersionInfo that carries the update log for the configured language. Loading also copies the
 * latest version and the new-version and forced-update flags into the shared AppDetailViewModel.
 * IsBusy is true until the list is filled, and HasVersion turns false when nothing comes back.
 * Choosing a version shows its log and enables Confirm, which passes the version id to
 * AppActuator.UpdateApp unless MainViewModel reports a forced update.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows;
using Caliburn.Micro;
using TeltaDex.Helpers;
using TeltaDex.Managers.Interfaces;
using TeltaDex.Models;
using TeltaDex.Modules.MainWindow.Helper;
using TeltaDex.Modules.MainWindow.Models;
using TeltaDex.Properties;
using ApiVersionInfo = QUAREFEN.Common.Tool.WebAPI.VersionInfo;

namespace TeltaDex.Modules.MainWindow.ViewModels
{
    internal class VersionSelectViewModel : Screen
    {
        private VersionInfo selectedVersionInfo;
        private bool _isBusy;
        /// <summary>
        /// Starts true so the no-version state is not shown while loading; it is only ever set to
        /// false.
        /// </summary>
        private bool _hasVersion = true;
        private ObservableCollection<VersionInfo> _versions = new ObservableCollection<VersionInfo>();
        private string _updateLog = "";
        /// <summary>
        /// Defaults to true, so UpdateApp creates a shortcut unless the user clears it.
        /// </summary>
        private bool _createShortcut = true;

        private AppActuator Actuator { get; set; }

        private AppDetailViewModel AppDetail { get; set; }

        public bool IsBusy
        {
            get { return _isBusy; }
            set
            {
                _isBusy = value;
                NotifyOfPropertyChange(nameof(IsBusy));
            }
        }

        public string UpdateLog
        {
            get { return _updateLog; }
            set
            {
                _updateLog = value;
                NotifyOfPropertyChange(nameof(UpdateLog));
            }
        }

        public ObservableCollection<VersionInfo> Versions
        {
            get { return _versions; }
            set
            {
                _versions = value;
                NotifyOfPropertyChange(nameof(Versions));
            }
        }

        /// <summary>
        /// Raising CanConfirm here enables Confirm exactly when a version is chosen.
        /// LoadVersionsAsync sets this property from a worker thread, so the log is updated through
        /// the dispatcher. Setting null keeps the previous log text.
        /// </summary>
        public VersionInfo SelectedVersion
        {
            get { return selectedVersionInfo; }
            set
            {
                selectedVersionInfo = value;
                NotifyOfPropertyChange(nameof(SelectedVersion));
                NotifyOfPropertyChange(nameof(CanConfirm));
                if (value != null)
                {
                    Application.Current.Dispatcher.Invoke(() => { UpdateLog = value.UpdateLog; });
                }
            }
        }

        public bool CreateShotcut
        {
            get { return _createShortcut; }
            set
            {
                _createShortcut = value;
                NotifyOfPropertyChange(() => CreateShotcut);
            }
        }

        public bool CanConfirm
        {
            get { return SelectedVersion != null; }
        }

        public bool HasVersion
        {
            get { return _hasVersion; }
            set
            {
                _hasVersion = value;
                NotifyOfPropertyChange(nameof(HasVersion));
            }
        }

        public VersionSelectViewModel()
        {
        }

        /// <summary>
        /// Loading is started but not awaited, so the constructor returns while the list is still
        /// empty and IsBusy is true.
        /// </summary>
        public VersionSelectViewModel(AppActuator actuator, AppDetailViewModel appDetailViewModel)
        {
            Actuator = actuator;
            AppDetail = appDetailViewModel;
            LoadVersionsAsync();
        }

        private async Task LoadVersionsAsync()
        {
            IsBusy = true;
            var versions = new List<VersionInfo>();
            await Task.Run(() =>
            {
                try
                {
                    AppDetail.LatestVersion = Actuator.GetLatestVersion(null);
                    AppSetting setting = TeltaDexHelper.GetAppSetting();
                    var status = Actuator.GetFuncVersions();
                    if (status != null && status.data != null)
                    {
                        foreach (ApiVersionInfo info in status.data.versionInfo)
                        {
                            var version = new VersionInfo();
                            version.Title = AppDetail.Title;
                            version.VersionId = info.id;
                            version.VersionCode = info.versionName;
                            version.IconSource = AppDetail.Icon;
                            // Only the exact setting "zh" picks the Chinese detail text; any other
                            // value gets the English one.
                            if (setting.Language == "zh")
                            {
                                version.UpdateLog = info.versionDetailInfo;
                            }
                            else
                            {
                                version.UpdateLog = info.versionDetailInfoEn;
                            }
                            versions.Add(version);
                        }
                        // These flags are only raised here, never cleared. ForceUpdate is raised
                        // only when hasNewVersion is also true.
                        if (status.data.hasNewVersion)
                        {
                            AppDetail.HaveNewVersion = true;
                            AppDetail.Function.HaveNewVersion = true;
                            AppDetail.CanUpdate = true;
                            if (status.data.hasForceUpdate == true)
                            {
                                AppDetail.ForceUpdate = true;
                            }
                        }
                        // Reversal puts the last API entry first, and that entry becomes the
                        // default selection: for example, API order v1, v2, v3 is shown as v3, v2,
                        // v1 with v3 selected.
                        versions.Reverse();
                        if (versions == null || versions.Count == 0)
                        {
                            HasVersion = false;
                        }
                        else if (versions.Count > 0)
                        {
                            SelectedVersion = versions[0];
                        }
                    }
                    else
                    {
                        HasVersion = false;
                    }
                }
                catch (Exception ex)
                {
                    // A failure is logged and shown in a message box on the UI thread, and the
                    // screen is asked to close. That close is not awaited, so execution still
                    // continues below.
                    IoC.Get<ILogManager>().SystemLogger.Error("获取更新版本失败:" + ex.Message);
                    Application.Current.Dispatcher.Invoke(() => NewMessageBox.Show(ex.Message));
                    TryCloseAsync(true);
                }
            });
            // Versions is filled only after the background work ends. Entries gathered before an
            // exception are still added, and SelectedVersion is already set before its entry
            // appears in the list.
            versions.ForEach(v => Versions.Add(v));
            IsBusy = false;
        }

        public void Cancel()
        {
            // Nothing happens unless the view is a Window.
            if (GetView() is Window window)
            {
                window.Close();
            }
        }

        public void Confirm()
        {
            var mainViewModel = IoC.Get<MainViewModel>();
            // During a forced update the chosen version is ignored: the check tip and update info
            // are shown instead, and this dialog stays open.
            if (mainViewModel.IsForceUpdate)
            {
                NewMessageBox.Show(AppResources.TeltaDexCheckTip ?? "");
                mainViewModel.ShowUpdateInfo();
                return;
            }
            // The update runs on the thread pool and is not awaited, so the dialog closes at once
            // and the update's result is not observed here.
            Task.Run(() => Actuator.UpdateApp(SelectedVersion.VersionId, CreateShotcut, false));
            Cancel();
        }
    }
}
