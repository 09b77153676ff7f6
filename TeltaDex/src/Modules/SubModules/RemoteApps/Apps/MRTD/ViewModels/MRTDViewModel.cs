/*
 * Backs the remote-host tools screen. It collects a login (user name, password, sudo password,
 * IPv4 address) and a software version, then launches actions against that host: update, status
 * check, reboot, time sync, configuration change, and opening an external SSH client. Most actions
 * check the inputs with UpdateLoginInfoCheck and build a fresh MRTDActuator from the current
 * fields. They then either run it on a worker task or pass it to a dialog view model that does the
 * work. MRTDOfflineUpdate must set _localmrtdPath before it calls StartUpdate, which clears the
 * path when it finishes. SSH client processes started here are collected so the exit message
 * handler can kill them.
 */
using AspectInjector.Broker;
using Caliburn.Micro;
using QUAREFEN.Common.Tool.Implementations;
using QUAREFEN.Common.Tool.WebAPI;
using Renci.SshNet;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Controls;
using TeltaDex.Helpers;
using TeltaDex.Interface;
using TeltaDex.Managers.Interfaces;
using TeltaDex.Modules.MainWindow.Helper;
using TeltaDex.Modules.MainWindow.Models;
using TeltaDex.Modules.MainWindow.ViewModels;
using TeltaDex.Modules.SubModules.RemoteApps.Apps.MRTD.Models;
using TeltaDex.Modules.SubModules.RemoteApps.Apps.MRTD.Views;
using TeltaDex.Properties;

namespace TeltaDex.Modules.SubModules.RemoteApps.Apps.MRTD.ViewModels
{
    /// <summary>
    /// The class also handles ExitMessage, so SSH client processes started from this screen can be
    /// killed when the application exits.
    /// </summary>
    [Export(typeof(MRTDViewModel))]
    [Export]
    public class MRTDViewModel : Screen, IBusyIndicatorWindow, IHandle<TeltaDex.Messages.ExitMessage>
    {
        /// <summary>
        /// Taken from IoC in the constructor, and used only to subscribe this instance.
        /// </summary>
        private readonly IEventAggregator _eventAggregator;

        private bool _isBusy;

        /// <summary>
        /// 忙指示器标志
        /// </summary>
        public bool IsBusy
        {
            get { return _isBusy; }
            set
            {
                _isBusy = value;
                NotifyOfPropertyChange(() => IsBusy);
            }
        }
        /// <summary>
        /// Defaults to true. While true, StartUpdate checks the local dependency apps' running
        /// processes before any update starts.
        /// </summary>
        private bool _isUpdateApp = true;
        public bool IsUpdateApp { get { return _isUpdateApp; } set { _isUpdateApp = value; NotifyOfPropertyChange(() => IsUpdateApp); } }
        private string _busyMessage = "";
        /// <summary>
        /// 忙指示器文本
        /// </summary>
        public string BusyMessage
        {
            get { return _busyMessage; }
            set
            {
                _busyMessage = value;
                NotifyOfPropertyChange(() => BusyMessage);
            }
        }

        /// <summary>
        /// 版本
        /// </summary>
        private ObservableCollection<SoftwareVersion> _mrtdVersions;
        public ObservableCollection<SoftwareVersion> MRTDVersions
        {
            get => _mrtdVersions;
            set
            {
                _mrtdVersions = value;
                NotifyOfPropertyChange(() => MRTDVersions);
            }
        }

        /// <summary>
        /// 选中版本
        /// </summary>
        private SoftwareVersion _selectedVersion;

        public SoftwareVersion SelectedVersion
        {
            get => _selectedVersion;
            set
            {
                _selectedVersion = value;
                NotifyOfPropertyChange(() => SelectedVersion);
            }
        }



        /// <summary>
        /// IP地址
        /// </summary>
        private string _ipAddress = "";
        public string IpAddress
        {
            get => _ipAddress;
            set 
            {
                // Each assignment is trimmed, so validation and the actuator see the trimmed text.
                // A null assignment would throw here, because Trim is called on the value.
                _ipAddress = value.Trim();
                NotifyOfPropertyChange(() => IpAddress);
            }
        }

