/*
 * Backs an install-settings dialog for one software entry. It shows the entry's display name and
 * logo, reloads the entry's version list by logging in again, and lets the user pick a branch, a
 * version and an install folder. When the view loads, LoadVersionsAsync runs UpdateSoftwareInfo on
 * a worker thread and then InitVersions, which fills Branchs and calls SetBranchVersions to fill
 * SoftwareVersions and preselect one. OpenBrowse picks and remembers a folder. Confirm closes with
 * a true result only after the path and version checks pass, and the chosen values stay readable
 * from the public properties.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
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
using Clipboard = System.Windows.Clipboard;
using Path = System.IO.Path;
using System.Timers;
using QUAREFEN.Common.Tool.Interfaces;
using System.Runtime.CompilerServices;
using Screen = Caliburn.Micro.Screen;

namespace TeltaDex.Modules.MainWindow.ViewModels
{
    [Export]
    public class InstallSettingViewModel : Screen
    {
        /// <summary>
        /// The entry the dialog works on. UpdateSoftwareInfo may replace it with the matching entry
        /// from a fresh login, and InitVersions and SetBranchVersions read its versions and branch
        /// from here.
        /// </summary>
        SoftwareInfo _softwareInfo;
        string _AppName;
        int _installVersionId;
        bool _isBusy;
        SoftwareVersion _selectedVersion;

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
        /// <summary>
        /// Initial header text, which LoadVersionsAsync replaces while versions load; the ?? falls
        /// back to an empty string when the resource lookup returns null.
        /// </summary>
        string _header = AppResources.Retrievinginformation ?? "";
        string _branch = string.Empty;
        /// <summary>
        /// Shortcut creation starts enabled, and the constructor sets it true again through the
        /// property so the view is notified.
        /// </summary>
        bool _createShortcut = true;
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

        public bool CreateShotcut
        {
            get { return _createShortcut; }
            set
            {
                _createShortcut = value;
                NotifyOfPropertyChange(() => CreateShotcut);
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
        /// The setter swaps the collection without change notification, so a bound view keeps the
        /// old instance; the shown code only clears and refills the existing one.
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
        /// Maps a branch name to its versions ordered by versionName; InitVersions clears and
        /// rebuilds it on every call.
        /// </summary>
        Dictionary<string, List<SoftwareVersion>> _versionInfos = new Dictionary<string, List<SoftwareVersion>>();

        public InstallSettingViewModel(SoftwareInfo softwareInfo, bool isOffline = false)
        {
            _softwareInfo = softwareInfo;
            // One specific software name is shown under a shorter display name; every other entry
            // shows its own name.
            if (softwareInfo.name == "VcarEERecorder") { AppName = "VCarER"; }
            else { AppName = softwareInfo.name; }
            AppLogo = Base64ImageManager.Base64StringToBitmap(softwareInfo.logo);
            IsOffline = isOffline;
            CreateShotcut = true;
        }

        protected override void OnViewLoaded(object view)
        {
            base.OnViewLoaded(view);
            // Loading starts only once the view has loaded, and the call is not awaited, so
            // OnViewLoaded returns at once while versions load.
            LoadVersionsAsync();
        }

        /// <summary>
        /// Because this is async void, exceptions can't reach the caller, so both stages sit inside
        /// try blocks and the finally resets IsBusy whatever happens.
        /// </summary>
        public async void LoadVersionsAsync()
        {
            IsBusy = true;
            Header = AppResources.RetrievingInstllinformation ?? "";
            try
            {
                // The login call blocks, so it runs on a thread-pool thread; after the await the
                // method resumes on the captured UI context, which lets InitVersions change the
                // bound collections directly.
                await Task.Run(() =>
                {
                    try
                    {
                        UpdateSoftwareInfo();
                    }
                    catch (Exception ex)
                    {
                       
                        // Failures here, including a non-numeric statusCode rejected by int.Parse,
                        // are logged, shown through the dispatcher because this is a worker
                        // thread, and the dialog is closed.
                        IoC.Get<ILogManager>().SystemLogger.Error("加载版本信息失败:" + ex.Message);
                        System.Windows.Application.Current.Dispatcher.Invoke(() => NewMessageBox.Show(ex.Message , "", MessageBoxButton.OK, MessageBoxImage.Information));
                        this.Close();
                    }

                });

                InitVersions();
            }
            catch (Exception ex)
            {
                // Catches exceptions from InitVersions, such as one raised when UpdateSoftwareInfo
                // left _softwareInfo null; these are only logged.
                IoC.Get<ILogManager>().SystemLogger.Error("加载版本信息失败:" + ex.Message);
            }
            finally
            {
                IsBusy = false;
            }
        }

        private void UpdateSoftwareInfo()
        {
            var mainVM = IoC.Get<MainViewModel>();
            // Logs in again with the current user's stored credentials, and the null-conditional
            // passes null names when nobody is logged in; 5000 is the timeout argument handed to
            // Login.
            var loginStatus = mainVM.LoginController.Login(mainVM.LoginedUser?.LoginUserName, mainVM.LoginedUser?.LoginPassword, 5000);

            // The entry is refreshed only on status "200" with statusCode 0; otherwise the entry
            // given to the constructor is kept.
            if (loginStatus != null && loginStatus.status == "200" && int.Parse(loginStatus.data.statusCode) == 0)
            {
                var sfInfos = loginStatus.data.user.softwares;
                // Looks the entry up by name; when the fresh list has no entry with this name,
                // FirstOrDefault yields null.
                _softwareInfo = sfInfos.Where(p => p.name == _softwareInfo.name).FirstOrDefault();
            }
        }

        private void InitVersions()
        {
            // All three are cleared first so that a repeated load doesn't append to earlier
            // results.
            SoftwareVersions.Clear();
            Branchs.Clear();
            _versionInfos.Clear();

            foreach (SoftwareVersion version in _softwareInfo.versions)
            {
                // Every version is keyed by the entry's single branch value, so the dictionary
                // holds at most one key. The first version creates the list, and each later one is
                // appended and the list is re-sorted by versionName.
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

            // Branch names are added in sorted order, and the first becomes the current Branch.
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
            // version is taken or none is: with branch "main" and branchName "main", versions [v1,
            // v2, v3] are all taken.
            foreach (var installVersion in _softwareInfo.versions)
            {
                if (_softwareInfo.branch == branchName)
                {
                    branchVersions.Add(installVersion);
                }

            }
            // Reversing puts the last version in source order first, so [v1, v2, v3] is listed as
            // v3, v2, v1 and v3 becomes SelectedVersion.
            branchVersions.Reverse();
            foreach (var item in branchVersions)
            {
                SoftwareVersions.Add(item);
            }

            // With no versions, SelectedVersion keeps its earlier value, which may be null, and
            // Confirm rejects a null version.
            if (SoftwareVersions.Count > 0)
            {
                SelectedVersion = SoftwareVersions[0];
            }
        }

        /// <summary>
        /// Counts backslash-separated segments and requires fewer than limit. "C:\a\b" gives 3
        /// segments, and with limit 8 a path passes with at most 7 segments, a drive plus six
        /// folder levels; a trailing backslash adds an empty segment.
        /// </summary>
        private bool IsPathWithinDepthLimit(string path, int limit)
        {
            string[] subDirs = path.Split(new[] { '\\' });
            return subDirs.Length < limit;
        }

        public void OpenBrowse()
        {
            string dialogPath = AppSettings.Default.FolderDefaultDialogPath;
            FolderBrowserDialog dialog = new FolderBrowserDialog() { Description = AppResources.SelectFolder ?? "" ,ShowNewFolderButton = false};

            // The dialog starts in the last accepted folder, or in the user's Documents folder
            // when none has been saved yet.
            if (dialogPath != "")
            {
                dialog.SelectedPath = dialogPath;
            }
            else
            {
                dialog.SelectedPath = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
            }

            if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                dialogPath = dialog.SelectedPath;
                // Only a path within the depth limit is saved as the next start folder and taken
                // as InstallPath; a deeper path shows a warning and clears InstallPath.
                if (IsPathWithinDepthLimit(dialogPath, 8))
                {
                    AppSettings.Default.FolderDefaultDialogPath = dialogPath;
                    AppSettings.Default.Save();
                    InstallPath = dialogPath;
                }
                else
                {
                    NewMessageBox.Show(AppResources.PathLimit ?? "",
                         Properties.Resources.Warning ?? "", MessageBoxButton.OK, MessageBoxImage.Warning);
                    InstallPath = "";
                }
            }
            else
            {
                // Cancelling the dialog also clears InstallPath, so an earlier choice doesn't
                // survive.
                InstallPath = "";
            }
        }

        /// <summary>
        /// Returns false with a resource message for the first rule that fails, checked in order:
        /// empty, a character in the pattern's CJK ideograph range, then any whitespace. For
        /// example, "D:\My Apps" fails only the whitespace rule.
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

        public void Close()
        {
            // Closes with a false result; the returned task is not awaited.
            TryCloseAsync(dialogResult: false);
        }

        /// <summary>
        /// Closes with a true result only when InstallPath passes savePathCheck and a version is
        /// selected; otherwise an error box is shown and the dialog stays open.
        /// </summary>
        public void Confirm()
        {
            string message = "";

            if (!savePathCheck(InstallPath, out message))
            {
                
                 NewMessageBox.Show(message, Resources.Tip ?? "", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            // With no version listed there is nothing to install; the dialog stays open.
            if (SelectedVersion == null)
            {
                NewMessageBox.Show(AppResources.GetVersionError ?? "", Resources.Tip ?? "", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            else
            {
                TryCloseAsync(true);
            }
        }
    }
}
