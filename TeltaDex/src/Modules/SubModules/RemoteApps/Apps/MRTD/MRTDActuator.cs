/*
 * Installs MRTD packages on a remote RTPC over SSH and copies the package's Windows files into
 * locally installed applications. An update gets a zip in one of two ways: a resumable download
 * into a per-branch cache, or a chosen file. It extracts the zip into the temp mrtd folder,
 * uploads the installer by SCP, runs it with sudo, reboots the RTPC and polls SSH for up to a
 * configured wait. App updates then apply UpdateDetails.json from the extracted windows folder.
 * Credentials, the paths set by SetMrtdPath and a progress sink are shared instance state. Both
 * StartUpdate overloads delete the temp mrtd folder when done.
 */
using Renci.SshNet;
using Renci.SshNet.Common;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using TeltaDex.Interface;
using TeltaDex.Managers;
using TeltaDex.Managers.Interfaces;
using TeltaDex.Modules.MainWindow.ViewModels;
using TeltaDex.Modules.MainWindow.Views;
using TeltaDex.Modules.SubModules.RemoteApps.Apps.MRTD.Messages;
using TeltaDex.Modules.SubModules.RemoteApps.Apps.MRTD.Models;
using TeltaDex.Modules.SubModules.RemoteApps.Apps.MRTD.ViewModels;
using TeltaDex.Modules.SubModules.RemoteApps.Apps.MRTD.Views;
using TeltaDex.Properties;
using static QUAREFEN.Common.Tool.Delegates.DownloadDelegates;
using QUAREFEN.Common.Tool;
using QUAREFEN.Common.Tool.Implementations;
using QUAREFEN.Common.Tool.Models;
using QUAREFEN.Common.Tool.Helpers;
using QUAREFEN.Common.Tool.WebAPI;
using QUAREFEN.Common.Tool.Events;
using QUAREFEN.Common.Tool.Models.AppUpdateModel;
using Caliburn.Micro;
using Newtonsoft.Json;
using AppAction = System.Action;
using MessageBox = TeltaDex.Modules.MainWindow.Helper.NewMessageBox;

namespace TeltaDex.Modules.SubModules.RemoteApps.Apps.MRTD
{
    /// <summary>
    /// MRTD 
    /// </summary>

#pragma warning disable SYSLIB0014 // 类型或成员已过时
    public class MRTDActuator
    {
        /// <summary>
        /// Used only by UpdateMRTDVersionFile, to publish MRTDUpdatedMessage after an application's
        /// version file has been replaced.
        /// </summary>
        IEventAggregator _eventAggregator;
        #region 成员变量
        /// <summary>
        /// These path fields are filled by SetMrtdPath. zipPath stays null while MRTDVersion is
        /// null, so every download or extract of the cached package needs a version set first.
        /// </summary>
        private string zipPath { get; set; }
        private string linuxMrtdFilePath { get; set; }
        private string WindowsMrtdPath { get; set; }
        private string WindowsMrtdFilePath { get; set; }
        private string branchPath { get; set; }
        /// <summary>
        /// The second constructor leaves the credentials and IpAddress null; they must be assigned
        /// through these properties before any SSH method runs.
        /// </summary>
        public string Username { get; set; }
        public string Password { get; set; }

        /// <summary>
        /// Password is used for the SSH login, while RootPassword is the value RunSudoCommand
        /// writes to sudo's standard input. The two can differ.
        /// </summary>
        public string RootPassword { get; set; }
        public string IpAddress { get; set; }
        
        private int _remainingSeconds = 360; //RTPC重启等待时间
        public SoftwareVersion MRTDVersion { get; set; }//当前升级版本
        /// <summary>
        /// Progress sink for BusyMessage text. Most steps write to it even when a
        /// RTPCUpdateStatusViewModel is also passed in, so both views show progress.
        /// </summary>
        public IBusyIndicatorWindow viewModel { get; set; }
        /// <summary>
        /// Resolved against the process's current directory at construction time. GetErrorMessage
        /// reads error.txt from this folder.
        /// </summary>
        private string ToolPath = Path.Combine(Environment.CurrentDirectory, "Tools");
        /// <summary>
        /// Extraction target for every package. The mrtd subfolder created here is deleted in the
        /// finally block of both StartUpdate overloads.
        /// </summary>
        private string TempPath = Path.GetTempPath();
        /// <summary>
        /// Parent of the per-branch zip cache. Unlike TempPath/mrtd, it is not cleaned up after an
        /// update, so DownloadMRTD can reuse an existing zip.
        /// </summary>
        private string MrtdPath = Path.Combine(TeltaDexTempHelper.GetTeltaDexTemp(), "MRTD");
        /// <summary>
        /// Default token source for DownloadMRTD when the caller passes none. Cancelling it through
        /// UpdateCancellationTokenSource stops the resumable download started by the first
        /// StartUpdate overload or UpdateSingleApp.
        /// </summary>
        CancellationTokenSource _cancellationTokenSource = new CancellationTokenSource();
        public CancellationTokenSource UpdateCancellationTokenSource
        {
            get
            {
                return _cancellationTokenSource;
            }
        }
        #endregion



        /// <summary>
        /// Takes the MRTDViewModel from the IoC container as the progress sink, so BusyMessage
        /// updates go to that shared view model instance.
        /// </summary>
        public MRTDActuator(string username, string password,string rootPassword, string ipAddress,SoftwareVersion mrtdVersion)
        {
            Username = username;
            Password = password;
            RootPassword = rootPassword;
            IpAddress = ipAddress;
            MRTDVersion = mrtdVersion;
            viewModel = IoC.Get<MRTDViewModel>();
            _eventAggregator = IoC.Get<IEventAggregator>();
            SetMrtdPath();
        }
        /// <summary>
        /// Accepts any IBusyIndicatorWindow as the progress sink but sets no credentials; callers
        /// set IpAddress, Username, Password and RootPassword afterwards.
        /// </summary>
        public MRTDActuator(SoftwareVersion mrtdVersion,IBusyIndicatorWindow busyIndicatorWindow)
        {
            MRTDVersion = mrtdVersion;
            viewModel=busyIndicatorWindow;
            _eventAggregator = IoC.Get<IEventAggregator>();
            SetMrtdPath();
        }

        /// <summary>
        /// Computes the cache and extraction paths. It is called again at the start of each
        /// StartUpdate and GetVersionCheckResult, so a MRTDVersion assigned after construction is
        /// still honoured. Example: branch "release" with versionName "2.3.1" gives
        /// MrtdPath\release\mrtd_2.3.1.zip, and the branch folder is created at once.
        /// </summary>
        private void SetMrtdPath()
        {
            if (MRTDVersion != null)
            {
                branchPath = Path.Combine(MrtdPath, MRTDVersion.branch);
                if (!Directory.Exists(branchPath))
                {
                    Directory.CreateDirectory(branchPath);
                }
                zipPath = Path.Combine(branchPath, "mrtd_" + MRTDVersion.versionName + ".zip");
            }
            // These three paths are fixed under the system temp folder, independent of the
            // version. WindowsMrtdFilePath only exists if the extracted package placed
            // mrtd_w64.zip in its mrtd folder; ExtractMRTD then unpacks it into WindowsMrtdPath.
            linuxMrtdFilePath = Path.Combine(Path.GetTempPath(), "mrtd", "mrtd.tar.gz");
            WindowsMrtdPath = Path.Combine(Path.GetTempPath(), "mrtd", "windows");
            WindowsMrtdFilePath = Path.Combine(Path.GetTempPath(), "mrtd", "mrtd_w64.zip");
        }

        #region RTPC SSH操作

        /// <summary>
        /// 更新单个软件
        /// </summary>
        /// <param name="appName"></param>
        /// <returns></returns>
        /// <exception cref="Exception"></exception>
        public async Task UpdateSingleApp(string appName)
        {
            try
            {
                // The order is required. DownloadMRTD skips the download when the cached zip
                // already exists, ExtractMRTD fills WindowsMrtdPath, and UpdateApps reads
                // UpdateDetails.json from there.
                await DownloadMRTD();
                ExtractMRTD();
                UpdateApps(appName);
                return;
            }
            catch (Exception e)
            {
                IoC.Get<ILogManager>().SystemLogger.Error($"更新出错:{e.Message}");
                // Rethrows after logging, so the caller sees the original failure from download,
                // extraction or the copy step.
                throw e;
            }
        }

        /// <summary>
        /// 同步RTPC系统时间
        /// </summary>
        public bool SyncRTPCTime(ref string message)
        {
            try
            {
                // Opens a fresh connection for a single command and disconnects before the exit
                // status is evaluated; SshCommand keeps its ExitStatus and Error after disconnect.
                using (var sshClient = SSHHelper.GetSSHClient(IpAddress, Username, Password))
                {
                    sshClient.Connect();
                    // Uses the local PC clock in the date format yyyyMMdd HH:mm:ss.ffff, which the
                    // remote date -s command parses. Time zone differences are not adjusted.
                    DateTime now = DateTime.Now;
                    string syncTimeCommand = "";
                    if (Username == "root")
                    {
                        syncTimeCommand = $"date -s '{now:yyyyMMdd HH:mm:ss.ffff}'";
                    }
                    else
                    {
                        syncTimeCommand = $"sudo -S date -s '{now:yyyyMMdd HH:mm:ss.ffff}'";
                    }
                    // The root account runs date directly. Any other user goes through sudo -S,
                    // with RootPassword fed on standard input by RunSudoCommand.
                    var cmd = Username == "root" ? sshClient.RunCommand(syncTimeCommand) : RunSudoCommand(sshClient, syncTimeCommand);

                    sshClient.Disconnect();
                    // A zero exit status counts as success and is followed by a two-second pause
                    // so the message stays visible. Any other status returns false, with sudo's or
                    // date's error text in message.
                    if (cmd.ExitStatus == 0)
                    {
                        message = Properties.Resources.SyncSuccess;
                        viewModel.BusyMessage = message;
                        Thread.Sleep(2000);
                        return true;
                    }
                    else
                    {
                        viewModel.BusyMessage = Properties.Resources.SynchFailed;
                        message = Properties.Resources.SynchFailed + ":" + cmd.Error;
                        return false;
                    }
                }
            }
            catch
            {
                // Every exception, including authentication and connection failures, is reported
                // as one generic connection error. A command that runs but fails returns false
                // instead of throwing.
                throw new Exception(Properties.Resources.ConnectionError);
            }
        }