        private string _password = "";
        public string Password {
            get => _password;
            set 
            {
                // Trimmed like the other login fields, so a password that really begins or ends
                // with spaces loses them.
                _password = value.Trim();
                NotifyOfPropertyChange(() => Password);
            }
        }
       
        private string _username = "";
        public string UserName { get => _username;
            set
            {
                _username = value.Trim();
                NotifyOfPropertyChange(() => UserName);
            }
        }
        private string _sudopassword = "";
        public string SudoPassword
        {
            get => _sudopassword;
            set
            {
                _sudopassword = value.Trim();
                NotifyOfPropertyChange(() => SudoPassword);
            }
        }
        /// <summary>
        /// 管理客户端
        /// 保证全部关闭
        /// </summary>
        private List<Process> _sshClients = new List<Process>();

        /// <summary>
        /// 是否记住账号和密码
        /// </summary>
        private bool _saveConfig;
        /// <summary>
        /// Writes the flag to AppSettings and saves at once. Turning it off does not clear the
        /// stored login values here; the constructor simply stops loading them.
        /// </summary>
        public bool SaveConfig { get => _saveConfig; 
            set 
            {
                _saveConfig = value;
                AppSettings.Default.IsSaveMRTDConfig = _saveConfig;
                AppSettings.Default.Save();
                NotifyOfPropertyChange(() => SaveConfig);
            }
        }

        private bool _updateEnable;
        public bool UpdateEnable
        {
            get => _updateEnable;
            set
            {
                _updateEnable = value;
                NotifyOfPropertyChange(() => UpdateEnable);
            }
        }

        public MRTDViewModel()
        {
            // SubscribeOnBackgroundThread means HandleAsync runs off the UI thread.
            _eventAggregator = IoC.Get<IEventAggregator>();
            _eventAggregator.SubscribeOnBackgroundThread(this);

            // The sudo password is not among the restored values, so it always starts empty.
            if (AppSettings.Default.IsSaveMRTDConfig == true)
            {
                UserName = AppSettings.Default.MRTDLoginUserName;
                Password = AppSettings.Default.MRTDLoginUserPassword;
                IpAddress = AppSettings.Default.MRTDLoginIPAddress;
                // Assigning SaveConfig here saves settings again with the same value, through the
                // setter above.
                SaveConfig = AppSettings.Default.IsSaveMRTDConfig;
            }
            MRTDVersions = new ObservableCollection<SoftwareVersion>();
        }

