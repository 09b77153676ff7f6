/*
 * Backs an offline-install dialog that refreshes one software entry by logging in again, lists its
 * branch and versions, and can download the chosen version's installer into a picked folder. When
 * the view loads, LoadVersionsAsync runs UpdateSoftwareInfo on a worker thread and then
 * InitVersions and SetBranchVersions on the UI context; a failure in either stage closes the
 * dialog. When IsOffline is set, Confirm creates _cancellationTokenSource, sets IsBusy and runs
 * the downloader on a worker thread, writing progress to Header. Close cancels through the same
 * token source and, while busy, asks before closing.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Media;
using System.Windows.Threading;
using Caliburn.Micro;
using QUAREFEN.Common.Tool;
using QUAREFEN.Common.Tool.Delegates;
using QUAREFEN.Common.Tool.Events;
using QUAREFEN.Common.Tool.Implementations;
using QUAREFEN.Common.Tool.WebAPI;
using TeltaDex.Managers;
using TeltaDex.Managers.Interfaces;
using TeltaDex.Modules.MainWindow.Helper;
using TeltaDex.Modules.MainWindow.Models;
using TeltaDex.Properties;
using Screen = Caliburn.Micro.Screen;

namespace TeltaDex.Modules.MainWindow.ViewModels
{
    [Export]
    public class OfflineInstallSettingViewModel : Screen
    {
        /// <summary>
        /// Replaced by UpdateSoftwareInfo after a successful login; Confirm uses its name to build
        /// the installer's file name.
        /// </summary>
        SoftwareInfo _softwareInfo;
        string _AppName;
        int _installVersionId;
        bool _isBusy;
        SoftwareVersion _selectedVersion;
        /// <summary>
        /// Created anew by each download in Confirm and null before the first one. Close cancels
        /// it, and its token goes both to Task.Run and to the download call.
        /// </summary>
        CancellationTokenSource _cancellationTokenSource;

        /// <summary>
        /// Chooses Confirm's path: when true, the chosen version is downloaded; when false, Confirm
        /// only closes with a true result.
        /// </summary>
        public bool IsOffline { get; set; }
        public ImageSource AppLogo { get; set; }
        public string BusyIndicatorText { get; set; }
        public string AppName
        {
            get { return _AppName; }
            set
            {
                _AppName = value;
            }
        }

        string _installPath = "";
        string _header = AppResources.Retrievinginformation ?? "";
        string _branch = string.Empty;
        ObservableCollection<string> _branchs = new ObservableCollection<string>();
        ObservableCollection<SoftwareVersion> _softwareVersions = new ObservableCollection<SoftwareVersion>();
        public string Branch
        {
            get { return _branch; }
            set
            {
                _branch = value;
                NotifyOfPropertyChange(nameof(Branch));
            }
        }
        public string Header
        {
            get { return _header; }
            set
            {
                _header = value;
                NotifyOfPropertyChange(nameof(Header));
            }
        }
        public bool IsBusy
        {
            get { return _isBusy; }
            set
            {
                _isBusy = value;
                NotifyOfPropertyChange(nameof(IsBusy));
            }
        }

        public string InstallPath
        {
            get { return _installPath; }
            set
            {
                _installPath = value;
                NotifyOfPropertyChange(() => InstallPath);
            }
        }


        public int InstallVersionId
        {
            get { return _installVersionId; }
            set
            {
                _installVersionId = value;
            }
        }

        /// <summary>
        /// The setter swaps the collection without change notification; the shown code only clears
        /// and refills the existing instance.
        /// </summary>
        public ObservableCollection<SoftwareVersion> SoftwareVersions
        {
            get
            {
                return _softwareVersions;
            }
            set
            {
                _softwareVersions = value;
            }
        }

        public ObservableCollection<string> Branchs
        {
            get
            {
                return _branchs;
            }
        }

        public SoftwareVersion SelectedVersion
        {
            get
            {
                return _selectedVersion;
            }
            set
            {
                _selectedVersion = value;
                NotifyOfPropertyChange(() => SelectedVersion);
            }
        }

        /// <summary>
        /// Maps a branch name to its versions ordered by versionName; InitVersions rebuilds it on
        /// every call.
        /// </summary>
        Dictionary<string, List<SoftwareVersion>> _versionInfos = new Dictionary<string, List<SoftwareVersion>>();

        public OfflineInstallSettingViewModel(SoftwareInfo softwareInfo, bool isOffline = false)
        {
            _softwareInfo = softwareInfo;
            // One specific software name is shown under a shorter display name; every other entry
            // shows its own name.
            if (softwareInfo.name == "VcarEERecorder") { AppName = "VCarER"; }
            else { AppName = softwareInfo.name; }
            AppLogo = Base64ImageManager.Base64StringToBitmap(softwareInfo.logo);
            IsOffline = isOffline;
        }

        protected override void OnViewLoaded(object view)
        {
            base.OnViewLoaded(view);
            // Not awaited, so OnViewLoaded returns while the versions load in the background.
            LoadVersionsAsync();
        }

        /// <summary>
        /// Any failure here closes the dialog: the worker's catch rethrows, so errors from the
        /// login and from InitVersions both reach the outer catch.
        /// </summary>
        public async void LoadVersionsAsync()
        {
            IsBusy = true;
            Header = AppResources.Retrievinginformation ?? "";
            try
            {
                await Task.Run(() =>
                {
                    try
                    {
                        UpdateSoftwareInfo();
                    }
                    catch (Exception)
                    {
                        // Rethrows the original exception unchanged so the await below raises it
                        // on the UI context.
                        throw;
                    }

                });

                InitVersions();
            }
            catch (Exception ex)
            {
                // IsBusy is cleared before Close so that Close takes its not-busy branch and
                // closes with a false result without asking; the message box runs on the UI
                // context where the method resumed.
                IsBusy = false;
                IoC.Get<ILogManager>().SystemLogger.Error("加载离线版本信息失败:" + ex.Message);
                NewMessageBox.Show("加载离线版本信息失败:" + ex.Message, "提示", MessageBoxButton.OK, MessageBoxImage.Information);
                this.Close();
            }
            finally
            {
                IsBusy = false;
            }
        }

        private void UpdateSoftwareInfo()
        {
            var mainVM = IoC.Get<MainViewModel>();
            // Logs in again with the current user's stored credentials; 5000 is the timeout
            // argument handed to Login.
            var loginStatus = mainVM.LoginController.Login(mainVM.LoginedUser?.LoginUserName, mainVM.LoginedUser?.LoginPassword, 5000);

            // The entry is refreshed only on status "200" with statusCode 0; otherwise the
            // constructor's entry is kept.
            if (loginStatus != null && loginStatus.status == "200" && int.Parse(loginStatus.data.statusCode) == 0)
            {
                var sfInfos = loginStatus.data.user.softwares;
                // Becomes null when no entry has this name; InitVersions then throws, and the
                // outer catch closes the dialog.
                _softwareInfo = sfInfos.Where(p => p.name == _softwareInfo.name).FirstOrDefault();
            }
        }

        private void InitVersions()
        {
            SoftwareVersions.Clear();
            Branchs.Clear();
            _versionInfos.Clear();

            // Every version is keyed by the entry's single branch value, so the dictionary holds
            // at most one key, and its list is re-sorted by versionName after each append.
            foreach (SoftwareVersion version in _softwareInfo.versions)
            {
                if (!_versionInfos.ContainsKey(_softwareInfo.branch))
                {                   
                        _versionInfos.Add(_softwareInfo.branch, new List<SoftwareVersion>() { version });                      
                }
                else
                {                                                            
                        _versionInfos[_softwareInfo.branch].Add(version);
                        _versionInfos[_softwareInfo.branch] = _versionInfos[_softwareInfo.branch].OrderBy(x => x.versionName).ToList();                                  
                }
            }

            // Branch names are added sorted, and the first becomes Branch before its versions are
            // listed.
            foreach (var item in _versionInfos.Keys.OrderBy(x => x))
            {
                Branchs.Add(item);
            }

            if (Branchs.Count > 0)
            {
                Branch = Branchs[0];
                SetBranchVersions(Branch); 
            }
        }

        private void SetBranchVersions(string branchName)
        {
            SoftwareVersions.Clear();

            List<SoftwareVersion> branchVersions = new List<SoftwareVersion>();

            // The test compares the entry's branch, not a per-version value, so either every
            // version is taken or none is.
            foreach (var installVersion in _softwareInfo.versions)
            {
                if (_softwareInfo.branch == branchName)
                {                  
                        branchVersions.Add(installVersion);                                 
                 
                }
            }
            // Reversing lists [v1, v2, v3] as v3, v2, v1, and v3 becomes SelectedVersion.
            branchVersions.Reverse();
            foreach (var item in branchVersions)
            {               
                    SoftwareVersions.Add(item);
               
               
            }

            // With no versions, SelectedVersion keeps its earlier value, which may be null;
            // Confirm checks for that before downloading.
            if (SoftwareVersions.Count > 0)
            {
                SelectedVersion = SoftwareVersions[0];
            }
        }

        public void OpenBrowse()
        {
            string dialogPath = AppSettings.Default.FolderDefaultDialogPath;
            FolderBrowserDialog dialog = new FolderBrowserDialog() { Description = AppResources.SelectFolder ?? "" ,ShowNewFolderButton = false};

            // The dialog starts in the saved folder when there is one; any folder the user
            // confirms is saved as the next start folder and becomes InstallPath, and cancelling
            // clears InstallPath.
            if (dialogPath != "")
            {
                dialog.SelectedPath = dialogPath;
            }

            if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                dialogPath = dialog.SelectedPath;
                AppSettings.Default.FolderDefaultDialogPath = dialogPath;
                AppSettings.Default.Save();
                InstallPath = dialogPath;
            }
            else
            {
                InstallPath = "";
            }
        }

        /// <summary>
        /// Returns false with the message for the first failed rule, in order: empty, a character
        /// in the pattern's CJK ideograph range, then any whitespace. For example, "D:\My Apps"
        /// fails only the whitespace rule.
        /// </summary>
        bool savePathCheck(string savePath, out string message)
        {
            if (String.IsNullOrEmpty(savePath))
            {
                message = AppResources.PathNotNull ?? "";
                return false;
            }
            if (System.Text.RegularExpressions.Regex.IsMatch(savePath, "[一-\u9fa5]"))//匹配汉字
            {
                message = AppResources.PathNoChinese ?? "";
                return false;
            }
            if (savePath.Any(x => char.IsWhiteSpace(x)))
            {
                message = AppResources.PathNoSpace ?? "";
                return false;
            }
            message = "";
            return true;
        }

        /// <summary>
        /// Declared async void so it can await TryCloseAsync; callers can't tell when the close has
        /// finished.
        /// </summary>
        public async void Close()
        {
            // While a download runs, the token is cancelled before the question is asked, so the
            // download stops whatever the answer.
            if (IsBusy)
            {
                if (_cancellationTokenSource != null)
                {
                    _cancellationTokenSource.Cancel();
                }
                var hasConfirmed = NewMessageBox.Show(AppResources.CancelDownloadTip ?? "", Resources.CancelText ?? "", MessageBoxButton.YesNo, MessageBoxImage.Information);
                if (hasConfirmed)
                {
                    IsBusy = false;
                    await TryCloseAsync(dialogResult: false);
                }
                else
                {
                    // Declining calls Confirm again, which re-checks the path and, when offline,
                    // starts a new download with a fresh token source.
                    Confirm();
                    return;
                }
            }
            else
            {
                // When idle there is no running download, so cancelling an existing token source
                // only affects a task that has already ended, and the dialog closes with a false
                // result.
                if (_cancellationTokenSource != null)
                {
                    _cancellationTokenSource.Cancel();
                }
                await TryCloseAsync(dialogResult: false);
            }


        }

        /// <summary>
        /// Validation errors keep the dialog open. Every download outcome except cancellation
        /// closes it with a true result, and a cancelled download is left for Close to handle.
        /// </summary>
        public async void Confirm()
        {
            string message = "";

            if (!savePathCheck(InstallPath, out message))
            {
                NewMessageBox.Show(message, Resources.Tip ?? "", MessageBoxButton.OK, MessageBoxImage.Error);
                    return;                 
            }
            // Only the offline path needs a version; otherwise the dialog closes at once with a
            // true result.
            if (IsOffline)
            {
                // With no version listed there is nothing to download; the dialog stays open.
                if (SelectedVersion == null)
                {
                    NewMessageBox.Show(AppResources.GetVersionError ?? "", Resources.Tip ?? "", MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }
                // The installer is named from the software name and version: InstallPath
                // "D:\Pkgs", name "App" and versionName "1.2" give "D:\Pkgs\App_1.2.exe".
                string downloadPath = Path.Combine(InstallPath, _softwareInfo.name + "_" + SelectedVersion.versionName + ".exe");

                // When that file already exists, OK deletes it so it is downloaded again, while
                // Cancel keeps it and closes with a true result without downloading.
                if (File.Exists(downloadPath))
                {
                    var hasConfirmed = NewMessageBox.Show(AppResources.InstllerExite ?? "", Resources.Tip ?? "", MessageBoxButton.OKCancel, MessageBoxImage.Information);
                    if (hasConfirmed)
                    {
                        File.Delete(downloadPath);
                    }
                    else
                    {
                        await TryCloseAsync(true);
                        return;
                    }
                }

                // Each download gets a fresh token source, so a cancellation from an earlier
                // attempt doesn't stop this one.
                _cancellationTokenSource = new CancellationTokenSource();
                IsBusy = true;
                Header = AppResources.GetingDownloadResources ?? "";
                // The download runs on a thread-pool thread and Confirm awaits it, so the dialog
                // stays responsive and Close can cancel it meanwhile.
                await Task.Run(async () =>
               {
                   MainViewModel mainVM = IoC.Get<MainViewModel>();
                   // A separate LoginController pointed at the main view model's URL manager; its
                   // Login call below supplies the Token passed to the download.
                   var loginController = new LoginController
                   {
                       WebUrl = mainVM.WebUrlManager
                   };
                   try
                   {
                       // 10000 is the timeout argument. LoginedUser is dereferenced without a null
                       // check here, so a missing user ends in the general catch.
                       loginController.Login(mainVM.LoginedUser.LoginUserName, mainVM.LoginedUser.LoginPassword, 10000);


                       UpdateDownloader downloader = new UpdateDownloader(IoC.Get<MainViewModel>().WebUrlManager);
                       downloader.ProgressChanged += (sender, args) =>
                       {
                           // Progress arrives off the UI thread, so Header is updated through the
                           // dispatcher; a Progress of 45.678 is shown as 45.68%.
                           System.Windows.Application.Current.Dispatcher.Invoke(() =>
                           {
                               Header = $"{AppResources.Downloading}......{Math.Round(args.Progress, 2)}%";
                           });
                       };
                       downloader.Completed += (sender, args) =>
                       {
                           IoC.Get<ILogManager>().Logger.Info("下载成功");
                       };
                       // Read when the task runs, so choosing another version after this point
                       // doesn't change the running download.
                       string versionId = SelectedVersion.versionId;
                       await downloader.ResumableDownloadStart(downloadPath, versionId, loginController.Token, TeltaDexTempHelper.GetTeltaDexCheckpointDir(),_cancellationTokenSource.Token, "offline");

                       // On success the install folder is opened in Explorer and the dialog closes
                       // with a true result.
                       IsBusy = false;
                       Process.Start("explorer.exe", InstallPath);
                       await TryCloseAsync(true);
                   }
                   catch (OperationCanceledException ex)
                   {
                        
                       // A cancelled download is only logged; the partly written file stays in
                       // place and the dialog stays open.
                       IoC.Get<ILogManager>().SystemLogger.Error("离线下载出错:" + ex.Message);
                       IoC.Get<ILogManager>().Logger.Error("下载出错:" + ex.Message);
                   }
                   catch (Exception ex)
                   {
                       // Any other failure deletes the installer file, shows the error through the
                       // dispatcher and closes with a true result.
                       if (File.Exists(downloadPath))
                       {
                           File.Delete(downloadPath);
                       }
                        IoC.Get<ILogManager>().SystemLogger.Error("离线下载出错:" + ex.Message);
                        IoC.Get<ILogManager>().Logger.Error("下载出错:" + ex.Message);
                        System.Windows.Application.Current.Dispatcher.Invoke(() => NewMessageBox.Show(ex.Message, "", MessageBoxButton.OK, MessageBoxImage.Information));
                       IsBusy = false;
                       await TryCloseAsync(true);
                   }
               }, _cancellationTokenSource.Token);
                return;
            }
            else
            {
                await TryCloseAsync(true);
            }
        }
    }
}