        /// <summary>
        /// 更新RTPC
        /// </summary>
        /// <param name="rtpcupdatefile">RTPC更新包路径</param>
        /// <returns></returns>
        /// <exception cref="Exception"></exception>
        public async Task StartUpdate(string rtpcupdatefile = null, List<string> updateApps = null)
        {
            // This client and sftpClient are created only so the finally block can close them;
            // each step below opens its own connections.
            var sshClient = SSHHelper.GetSSHClient(IpAddress, Username, Password);
            var sftpClient = SSHHelper.GetSftpClient(IpAddress, Username, Password);
            try
            {
                SetMrtdPath();
                viewModel.BusyMessage = "";
                // The remote version is read first so that connection and login problems stop the
                // update before anything is downloaded. A null result means no readable
                // SoftwareInfo.json on the RTPC.
                string currentVersion = await GetMRTDVersion();
                viewModel.BusyMessage = AppResources.Retrievinginformation;
                if (rtpcupdatefile == null)
                {
                    // Parsing both strings here means a version that System.Version cannot read,
                    // such as one with letters, throws and aborts before the download.
                    CompareMRTDVersion(MRTDVersion.versionName, currentVersion);
                    viewModel.BusyMessage = AppResources.Downloading + "RTPC";
                    await DownloadMRTD();
                    viewModel.BusyMessage = AppResources.Unzipping + "RTPC";
                    ExtractMRTD();
                }
                else
                {
                    viewModel.BusyMessage = AppResources.Unzipping + "RTPC";
                    // With a chosen file, that zip is extracted instead of the cached one and
                    // nothing is downloaded.
                    ExtractMRTD(rtpcupdatefile);

                    string file = Path.Combine(TempPath, "mrtd");
                    if (Directory.Exists(file))
                    {
                        // After extraction, the first file in TempPath/mrtd whose path contains
                        // mrtd-install becomes the file to upload. If none is found,
                        // rtpcupdatefile keeps pointing at the chosen zip itself.
                        string updatefile = Directory.GetFiles(file).Where(p => p.Contains("mrtd-install")).FirstOrDefault();
                        if (updatefile != null)
                        {
                            rtpcupdatefile = updatefile;
                        }
                    }
                }
                
                viewModel.BusyMessage = AppResources.Uploading;
                // UploadMRTD and UpdateMRTDByInstaller both build the same remote Downloads path
                // from Username and the file name, so they must receive the same rtpcupdatefile.
                UploadMRTD(rtpcupdatefile);

                viewModel.BusyMessage = AppResources.InstallingText;

                UpdateMRTDByInstaller(rtpcupdatefile);

                viewModel.BusyMessage = AppResources.InstallDone + "..." + AppResources.RestartingRTPC + " ";
                Thread.Sleep(1000);

                // Blocks for up to the wait configured in RTPCReboot.config while polling SSH.
                // This overload continues to the app updates whether or not the RTPC answered
                // again.
                RebootRTPC(rtpcupdatefile);


                // App updates run only when the shared MRTDViewModel has IsUpdateApp set and a
                // non-empty list was passed in. Each app is tried even if an earlier one failed.
                if (IoC.Get<MRTDViewModel>().IsUpdateApp && updateApps != null && updateApps.Count > 0)
                {
                    viewModel.BusyMessage = AppResources.StartUpdateApp;
                    Thread.Sleep(1000);
                    for (int i = 0; i <= updateApps.Count - 1; i++)
                    {
                        try
                        {
                            viewModel.BusyMessage =  AppResources.StartUpdateApp + "..." + $"{updateApps[i]}" + $" ({i + 1}/{updateApps.Count})" + "...";
                            Thread.Sleep(2000);
                            UpdateApps(updateApps[i]);
                            Thread.Sleep(2000);
                        }
                        catch (Exception e)
                        {
                            // A failed app only changes the busy message; the loop moves on and
                            // the method still ends with UpdateDone.
                            viewModel.BusyMessage = updateApps[i] + AppResources.UpdateErrorText + "：" + e.Message;
                        }
                    }
                    viewModel.BusyMessage = AppResources.UpdateDone;
                    Thread.Sleep(2000);
                }
                return;
            }
            catch (Exception e)
            {
                // The error text stays visible for three seconds before the exception is logged
                // and rethrown to the caller.
                viewModel.BusyMessage = AppResources.UpdateErrorText + "...";
                Thread.Sleep(3000);
                IoC.Get<ILogManager>().SystemLogger.Error($"更新失败:{e.Message}");
                throw e;
            }
            finally
            {
                // Runs on success and failure alike. It removes TempPath/mrtd so the next update
                // cannot pick up an installer left from a previous package.
                viewModel.BusyMessage = "";
                sftpClient.Disconnect();
                sshClient.Disconnect();
                sftpClient.Dispose();
                sshClient.Dispose();
                if (Directory.Exists(Path.Combine(TempPath, "mrtd")))
                {
                    DeleteFolder(Path.Combine(TempPath, "mrtd"));
                }
            }
        }

        /// <summary>
        /// Returns true as soon as an SSH connection succeeds after the reboot, and false when the
        /// whole wait passes without one.
        /// </summary>
        private bool RebootRTPC(string rtpcupdatefile = null, RTPCUpdateStatusViewModel statusViewModel = null)
        {
            var reconnected = false;
            //重启RTPC
            using (var sshClient = SSHHelper.GetSSHClient(IpAddress, Username, Password))
            {
                sshClient.Connect();
                if (sshClient.IsConnected)
                {
                    try
                    {
                        // The reboot always goes through sudo, even as root. The RTPC closing the
                        // session during reboot raises SshConnectionException, which is expected
                        // and ignored.
                        RunSudoCommand(sshClient, "sudo -S reboot");
                    }
                    catch (Renci.SshNet.Common.SshConnectionException)
                    {
                        //忽略重启reboot导致连接关闭的问题
                    }
                    catch (Exception e)
                    {
                        IoC.Get<ILogManager>().SystemLogger.Error($"重启RTPC失败:{e.Message}");
                        throw;
                    }
                }
            }
            //检查RTPC
            int remainingSeconds = RebootConfigCheck();


            // The countdown runs remainingSeconds plus one iterations, with time going from
            // remainingSeconds-1 down to -1. With the default 180, connection attempts fall at
            // time 150, 120, 90, 60, 30 and 0, six tries in all. Every other iteration sleeps one
            // second and shows the remaining count.
            for (int i = 0; i <= remainingSeconds; i++)
            {
                int time = remainingSeconds - (i + 1);
                if (time % 30 == 0)
                {
                    if (statusViewModel != null)
                    {
                        statusViewModel.Message = $"{Properties.Resources.AttemptingConnect} RTPC......";
                    }
                    try
                    {
                        // Each attempt uses a new client, because the client from before the
                        // reboot lost its session.
                        using var sshClient = SSHHelper.GetSSHClient(IpAddress, Username, Password);
                        sshClient.Connect();
                        if (sshClient.IsConnected)
                        {
                            reconnected = true;
                            break;
                        }
                        else
                        {
                            viewModel.BusyMessage = $"{Properties.Resources.AttemptingConnect} RTPC....." + time.ToString();
                            if (statusViewModel != null)
                            {
                                statusViewModel.Message = $"{Properties.Resources.AttemptingConnect} RTPC....." + time.ToString();
                            }

                            Thread.Sleep(1000);
                        }

                    }
                    catch (SshConnectionException ex)
                    {
                        // A failed attempt is only logged. That iteration does not sleep, so the
                        // loop moves on to the next countdown second at once.
                        IoC.Get<ILogManager>().SystemLogger.Error($"重启RTPC失败,连接失败:{ex.Message}");
                    }
                    catch (Exception ex)
                    {
                        IoC.Get<ILogManager>().SystemLogger.Error($"重启RTPC失败:{ex.Message}");
                    }
                }
                else
                {
                    viewModel.BusyMessage = $"{Properties.Resources.AttemptingConnect} RTPC....." + time.ToString();
                    if (statusViewModel != null)
                    {
                        statusViewModel.Message = $"{Properties.Resources.AttemptingConnect} RTPC....." + time.ToString();
                    }

                    Thread.Sleep(1000);
                }
            }
            // The second StartUpdate overload turns a false result into a RestartError exception,
            // and the first overload ignores it.
            return reconnected;
        }

        /// <summary>
        /// 手动重启Rtpc
        /// </summary>
        /// <returns></returns>
        public bool RebootRTPCManual(RTPCRebootStatusViewModel statusViewModel)
        {
            // Works like RebootRTPC but reports to a RTPCRebootStatusViewModel, treats a sudo exit
            // status of 1 as a failed reboot, and pauses one second after every connection
            // attempt.
            var flag = false;
            //重启RTPC
            using (var sshClient = SSHHelper.GetSSHClient(IpAddress, Username, Password))
            {
                sshClient.Connect();
                if (sshClient.IsConnected)
                {
                    try
                    {
                        var command = RunSudoCommand(sshClient, "sudo -S reboot");
                        // An exit status of 1 usually comes from sudo rejecting RootPassword. The
                        // exception thrown here is caught by the general catch below, logged again
                        // and rethrown.
                        if (command.ExitStatus == 1)
                        {
                            IoC.Get<ILogManager>().SystemLogger.Error($"重启RTPC失败:{command.Error}");
                            throw new Exception(Resources.RestartError);
                        }
                    }
                    catch (SshConnectionException)
                    {
                        //忽略重启reboot导致连接关闭的问题
                    }
                    catch (Exception e)
                    {
                        IoC.Get<ILogManager>().SystemLogger.Error($"重启RTPC失败:{e.Message}");
                        throw;
                    }
                }
            }
            //检查RTPC
            int remainingSeconds = 180;
            //获取或者生成重启参数

            remainingSeconds = RebootConfigCheck();

            // Uses the same 30-second attempt schedule as RebootRTPC, with the wait taken from
            // RebootConfigCheck and a default of 180 seconds.
            for (int i = 0; i <= remainingSeconds; i++)
            {
                int time = remainingSeconds - (i + 1);
                if (time % 30 == 0)
                {
                    statusViewModel.Message = $"{Properties.Resources.AttemptingConnect} RTPC......";
                    try
                    {
                        using (var sshClient = SSHHelper.GetSSHClient(IpAddress, Username, Password))
                        {
                            sshClient.Connect();
                            if (sshClient.IsConnected)
                            {
                                statusViewModel.Message = Resources.RebootDone;
                                // Returns immediately on the first successful reconnect; the using
                                // block disposes the client on the way out.
                                return true;
                            }
                        }
                    }
                    catch (SshConnectionException)
                    {

                    }
                    catch (Exception ex)
                    {
                        IoC.Get<ILogManager>().SystemLogger.Error($"重连RTPC失败:{ex.Message}");
                    }
                    Thread.Sleep(1000);
                }
                else
                {
                    statusViewModel.Message = Properties.Resources.AttemptingConnect + " RTPC....." + time.ToString();
                    Thread.Sleep(1000);
                }
            }
            return flag;
        }