        protected override void OnViewLoaded(object view)
        {
            // PasswordBox.Password cannot be data-bound in WPF, so restored values are copied into
            // the boxes by hand. PasswordChanged and SudoPasswordChanged carry edits back the
            // other way.
            MRTDView mrtdView = (MRTDView)view;
            mrtdView.pw.Password = Password;
            mrtdView.Sudopw.Password = SudoPassword;
        }


      
        /// <summary>
        /// 更新RTPC
        /// </summary>
        public async void StartUpdate()
        {
            var mainViewModel = IoC.Get<MainViewModel>();
            // While a forced client update is pending, no remote update is allowed. The user is
            // sent to the update info instead.
            if (mainViewModel.IsForceUpdate)
            {
                NewMessageBox.Show(AppResources.TeltaDexCheckTip, "", MessageBoxButton.OK, MessageBoxImage.Information);
                mainViewModel.ShowUpdateInfo();
                return;
            }
            try
            {
                // Throws on the first missing or invalid field, including the sudo password, and
                // the catch below shows that message.
                UpdateLoginInfoCheck();
                IPAddressCheck();

                if (AppSettings.Default.IsSaveMRTDConfig)
                {
                    AppSettings.Default.MRTDLoginUserName = UserName;
                    AppSettings.Default.MRTDLoginUserPassword = Password;
                    AppSettings.Default.MRTDLoginIPAddress = IpAddress;
                    AppSettings.Default.Save();
                }

                // Built before the dependency check. It is used only by the status dialog at the
                // end, so nothing touches the remote host until the local checks pass.
                MRTDActuator actuator = new MRTDActuator(UserName, Password, SudoPassword, IpAddress, SelectedVersion);
                List<string> updateapps = new List<string>();

                // Works out which locally installed dependency apps may be updated, without
                // blocking the UI. A dependency with no registry entry is skipped. One found in
                // ServiceApps that is running needs the user's consent to be killed. One not in
                // ServiceApps blocks the update if any of its processes has threads.
                await Task.Run(() =>
                {
                    try
                    {
                        if (this.IsUpdateApp)
                        {
                            var deps = IoC.Get<MainViewModel>().MrtdDeps;
                            if (deps != null && deps.Count > 0)
                            {
                                var reg = RegistryKeyManager.Instance;
                                bool tocontinue = true;
                                List<string> processnotclose = new List<string>();
                                var apps = IoC.Get<MainViewModel>().ServiceApps;
                                foreach (var dep in deps)
                                {
                                    if (reg.HasAppInfo(dep.AppName))
                                    {
                                        var appcache = RegistryKeyManager.Instance.GetAppInfo(dep.AppName);
                                        if (apps != null && apps.Count > 0 && apps.Where(p => p.AppName == dep.AppName).FirstOrDefault() != null)
                                        {
                                            // The process name is the startup file name without
                                            // its extension, for example "Tool.exe" becomes
                                            // "Tool".
                                            Process[] installedProcs = Process.GetProcessesByName(Path.GetFileNameWithoutExtension(appcache.StartupName));
                                            if (installedProcs.Length > 0)
                                            {
                                                //close process
                                                bool dialogresult = false;
                                                // The dialog runs on the UI thread and this worker
                                                // waits for it, so dialogresult is set before it is
                                                // read below.
                                                Execute.OnUIThread(() =>
                                                {
                                                    dialogresult = NewMessageBox.Show(string.Format(AppResources.ProcessCheck, dep.AppName), TeltaDex.Properties.Resources.Tip,
                                                       MessageBoxButton.YesNo, MessageBoxImage.Information);
                                                });

                                                if (dialogresult)
                                                {
                                                    foreach (Process proc in installedProcs)
                                                    {
                                                        // A process with no threads is logged and left
                                                        // alone. It still appears in the recheck after the
                                                        // wait, so that dependency ends up in
                                                        // processnotclose.
                                                        if (proc.Threads.Count > 0)
                                                            proc.Kill();
                                                        else
                                                            IoC.Get<ILogManager>().SystemLogger.Error("关闭进程时发现僵尸进程：" + dep.AppName);
                                                    }
                                                    // Gives killed processes a second to exit before the
                                                    // recheck.
                                                    Thread.Sleep(1000);
                                                    //检查是否关闭
                                                    installedProcs = Process.GetProcessesByName(Path.GetFileNameWithoutExtension(appcache.StartupName));
                                                    if (installedProcs.Length > 0)
                                                    {
                                                        tocontinue = false;
                                                        processnotclose.Add(dep.AppName);

                                                        continue;
                                                    }
                                                    updateapps.Add(dep.AppName);
                                                    continue;
                                                }
                                                // Declining ends the whole lambda. Later
                                                // dependencies are not examined, the blocked-app
                                                // check below is skipped, and the update goes ahead
                                                // with only the apps collected so far.
                                                return;
                                            }
                                            else
                                            {
                                                updateapps.Add(dep.AppName);
                                            }
                                        }
                                        else
                                        {
                                            Process[] installedProcs = Process.GetProcessesByName(Path.GetFileNameWithoutExtension(appcache.StartupName));
                                            if (installedProcs.Length > 0)
                                            {
                                                // Without consent to kill, a process with at least
                                                // one thread blocks the update. If every matching
                                                // process reports zero threads, the app is still
                                                // added.
                                                if (installedProcs.Any(x => x.Threads.Count > 0))
                                                {
                                                    tocontinue = false;
                                                    processnotclose.Add(dep.AppName);

                                                    continue;
                                                }
                                                updateapps.Add(dep.AppName);
                                            }
                                            else
                                            {
                                                updateapps.Add(dep.AppName);
                                            }
                                        }
                                    }
                                }

                                // Names are joined with a trailing space each, for example "AppA
                                // AppB ". The exception is logged here, rethrown to the outer
                                // catch, and shown there, so the status dialog is never opened.
                                if (!tocontinue)
                                {
                                    string names = "";
                                    foreach (string app in processnotclose)
                                    {
                                        names += app + " ";
                                    }
                                    throw new Exception(string.Format(AppResources.ProcessCheckText1, names));
                                }
                            }
                        }

                    }
                    catch (Exception ex)
                    {
                        IoC.Get<ILogManager>().SystemLogger.Error(AppResources.UpdateErrorText + ":" + ex.Message);
                        throw ex;
                    }
                });

                // A null path means an online update of SelectedVersion. A non-null path comes
                // from MRTDOfflineUpdate and points at a local package.
                await IoC.Get<IWindowManager>().ShowDialogAsync(new RTPCUpdateStatusViewModel(actuator, _localmrtdPath, updateapps));

            }
            catch (Exception ex)
            {
                IoC.Get<ILogManager>().SystemLogger.Error($"更新失败:{ex.Message}");
                NewMessageBox.Show(AppResources.UpdateErrorText + ":" + ex.Message, "", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            finally
            {
                // Cleared so the next online update does not reuse an offline package path.
                _localmrtdPath = null;
            }
        }

        /// <summary>
        /// Opens the status dialog with an actuator. The sudo password is not required for this
        /// check.
        /// </summary>
        public async void RTPCStatusCheck()
        {
            try
            {
                
                UpdateLoginInfoCheck(false);
                IPAddressCheck();
                if (AppSettings.Default.IsSaveMRTDConfig)
                {
                    AppSettings.Default.MRTDLoginUserName = UserName;
                    AppSettings.Default.MRTDLoginUserPassword = Password;
                    AppSettings.Default.MRTDLoginIPAddress = IpAddress;
                    AppSettings.Default.Save();
                }
                MRTDActuator actuator = new MRTDActuator(UserName, Password, SudoPassword, IpAddress, SelectedVersion);
                await IoC.Get<IWindowManager>().ShowDialogAsync(new RTPCStatusViewModel(actuator));
            }
            catch (Exception ex)
            {
                IoC.Get<ILogManager>().SystemLogger.Error($"RTPCStatusCheck失败:{ex.Message}");
                NewMessageBox.Show(Resources.Error + ":" + ex.Message, "", MessageBoxButton.OK, MessageBoxImage.Information);
            }

        }

        /// <summary>
        /// Runs synchronously on the UI thread, so the busy flag is raised and lowered within the
        /// same call.
        /// </summary>
        public void OpenSSHClient()
        {
            IsBusy = true;
            BusyMessage = Resources.OpenSSHClient;
            try
            {
                UpdateLoginInfoCheck(false);
                IPAddressCheck();
                Process proc = new Process();
                string directory = Environment.CurrentDirectory;
                // The executable path is built from the process's current working directory, not
                // from the application's install location.
                proc.StartInfo.FileName = directory + @"\Tools\putty.exe";
                proc.StartInfo.WorkingDirectory = directory + @"\Tools";
                // ArgumentList passes each argument separately, so a password with spaces or
                // quotes needs no manual quoting.
                proc.StartInfo.ArgumentList.Add("-ssh");
                proc.StartInfo.ArgumentList.Add($"{UserName}@{IpAddress}");
                proc.StartInfo.ArgumentList.Add("-pw");
                proc.StartInfo.ArgumentList.Add(Password);
                proc.StartInfo.UseShellExecute = false;

                proc.Start();
                _sshClients.Add(proc);
            }
            catch (Exception ex)
            {
                IoC.Get<ILogManager>().SystemLogger.Error($"启动SSH客户端失败:{ex.Message}");
                NewMessageBox.Show(Resources.Error + ":" + ex.Message, "", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            finally
            {
                IsBusy = false;
                BusyMessage = "";
            }
        }

        /// <summary>
        /// Runs the actuator's time sync on a worker task. It reports failure by turning the
        /// returned message into an exception, which the message box below shows.
        /// </summary>
        public async void SyncRTPCTime()
        {
            try
            {
                IsBusy = true;
                BusyMessage = Resources.SynchronizingRTPCtime;
                bool syncresult = false;
                string message = "";
                // The full check, including the sudo password, is used here.
                UpdateLoginInfoCheck();
                
                MRTDActuator actuator = new MRTDActuator(UserName, Password, SudoPassword, IpAddress, SelectedVersion);

                await Task.Run(() =>
                {
                    // The lambda writes into the captured locals, which are read only after the
                    // await completes.
                    syncresult = actuator.SyncRTPCTime(ref message);

                });

                if (syncresult)
                {
                    // This success text is replaced by an empty string in finally straight away.
                    BusyMessage = Resources.Synchronizationsuccessful;
                }
                else
                {
                    throw new Exception(message);
                }
            }
            catch (Exception ex)
            {
                NewMessageBox.Show(ex.Message, "", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }
            finally
            {
                IsBusy = false;
                BusyMessage = "";
            }
        }
        /// <summary>
        /// The reboot itself is run by the dialog view model, which gets a ready actuator built
        /// from the current login.
        /// </summary>
        public async void RTPCReboot()
        {
            try
            {
                UpdateLoginInfoCheck();
                MRTDActuator actuator = new MRTDActuator(UserName, Password, SudoPassword, IpAddress, SelectedVersion);
                await IoC.Get<IWindowManager>().ShowDialogAsync(new RTPCRebootStatusViewModel(actuator));
            }
            catch (Exception ex)
            {
                NewMessageBox.Show(ex.Message, "", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }
        }
        public void HSMConfig()
        {
            // The dialog is opened without awaiting it, so this method returns while the dialog is
            // still open.
            IoC.Get<IWindowManager>().ShowDialogAsync(new HMSConfigViewModel());
        }

        public void CheckRTPCUpdateInfo()
        {
            var summaryViewModel = new RTPCUpdateSummaryViewModel();
            IoC.Get<IWindowManager>().ShowDialogAsync(summaryViewModel);
        }
        /// <summary>
        /// Shows the configuration dialog, blocking on its result. On confirmation it copies the
        /// entered master IP, node name and node type into an RTPCConfigInfo.
        /// RTPCConfigStatusViewModel then applies that info through the actuator.
        /// </summary>
        public async void UpdateRTPCConfigInfo()
        {
            try
            {
                UpdateLoginInfoCheck();
                MRTDActuator actuator = new MRTDActuator(UserName, Password, SudoPassword, IpAddress, SelectedVersion);

                var wm = IoC.Get<IWindowManager>();
                var v = new RTPCConfigViewModel(this, actuator);
                // Any result other than true, including null, counts as cancel.
                bool result = wm.ShowDialogAsync(v).Result == true;
                if (result)
                {
                    RTPCConfigInfo info = new RTPCConfigInfo();
                    info.masterIP = v.HostIPAddress;
                    info.nodeName = v.HostName;
                    info.nodeType = v.NodeType;
                    await wm.ShowDialogAsync(new RTPCConfigStatusViewModel(info, actuator));
                }
                else
                {
                    // Cancel goes through OperationCanceledException, which the empty catch below
                    // swallows, so cancelling shows nothing.
                    throw new OperationCanceledException(AppResources.UpdateCanceled);
                }
            }
            catch (OperationCanceledException)
            {

            }
            catch (Exception ex)
            {
                // The main window is passed as the owner so the box appears over it.
                MessageBox.Show(IoC.Get<MainViewModel>().GetView() as Window, ex.Message);
            }
        }

        /// <summary>
        /// Null means online update. MRTDOfflineUpdate sets it just before calling StartUpdate, and
        /// StartUpdate's finally resets it.
        /// </summary>
        private string _localmrtdPath = null;
        public void MRTDOfflineUpdate()
        {
            var v = new RTPCOfflineUpdateViewModel();
            Dictionary<string, object> dialogSettings = new Dictionary<string, object>
                {
                    { "ResizeMode",  ResizeMode.NoResize},
                    { "Title",  Properties.Resources.OfflineUpdate}
                };
            // ResizeMode and Title are applied to the dialog window. Only a true result starts the
            // offline update.
            bool result = IoC.Get<IWindowManager>().ShowDialogAsync(v, null, dialogSettings).Result == true;
            if (result)
            {
                _localmrtdPath = v.LocalMRTDfilePath;
                // StartUpdate runs synchronously up to its first await, and it reads
                // _localmrtdPath only after that await. The path is therefore set before it is
                // read.
                this.StartUpdate();
            }
        }
        /// <summary>
        /// Wired to the view's PasswordBox change events. A sender of any other type is ignored.
        /// </summary>
        public void PasswordChanged(object sender)
        {
            PasswordBox box = sender as PasswordBox;
            if (box != null)
                Password = box.Password;
        }
        public void SudoPasswordChanged(object sender)
        {
            PasswordBox box = sender as PasswordBox;
            if (box != null)
                SudoPassword = box.Password;
        }

        public async Task HandleAsync(TeltaDex.Messages.ExitMessage message, System.Threading.CancellationToken cancellationToken)
        {
            // Only processes still running are killed. Exited entries stay in the list but are
            // skipped.
            foreach (Process proc in _sshClients)
            {
                if (!proc.HasExited)
                    proc.Kill();
            }
            await Task.CompletedTask;
        }

        /// <summary>
        /// 获取版本
        /// </summary>
        public async void GetVersions()
        {
            IsBusy = true;
            BusyMessage = AppResources.Retrievinginformation;
            if (IoC.Get<MainViewModel>().IsLogin)
            {
                var user = IoC.Get<MainViewModel>().LoginedUser;
                //MRTD List
                var mrtdVersions = await WebPlatformHelper.TryGetVersions(user.LoginUserName, user.LoginPassword, "MRTD");


                // When the lookup returns null, the existing list and selection stay unchanged.
                if (mrtdVersions != null)
                {
                    // The collection is refilled in place rather than replaced, so bindings to the
                    // same instance see the changes.
                    MRTDVersions.Clear();
                    foreach (var v in mrtdVersions)
                    {
                        MRTDVersions.Add(v);
                    }
                    if (MRTDVersions.Count > 0)
                        SelectedVersion = MRTDVersions[0];
                }
            }
            else
            {
                NewMessageBox.Show(Resources.LoginRequired, "", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            NotifyOfPropertyChange(() => MRTDVersions);
            BusyMessage = "";
            IsBusy = false;
        }

        #region 辅助方法

        /// <summary>
        /// Checks the fields in a fixed order and throws the first failing message, after logging
        /// it: user name, password, sudo password, empty IP, then IP format. StatusCheck and
        /// OpenSSHClient pass false, so an empty sudo password is accepted there.
        /// </summary>
        private void UpdateLoginInfoCheck(bool needCheckSudopw = true)
        {
            try
            {
                if (string.IsNullOrEmpty(UserName))
                {
                    throw new Exception(Resources.UsernameNotEmpty);
                }
                if (string.IsNullOrEmpty(Password))
                {
                    throw new Exception(Resources.PasswordNotEmpty);
                }
                if (string.IsNullOrEmpty(SudoPassword))
                {
                    if (needCheckSudopw)
                        throw new Exception(Resources.SudopasswordNotEmpty);
                }
                if (string.IsNullOrEmpty(IpAddress))
                {
                    throw new Exception(Resources.IpNotEmpty);
                }
                if (!IPAddressCheck())
                {
                    throw new Exception(Resources.IpNotValide);
                }
            }
            catch (Exception ex)
            {
                IoC.Get<ILogManager>().SystemLogger.Error(ex.Message);
                throw ex;
            }
        }
        private bool IPAddressCheck()
        {
            Regex r = new Regex(@"^(([0-9]|[1-9][0-9]|1[0-9]{2}|2[0-4][0-9]|25[0-5])\.){3}([0-9]|[1-9][0-9]|1[0-9]{2}|2[0-4][0-9]|25[0-5])$");

            if (IpAddress == "" || (r.IsMatch(IpAddress.Trim())) == false)
            {
                return false;
            }
            return true;
        }



        #endregion
    }
}