        /// <summary>
        /// 获取RTPC配置文件信息
        /// </summary>
        /// <returns></returns>
        public RTPCConfigInfo GetOrCreateRTPCConfigInfo()
        {
            // Returns the parsed /opt/mrtd/rtpcConfig.json. If the cat command fails, it asks the
            // user whether to create one, and on Yes returns a new object with nodeType "master".
            // Nothing is written to the RTPC here; UpdateRTPCConfigInfo does the writing.
            try
            {
                RTPCConfigInfo configInfo = new RTPCConfigInfo();
                using (var sshClient = SSHHelper.GetSSHClient(IpAddress, Username, Password))
                {
                    // The ten-second timeout is set before Connect so that a wrong IP address
                    // fails quickly with SshOperationTimeoutException.
                    sshClient.ConnectionInfo.Timeout = TimeSpan.FromSeconds(10);
                    if (!sshClient.IsConnected)
                    {
                        sshClient.Connect();
                    }
                    var command = sshClient.RunCommand("cat /opt/mrtd/rtpcConfig.json");
                    if (command.ExitStatus == 0)
                    {
                        string result = command.Result;
                        if (!string.IsNullOrEmpty(result))
                        {
                            // If the file exists but is empty, the method returns the
                            // default-constructed RTPCConfigInfo without asking the user.
                            configInfo = JsonConvert.DeserializeObject<RTPCConfigInfo>(result);
                        }
                    }
                    else
                    {
                        bool askRes = false;
                        // The dialog is marshalled to the UI thread, because this method may run
                        // on a worker thread.
                        Execute.OnUIThread(() =>
                        {
                            askRes = MessageBox.Show("没有查询到RTPC配置文件，是否创建？", "提示", MessageBoxButton.YesNo, MessageBoxImage.Question);
                        });
                        if (!askRes)
                        {
                            // Declining raises OperationCanceledException, which the first catch
                            // logs and rethrows unchanged so callers can tell a cancel from a
                            // failure.
                            throw new OperationCanceledException("操作取消");
                        }
                        configInfo.nodeType = "master";
                    }
                }
                return configInfo;
            }
            catch (OperationCanceledException ex)
            {
                IoC.Get<ILogManager>().SystemLogger.Error("取消获取RTPC配置:" + ex.Message);
                throw;
            }
            catch (SshAuthenticationException ex)
            {
                IoC.Get<ILogManager>().SystemLogger.Error($"检测RTPC配置失败，登录验证失败:" + ex.Message);
                // Authentication, connection and timeout errors are replaced by user-facing
                // messages; the original exception text goes only to the log.
                throw new Exception("RTPC集群的登录验证失败，请检测账号密码信息");
            }
            catch (SshConnectionException ex)
            {
                IoC.Get<ILogManager>().SystemLogger.Error("检测RTPC配置失败，RTPC集群连接失败:" + ex.Message);
                throw new Exception("RTPC集群连接失败");
            }
            catch (SshOperationTimeoutException ex)
            {
                IoC.Get<ILogManager>().SystemLogger.Error("检测RTPC配置失败，RTPC集群连接超时，请检查IP地址:" + ex.Message);
                throw new Exception("RTPC集群连接超时，请检查IP地址");
            }
            catch (Exception e)
            {
                IoC.Get<ILogManager>().SystemLogger.Error($"检测RTPC配置失败:{e.Message}");
                throw;
            }
        }

        /// <summary>
        /// 修改RTPC配置文件
        /// </summary>
        /// <param name="configInfo"></param>
        /// <returns></returns>
        public bool UpdateRTPCConfigInfo(RTPCConfigInfo configInfo, RTPCConfigStatusViewModel configViewModel)
        {
            // Writes the serialized config to /opt/mrtd/rtpcConfig.json, restarts the drtd service
            // and polls until systemctl reports it active. It returns true only when the service
            // becomes active within the wait.
            try
            {
                bool flag = false;
                string jsonString = JsonConvert.SerializeObject(configInfo);
                using (var sshClient = SSHHelper.GetSSHClient(IpAddress, Username, Password))
                {
                    sshClient.ConnectionInfo.Timeout = TimeSpan.FromSeconds(10);
                    sshClient.Connect();
                    if (sshClient.IsConnected)
                    {
                        // The JSON is quoted twice: once as the printf argument, and once more so
                        // that the whole printf-and-redirect line reaches sh -c as a single
                        // argument. Example: {"a":"it's"} becomes printf '%s\n' '{"a":"it'\''s"}'
                        // > /opt/mrtd/rtpcConfig.json, and that text is then wrapped in a further
                        // pair of single quotes.
                        string escapedJsonString = QuoteShellArg("printf '%s\\n' " + QuoteShellArg(jsonString) + " > /opt/mrtd/rtpcConfig.json");
                        // The redirect runs inside sh under sudo, so the file is written with root
                        // rights rather than as the login user.
                        var command = RunSudoCommand(sshClient, $"sudo -S sh -c {escapedJsonString}");
                        if (command.ExitStatus == 0)
                        {
                            var restartCommand = RunSudoCommand(sshClient, "sudo -S systemctl restart drtd");
                            if (restartCommand.ExitStatus == 0)
                            {
                                //检查RTPC
                                int remainingSeconds = 180;
                                //获取或者生成重启参数
                                remainingSeconds = RebootConfigCheck();
                                // Same countdown as the reboot loops: with the default 180
                                // seconds, drtd is checked at times 150, 120, 90, 60, 30 and 0.
                                for (int i = 0; i <= remainingSeconds; i++)
                                {
                                    int time = remainingSeconds - (i + 1);
                                    if (time % 30 == 0)
                                    {
                                        configViewModel.Message = "正在重启DRTD服务......请稍后";
                                        // The status query reuses the open session and needs no
                                        // sudo. Exit status 0 means active; any other status
                                        // simply waits for the next check.
                                        var drtdCheck = sshClient.RunCommand("systemctl is-active drtd");
                                        if (drtdCheck.ExitStatus == 0)
                                        {
                                            configViewModel.Message = $"修改完成，重启DRTD完成";
                                            return true;
                                        }
                                        Thread.Sleep(1000);
                                    }
                                    else
                                    {
                                        configViewModel.Message = ($"正在重启DRTD服务....." + time.ToString());
                                        Thread.Sleep(1000);
                                    }
                                }
                            }
                            else
                            {
                                throw new Exception("重启DRTD服务失败:" + restartCommand.Error);
                            }
                        }
                        else
                        {
                            // An exit status of 1 is reported as a probable wrong sudo password.
                            // Other codes pass sh's error text through.
                            if (command.ExitStatus == 1)
                            {
                                IoC.Get<ILogManager>().SystemLogger.Error("修改RTPC配置失败:" + command.Error);
                                throw new Exception("修改RTPC配置失败,请检查Sudo密码是否正确");
                            }
                            else
                            {
                                throw new Exception("修改RTPC配置失败:" + command.Error);
                            }

                        }
                    }
                }
                // Reached when the drtd wait runs out, or when Connect returns without an
                // established connection. In both cases the result is false, not an exception.
                return flag;
            }
            catch (SshConnectionException ex)
            {
                IoC.Get<ILogManager>().SystemLogger.Error("修改RTPC配置失败，RTPC集群连接失败:" + ex.Message);
                throw new Exception("SSH连接失败");
            }
            catch (SshAuthenticationException ex)
            {
                IoC.Get<ILogManager>().SystemLogger.Error("修改RTPC配置失败，RTPC集群连接失败:" + ex.Message);
                throw new Exception("RTPC集群的登录验证失败，请检测账号密码信息");
            }
            catch (Exception e)
            {
                IoC.Get<ILogManager>().SystemLogger.Error($"修改RTPC配置失败:{e.Message}");
                throw;
            }
        }

        /// <summary>
        /// Reports whether a fresh SSH login succeeds and turns every exception into false. The
        /// client is disconnected and disposed either way.
        /// </summary>
        private bool CheckSSHConnection()
        {
            var sshClient = SSHHelper.GetSSHClient(IpAddress, Username, Password);
            try
            {
                sshClient.Connect();
                if (sshClient.IsConnected)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception)
            {
                return false;
            }
            finally
            {
                sshClient.Disconnect();
                sshClient.Dispose();
            }
        }

        /// <summary>
        /// 检测Installer版本
        /// </summary>
        /// <returns></returns>
        /// <exception cref="Exception"></exception>
        private bool InstallCheck(string localPath = null)
        {
            // Confirms that the RTPC's SoftwareInfo.json reports the expected version, then
            // queries the mrtd and drtd services. A mismatch, an unreadable file or an unexpected
            // service status throws.
            try
            {
                using (var sshClient = SSHHelper.GetSSHClient(IpAddress, Username, Password))
                {
                    sshClient.Connect();

                    //检测Installer版本是否和下位机返回的一致

                    var checkInstallCommand = sshClient.RunCommand("cat /opt/mrtd/SoftwareInfo.json");
                    if (checkInstallCommand != null)
                    {
                        string expectedVersion = null;
                        try
                        {
                            // The version lives at Edition.Number in the JSON. Missing fields
                            // cause a NullReferenceException, which the inner catch logs and
                            // rethrows.
                            string installedVersion = JsonConvert.DeserializeObject<AppSoftwareInfo>(checkInstallCommand.Result).Edition.Number.Trim();
                            if (localPath == null)
                            {
                                expectedVersion = MRTDVersion.versionName.Trim();
                            }
                            else
                            {
                                // For a local package, the expected version is taken from the
                                // installer file name. Example: ...\mrtd\mrtd-install-2.3.1 yields
                                // "2.3.1". A name without this pattern yields "", which never
                                // equals the installed version, so the check fails.
                                string pattern = @"(?<=mrtd\-install\-)\d+(\.\d+)+";
                                expectedVersion = Regex.Match(localPath, pattern).Value;
                            }
                            // The comparison is exact and ordinal, so "2.3" and "2.3.0" count as
                            // different versions.
                            if (installedVersion.Equals(expectedVersion))
                            {
                                viewModel.BusyMessage = (AppResources.Checking);
                                Thread.Sleep(1000);
                                // A service reported as inactive (status 3) returns false without
                                // stopping the check. Only other statuses throw.
                                MRTDCheck(sshClient);

                                DRTDCheck(sshClient);
                                // Updates the modification time of SoftwareInfo.json on the RTPC
                                // after a successful check.
                                sshClient.RunCommand("touch /opt/mrtd/SoftwareInfo.json");
                                return true;
                            }
                            else
                            {
                                IoC.Get<ILogManager>().SystemLogger.Error($"下位机版本检测失败:版本不匹配");
                                throw new Exception(AppResources.UpdateErrorText);
                            }
                        }
                        catch (Exception e)
                        {
                            IoC.Get<ILogManager>().SystemLogger.Error($"下位机版本检测失败:{e.Message}");
                            throw e;
                        }
                        finally
                        {
                            sshClient.Disconnect();
                        }
                    }
                    sshClient.Disconnect();
                    throw new Exception(AppResources.UpdateErrorText);
                }
            }
            catch (Exception e)
            {
                IoC.Get<ILogManager>().SystemLogger.Error($"下位机版本检测失败:{e.Message}");
                throw e;
            }
        }

        /// <summary>
        /// Copies the installer to the remote user's Downloads folder by SCP. When a token source
        /// is passed and already cancelled, connection failures end the method quietly, leaving the
        /// caller's cancellation check to decide what happens next.
        /// </summary>
        private void UploadMRTD(string localpath = null, RTPCUpdateStatusViewModel statusViewModel = null, CancellationTokenSource tokenSource = null)
        {
            {
                string updateFile = "";
                if (localpath == null)
                {
                    // Without a local path, the installer must be the exact file
                    // mrtd-install-<versionName> inside the extracted TempPath/mrtd folder, or
                    // GetMRTDInstallFileName throws.
                    updateFile = GetMRTDInstallFileName(Path.Combine(Path.GetTempPath(), "mrtd"), MRTDVersion.versionName);

                }
                else
                {
                    updateFile = localpath;
                }
                try
                {
                    using (var sshClient = SSHHelper.GetSSHClient(IpAddress, Username, Password))
                    {
                        sshClient.Connect();
                        // The remote Downloads folder is deleted and recreated before every
                        // upload, so only the current installer remains there. Any other content
                        // of that folder is lost.
                        string filePath = Username != "root" ? "/home/" + Username + "/Downloads" : "/root/Downloads";
                        sshClient.RunCommand("rm -rf " + QuoteShellArg(filePath));
                        sshClient.RunCommand("mkdir -p " + QuoteShellArg(filePath));
                        sshClient.Disconnect();
                    }
                    FileInfo fileInfo = new FileInfo(updateFile);
                    using (ScpClient scpClient = SSHHelper.GetScpClient(IpAddress, Username, Password))
                    {
                        scpClient.Connect();
                        if (statusViewModel != null)
                        {
                            // Gives the status view model the live SCP client while the upload
                            // runs, and clears it again afterwards.
                            statusViewModel.scpClient = scpClient;
                        }
                        scpClient.Uploading += (sender, e) =>
                        {
                            // 计算上传进度
                            var progressPercentage = (int)((e.Uploaded * 100) / e.Size);
                            // Progress is integer arithmetic on byte counts. Example: 1,048,576 of
                            // 4,194,304 bytes gives 104,857,600 / 4,194,304 = 25%.
                            viewModel.BusyMessage = $"{AppResources.Uploading}...{progressPercentage}%";
                            if (statusViewModel != null)
                            {
                                statusViewModel.Message = $"{AppResources.Uploading}...{progressPercentage}%";
                            }
                        };
                        using (FileStream fileStream = File.OpenRead(updateFile))
                        {
                            // Small 4 KB chunks raise Uploading events often, which makes the
                            // percentage update in fine steps.
                            scpClient.BufferSize = 4 * 1024; // 根据网络情况调整缓冲区大小
                            if (Username != "root")
                            {
                                scpClient.Upload(fileStream, "/home/" + Username + "/Downloads/" + Path.GetFileName(updateFile)); ;
                            }
                            else
                            {
                                scpClient.Upload(fileStream, "/root/Downloads/" + Path.GetFileName(updateFile));
                            }

                        }
                        if (statusViewModel != null)
                        {
                            statusViewModel.scpClient = null;
                        }
                        if (scpClient.IsConnected)
                        {
                            scpClient.Disconnect();
                        }
                    }
                }
                catch (NullReferenceException e)
                {
                    // A NullReferenceException is only logged; the method returns normally and the
                    // caller goes on to the install step.
                    IoC.Get<ILogManager>().SystemLogger.Error($"上传MRTD安装包失败:{e.Message}");
                    return;
                }
                catch (SocketException e)
                {
                    IoC.Get<ILogManager>().SystemLogger.Error($"上传MRTD安装包失败:{e.Message}");
                    // When the upload was cancelled, a socket error is the expected result of
                    // closing the connection and is swallowed. Otherwise it becomes a connection
                    // error for the caller.
                    if (tokenSource != null)
                    {
                        if (!tokenSource.IsCancellationRequested)
                        {
                            throw new Exception(Resources.ConnectionError + "RTPC");
                        }
                        else
                        {
                            return;
                        }
                    }
                    else
                    {
                        throw new Exception(Resources.ConnectionError + "RTPC");
                    }
                }
                catch (SshAuthenticationException e)
                {
                    IoC.Get<ILogManager>().SystemLogger.Error($"上传MRTD安装包失败:{e.Message}");
                    // A rejected login is reported as a device validation error, not as a
                    // connection problem.
                    throw new Exception(Resources.DeviceValidationError);
                }
                catch (SshConnectionException e)
                {
                    IoC.Get<ILogManager>().SystemLogger.Error($"上传MRTD安装包失败,RTPC的SSH连接失败:{e.Message}");
                    if (tokenSource != null)
                    {
                        if (!tokenSource.IsCancellationRequested)
                        {
                            throw new Exception(Resources.ConnectionError);
                        }
                        else
                        {
                            return;
                        }
                    }
                    else
                    {
                        throw new Exception(Resources.ConnectionError);
                    }
                }
                catch (Exception e)
                {
                    IoC.Get<ILogManager>().SystemLogger.Error($"上传MRTD安装包失败:{e.Message}");
                    throw new Exception(AppResources.UpdateErrorText);
                }


            }
        }

        /// <summary>
        /// Returns the installer path only when a file with exactly that name exists. Example:
        /// version "2.3.1" looks for &lt;dir&gt;\mrtd-install-2.3.1 with no extension. Both paths
        /// are built from the same dirPath, so the string comparison matches. The directory must
        /// exist, or Directory.GetFiles throws.
        /// </summary>
        private string GetMRTDInstallFileName(string dirPath, string version)
        {
            var fileNames = Directory.GetFiles(dirPath);
            string filePath = Path.Combine(dirPath, "mrtd-install-" + version);
            if (fileNames.Any(x => x == filePath))
            {
                return filePath;
            }
            IoC.Get<ILogManager>().SystemLogger.Error("安装包无效");
            throw new Exception(AppResources.UpdateErrorText);
        }

        /// <summary>
        /// Empties dir but keeps the folder itself. The directory must exist, which is why callers
        /// check Directory.Exists first.
        /// </summary>
        public static void DeleteFolder(string dir)
        {
            foreach (string d in Directory.GetFileSystemEntries(dir))
            {
                if (File.Exists(d))
                {
                    FileInfo fi = new FileInfo(d);
                    // Read-only files are reset to Normal first, since File.Delete refuses
                    // read-only files.
                    if (fi.Attributes.ToString().IndexOf("ReadOnly") != -1)
                        fi.Attributes = FileAttributes.Normal;
                    File.Delete(d);//直接删除其中的文件   
                }
                else
                {
                    DirectoryInfo subDirectory = new DirectoryInfo(d);
                    // A subfolder with direct files is emptied through this method first, which
                    // clears their read-only flags; the recursive Directory.Delete then removes
                    // the rest.
                    if (subDirectory.GetFiles().Length != 0)
                    {
                        DeleteFolder(subDirectory.FullName);////递归删除子文件夹
                    }
                    Directory.Delete(d, true);
                }
            }
        }
        /// <summary>
        /// 获取MRTD版本
        /// </summary>
        /// <returns></returns>
        private async Task<string> GetMRTDVersion()
        {
            // Returns the Edition.Number from the RTPC's SoftwareInfo.json. A non-zero exit, empty
            // output or unparsable JSON gives null, which CompareMRTDVersion treats as "install
            // needed". Connection and login failures become user-facing exceptions.
            string responseVersion = null;
            try
            {
                string cmd = "cat /opt/mrtd/SoftwareInfo.json";
                using (var sshClient = SSHHelper.GetSSHClient(IpAddress, Username, Password))
                {
                    sshClient.HostKeyReceived += (sender, e) => { e.CanTrust = true; };
                    sshClient.Connect();
                    var command = sshClient.RunCommand(cmd);
                    if (command.ExitStatus == 0)
                    {
                        if (!string.IsNullOrEmpty(command.Result))
                        {
                            try
                            {
                                responseVersion = JsonConvert.DeserializeObject<AppSoftwareInfo>(command.Result).Edition.Number.Trim();
                            }
                            catch
                            {
                                responseVersion = null;
                            }
                        }
                        else
                        {
                            responseVersion = null;
                        }

                    }
                }
                return responseVersion;
            }
            catch (SocketException e)
            {
                IoC.Get<ILogManager>().SystemLogger.Error($"获取MRTD版本失败:{e.Message}");
                throw new Exception(Resources.ConnectionError);
            }
            catch (SshAuthenticationException e)
            {
                IoC.Get<ILogManager>().SystemLogger.Error($"获取MRTD版本失败:{e.Message}");
                throw new Exception(Resources.DeviceValidationError);
            }
            catch (SshConnectionException e)
            {
                IoC.Get<ILogManager>().SystemLogger.Error($"获取MRTD版本失败:{e.Message}");
                throw new Exception(Resources.ConnectionError);
            }
            catch (Exception e)
            {
                IoC.Get<ILogManager>().SystemLogger.Error($"获取MRT版本失败:{e.Message}");
                throw e;
            }

        }

        /// <summary>
        /// Returns the sign of selected compared with current. Example: "2.4.0" against "2.3.1"
        /// gives 1, equal strings give 0 and an older selection gives -1. A null current version
        /// counts as 1. Strings that System.Version cannot parse throw.
        /// </summary>
        private int CompareMRTDVersion(string selectedVersion, string currentVersion)
        {
            if (currentVersion == null)
            {
                return 1;
            }
            var current = new Version(currentVersion);
            var selected = new Version(selectedVersion);
            return selected.CompareTo(current);
        }
        /// <summary>
        /// 下载MRTD
        /// </summary>
        /// <param name="statusViewModel"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        /// <exception cref="Exception"></exception>
        private async Task DownloadMRTD(RTPCUpdateStatusViewModel statusViewModel = null, CancellationTokenSource cancellationToken = null)
        {
            // Fetches the package zip into zipPath through the web service of the logged-in user.
            // Progress and completion are shown on the UI thread, and an existing zip is reused
            // without a download.
            var mainViewModel = IoC.Get<MainViewModel>();
            LoginController loginController = new LoginController();
            loginController.WebUrl = mainViewModel.WebUrlManager;
            try
            {
                // A fresh login with the main window's stored credentials provides the token that
                // ResumableDownloadStart needs.
                loginController.Login(mainViewModel.LoginedUser.LoginUserName, mainViewModel.LoginedUser.LoginPassword);

                UpdateDownloader downloader = new UpdateDownloader(IoC.Get<MainViewModel>().WebUrlManager);
                downloader.Completed += (sender, args) =>
                {
                    // Downloader events can arrive on a background thread, so the view model
                    // updates are sent to the WPF dispatcher.
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        if (statusViewModel != null)
                        {
                            statusViewModel.Message = ("MRTD " + AppResources.DownloadDoneText);
                        }
                        viewModel.BusyMessage = ("MRTD " + AppResources.DownloadDoneText);
                    });
                };
                downloader.ProgressChanged += (sender, args) =>
                {
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        if (statusViewModel != null)
                        {
                            statusViewModel.Message = AppResources.Downloading + "MRTD......" + ((int)args.Progress).ToString() + "%";
                        }
                        viewModel.BusyMessage = AppResources.Downloading + "MRTD......" + ((int)args.Progress).ToString() + "%";
                    });
                };
                downloader.Canceled += (sender, args) =>
                {

                };

                if (!Directory.Exists(TempPath))
                {
                    Directory.CreateDirectory(TempPath);
                }
                if (!Directory.Exists(MrtdPath))
                {
                    Directory.CreateDirectory(MrtdPath);
                }
                // A caller-supplied token source wins. Otherwise the instance source is used, and
                // it is recreated if null.
                if (_cancellationTokenSource == null)
                {
                    _cancellationTokenSource = new CancellationTokenSource();
                }
                if (cancellationToken == null)
                {
                    cancellationToken = _cancellationTokenSource;
                }
                // The existence check makes zipPath a cache: a zip left from an earlier run,
                // complete or not, is never downloaded again. ExtractMRTD deletes it when
                // extraction fails.
                if (!File.Exists(zipPath))
                {
                    // The checkpoint directory lets an interrupted download resume instead of
                    // starting over.
                    await downloader.ResumableDownloadStart(zipPath, MRTDVersion.versionId, loginController.Token, TeltaDexTempHelper.GetTeltaDexCheckpointDir(), cancellationToken.Token);
                }
            }
            catch (Exception e)
            {
                IoC.Get<ILogManager>().SystemLogger.Error($"下载MRTD失败:{e.Message}");
                throw e;
            }

        }

        /// <summary>
        /// 解压MRTD压缩包
        /// </summary>
        /// <exception cref="Exception"></exception>
        private void ExtractMRTD(string zipFilePath = null)
        {
            // Extracts the chosen zip, or the cached one by default, into TempPath. A missing file
            // is skipped silently, and the later steps then fail on the missing installer.
            if (zipFilePath == null)
            {
                zipFilePath = zipPath;
            }

            //解压压缩包
            if (File.Exists(zipFilePath))
            {
                try
                {
                    // The outer package goes into TempPath, and the mrtd_w64.zip inside it, if
                    // present, is unpacked into WindowsMrtdPath for UpdateApps.
                    ZipHelper.ExtractToDirectory(zipFilePath, TempPath, false);
                    if (File.Exists(WindowsMrtdFilePath))
                    {
                        ZipHelper.ExtractToDirectory(WindowsMrtdFilePath, WindowsMrtdPath, true);
                    }
                }
                catch (Exception e)
                {
                    // Only the downloaded package is thrown away; a package the user chose stays.
                    if (zipFilePath == zipPath)
                    {
                        // This matters because DownloadMRTD skips the download whenever the zip
                        // exists, so a damaged archive would otherwise be reused on every later
                        // attempt.
                        File.Delete(zipFilePath);
                    }
                    IoC.Get<ILogManager>().SystemLogger.Error($"解压MRTD失败:{e.Message}");
                    throw e;
                }
            }
        }

        /// <summary>
        /// MRTD更新到目录
        /// </summary>
        /// <param name="localPath"></param>
        private void UpdateMRTDByInstaller(string localPath = null, string args = "simple rtpc 0 -noreboot")
        {
            // Runs the uploaded installer on the RTPC with args. It must follow UploadMRTD with
            // the same localPath so that the same remote file name is built. The reboot is done
            // afterwards by RebootRTPC.
            try
            {
                string updateFile = "";
                if (localPath == null)
                {
                    updateFile = GetMRTDInstallFileName(Path.Combine(Path.GetTempPath(), "mrtd"), MRTDVersion.versionName);

                }
                else
                {
                    updateFile = localPath;
                }
                if (Username != "root")
                {
                    using (var sshClient = SSHHelper.GetSSHClient(IpAddress, Username, Password))
                    {
                        sshClient.HostKeyReceived += (sender, e) => { e.CanTrust = true; };
                        sshClient.Connect();
                        // chmod runs through sudo because the file may need execute rights the
                        // login user cannot grant. Its result is not checked; a failure shows up
                        // when the installer is run.
                        RunSudoCommand(sshClient, $"sudo -S chmod +x {QuoteShellArg($"/home/{Username}/Downloads/{Path.GetFileName(updateFile)}")}");
                        // sudo -S reads RootPassword from standard input, so the installer itself
                        // starts with its input already closed.
                        string cmd = $"sudo -S {QuoteShellArg($"/home/{Username}/Downloads/{Path.GetFileName(updateFile)}")}  {args} ";
                        var command = RunSudoCommand(sshClient, cmd);
                        if (command.ExitStatus != 0)
                        {
                            // Exit statuses 255 and 1 give the generic update error text; any
                            // other non-zero status passes the installer's own error output to the
                            // user.
                            if (command.ExitStatus == 255)
                            {
                                IoC.Get<ILogManager>().SystemLogger.Error($"Installer更新MRTD失败,返回码255:{command.Error}");
                                throw new Exception(AppResources.UpdateErrorText ?? "");
                            }
                            else if (command.ExitStatus == 1)
                            {
                                IoC.Get<ILogManager>().SystemLogger.Error($"Installer更新MRTD失败:{command.Error}");
                                throw new Exception(AppResources.UpdateErrorText ?? "");
                            }
                            else
                            {
                                IoC.Get<ILogManager>().SystemLogger.Error($"Installer更新MRTD失败:{command.Error}");
                                throw new Exception(command.Error ?? "");
                            }
                        }
                        sshClient.Disconnect();
                    }
                }
                else
                {
                    using (var sshClient = SSHHelper.GetSSHClient(IpAddress, Username, Password))
                    {
                        sshClient.Connect();
                        sshClient.RunCommand("chmod +x " + QuoteShellArg("/root/Downloads/" + Path.GetFileName(updateFile)));
                        // As root, no sudo is needed; "y" is piped into the installer's standard
                        // input, and any non-zero exit status throws with the installer's error
                        // text.
                        var command = sshClient.RunCommand("echo y|" + QuoteShellArg("/root/Downloads/" + Path.GetFileName(updateFile)) + "  " + args);
                        if (command.ExitStatus != 0)
                        {
                            IoC.Get<ILogManager>().SystemLogger.Error($"Installer更新MRTD失败:{command.Error}");
                            throw new Exception(command.Error ?? "");
                        }
                        sshClient.Disconnect();
                    }
                }
            }
            catch (SocketException e)
            {
                IoC.Get<ILogManager>().SystemLogger.Error($"Installer更新MRTD失败:{e.Message}");
                // Socket, authentication and connection failures are mapped to resource messages.
                // Other exceptions, including the exit-status errors above, are logged a second
                // time and rethrown unchanged.
                throw new Exception(Resources.ConnectionError);
            }
            catch (SshAuthenticationException e)
            {
                IoC.Get<ILogManager>().SystemLogger.Error($"Installer更新MRTD失败:{e.Message}");
                throw new Exception(Resources.DeviceValidationError);
            }
            catch (SshConnectionException e)
            {
                IoC.Get<ILogManager>().SystemLogger.Error($"Installer更新MRTD失败:{e.Message}");
                throw new Exception(Resources.ConnectionError);
            }
            catch (Exception e)
            {
                IoC.Get<ILogManager>().SystemLogger.Error($"Installer更新MRTD失败:{e.Message}");
                throw;
            }

        }

        /// <summary>
        /// Copies each non-empty output line of a process into BusyMessage. Null data, which marks
        /// the end of the stream, is ignored.
        /// </summary>
        private void UpdateMRTDProcess_OutputDataReceived(object sender, DataReceivedEventArgs e)
        {
            // 显示进度

            string dataLine = e.Data;
            if (string.IsNullOrEmpty(dataLine))
            {
                return;
            }
            viewModel.BusyMessage = dataLine;
        }
        /// <summary>
        /// 更新应用
        /// </summary>
        /// <exception cref="Exception"></exception>
        public void UpdateApps(string appName = null)
        {
            #region Mode 1
            // With no appName, every entry in UpdateDetails.json is applied. An entry whose
            // application is not installed locally is skipped without notice.
            if (appName == null)
            {
                // The file is looked up only at the top of WindowsMrtdPath. A missing file makes
                // UpdateApps do nothing, while a missing folder makes GetFiles throw
                // DirectoryNotFoundException.
                FileInfo updateDetails = new DirectoryInfo(WindowsMrtdPath).GetFiles("UpdateDetails.json").FirstOrDefault();

                if (updateDetails != null)
                {
                    string str = File.ReadAllText(updateDetails.FullName);
                    if (!string.IsNullOrEmpty(str))
                    {
                        List<MrtdUpdateInfo> updateInfoList = JsonConvert.DeserializeObject<List<MrtdUpdateInfo>>(str);

                        if (updateInfoList != null)
                        {
                            foreach (var updateinfo in updateInfoList)
                            {
                                // Installed applications are resolved by name through
                                // RegistryKeyManager; StartupPath is the base for every relative
                                // path in the entry.
                                AppCache app = RegistryKeyManager.Instance.GetAppInfo(updateinfo.ApplicationName);
                                if (app != null)
                                {
                                    string errorMessage = "";
                                    // A blocked app gets an information box and the loop moves on;
                                    // no exception reaches the caller.
                                    if (AppCanUpdateRTPC(app, ref errorMessage))
                                    {
                                        string appBasePath = app.StartupPath;

                                        // Each step goes through four lists in a fixed order:
                                        // files copied, folders copied, files cleared, folders
                                        // cleared. A clear entry can therefore remove something
                                        // copied moments earlier.
                                        if (updateinfo.FileList != null && updateinfo.FileList.Count > 0)
                                        {
                                            updateinfo.FileList.ForEach(copyFile =>
                                            {
                                                viewModel.BusyMessage = AppResources.Updating + "..." + copyFile.Des;
                                                // Both paths go through CombineUnderBase, so an
                                                // entry whose relative path climbs out of the app or
                                                // package folder throws instead of touching other
                                                // files.
                                                string updateAppFilePath = CombineUnderBase(appBasePath, copyFile.AppPath);
                                                string updateMrtdFilePath = CombineUnderBase(WindowsMrtdPath, copyFile.MrtdPath);
                                                if (copyFile.NeedClear)
                                                {
                                                    if (File.Exists(updateAppFilePath))
                                                    {
                                                        File.Delete(updateAppFilePath);
                                                    }
                                                }
                                                // CopyFile silently skips a source missing from the
                                                // package and overwrites an existing target.
                                                CopyFile(updateMrtdFilePath, updateAppFilePath);
                                            });
                                        }
                                        if (updateinfo.FolderList != null && updateinfo.FolderList.Count > 0)
                                        {
                                            updateinfo.FolderList.ForEach(copyFolder =>
                                            {
                                                viewModel.BusyMessage = AppResources.Updating + "..." + copyFolder.Des;
                                                string updateAppFilePath = CombineUnderBase(appBasePath, copyFolder.AppPath);
                                                string updateMrtdFilePath = CombineUnderBase(WindowsMrtdPath, copyFolder.MrtdPath);
                                                if (copyFolder.NeedClear)
                                                {
                                                    if (Directory.Exists(updateAppFilePath))
                                                    {
                                                        // For the app root "/", the whole folder is never
                                                        // deleted. Only target files and subfolders whose
                                                        // names also exist in the package source are
                                                        // removed, so the app's other content survives.
                                                        if (copyFolder.AppPath == "/")
                                                        {
                                                            foreach (var sourceFile in Directory.GetFiles(updateMrtdFilePath))
                                                            {
                                                                var fileName = Path.GetFileName(sourceFile);
                                                                var destFile = Path.Combine(updateAppFilePath, fileName);
                                                                if (File.Exists(destFile))
                                                                {
                                                                    File.Delete(destFile);
                                                                }
                                                            }
                                                            foreach (var source in Directory.GetDirectories(updateMrtdFilePath))
                                                            {
                                                                var dirName = Path.GetFileName(source);
                                                                var dir = Path.Combine(updateAppFilePath, dirName);
                                                                if (Directory.Exists(dir))
                                                                {
                                                                    Directory.Delete(dir, true);
                                                                }
                                                            }
                                                        }
                                                        else
                                                        {
                                                            // Any other folder target is deleted completely
                                                            // before CopyFolder refills it from the package.
                                                            Directory.Delete(updateAppFilePath, true);
                                                        }
                                                    }
                                                }
                                                CopyFolder(updateMrtdFilePath, updateAppFilePath);
                                            });
                                        }
                                        if (updateinfo.ClearFileList != null && updateinfo.ClearFileList.Count > 0)
                                        {
                                            updateinfo.ClearFileList.ForEach(clearFile =>
                                            {
                                                viewModel.BusyMessage = AppResources.Delete + " " + clearFile.Des;
                                                string updateAppFilePath = CombineUnderBase(appBasePath, clearFile.AppPath);
                                                if (File.Exists(updateAppFilePath))
                                                {
                                                    File.Delete(updateAppFilePath);
                                                }
                                            });
                                        }
                                        if (updateinfo.ClearFolderList != null && updateinfo.ClearFolderList.Count > 0)
                                        {
                                            updateinfo.ClearFolderList.ForEach(clearFolder =>
                                            {
                                                viewModel.BusyMessage = (AppResources.Delete + " " + clearFolder.Des);
                                                // IsRecursive must be set on every clear-folder
                                                // entry, since .Value on a missing value throws
                                                // InvalidOperationException. True removes the folder
                                                // itself; false deletes only its top-level files.
                                                DeleteFolder(CombineUnderBase(appBasePath, clearFolder.AppPath), clearFolder.IsRecursive.Value);
                                            });
                                        }

                                        // Runs only after all four lists succeed, so an app whose
                                        // copy step threw keeps its old MrtdVersionInfo.json.
                                        UpdateMRTDVersionFile(app.StartupPath);

                                        viewModel.BusyMessage = (updateinfo.ApplicationName + " " + AppResources.DownloadDoneText);
                                    }
                                    else
                                    {
                                        Execute.OnUIThread(() => MessageBox.Show(errorMessage ?? "", "", MessageBoxButton.OK, MessageBoxImage.Information));
                                    }
                                }
                            }
                        }
                    }

                }
            }
            else
            {
                FileInfo updateDetails = new DirectoryInfo(WindowsMrtdPath).GetFiles("UpdateDetails.json").FirstOrDefault();
                if (updateDetails != null)
                {
                    string str = File.ReadAllText(updateDetails.FullName);
                    if (!string.IsNullOrEmpty(str))
                    {
                        List<MrtdUpdateInfo> updateInfoList = JsonConvert.DeserializeObject<List<MrtdUpdateInfo>>(str);

                        if (updateInfoList != null)
                        {
                            //特殊适配
                            if (appName == "VCarER")
                            {
                                // The name passed in differs from the application name used in
                                // UpdateDetails.json, so it is mapped before matching.
                                appName = "VCarEERecorder";
                            }

                            // Names are matched without regard to case; with duplicate entries,
                            // only the first is applied.
                            if (updateInfoList.Any(x => x.ApplicationName.ToLower() == appName.ToLower()))
                            {
                                MrtdUpdateInfo updateinfo = updateInfoList.Where(x => x.ApplicationName.ToLower() == appName.ToLower()).FirstOrDefault();
                                AppCache app = RegistryKeyManager.Instance.GetAppInfo(updateinfo.ApplicationName);
                                // As in the all-apps branch, an app not installed locally is
                                // skipped silently, even though it was named explicitly.
                                if (app != null)
                                {
                                    string errorMessage = "";
                                    if (AppCanUpdateRTPC(app, ref errorMessage))
                                    {

                                        string appBasePath = app.StartupPath;

                                        if (updateinfo.FileList != null && updateinfo.FileList.Count > 0)
                                        {
                                            updateinfo.FileList.ForEach(copyFile =>
                                            {
                                                viewModel.BusyMessage = AppResources.Updating + "..." + copyFile.Des;
                                                string updateAppFilePath = CombineUnderBase(appBasePath, copyFile.AppPath);
                                                string updateMrtdFilePath = CombineUnderBase(WindowsMrtdPath, copyFile.MrtdPath);
                                                if (copyFile.NeedClear)
                                                {
                                                    if (File.Exists(updateAppFilePath))
                                                    {
                                                        File.Delete(updateAppFilePath);
                                                    }
                                                }
                                                CopyFile(updateMrtdFilePath, updateAppFilePath);
                                            });
                                        }
                                        if (updateinfo.FolderList != null && updateinfo.FolderList.Count > 0)
                                        {
                                            updateinfo.FolderList.ForEach(copyFolder =>
                                            {
                                                viewModel.BusyMessage = AppResources.Updating + "..." + copyFolder.Des;
                                                string updateAppFilePath = CombineUnderBase(appBasePath, copyFolder.AppPath);
                                                string updateMrtdFilePath = CombineUnderBase(WindowsMrtdPath, copyFolder.MrtdPath);
                                                if (copyFolder.NeedClear)
                                                {
                                                    if (Directory.Exists(updateAppFilePath))
                                                    {
                                                        if (copyFolder.AppPath == "/")
                                                        {
                                                            foreach (var sourceFile in Directory.GetFiles(updateMrtdFilePath))
                                                            {
                                                                var fileName = Path.GetFileName(sourceFile);
                                                                var destFile = Path.Combine(updateAppFilePath, fileName);
                                                                if (File.Exists(destFile))
                                                                {
                                                                    File.Delete(destFile);
                                                                }
                                                            }
                                                            foreach (var source in Directory.GetDirectories(updateMrtdFilePath))
                                                            {
                                                                var dirName = Path.GetFileName(source);
                                                                var dir = Path.Combine(updateAppFilePath, dirName);
                                                                if (Directory.Exists(dir))
                                                                {
                                                                    Directory.Delete(dir,true);
                                                                }
                                                            }
                                                        }
                                                        else
                                                        {
                                                            Directory.Delete(updateAppFilePath, true);
                                                        }

                                                    }
                                                }
                                                CopyFolder(updateMrtdFilePath, updateAppFilePath);
                                            });
                                        }
                                        if (updateinfo.ClearFileList != null && updateinfo.ClearFileList.Count > 0)
                                        {
                                            updateinfo.ClearFileList.ForEach(clearFile =>
                                            {
                                                viewModel.BusyMessage = AppResources.Delete + " " + clearFile.Des;
                                                string updateAppFilePath = CombineUnderBase(appBasePath, clearFile.AppPath);
                                                if (File.Exists(updateAppFilePath))
                                                {
                                                    File.Delete(updateAppFilePath);
                                                }
                                            });
                                        }
                                        if (updateinfo.ClearFolderList != null && updateinfo.ClearFolderList.Count > 0)
                                        {
                                            updateinfo.ClearFolderList.ForEach(clearFolder =>
                                            {
                                                viewModel.BusyMessage = AppResources.Delete + "  " + clearFolder.Des;
                                                DeleteFolder(CombineUnderBase(appBasePath, clearFolder.AppPath), clearFolder.IsRecursive.Value);
                                            });
                                        }

                                        UpdateMRTDVersionFile(app.StartupPath);

                                        viewModel.BusyMessage = (updateinfo.ApplicationName + " " + AppResources.DownloadDoneText);
                                    }
                                    else
                                    {
                                        Execute.OnUIThread(() => MessageBox.Show(errorMessage ?? "", "", MessageBoxButton.OK, MessageBoxImage.Information));
                                    }
                                }
                            }
                            else
                            {
                                // Unlike the all-apps mode, a requested app with no entry in the
                                // package is an error that reaches the caller.
                                IoC.Get<ILogManager>().SystemLogger.Error($"MRTD更新包中没有{appName}软件的更新信息");
                                throw new Exception(AppResources.UpdateErrorText ?? "");
                            }


                        }
                    }

                }
            }

            #endregion
        }

        /// <summary>
        /// 更新下位机记录系统
        /// </summary>
        private void UpdateMRTDVersionFile(string appPath)
        {

            // Copies the package's SoftwareInfo.json into the application folder as
            // MrtdVersionInfo.json. If the package has no such file, nothing is copied and no
            // message is published.
            FileInfo mrtdVersionInfo = new DirectoryInfo(WindowsMrtdPath).GetFiles("SoftwareInfo.json").FirstOrDefault();

            if (mrtdVersionInfo != null)
            {
                try
                {
                    string jsonpath = Path.Combine(appPath, "MrtdVersionInfo.json");
                    if (File.Exists(jsonpath))
                    {
                        // The old file is deleted first. CopyFile would overwrite it anyway, but
                        // the deletion also runs when the copy later fails.
                        File.Delete(jsonpath);
                    }
                    CopyFile(mrtdVersionInfo.FullName, jsonpath);
                    // Published without awaiting; subscribers receive MRTDUpdatedMessage on a
                    // background thread.
                    _eventAggregator.PublishOnBackgroundThreadAsync(new MRTDUpdatedMessage());
                }
                catch
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// 检测程序是否在运行
        /// </summary>
        /// <param name="app"></param>
        /// <param name="errormessage"></param>
        /// <returns></returns>
        private bool AppCanUpdateRTPC(AppCache app, ref string errormessage)
        {
            // Refuses the update when the app's StartupPath folder is missing or a process with
            // the app's name is running. errormessage receives the text that UpdateApps shows.
            if (!Directory.Exists(app.StartupPath))
            {
                errormessage = app.Name + " " + AppResources.UpdateErrorText;
                return false;
            }
            Process[] processes = Process.GetProcesses();
            // Process names carry no .exe extension and are compared with ordinal, case-sensitive
            // equality. Example: app.Name "Recorder" matches a running Recorder.exe but not
            // recorder.exe.
            if (processes.Any(x => x.ProcessName == app.Name))
            {
                if (processes.Where(x => x.ProcessName == app.Name).ToList().Any(x => x.Threads.Count > 0))
                {
                    errormessage = string.Format(AppResources.ProcessCheckText1 ?? "", app.Name);
                    return false;
                }
                return true;
            }
            else
            {
                return true;

            }
        }

        /// <summary>
        /// 替换/
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public static string ReplacePath(string str)
        {
            // Turns package-style separators into Windows ones. Example: "/bin/x.dll" becomes
            // "\bin\x.dll".
            str = str.Replace("/", "\\");
            return str;
        }

        /// <summary>
        /// 拼接基础目录与相对路径，并确保结果位于基础目录内
        /// </summary>
        /// <param name="basePath"></param>
        /// <param name="relativePath"></param>
        /// <returns></returns>
        private static string CombineUnderBase(string basePath, string relativePath)
        {
            // Plain concatenation adds no separator, so relative paths are expected to start with
            // "/". Example: base "C:\App" with "/bin/x.dll" gives "C:\App\bin\x.dll".
            string combined = basePath + ReplacePath(relativePath);
            string baseFull = Path.TrimEndingDirectorySeparator(Path.GetFullPath(basePath));
            string full = Path.TrimEndingDirectorySeparator(Path.GetFullPath(combined));
            // Both sides are made absolute and compared without regard to case. Example:
            // "/../Other/x" resolves to "C:\Other\x", which is outside "C:\App" and is rejected.
            // The base itself, as with "/", passes.
            if (!string.Equals(full, baseFull, StringComparison.OrdinalIgnoreCase)
                && !full.StartsWith(baseFull + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase))
            {
                IoC.Get<ILogManager>().SystemLogger.Error($"更新路径超出目录范围:{relativePath}");
                throw new Exception(AppResources.UpdateErrorText ?? "");
            }
            // The unnormalised concatenation is returned; the check only guarantees that it
            // resolves inside basePath.
            return combined;
        }

        /// <summary>
        /// 删除文件夹下所有内容
        /// </summary>
        /// <param name="path"></param>
        /// <param name="isRecursive">是否递归</param>
        public static void DeleteFolder(string path, bool isRecursive)
        {
            // A missing path is a no-op. The recursive mode deletes the folder itself along with
            // its content; the non-recursive mode deletes only top-level files and keeps
            // subfolders and the folder.
            if (Directory.Exists(path))
            {
                if (isRecursive)
                {
                    foreach (string d in Directory.GetFileSystemEntries(path))
                    {
                        if (File.Exists(d))
                        {
                            File.Delete(d);
                        }
                        else
                        {
                            // The recursive call already deletes each subfolder, so the final
                            // Directory.Delete only has to remove the now-empty path.
                            DeleteFolder(d, true);
                        }
                    }
                    Directory.Delete(path, true);
                }
                else
                {
                    try
                    {
                        DirectoryInfo directory = new DirectoryInfo(path);
                        foreach (FileSystemInfo entry in directory.GetFileSystemInfos())
                        {
                            if (!entry.Attributes.HasFlag(FileAttributes.Directory))
                            {
                                // Directory entries are detected by their attribute flag and left
                                // in place in this mode.
                                File.Delete(entry.FullName);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        IoC.Get<ILogManager>().SystemLogger.Error($"删除文件夹失败:{ex.Message}");
                        throw;
                    }

                }
            }
        }

        /// <summary>
        /// 拷贝单个文件
        /// </summary>
        /// <param name="sourceFile"></param>
        /// <param name="destFile"></param>
        public static void CopyFile(string sourceFile, string destFile)
        {
            // A missing source is skipped without error; the target folder is created when needed
            // and an existing target file is overwritten.
            if (!File.Exists(sourceFile))
            {
                return;
            }
            FileInfo sourceFileInfo = new FileInfo(sourceFile);
            FileInfo destFileInfo = new FileInfo(destFile);
            var destFileDir = destFileInfo.Directory.FullName;
            if (!Directory.Exists(destFileDir))
            {
                Directory.CreateDirectory(destFileDir);
            }
            sourceFileInfo.CopyTo(destFile, true);
        }

        /// <summary>
        /// 递归copy文件夹以及文件夹里面的内容
        /// </summary>
        /// <param name="sourcePath"></param>
        /// <param name="destPath"></param>
        public static void CopyFolder(string sourcePath, string destPath)
        {
            // Merges sourcePath into destPath: same-named files are overwritten, and files that
            // exist only in the target are kept. A missing source is a no-op.
            if (!Directory.Exists(sourcePath)) { return; }
            // 如果目标文件夹不存在，则创建它
            if (!Directory.Exists(destPath))
            {
                Directory.CreateDirectory(destPath);
            }

            // 复制文件
            foreach (var sourceFile in Directory.GetFiles(sourcePath))
            {
                var fileName = Path.GetFileName(sourceFile);
                var destFile = Path.Combine(destPath, fileName);
                File.Copy(sourceFile, destFile, true);
            }

            // 递归复制子文件夹
            foreach (var sourceSubfolder in Directory.GetDirectories(sourcePath))
            {
                var subfolderName = Path.GetFileName(sourceSubfolder);
                var destSubfolder = Path.Combine(destPath, subfolderName);
                CopyFolder(sourceSubfolder, destSubfolder);
            }
        }

        private string GetErrorMessage()
        {
            // Reads error.txt from the Tools folder under the current directory; without that
            // file, the generic Error resource is returned.
            string errorPath = Path.Combine(ToolPath, "error.txt");
            if (File.Exists(errorPath))
            {
                return File.ReadAllText(errorPath);
            }
            else
            {
                return Resources.Error;
            }
        }

        /// <summary>
        /// 为Shell命令参数加单引号转义
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        private static string QuoteShellArg(string value)
        {
            // Wraps the value in single quotes and writes each inner quote as '\'' (close, escaped
            // quote, reopen). Example: it's becomes 'it'\''s'. Null becomes ''.
            return "'" + (value ?? "").Replace("'", "'\\''") + "'";
        }

        /// <summary>
        /// Runs a "sudo -S" command with the sudo password written to its standard input, so the
        /// password never stands in a command line that the RTPC's process list shows.
        /// </summary>
        private SshCommand RunSudoCommand(SshClient sshClient, string command)
        {
            // Execution starts before the password is written. Disposing the input stream closes
            // sudo's standard input, and EndExecute then waits for the command to finish, so
            // ExitStatus is set on the returned command.
            var cmd = sshClient.CreateCommand(command);
            var execution = cmd.BeginExecute();
            using (var input = cmd.CreateInputStream())
            {
                // The trailing newline ends the password line for sudo -S. Any later stdin reads
                // by the command itself hit end of input.
                byte[] password = Encoding.UTF8.GetBytes(RootPassword + "\n");
                input.Write(password, 0, password.Length);
            }
            cmd.EndExecute(execution);
            return cmd;
        }

        public RTPCStatus GetRTPCStatus()
        {
            // One SSH client is shared by the three queries: GetRTPCVersion connects it, and the
            // service checks reuse the open session. Any exception turns the whole result into
            // null.
            RTPCStatus status = new RTPCStatus();
            SshClient sshClient = SSHHelper.GetSSHClient(IpAddress, Username, Password);
            try
            {


                viewModel.BusyMessage = ("");
                status.RTPCVersion = GetRTPCVersion(sshClient);


                status.MRTDStatus = MRTDCheck(sshClient, true);
                status.DRTDStatus = DRTDCheck(sshClient, true);
                return status;
            }
            catch (Exception e)
            {
                IoC.Get<ILogManager>().SystemLogger.Error($"RTPCStatusCheck失败:{e.Message}");
                return null;
            }
            finally
            {
                sshClient.Dispose();

            }


        }

        /// <summary>
        /// Returns the Edition.Number from SoftwareInfo.json, or null when parsing fails or the
        /// command throws; connection happens lazily on the passed client.
        /// </summary>
        private string GetRTPCVersion(SshClient sshClient)
        {
            string version = "";
            if (!sshClient.IsConnected)
            {
                sshClient.Connect();
            }

            try
            {
                var cat = sshClient.RunCommand("cat /opt/mrtd/SoftwareInfo.json");
                if (string.IsNullOrEmpty(cat.Result) || cat.ExitStatus == 0)
                {
                    try
                    {
                        version = JsonConvert.DeserializeObject<AppSoftwareInfo>(cat.Result).Edition.Number.Trim();
                        return version;
                    }
                    catch
                    {
                        version = null;
                    }
                }
                else
                {
                    version = null;
                }

                return version;
            }
            catch
            {
                return null;
            }

        }


        /// <summary>
        /// Maps systemctl is-active mrtd to a bool. Any status other than those in the comment
        /// below throws after logging, which also ends InstallCheck with an error.
        /// </summary>
        private bool MRTDCheck(SshClient sshClient, bool needResult = false)
        {
            if (!sshClient.IsConnected)
            {
                sshClient.Connect();
            }
            try
            {
                SshCommand cmd = sshClient.RunCommand("systemctl is-active mrtd");
                // Status : 0-ok;3-inactive
                if (cmd.ExitStatus == 0)
                {
                    string result = cmd.Result;
                    return true;
                }
                else if (cmd.ExitStatus == 3)
                {
                    string error = cmd.Result;
                    return false;
                }
                else
                {
                    throw new Exception(AppResources.CheckError + ":" + cmd.Error);
                }
            }
            catch (Exception ex)
            {
                IoC.Get<ILogManager>().SystemLogger.Error(AppResources.CheckError + ":" + ex.Message);
                throw ex;
            }
        }


        /// <summary>
        /// Same mapping as MRTDCheck for the drtd service. The exception is rethrown with its
        /// original stack.
        /// </summary>
        private bool DRTDCheck(SshClient sshClient, bool needResult = false)
        {

            //1.检测DRTD服务状态
            if (!sshClient.IsConnected)
            {
                sshClient.Connect();
            }
            try
            {
                SshCommand cmd = sshClient.RunCommand("systemctl is-active drtd");
                // Status : 0-ok;3-inactive
                if (cmd.ExitStatus == 0)
                {
                    string result = cmd.Result;
                    return true;
                }
                else if (cmd.ExitStatus == 3)
                {
                    string error = cmd.Result;
                    return false;
                }
                else
                {
                    throw new Exception(AppResources.CheckError + ":" + cmd.Error);
                }
            }
            catch (Exception ex)
            {
                IoC.Get<ILogManager>().SystemLogger.Error($"检测DRTD失败:{ex.Message}");
                throw;
            }
        }

        /// <summary>
        /// Returns -1 when a local package is given, because no comparison is made then. Otherwise
        /// it returns CompareMRTDVersion's result, where 0 means the RTPC already runs the selected
        /// version.
        /// </summary>
        public async Task<int> GetVersionCheckResult(string rtpcupdatefile = null)
        {
            SetMrtdPath();
            int result = -1;
            if (rtpcupdatefile == null)
            {
                string currentVersion = await GetMRTDVersion();
                result = CompareMRTDVersion(MRTDVersion.versionName, currentVersion);
            }
            return result;
        }
        /// <summary>
        /// Drives the status dialog through its steps; SelectStepIndex1 takes 0.5 up to 5, and both
        /// indexes end at 100. It honours cancellation, reports errors in the dialog instead of
        /// throwing, and verifies the installed version with InstallCheck after the reboot.
        /// </summary>
        public  async Task StartUpdate(RTPCUpdateStatusViewModel statusViewModel, CancellationTokenSource cancellationTokenSource, string rtpcupdatefile = null, List<string> updateApps = null)
        {
            var sshClient = SSHHelper.GetSSHClient(IpAddress, Username, Password);
            var sftpClient = SSHHelper.GetSftpClient(IpAddress, Username, Password);
            try
            {
                statusViewModel.Message = Properties.AppResources.Checking + "...";
                statusViewModel.SelectStepIndex1 = 0.5;
                // The version check runs on a worker thread so that the blocking SSH calls do not
                // hold the UI thread.
                int versionCheckResult = -1;
                //获取版本结果
                await Task.Run(async () => versionCheckResult = await GetVersionCheckResult(rtpcupdatefile));
                if (rtpcupdatefile == null)
                {
                    statusViewModel.Message = Properties.AppResources.Downloading + "  RTPC";
                    // Passing the caller's token source lets the dialog cancel the resumable
                    // download.
                    await DownloadMRTD(statusViewModel, cancellationTokenSource);
                    statusViewModel.SelectStepIndex1 = 1;
                    await Task.Run(() => Thread.Sleep(1000));
                    statusViewModel.SelectStepIndex = 1;
                    statusViewModel.Message = Properties.AppResources.Unzipping + " RTPC";
                    statusViewModel.SelectStepIndex1 = 1.5;
                    await Task.Run(() =>
                    {
                        ExtractMRTD();

                    });
                }
                else
                {
                    statusViewModel.SelectStepIndex = 1;
                    statusViewModel.Message = Properties.AppResources.Unzipping + " RTPC";
                    statusViewModel.SelectStepIndex1 = 1.5;
                    await Task.Run(() =>
                    {
                        ExtractMRTD(rtpcupdatefile);

                    });

                    // As in the other overload, the extracted mrtd-install file replaces the
                    // chosen zip as the file to upload; InstallCheck later reads the expected
                    // version from its name.
                    string file = Path.Combine(TempPath, "mrtd");
                    if (Directory.Exists(file))
                    {
                        string updatefile = Directory.GetFiles(file).Where(p => p.Contains("mrtd-install")).FirstOrDefault();
                        if (updatefile != null)
                        {
                            rtpcupdatefile = updatefile;
                        }
                    }
                }

                await Task.Run(() =>
                {
                    try
                    {
                        // Upload and install are skipped only when the selected version equals the
                        // installed one; the reboot and the version check below still run.
                        if (versionCheckResult != 0)
                        {
                            statusViewModel.Message = (AppResources.Uploading + " RTPC");
                            UploadMRTD(rtpcupdatefile, statusViewModel, cancellationTokenSource);
                            // Cancelling stops being offered once the upload is done, since the
                            // installer cannot be interrupted.
                            statusViewModel.CanCancel = false;
                            // A cancellation during upload makes UploadMRTD return quietly, and
                            // this check then skips the install.
                            if (!cancellationTokenSource.IsCancellationRequested)
                            {
                                statusViewModel.Message = (AppResources.InstallingText + "  RTPC");
                                UpdateMRTDByInstaller(rtpcupdatefile);
                                statusViewModel.SelectStepIndex1 = 2;
                                Thread.Sleep(1000);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        throw new Exception(AppResources.InstallErrorText + ":" + ex.Message);
                    }

                }, cancellationTokenSource.Token);
                statusViewModel.CanCancel = false;
                if (!cancellationTokenSource.IsCancellationRequested)
                {
                    statusViewModel.Message = (AppResources.InstallDone + "..." + Resources.RestartingRTPC);
                    statusViewModel.SelectStepIndex = 2;
                    statusViewModel.SelectStepIndex1 = 2.5;

                    await Task.Run(() => {
                        // The whole update fails if the RTPC does not accept SSH again within the
                        // configured wait.
                        if (!RebootRTPC(rtpcupdatefile, statusViewModel))
                        {
                            throw new Exception(Resources.RestartError ?? "");
                        }
                        statusViewModel.SelectStepIndex1 = 3;
                        Thread.Sleep(1000);
                    });

                    await Task.Run(async () =>
                    {


                        viewModel.BusyMessage = AppResources.Checking ?? "";
                        if (statusViewModel != null)
                        {
                            statusViewModel.SelectStepIndex1 = 3;
                            await Task.Delay(1000);
                            statusViewModel.Message = AppResources.Checking ?? "";
                            statusViewModel.SelectStepIndex = 3;
                            statusViewModel.SelectStepIndex1 = 3.5;
                        }

                        await Task.Delay(1000);
                        // Runs after the reboot, so the version and service checks see the RTPC as
                        // it starts with the new installation.
                        InstallCheck(rtpcupdatefile);
                    });

                    // An app whose adaptation failed keeps its error in view to the end.
                    string appError = null;
                    if (IoC.Get<MRTDViewModel>().IsUpdateApp && updateApps != null && updateApps.Count > 0)
                    {
                        statusViewModel.Message = Properties.Resources.UpdateComponentsText + "...";
                        statusViewModel.SelectStepIndex = 4;
                        statusViewModel.SelectStepIndex1 = 4.5;
                        for (int i = 0; i <= updateApps.Count - 1; i++)

                        {
                            try
                            {
                                await Task.Run(() =>
                                {
                                    // The lambda captures the loop variable i, but each task is
                                    // awaited before i changes, so the message and app name match.
                                    statusViewModel.Message = $"{updateApps[i]} {AppResources.Updating}，{i + 1}/{updateApps.Count}...";
                                    Thread.Sleep(2000);
                                    UpdateApps(updateApps[i]);
                                    Thread.Sleep(2000);
                                });
                            }
                            catch (Exception e)
                            {
                                // The assignment chain stores the text in appError as well, so a
                                // later successful app cannot replace it in the final messages.
                                statusViewModel.Message = appError = updateApps[i] + $" {AppResources.UpdateErrorText}：{e.Message}";
                            }
                        }
                        // The ?? binds to the whole concatenation, so a recorded error wins over
                        // the done text.
                        statusViewModel.Message = appError ?? Properties.Resources.UpdateComponentsDone + "...";
                        statusViewModel.SelectStepIndex1 = 5;
                        Thread.Sleep(2000);
                    }
                    statusViewModel.Message = appError ?? AppResources.InstallDone ?? "";
                    statusViewModel.SelectStepIndex = 100;
                    statusViewModel.SelectStepIndex1 = 100;
                }
                return;
            }
            catch (OperationCanceledException opEx)
            {
                // Cancellation ends the method without an error message in the dialog; it is only
                // logged.
                IoC.Get<ILogManager>().SystemLogger.Error($"取消:{opEx.Message}");
                return;
            }
            catch (Exception e)
            {
                // Unlike the first overload, failures are shown in the dialog for three seconds
                // and then swallowed, so callers cannot tell failure from success by exception.
                statusViewModel.Message = AppResources.UpdateErrorText + ":" + e.Message;
                Thread.Sleep(3000);
                IoC.Get<ILogManager>().SystemLogger.Error($"更新失败:{e.Message}");
                return;
            }
            finally
            {
                // Re-enables cancel for the dialog, closes whatever clients are connected and
                // removes TempPath/mrtd, whatever the outcome.
                statusViewModel.CanCancel = true;
                if (sftpClient != null && sftpClient.IsConnected)
                {
                    sftpClient.Disconnect();
                }
                if (sshClient != null && sshClient.IsConnected)
                {
                    sshClient.Disconnect();
                }
                sftpClient?.Dispose();
                sshClient?.Dispose();
                if (Directory.Exists(Path.Combine(TempPath, "mrtd")))
                {
                    DeleteFolder(Path.Combine(TempPath, "mrtd"));
                }
            }
        }

        /// <summary>
        /// Reads the reboot wait in seconds from Config/RTPCReboot.config under the current
        /// directory; a missing or empty file keeps the default 180.
        /// </summary>
        public int RebootConfigCheck()
        {
            int result = 180;

            string path = Path.Combine(Environment.CurrentDirectory, "Config", "RTPCReboot.config");
            if (File.Exists(path))
            {
                string config = File.ReadAllText(path);

                if (!string.IsNullOrEmpty(config))
                {
                    RTPCRebootConfig configInfo = JsonConvert.DeserializeObject<RTPCRebootConfig>(config);
                    // Only positive values are taken; zero or negative WaitingTime keeps 180.
                    // Invalid JSON throws from JsonConvert to the reboot methods that call this.
                    if (configInfo.WaitingTime > 0)
                    {
                        result = configInfo.WaitingTime;
                    }
                }
            }
            return result;
        }
        #endregion
    }
}


#pragma warning restore SYSLIB0014 // 类型或成员已过时
