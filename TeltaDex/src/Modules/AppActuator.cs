/*
 * Installs, updates, removes and launches one app for its detail view model, and answers version
 * queries about it. Downloads use an UpdateDownloader that resumes from checkpoints and is
 * authorised by a fresh login token. Progress goes onto the WPF dispatcher, and
 * ZipExtractController then unpacks the zip. The registry entry written after a first install
 * supplies the folder that almost every later method reads back through GetAppInfo. UpdateApp
 * unpacks into a sibling temporary folder and swaps it in, keeping the old folder as
 * "<path>.backup" until its scripts have run, so that RollBackAsync can restore it. Install,
 * update, uninstall and launch paths publish an UpdateAppMessage through the event aggregator.
 */
using Aliyun.OSS.Common;
using Caliburn.Micro;
using QUAREFEN.Common.Tool.Delegates;
using QUAREFEN.Common.Tool.Events;
using QUAREFEN.Common.Tool.Events.EventArgs;
using QUAREFEN.Common.Tool.Helpers;
using QUAREFEN.Common.Tool.Implementations;
using QUAREFEN.Common.Tool.WebAPI;
using Newtonsoft.Json;
using NLog;
using Renci.SshNet;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using TeltaDex.Managers;
using TeltaDex.Managers.Interfaces;
using TeltaDex.Messages;
using TeltaDex.Modules.MainWindow.Helper;
using TeltaDex.Modules.MainWindow.Interface;
using TeltaDex.Modules.MainWindow.ViewModels;
using TeltaDex.Modules.Settings.Models;
using TeltaDex.Modules.Settings.ViewModels;
using TeltaDex.Modules.SubModules.Apps;
using TeltaDex.Modules.SubModules.Apps.ViewModels;
using TeltaDex.Properties;

namespace TeltaDex.Modules
{
    /// <summary>
    /// Each instance is bound to one app for its whole life. It pairs that app's SoftwareInfo with
    /// its detail view model, and keeps separate cancellation sources for foreground work and for
    /// background pre-downloads so that cancelling one leaves the other running.
    /// </summary>
    public class AppActuator : IAppActuator
    {
        private readonly SoftwareInfo _appInfo;
        private readonly AppDetailViewModel _viewModel;
        /// <summary>
        /// Replaced at the start of every DownloadApp, UpdateApp and BackgroundUpdateApp run.
        /// CancelDownload cancels whichever source was created last, so only the most recent
        /// foreground operation can be stopped.
        /// </summary>
        private CancellationTokenSource _cancellationTokenSource;
        /// <summary>
        /// Used only by BackgroundDownloadUpdate and cancelled only by CancelBackUpdate, so a
        /// background pre-download is independent of the foreground token.
        /// </summary>
        private CancellationTokenSource _backUpdateCancelTokenSource;
        /// <summary>
        /// Rooted at the app's startup folder. The constructor creates it only when the registry
        /// already knows the app; otherwise DownloadApp creates it once an install path is chosen.
        /// UpdateApp, BackgroundUpdateApp and StartApp call it without a null check, so they need
        /// one of those two to have happened first.
        /// </summary>
        AppScriptManager _appScriptManager;
        /// <summary>
        /// When true, install, update and start run the compiler check and may open the compiler
        /// installer dialog. When false, install and update instead show a replug warning for one
        /// fixed app name.
        /// </summary>
        private readonly bool _needCompiler;
        TeltaDex.Managers.CompilersHelper compilersHelper;
        /// <summary>
        /// _syslogger receives full exception detail (source, stack trace and inner exception),
        /// while _logger receives short progress and error lines.
        /// </summary>
        ILogger _syslogger;
        readonly ILogger _logger;
        private IEventAggregator _eventAggregator;
        /// <summary>
        /// Raised with null arguments after UpdateApp or BackgroundUpdateApp finishes all of its
        /// steps without throwing.
        /// </summary>
        public event DownloadDelegates.AppUpdateCompletedEventHandler UpdateCompleted;

        /// <summary>
        /// ErrorCode carries the string "true" or "false". On paths that roll back, it mirrors what
        /// RollBackAsync returned; the web and general failure handlers of BackgroundUpdateApp send
        /// "true" without rolling back.
        /// </summary>
        public event DownloadDelegates.AppUpdateErrorEventHandler UpdateFailed;

        /// <summary>
        /// Raised with null arguments once a first install has been extracted, scripted and written
        /// to the registry.
        /// </summary>
        public event DownloadDelegates.DownloadCompletedEventHandler DownloadCompleted;

        /// <summary>
        /// Raised when a first install fails, or when the user confirms the cancel prompt; that
        /// cancel path passes null as both sender and arguments.
        /// </summary>
        public event DownloadDelegates.DownloadErrorEventHandler DownloadFailed;

        /// <summary>
        /// needCompiler defaults to false. The IoC lookups need the Caliburn container to be
        /// configured already, so an actuator cannot be built before the application has
        /// bootstrapped.
        /// </summary>
        public AppActuator(AppDetailViewModel appDetailViewModel, SoftwareInfo softwareInfo, bool needCompiler = false)
        {
            _appInfo = softwareInfo;
            _viewModel = appDetailViewModel;
            _needCompiler = needCompiler;
            // Only an app that is already registered has a known folder. For a fresh app the
            // script manager stays null until DownloadApp builds it from the chosen install path.
            if (RegistryKeyManager.Instance.HasAppInfo(_appInfo.name))
            {
                var appinfo = RegistryKeyManager.Instance.GetAppInfo(_appInfo.name);
                _appScriptManager = new AppScriptManager(appinfo.StartupPath);
            }
            _eventAggregator=IoC.Get<IEventAggregator>();
            _logger = IoC.Get<ILogManager>().Logger;
            _syslogger = IoC.Get<ILogManager>().SystemLogger;
        }

        /// <summary>
        /// Requires a logged-in user. The latest-version label is built from the app's branch and
        /// the first entry of offlineVM.SoftwareVersions. For example, branch "main" and first
        /// versionName "1.2" give "&lt;LatestVersion&gt;：main_1.2". The null-conditional accesses
        /// leave the version part empty when that list is null or empty.
        /// </summary>
        public void DownloadOfflineApp()
        {
            if (!IoC.Get<MainViewModel>().IsLogin)
            {
                NewMessageBox.Show(AppResources.LoginFirst);
                return;
            }
            var offlineVM = new OfflineInstallSettingViewModel(_appInfo, _viewModel.OfflineInstall);
            var result = IoC.Get<IWindowManager>().ShowDialogAsync(offlineVM);
            _viewModel.LatestVersion = $"{AppResources.LatestVersion}：{_appInfo.branch}_{offlineVM.SoftwareVersions?.FirstOrDefault()?.versionName}";

        }



        /// <summary>
        /// async void, so callers cannot await it or observe its failures. Work is split between
        /// the dialog and setup steps here, covered by the outer catch, and a pool-thread task
        /// whose own handlers deal with download, extraction and registration errors. The method
        /// returns silently when the user is not logged in or the dialog is dismissed.
        /// </summary>
        public async void DownloadApp()
        {
            if (!IoC.Get<MainViewModel>().IsLogin)
            {
                NewMessageBox.Show(AppResources.LoginFirst);
                return;
            }
            var InstallSettingVM = new InstallSettingViewModel(_appInfo);

            try
            {                
                bool ok = false;
                string selectedVersion = "";
                string installPath = "";
                // A non-null DownloadRecorderInfo is left over from an interrupted download. Its
                // saved version and install path are reused without showing the install dialog
                // again.
                if (_viewModel.DownloadRecorderInfo != null)
                {
                    selectedVersion = _viewModel.DownloadRecorderInfo.Id;
                    installPath = _viewModel.DownloadRecorderInfo.InstallPath;
                    ok = true;
                }
                else
                {
                     // .Result blocks until the dialog task has a value. .Value on the nullable
                     // result throws when the dialog returns null; that exception, like a null
                     // SelectedVersion, ends up in the outer catch and is only logged.
                     ok = IoC.Get<IWindowManager>().ShowDialogAsync(InstallSettingVM).Result.Value;
                    selectedVersion = InstallSettingVM.SelectedVersion.versionId;
                    installPath = InstallSettingVM.InstallPath;
                }
                // All three conditions must hold. For example, a dismissed dialog (ok false) or an
                // empty install path ends the method with nothing changed and no message.
                if (ok && !string.IsNullOrEmpty(selectedVersion) && !string.IsNullOrEmpty(installPath))
                {                    
                    var message = new UpdateAppMessage();
                    message.AppName = _appInfo.name;
                    // The app lives in a subfolder named after it inside the chosen path. For
                    // example, installPath D:\Apps and name App1 give D:\Apps\App1, the same
                    // folder that is later written to the registry as the startup path.
                    _appScriptManager = new AppScriptManager(Path.Combine(installPath, _appInfo.name));
                    _viewModel.Downloading = true;
                    _viewModel.CancelVisiable = true;
                    _viewModel.Installing = true;
                    _viewModel.NotifyOfPropertyChange(() => _viewModel.NotInstall);
                    _viewModel.DownloadLabel = AppResources.Fetching ?? "";
                    // The package path is <package dir for name and
                    // branch>\<name>_<versionId>.zip, for example App1_42.zip.
                    // BackgroundDownloadUpdate and UpdateApp use the same formula. Any existing
                    // file at that path is deleted before the download starts.
                    string zipPath = Path.Combine(TeltaDexTempHelper.GetTeltaDexAppInstallPackageDir(_appInfo.name, _appInfo.branch), _appInfo.name + "_" + selectedVersion + ".zip");
                    if (File.Exists(zipPath))
                    {
                        File.Delete(zipPath);
                    }

                    // JSON list of interrupted downloads. An entry is appended when the downloader
                    // becomes ready and removed after a completed download or in some of the
                    // failure handlers.
                    string recorderFilePath = System.IO.Path.Combine(
              TeltaDexTempHelper.GetTeltaDexTemp(), "LatestDownloadInfo.json");
                    _viewModel.InstallProgress = 0;
                    // A new source for each attempt. CancelDownload cancels it, and the
                    // OperationCanceledException handler below then asks whether to keep going.
                    _cancellationTokenSource = new CancellationTokenSource();
                    // Download, extraction, scripts and registration all run on a pool thread.
                    // Progress values are marshalled to the UI thread through the dispatcher.
                    await Task.Run(async () =>
                    {
                        try
                        {
                            var downloader = new UpdateDownloader(IoC.Get<MainViewModel>().WebUrlManager);
                            // DownloaderReady supplies the checkpoint file path in args.Details.
                            // Recording it together with the chosen version and path is what lets
                            // a later DownloadApp call take the branch that skips the dialog.
                            downloader.DownloaderReady += (sender, args) =>
                            {
                                var recorderInfo = new DownloadRecorderInfo
                                {
                                    AppName = _viewModel.Title,
                                    Id = selectedVersion,
                                    InstallPath = installPath,
                                    CheckPointFilePath = args.Details

                                };
                                System.Windows.Application.Current.Dispatcher.Invoke(
                                 new System.Action(() =>
                                 {
                                     _viewModel.DownloadRecorderInfo = recorderInfo;
                                 })
                         );
                                // Persisted to the JSON file as well as set on the view model.
                                // Without the file entry, the record would exist only in memory
                                // for this view model.
                                DownloadRecorderHelper.AppendDownloadInfo(recorderInfo, recorderFilePath);
                            };
                            downloader.Completed += (sender, args) =>
                            {


                                _logger.Info("下载成功");
                            };
                            downloader.ProgressChanged += (sender, args) =>
                            {
                                // Progress is raised off the UI thread, so it is applied through
                                // Dispatcher.Invoke. The (int) cast truncates, so 57.8 is shown as
                                // "57%".
                                Application.Current.Dispatcher.Invoke(new System.Action(() =>
                                {
                                    _viewModel.InstallProgress = args.Progress;
                                    _viewModel.DownloadLabel = ((int)args.Progress).ToString() + "%";
                                }));
                            };
                            downloader.Canceled += (sender, args) =>
                            {
                            };
                            // A new token is requested with the stored user name and password
                            // right before each download; it is not cached between calls.
                            string token = UserTokenHelper.GetToken(IoC.Get<MainViewModel>().LoginedUser.LoginUserName, IoC.Get<MainViewModel>().LoginedUser.LoginPassword, IoC.Get<MainViewModel>().WebUrlManager);
                            await downloader.ResumableDownloadStart(zipPath, selectedVersion, token, TeltaDexTempHelper.GetTeltaDexCheckpointDir(), _cancellationTokenSource.Token, cloud: "online");
                            // Reached only after the download finishes without throwing. Removing
                            // the record here means the next DownloadApp call shows the install
                            // dialog again instead of resuming.
                            DownloadRecorderHelper.RemoveRecorderInfo(recorderFilePath, _viewModel.Title);
                            _viewModel.DownloadRecorderInfo = null;
                            // The cancel control is turned off before extraction starts, so the
                            // user can cancel only the download phase from the UI.
                            _viewModel.CanCancel = false;
                            _viewModel.CancelVisiable = false;
                            _viewModel.DownloadLabel = AppResources.Unzipping ?? "";
                            var extractor = new ZipExtractController();
                            extractor.ExtractProgressChanged += (sender, args) =>
                           {

                               Application.Current.Dispatcher.Invoke(new System.Action(() =>
                               {
                                   _viewModel.InstallProgress = args.Progress;
                               }));                              
                                                          


                           };
                            // Unpacks into installPath itself, while the startup path registered
                            // below is installPath\<name>. A usable install therefore needs the
                            // archive's top level to hold a folder with the app's name.
                            await extractor.ExtractToDirectoryWithProgress(zipPath, installPath, true);
                            _logger.Info("解压完成");
                            _logger.Info("执行脚本中");
                            // The post-install script runs against the new folder before the
                            // registry entry is written. If it throws, the general handler runs
                            // and the app is never registered.
                            _appScriptManager.AfterInstall();
                            // This AppCache is what every later GetAppInfo call returns.
                            // StartupArgs is stored empty, so StartApp launches the executable
                            // without arguments.
                            QUAREFEN.Common.Tool.Models.AppCache appinfo = new QUAREFEN.Common.Tool.Models.AppCache();
                            appinfo.Name = _appInfo.name;
                            appinfo.StartupPath = Path.Combine(installPath, _appInfo.name);
                            appinfo.StartupName = _appInfo.startUp;
                            appinfo.StartupArgs = "";
                            RegistryKeyManager.Instance.UpdateAppInfo(appinfo);
                            DownloadCompleted?.Invoke(this, null);                            
                            // GetVersion and GetUpdateLog look the folder up in the registry, so
                            // they must run after UpdateAppInfo. Before that, an unregistered app
                            // gives null for both.
                            _viewModel.Info = GetVersion();
                            _viewModel.UpdateLog = GetUpdateLog();
                            // Marks the matching entry in the main list as installed. The entry is
                            // matched by reference to this view model, not by name.
                            var OriFun = IoC.Get<MainViewModel>().UserFunctions.FirstOrDefault(x => x.appDetailViewModel == _viewModel);
                            if (OriFun != null)
                            {
                                OriFun.Installed = true;
                            }
                            // Restores a RecentlyList.json that an earlier uninstall copied to the
                            // temp folder, if such a copy exists and the new folder is registered.
                            RestoreOpenHistory(_appInfo.name);
                            // Version lookups for this companion entry are best effort. The empty
                            // catch keeps a login or parsing failure there from failing an install
                            // that has otherwise completed.
                            if (_viewModel.NeedMRTD)
                            {
                                try
                                { 
                               _viewModel.MrtdLatestVersion = GetLatestVersion("MRTD");
                               _viewModel.MrtdInfo = GetMrtdVersion();
                                }
                                catch { }
                           }
                            // Published before the shortcut and compiler steps, so listeners learn
                            // about the install even if one of those later steps throws.
                            SendFunctionMessage(message);

                            // CreateShotcut is read from the dialog view model even on the resume
                            // branch, where that dialog was never shown; in that case the flag
                            // keeps whatever value the view model starts with.
                            if (InstallSettingVM.CreateShotcut)
                            {
                                var appPath = Path.Combine(appinfo.StartupPath, appinfo.StartupName);
                                ApplicationShortCutManager.CreateShortcut(Path.GetFileNameWithoutExtension(appPath), Environment.GetFolderPath(Environment.SpecialFolder.Desktop), appPath);
                            }
                            
                            //判断是否需要编译器(EM或EMSoftware)
                            if (_needCompiler)
                            {                          
                                // The compiler check runs on the pool thread, and only the
                                // installer dialog is sent to the UI thread.
                                compilersHelper = IoC.Get<MainViewModel>().CompilersHelper;
                                var installed = compilersHelper.CompilersCheck(appinfo.StartupPath);
                                //未安装则打开安装器
                                if (!installed)
                                {
                                    System.Collections.Generic.IDictionary<string, object> settings = new System.Collections.Generic.Dictionary<string, object>();
                                    settings["ResizeMode"] = ResizeMode.NoResize;
                                    settings["Title"] = AppResources.CompilerInstller ?? "";
                                    // Awaiting the DispatcherOperation waits only until the async
                                    // delegate returns its Task. The dialog and the
                                    // UpdateCompilerInfo call after it can therefore still be
                                    // pending when this method moves on.
                                    await Application.Current.Dispatcher.BeginInvoke(new Func<Task>(async () =>
                                    {
                                        await IoC.Get<IWindowManager>().ShowDialogAsync(new CompilerDetailViewModel(appinfo.StartupPath), null, settings);
                                        var path = appinfo.StartupPath ?? "";
                                        compilersHelper.UpdateCompilerInfo(path);
                                    }));
                                }
                            }
           
                            else
                            {
                                // Exact, case-sensitive comparison with one app name. Only that
                                // app gets the replug warning, and only on the branch where no
                                // compiler is needed.
                                if (_appInfo.name == "VCarDAS2")
                                {
                                    Execute.OnUIThread(() => NewMessageBox.Show(IoC.Get<MainViewModel>().GetView() as System.Windows.Window, AppResources.ReplugTip ?? "", Resources.Tip ?? "", MessageBoxButton.OK, MessageBoxImage.Warning));
                                }            
                            }

                        }
                        catch (OperationCanceledException cancel)
                        {
                            // Reached when the download is cancelled through the token.
                            _logger.Error("下载出错:" + cancel.Message);
                            if (cancel.InnerException != null)
                            {
                                _syslogger.Error($"Error:{cancel.Source}|{cancel.StackTrace}|InnerException: {cancel.InnerException.Message}|InnerExceptionstackTrace:{cancel.InnerException.StackTrace}|{cancel.Message}");
                            }
                            else
                            {
                                _syslogger.Error($"Error:{cancel.Source}|{cancel.StackTrace}{cancel.Message}");
                            }
                         
                            // The prompt asks whether to cancel, and Show returns false for "no".
                            // On "no", DownloadApp is started again on the UI thread. If the
                            // downloader had already reported ready, DownloadRecorderInfo is set,
                            // so the rerun skips the dialog and reuses the same version and path.
                            // On "yes", DownloadFailed is raised.
                            Execute.OnUIThread(() =>
                            {
                                if (!NewMessageBox.Show(AppResources.CancelUpdateCheck??"", Properties.Resources.Tip ?? "", MessageBoxButton.YesNo, MessageBoxImage.Question))
                                {
                                    Task.Run(() =>
                                    {
                                        Application.Current.Dispatcher.Invoke(new Action(() =>
                                        {
                                            DownloadApp();
                                        }));
                                    });
                                }
                                else
                                {
                                    DownloadFailed.Invoke(null, null);
                                }

                            });

                        }
                        catch (WebException e)
                        {
                            // Network failure during the attempt. The full error is logged first,
                            // then the user decides whether to retry.
                            if (e.InnerException != null)
                            {
                                _syslogger.Error($"Error:{e.Source}|{e.StackTrace}|InnerException: {e.InnerException.Message}|InnerExceptionstackTrace:{e.InnerException.StackTrace}|{e.Message}");
                            }
                            else
                            {
                                _syslogger.Error($"Error:{e.Source}|{e.StackTrace}{e.Message}");
                            }
                            bool continueDownload = false;
                            // The dialog runs on the UI thread, and the await makes sure
                            // continueDownload has been assigned before it is read below.
                            await Application.Current.Dispatcher.InvokeAsync(() =>
                            {
                                // Only an explicit true result counts as "retry"; false or null
                                // both lead to the give-up branch.
                                var downloadCheck = IoC.Get<IWindowManager>().ShowDialogAsync(new OvertimeViewModel(() => { }, () => { }, 10)).Result;
                                continueDownload = downloadCheck == true;
                            });
                            if (continueDownload)
                            {
                                Task.Run(() =>
                                {
                                    Application.Current.Dispatcher.Invoke(new Action(() =>
                                    {
                                        DownloadApp();
                                    }));
                                });
                            }
                            else
                            {
                                // Giving up deletes only the zip. The recorder entry and
                                // DownloadRecorderInfo are kept, so a later DownloadApp call still
                                // takes the resume branch without the dialog.
                                DownloadFailed?.Invoke(this, null);
                                if (File.Exists(zipPath)) //可能部分下载了
                                {
                                    File.Delete(zipPath);
                                }
                                _logger.Error("下载出错:" + e.Message);
                                Execute.OnUIThread(() => NewMessageBox.Show(AppResources.DownloadInterrupted + ":" + e.Message, Resources.Error ?? "", MessageBoxButton.OK, MessageBoxImage.Information));
                            }
                        }
                        catch (FileNotFoundException e)
                        {
                            // On a missing file, the zip and its ".tmp" sibling are deleted and
                            // the recorder entry is cleared from both file and view model, so the
                            // next attempt starts over through the dialog.
                            Execute.OnUIThread(() => NewMessageBox.Show(AppResources.FileError + "," + AppResources.TryDownload, Resources.Error ?? "", MessageBoxButton.OK, MessageBoxImage.Information));
                            DownloadFailed?.Invoke(this, null);
                            if (File.Exists(zipPath)) //可能部分下载了
                            {
                                File.Delete(zipPath);
                            }
                            string zipTmpPath = zipPath + ".tmp";
                            if (File.Exists(zipTmpPath)) //可能部分下载了                       
                            {
                                File.Delete(zipTmpPath);
                            }
                            DownloadRecorderHelper.RemoveRecorderInfo(_viewModel.RecorderFilePath, _viewModel.Title);
                            _viewModel.DownloadRecorderInfo = null;
                            _logger.Error("下载出错:" + e.Message);
                            if (e.InnerException != null)
                            {
                                _syslogger.Error($"Error:{e.Source}|{e.StackTrace}|InnerException: {e.InnerException.Message}|InnerExceptionstackTrace:{e.InnerException.StackTrace}|{e.Message}");
                            }
                            else
                            {
                                _syslogger.Error($"Error:{e.Source}|{e.StackTrace}{e.Message}");
                            }
                        }
                        catch (OssException ossEx)
                        {
                            // Storage-service error from the OSS library. Cleanup matches the
                            // missing-file case, except that DownloadRecorderInfo on the view
                            // model is left as it is.
                            Execute.OnUIThread(() => NewMessageBox.Show(AppResources.ServerError + "," + AppResources.TryDownload, Resources.Error ?? "", MessageBoxButton.OK, MessageBoxImage.Information));
                            DownloadFailed?.Invoke(this, null);
  
                            if (File.Exists(zipPath)) //可能部分下载了
                            {
                                File.Delete(zipPath);
                            }
                            string zipTmpPath = zipPath + ".tmp";
                            if (File.Exists(zipTmpPath)) //可能部分下载了                       
                            {
                                File.Delete(zipTmpPath);
                            }
                            DownloadRecorderHelper.RemoveRecorderInfo(_viewModel.RecorderFilePath, _viewModel.Title);
                            
                            
                            _logger.Error("下载出错:" + ossEx.Message);
                            var sysLogger = IoC.Get<ILogManager>().SystemLogger;
                            if (ossEx.InnerException != null)
                            {
                                sysLogger.Error($"Error:{ossEx.Source}|{ossEx.StackTrace}|InnerException: {ossEx.InnerException.Message}|InnerExceptionstackTrace:{ossEx.InnerException.StackTrace}|{ossEx.Message}");
                            }
                            else
                            {
                                sysLogger.Error($"Error:{ossEx.Source}|{ossEx.StackTrace}{ossEx.Message}");
                            }
                        }
                        catch (Exception ex)
                        {
                            // Catch-all for any other failure, including extraction, script or
                            // registry errors after the download finished.
                            DownloadFailed?.Invoke(this, null);                           
                            if (File.Exists(zipPath)) //可能部分下载了
                            {
                                File.Delete(zipPath);
                            }
                            string zipTmpPath = zipPath + ".tmp";
                            if (File.Exists(zipTmpPath)) //可能部分下载了                       
                            {
                                File.Delete(zipTmpPath);
                            }
                            // The checkpoint file named in the record is deleted as well, so a
                            // later attempt cannot resume from it.
                            if (_viewModel.DownloadRecorderInfo != null && File.Exists(_viewModel.DownloadRecorderInfo.CheckPointFilePath))
                            {
                                File.Delete(_viewModel.DownloadRecorderInfo.CheckPointFilePath);
                            }
                            DownloadRecorderHelper.RemoveRecorderInfo(_viewModel.RecorderFilePath, _viewModel.Title);
                            _logger.Error("下载出错:" + ex.Message);
                            if (ex.InnerException != null)
                            {
                                _syslogger.Error($"Error:{ex.Source}|{ex.StackTrace}|InnerException: {ex.InnerException.Message}|InnerExceptionstackTrace:{ex.InnerException.StackTrace}|{ex.Message}");
                            }
                            else
                            {
                                _syslogger.Error($"Error:{ex.Source}|{ex.StackTrace}{ex.Message}");
                            }
                            Execute.OnUIThread(() => NewMessageBox.Show(ex.Message, Resources.Error ?? "", MessageBoxButton.OK, MessageBoxImage.Information));
                        }
                    });

                }
            }
            catch (Exception ex)
            {
                // Catches failures before the pool task starts, such as a null dialog result or a
                // missing SelectedVersion. These are only logged, and the view model flags are not
                // reset here.
                IoC.Get<TeltaDex.Managers.LogManager>().Logger.Error(ex.Message);
            }

        }

     

        private async Task EMCompilersCheck(string EMInstallPath)
        {
           
        }
        /// <summary>
        /// 检查进程
        /// </summary>
        private async Task<Dictionary<int, string>> CheckProcess()
        {
            // Needs a registry entry for the app, because _info.StartupPath is read inside the
            // task. The dictionary maps process ID to name, the layout UpdateApp relies on when it
            // builds "name(PID: id)" lines.
            var registerKeyManager = RegistryKeyManager.Instance;
            var _info = registerKeyManager.GetAppInfo(_appInfo.name);
            Dictionary<int, string> processes = new Dictionary<int, string>();
            await Task.Run(() =>
            {
                processes = AppHelper.ProcessCheck(_info.StartupPath);
            });
            return processes;
        }
        /// <summary>
        /// 更新应用程序
        /// </summary>
        public async void UpdateApp(string versionId,bool createShortcut=false, bool isBackground = false)
        {

            // If a background pre-download of this app is still running, it is cancelled and its
            // row removed from the settings list first. Both code paths build the same package
            // path from name, branch and version, so otherwise they would use the same file.
            var backItem = IoC.Get<MainSettingViewModel>().AppUpdateList.Where(p => p.Name == _viewModel.Title && p.IsDownloading).FirstOrDefault();
            if (backItem != null)
            {
                backItem.IsAutoCancel = true;
                await Application.Current.Dispatcher.InvokeAsync(

               () =>
               {
                   IoC.Get<MainSettingViewModel>().CancelAppBackUpdate(_viewModel.Title);
                   IoC.Get<MainSettingViewModel>().AppUpdateList.Remove(backItem);
                   IoC.Get<MainSettingViewModel>().UpdateShowList();
               }
           );
            }
           
            // Busy flags are set before the process check so the UI shows the checking state. The
            // early return below restores the installed state.
            _viewModel.Downloading = true;
            _viewModel.Installing = true;
            _viewModel.Installed = false;
            _viewModel.CanUpdate = false;
            _viewModel.InstallProgress = 0;
            _viewModel.DownloadLabel = AppResources.Checking ?? "";
            // Processes running from the app folder would hold files that the folder swap has to
            // move.
            var processes = await CheckProcess();
            if (processes.Count > 0)
            {
                IoC.Get<ILogManager>().SystemLogger.Info($"检测到进程占用，数量:{processes.Count}");
                var registerKeyManager = RegistryKeyManager.Instance;
                var _info = registerKeyManager.GetAppInfo(_appInfo.name);
                if (_info != null)
                {
                    // TryCloseProcesses is followed by a fresh scan. Any process that survives
                    // aborts the update before anything is downloaded or moved.
                    AppHelper.TryCloseProcesses(processes); //尝试关闭进程
                    var recheck = AppHelper.ProcessCheck(_info.StartupPath);
                    if (recheck.Count > 0)
                    {
                        // One line per survivor, for example "App1.exe(PID: 1234)". The log entry
                        // then joins the same lines with ", ".
                        string processText = string.Join(Environment.NewLine,recheck.Select(kvp => $"{kvp.Value}(PID: {kvp.Key})"));
                        Execute.OnUIThread(() =>
                        {
                       
                            NewMessageBox.Show(AppResources.ProcessNotClosed+ "\n"+ processText, Resources.Tip, MessageBoxButton.OK,      
                                                    MessageBoxImage.Information
                                                 );
                        });
                        IoC.Get<ILogManager>().SystemLogger.Error("进程仍占用，终止更新:" + processText.Replace(Environment.NewLine, ", "));
                        _viewModel.Downloading = false;
                        _viewModel.Installing = false;
                        _viewModel.Installed = true;
                        _viewModel.CanUpdate = true;
                        return;
                    }
                    else
                    {
                        IoC.Get<ILogManager>().SystemLogger.Info("进程占用已清理，继续更新");
                    }
                }
            }
            var registerKeyManager2 = RegistryKeyManager.Instance;
            var _info2 = registerKeyManager2.GetAppInfo(_appInfo.name);
            _viewModel.NotifyOfPropertyChange(() => _viewModel.NotInstall);
            // Same path formula as BackgroundDownloadUpdate and DeleteBackUpdateZip, which lets a
            // finished background download be picked up here without downloading again.
            string zipPath = Path.Combine(TeltaDexTempHelper.GetTeltaDexAppInstallPackageDir(_appInfo.name,_appInfo.branch), _appInfo.name + "_" + versionId+ ".zip");
            _cancellationTokenSource = new CancellationTokenSource();
        // Everything from download to cleanup runs on a pool thread. Each catch below decides
        // between retry and rollback using the values captured here.
        await Task.Run(async () =>
            {
                // Read once. Its StartupPath is used for the swap, for RollBackAsync in every
                // handler and for the shortcut; the registry entry is not rewritten by an update.
                var localConfig = RegistryKeyManager.Instance.GetAppInfo(_appInfo.name);
                // Filled by DownloaderReady only when a download actually starts, so the general
                // handler can delete the checkpoint file; it stays empty when an existing zip is
                // reused.
                string checkPointPath = "";
                try
                {

                    _viewModel.CanCancel = true;
                    _viewModel.CancelVisiable = true;
                    string tempInstallDir = null;

                    // 检查原始zip文件是否已存在
                    if (!string.IsNullOrEmpty(zipPath) && File.Exists(zipPath))
                    {

                        // An existing package is treated as complete and no download happens. If
                        // it later fails to extract or install, the general handler deletes it, so
                        // the next attempt downloads again.
                        IoC.Get<ILogManager>().Logger.Info($"复用已存在更新包:{zipPath}");
                    }
                    else
                    {
                        IoC.Get<ILogManager>().Logger.Info($"开始下载更新包:{zipPath}");
                        var downloader = new UpdateDownloader(IoC.Get<MainViewModel>().WebUrlManager);
                        downloader.DownloaderReady += (sender, args) =>
                        {
                            checkPointPath = args.Details;
                        };
                        downloader.Completed += (sender, args) =>
                        {
                            IoC.Get<ILogManager>().Logger.Info("下载成功");
                        };
                        downloader.ProgressChanged += (sender, args) =>
                        {
                            System.Windows.Application.Current.Dispatcher.Invoke(new System.Action(() =>
                            {
                                _viewModel.InstallProgress = args.Progress;
                                _viewModel.DownloadLabel = ((int)args.Progress).ToString() + "%";
                            }));
                        };
                        downloader.Canceled += (sender, args) =>
                        {
                        };

                        string token = UserTokenHelper.GetToken(IoC.Get<MainViewModel>().LoginedUser.LoginUserName, IoC.Get<MainViewModel>().LoginedUser.LoginPassword, IoC.Get<MainViewModel>().WebUrlManager);
                        await downloader.ResumableDownloadStart(zipPath, versionId, token, TeltaDexTempHelper.GetTeltaDexCheckpointDir(), _cancellationTokenSource.Token, cloud: "online");
                    }

                    //执行脚本清理
                    _appScriptManager.BeforeUninstall();
                    // The pre-uninstall script has just run against the old folder, which is still
                    // in place. From here on the cancel control is off and only the handlers below
                    // can stop the update.
                    _viewModel.CanCancel = false;
                    _viewModel.DownloadLabel = AppResources.Unzipping;

                    // Despite its name this is the app folder itself. Only its Name, the last path
                    // segment, is used, to find the app folder inside the extraction result.
                    var parentDir = new DirectoryInfo(localConfig.StartupPath);

                    // For example, C:\Apps\App1 gives a fresh, empty C:\Apps\App1.update_tmp. Any
                    // leftover from an earlier failed update is deleted first.
                    tempInstallDir = CreateUpdateTempRoot(localConfig.StartupPath);

                    IoC.Get<ILogManager>().Logger.Info($"开始解压:{zipPath} -> {tempInstallDir}");

                    var extractor = new ZipExtractController();
                    extractor.ExtractProgressChanged += (sender, args) =>
                    {
                        System.Windows.Application.Current.Dispatcher.Invoke(new System.Action(() =>
                        {
                            _viewModel.InstallProgress = args.Progress;
                        }));
                        
                    };
                    await extractor.ExtractToDirectoryWithProgress(zipPath, tempInstallDir, true);
                    _viewModel.DownloadLabel = AppResources.Updating;
                    IoC.Get<ILogManager>().Logger.Info("解压完成");

                    // Handles archives that wrap the app in a top-level folder and archives that
                    // do not; see ResolveExtractedAppDir for the order of cases.
                    var extractedDir = ResolveExtractedAppDir(tempInstallDir, parentDir.Name);
                    IoC.Get<ILogManager>().Logger.Info($"准备替换目录:{localConfig.StartupPath} <- {extractedDir}");
                    // The app's open history is kept across the replacement, as across a reinstall.
                    BackupOpenHistory();
                    // On return, the new files are at StartupPath and the old ones at
                    // StartupPath.backup. If it throws, it has already tried to move the old
                    // folder back before the exception reaches the handlers here.
                    await ReplaceWithBackupAsync(localConfig.StartupPath, extractedDir, tempInstallDir);
                    RestoreOpenHistory(_appInfo.name);
                    IoC.Get<ILogManager>().Logger.Info("目录替换完成");

                    _appScriptManager.AfterInstall();//执行更新脚本
                    // The backup is removed only after the post-install script has run. If that
                    // script throws, the general handler's RollBackAsync can still restore the old
                    // folder.
                    await RemoveBackUpAsync(localConfig.StartupPath);

                    _viewModel.Info = GetVersion();
                    _viewModel.ForceUpdate = false;
                    if (_viewModel.NeedMRTD)
                    {
                        try
                        {
                            _viewModel.MrtdLatestVersion = GetLatestVersion("MRTD");
                            _viewModel.MrtdInfo = GetMrtdVersion();
                        }
                        catch { }
                    }
                    _viewModel.UpdateLog = GetUpdateLog();
                    // Raised before the main list is refreshed and before the message is
                    // published, so handlers see the view model with its new version text already
                    // set.
                    UpdateCompleted?.Invoke(this, null);
                    var OriFun = IoC.Get<MainViewModel>().UserFunctions.Where(x => x.appDetailViewModel == _viewModel).FirstOrDefault();
                    if (OriFun != null)
                    {
                        OriFun.Installed = true;
                    }

                    var message = new UpdateAppMessage();
                    message.AppName = _appInfo.name;
                    message.IsUpdate = true;
                    try
                    {
                        // A foreground update with background downloading turned off checks all
                        // functions for updates again. Otherwise only this function's new-version
                        // flag is cleared. Failures in either call are swallowed so they cannot
                        // undo a finished update.
                        if (!isBackground && !IoC.Get<MainSettingViewModel>().IsDownloadAppBackground)
                        {
                            IoC.Get<MainViewModel>().CheckFunctionsUpdate();
                        }
                        else
                        {
                            _viewModel.Function.HaveNewVersion = false;
                        }
                        IoC.Get<MainViewModel>().UpdateViewModel();
                    }
                    catch { }

                    SendFunctionMessage(message);

                    if (_viewModel.NeedMRTD)
                    {
                        try
                        {
                            _viewModel.MrtdInfo = GetMrtdVersion();
                        }
                        catch { }
                    }
                    // Uses the registry values read before the update. This works only because the
                    // update keeps the same folder and startup name.
                    if (createShortcut)
                    {
                        var appPath = Path.Combine(localConfig.StartupPath, localConfig.StartupName);
                        ApplicationShortCutManager.CreateShortcut(Path.GetFileNameWithoutExtension(appPath), Environment.GetFolderPath(Environment.SpecialFolder.Desktop), appPath);
                    }

                    //判断是否需要编译器(EM或EMSoftware)
                    if (_needCompiler)
                    {
                        // Same compiler check as after a first install. The awaited BeginInvoke
                        // returns before the installer dialog closes.
                        compilersHelper = IoC.Get<MainViewModel>().CompilersHelper;
                        var installed = compilersHelper.CompilersCheck(localConfig.StartupPath);
                        //未安装则打开安装器
                        if (!installed)
                        {
                            System.Collections.Generic.IDictionary<string, object> settings = new System.Collections.Generic.Dictionary<string, object>();
                            settings["ResizeMode"] = ResizeMode.NoResize;
                            settings["Title"] = AppResources.CompilerInstller;
                            await Application.Current.Dispatcher.BeginInvoke(new Func<Task>(async () =>
                            {
                                await IoC.Get<IWindowManager>().ShowDialogAsync(new CompilerDetailViewModel(localConfig.StartupPath), null, settings);
                                compilersHelper.UpdateCompilerInfo(localConfig.StartupPath ?? "");
                            }));
                        }
                    }
                    else
                    {
                        if (_appInfo.name == "VCarDAS2")
                        {
                            Execute.OnUIThread(() => System.Windows.MessageBox.Show(IoC.Get<MainViewModel>().GetView() as System.Windows.Window, AppResources.ReplugTip, Resources.Warning, MessageBoxButton.OK, MessageBoxImage.Warning));
                        }
                    }

                }
                catch (WebException e)
                {
                    // Network failure, normally during the download before any folder was moved.
                    var sysLogger = IoC.Get<ILogManager>().SystemLogger;
                    if (e.InnerException != null)
                    {
                        sysLogger.Error($"Error:{e.Source}|{e.StackTrace}|InnerException: {e.InnerException.Message}|InnerExceptionstackTrace:{e.InnerException.StackTrace}|{e.Message}");
                    }
                    else
                    {
                        sysLogger.Error($"Error:{e.Source}|{e.StackTrace}{e.Message}");
                    }
                    IoC.Get<ILogManager>().Logger.Error($"更新出错:" + (e.Message));

                    // Same retry dialog as in DownloadApp. On retry, the method returns without
                    // rolling back and reruns with isBackground forced to false.
                    bool continueDownload = false;
                    await Application.Current.Dispatcher.InvokeAsync(() =>
                    {
                        var downloadCheck = IoC.Get<IWindowManager>().ShowDialogAsync(new OvertimeViewModel(() => { }, () => { }, 10)).Result;
                        continueDownload = downloadCheck == true;
                    });
                    if (continueDownload)
                    {
                        // Task.Run followed by Dispatcher.Invoke starts the rerun on the UI thread
                        // without waiting for it, so this task can end first.
                        Task.Run(() =>
                        {
                            Application.Current.Dispatcher.Invoke(new Action(() =>
                            {
                                UpdateApp(versionId, createShortcut, false);
                            }));
                        });
                        return;
                    }

                    Execute.OnUIThread(() => NewMessageBox.Show(AppResources.DownloadInterrupted + e.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Information));
                    // After the error message, the folder is restored if a backup exists. The
                    // rollback result is passed on as the string ErrorCode "true" or "false".
                    var rolledBack = await RollBackAsync(localConfig.StartupPath);
                    if (rolledBack)
                    {
                        var ErrorMessage = new QUAREFEN.Common.Tool.Events.ErrorEventArgs();
                        ErrorMessage.ErrorCode = "true";
                        UpdateFailed?.Invoke(this, ErrorMessage);
                    }
                    else
                    {
                        var ErrorMessage = new QUAREFEN.Common.Tool.Events.ErrorEventArgs();
                        ErrorMessage.ErrorCode = "false";
                        UpdateFailed?.Invoke(this, ErrorMessage);
                    }

                    _viewModel.NotifyOfPropertyChange(() => _viewModel.NotInstall);
                    IoC.Get<MainViewModel>().UpdateViewModel();
                }
                catch (OperationCanceledException e)
                {
                    // Cancellation through the token, which CancelDownload triggers while the
                    // cancel control is visible.
                    if (e.InnerException != null)
                    {
                        _syslogger.Error($"Error:{e.Source}|{e.StackTrace}|InnerException: {e.InnerException.Message}|InnerExceptionstackTrace:{e.InnerException.StackTrace}|{e.Message}");
                    }
                    else
                    {
                        _syslogger.Error($"Error:{e.Source}|{e.StackTrace}{e.Message}");
                    }

                    IoC.Get<ILogManager>().Logger.Error("升级失败:" + e.Message);
                    Execute.OnUIThread(() =>
                    {
                        // Answering "no" to the cancel prompt reruns the update with the same
                        // arguments. Answering "yes" rolls back and reports the result.
                        if (!NewMessageBox.Show(AppResources.CancelUpdateCheck??"", Resources.Tip ?? "", MessageBoxButton.YesNo, MessageBoxImage.Question))
                        {
                            Task.Run(() =>
                            {
                                Application.Current.Dispatcher.Invoke(new Action(() =>
                                {
                                    UpdateApp(versionId, createShortcut, isBackground);
                                }));
                            });
                        }
                        else
                        {
                            // .Result does not wait long, because RollBackAsync does its work
                            // synchronously and returns an already completed task.
                            var checkTask = RollBackAsync(localConfig.StartupPath);
                            if (checkTask.Result)
                            {
                                var ErrorMessage = new QUAREFEN.Common.Tool.Events.ErrorEventArgs();
                                ErrorMessage.ErrorCode = "true";
                                UpdateFailed?.Invoke(this, ErrorMessage);
                            }
                            else
                            {
                                var ErrorMessage = new QUAREFEN.Common.Tool.Events.ErrorEventArgs();
                                ErrorMessage.ErrorCode = "false";
                                UpdateFailed?.Invoke(this, ErrorMessage);
                            }
                            _viewModel.NotifyOfPropertyChange(() => _viewModel.NotInstall);
                            IoC.Get<MainViewModel>().UpdateViewModel();
                        }
                    });
                }
                catch (Exception ex)
                {
                    // The package, its ".tmp" sibling and the checkpoint are deleted so the next
                    // attempt downloads afresh. Errors while deleting are only logged, so the
                    // handling below still runs.
                    try
                    {
                        if (File.Exists(zipPath)) //可能部分下载了
                        {
                            File.Delete(zipPath);
                        }
                        string zipTmpPath = zipPath + ".tmp";
                        if (File.Exists(zipTmpPath)) //可能部分下载了                       
                        {
                            File.Delete(zipTmpPath);
                        }
                        if (!string.IsNullOrEmpty(checkPointPath) && File.Exists(checkPointPath))
                        {
                            File.Delete(checkPointPath);
                        }

                    }
                    catch (Exception e)
                    {
                        _syslogger.Error($"删除Error:{e.Source}|{e.StackTrace}{e.Message}");
                    }

                    if (ex.InnerException != null)
                    {
                        _syslogger.Error($"Error:{ex.Source}|{ex.StackTrace}|InnerException: {ex.InnerException.Message}|InnerExceptionstackTrace:{ex.InnerException.StackTrace}|{ex.Message}");
                    }
                    else
                    {
                        _syslogger.Error($"Error:{ex.Source}|{ex.StackTrace}{ex.Message}");
                    }
                    IoC.Get<ILogManager>().Logger.Error("升级失败:" + ex.Message);
                    // A background update rolls back silently, removes its row from the settings
                    // update list and reruns as a foreground update. A foreground update shows the
                    // error, rolls back and raises UpdateFailed.
                    Execute.OnUIThread(async () =>
                    {
                        if (isBackground)
                        {
                            await RollBackAsync(localConfig.StartupPath);
                            Task.Run(() =>
                            {
                                Application.Current.Dispatcher.Invoke(new Action(() =>
                                {
                                    var updateItem = IoC.Get<MainSettingViewModel>().AppUpdateList.Where(p => p.Name == _viewModel.Title).FirstOrDefault();
                                    if (updateItem != null)
                                    {
                                        IoC.Get<MainSettingViewModel>().AppUpdateList.Remove(updateItem);
                                        IoC.Get<MainSettingViewModel>().UpdateShowList();
                                    }
                                    UpdateApp(versionId, createShortcut, false);
                                }));
                            });
                            return;
                        }

                        Execute.OnUIThread(() => NewMessageBox.Show(AppResources.UpdateErrorText + ":" + ex.Message, AppResources.UpdateErrorText, MessageBoxButton.OK, MessageBoxImage.Information));
                        var rolledBack = await RollBackAsync(localConfig.StartupPath);
                        if (rolledBack)
                        {
                            var ErrorMessage = new QUAREFEN.Common.Tool.Events.ErrorEventArgs();
                            ErrorMessage.ErrorCode = "true";
                            UpdateFailed?.Invoke(this, ErrorMessage);
                        }
                        else
                        {
                            var ErrorMessage = new QUAREFEN.Common.Tool.Events.ErrorEventArgs();
                            ErrorMessage.ErrorCode = "false";
                            UpdateFailed?.Invoke(this, ErrorMessage);
                        }
                        _viewModel.NotifyOfPropertyChange(() => _viewModel.NotInstall);
                        IoC.Get<MainViewModel>().UpdateViewModel();
                    });
                }
            });

        }

        /// <summary>
        /// Unlike UpdateApp, it downloads to &lt;system temp&gt;\&lt;name&gt;.zip and extracts
        /// straight into the folder above the app. It has no temporary-folder swap, process check,
        /// open-history copy, backup or post-install script. Its cancel path calls RollBackAsync,
        /// which can only restore a .backup folder left from an earlier update.
        /// </summary>
        public async void BackgroundUpdateApp(string versionId)
        {
            var registerKeyManager = RegistryKeyManager.Instance;
            var _info = registerKeyManager.GetAppInfo(_appInfo.name);
            _viewModel.Downloading = true;
            _viewModel.Installing = true;
            _viewModel.Installed = false;
            _viewModel.CanUpdate = false;            
            _viewModel.NotifyOfPropertyChange(()=>_viewModel.NotInstall);
            // One fixed file name per app in the system temp folder, without the version. Every
            // run for this app uses the same file.
            string zipPath = Path.Combine(Path.GetTempPath(), _appInfo.name + ".zip");
            _cancellationTokenSource = new CancellationTokenSource();
            await Task.Run(async () =>
            {
                // Like UpdateApp, StartupPath is read once here and used by the rollback in the
                // cancel handler.
                var localConfig = RegistryKeyManager.Instance.GetAppInfo(_appInfo.name);
                string checkPointPath = "";
                try
                {
                    string token = UserTokenHelper.GetToken(IoC.Get<MainViewModel>().LoginedUser.LoginUserName, IoC.Get<MainViewModel>().LoginedUser.LoginPassword, IoC.Get<MainViewModel>().WebUrlManager);
                    var downloader = new UpdateDownloader(IoC.Get<MainViewModel>().WebUrlManager);
                    downloader.DownloaderReady += (sender, args) =>
                    {
                        checkPointPath = args.Details;
                    };
                    downloader.Completed += (sender, args) =>
                    {
                        IoC.Get<ILogManager>().Logger.Info("下载成功");
                    };
                    downloader.ProgressChanged += (sender, args) =>
                    {
                        System.Windows.Application.Current.Dispatcher.Invoke(new System.Action(() =>
                        {
                            _viewModel.InstallProgress = args.Progress;
                            _viewModel.DownloadLabel = ((int)args.Progress).ToString() + "%";
                        }));
                    };
                    downloader.Canceled += (sender, args) =>
                    {
                    };
                    _viewModel.CanCancel = true;
                    _viewModel.CancelVisiable = true;
                    // The download always runs here, even if a file already exists at zipPath.
                    await downloader.ResumableDownloadStart(zipPath, versionId, token, TeltaDexTempHelper.GetTeltaDexCheckpointDir(), _cancellationTokenSource.Token, cloud: "online");

                    //执行脚本清理
                    _appScriptManager.BeforeUninstall();
                    _viewModel.CanCancel = false;
                    _viewModel.DownloadLabel = AppResources.Unzipping;

                    // The extraction target is the parent of the app folder; for example,
                    // C:\Apps\App1 gives C:\Apps. An archive whose top folder carries the app's
                    // name therefore lands on the existing app folder.
                    var parentDir = new DirectoryInfo(localConfig.StartupPath).Parent.FullName;

                    var extractor = new ZipExtractController();
                    extractor.ExtractProgressChanged += (sender, args) =>
                    {
                        System.Windows.Application.Current.Dispatcher.Invoke(new System.Action(() =>
                        {
                            _viewModel.InstallProgress = args.Progress;
                        }));
                    };

                    await extractor.ExtractToDirectoryWithProgress(zipPath, parentDir, true);
                    _viewModel.DownloadLabel = AppResources.Updating;
                    IoC.Get<ILogManager>().Logger.Info("解压完成");

                    _viewModel.Info = GetVersion();
                    _viewModel.ForceUpdate = false;
                    if (_viewModel.NeedMRTD)
                    {
                        try
                        {
                            _viewModel.MrtdLatestVersion = GetLatestVersion("MRTD");
                            _viewModel.MrtdInfo = GetMrtdVersion();
                        }
                        catch { }
                    }
                    _viewModel.UpdateLog = GetUpdateLog();
                    UpdateCompleted?.Invoke(this, null);
                    var OriFun = IoC.Get<MainViewModel>().UserFunctions.Where(x => x.appDetailViewModel == _viewModel).FirstOrDefault();
                    if (OriFun != null)
                    {
                        OriFun.Installed = true;
                    }

                    var message = new UpdateAppMessage();
                    message.AppName = _appInfo.name;
                    try
                    {
                        // Unlike UpdateApp, this always re-checks all functions for updates.
                        // Errors are swallowed.
                        IoC.Get<MainViewModel>().CheckFunctionsUpdate();
                        IoC.Get<MainViewModel>().UpdateViewModel();
                    }
                    catch { }

                    SendFunctionMessage(message);

                    if (_viewModel.NeedMRTD)
                    {
                        try
                        {
                            _viewModel.MrtdInfo = GetMrtdVersion();
                        }
                        catch { }
                    }
                }
                catch (WebException e)
                {
                    // No retry dialog and no rollback on this path. UpdateFailed always reports
                    // "true" here.
                    var sysLogger = IoC.Get<ILogManager>().SystemLogger;
                    if (e.InnerException != null)
                    {
                        sysLogger.Error($"Error:{e.Source}|{e.StackTrace}|InnerException: {e.InnerException.Message}|InnerExceptionstackTrace:{e.InnerException.StackTrace}|{e.Message}");
                    }
                    else
                    {
                        sysLogger.Error($"Error:{e.Source}|{e.StackTrace}{e.Message}");
                    }
                    IoC.Get<ILogManager>().Logger.Error($"更新出错:" + (e.Message));

                    // "true" is sent without calling RollBackAsync.
                    var ErrorMessage = new QUAREFEN.Common.Tool.Events.ErrorEventArgs();
                    ErrorMessage.ErrorCode = "true";
                    UpdateFailed?.Invoke(this, ErrorMessage);

                    _viewModel.NotifyOfPropertyChange(() => _viewModel.NotInstall);
                    IoC.Get<MainViewModel>().UpdateViewModel();
                }
                catch (OperationCanceledException e)
                {
                    if (e.InnerException != null)
                    {
                        _syslogger.Error($"Error:{e.Source}|{e.StackTrace}|InnerException: {e.InnerException.Message}|InnerExceptionstackTrace:{e.InnerException.StackTrace}|{e.Message}");
                    }
                    else
                    {
                        _syslogger.Error($"Error:{e.Source}|{e.StackTrace}{e.Message}");
                    }
                    IoC.Get<ILogManager>().Logger.Error($"{AppResources.UpdateErrorText}:{e.Message}");
                    // Same cancel prompt as the foreground update.
                    Execute.OnUIThread(() =>
                    {
                        if (!NewMessageBox.Show(AppResources.CancelUpdateCheck, Resources.Tip, MessageBoxButton.YesNo, MessageBoxImage.Question))
                        {
                            Task.Run(() =>
                            {
                                Application.Current.Dispatcher.Invoke(new Action(() =>
                                {
                                    // "No" reruns the work as a foreground UpdateApp with
                                    // createShortcut true, not as another background run.
                                    UpdateApp(versionId, true, false);
                                }));
                            });
                        }
                        else
                        {
                            // .Result does not wait long, because RollBackAsync returns an already
                            // completed task.
                            var checkTask = RollBackAsync(localConfig.StartupPath);
                            if (checkTask.Result)
                            {
                                var ErrorMessage = new QUAREFEN.Common.Tool.Events.ErrorEventArgs();
                                ErrorMessage.ErrorCode = "true";
                                UpdateFailed?.Invoke(this, ErrorMessage);
                            }
                            else
                            {
                                var ErrorMessage = new QUAREFEN.Common.Tool.Events.ErrorEventArgs();
                                ErrorMessage.ErrorCode = "false";
                                UpdateFailed?.Invoke(this, ErrorMessage);
                            }
                            _viewModel.NotifyOfPropertyChange(() => _viewModel.NotInstall);
                            IoC.Get<MainViewModel>().UpdateViewModel();
                        }
                    });
                }
                catch (Exception ex)
                {
                    // Deletes the package, its ".tmp" sibling and the checkpoint. Unlike
                    // UpdateApp, these deletions are not wrapped in their own try, so an error
                    // here escapes the task.
                    if (File.Exists(zipPath)) //可能部分下载了
                    {
                        File.Delete(zipPath);
                    }
                    string zipTmpPath = zipPath + ".tmp";
                    if (File.Exists(zipTmpPath)) //可能部分下载了                       
                    {
                        File.Delete(zipTmpPath);
                    }
                    if (!string.IsNullOrEmpty(checkPointPath) && File.Exists(checkPointPath))
                    {
                        File.Delete(checkPointPath);
                    }

                    if (ex.InnerException != null)
                    {
                        _syslogger.Error($"Error:{ex.Source}|{ex.StackTrace}|InnerException: {ex.InnerException.Message}|InnerExceptionstackTrace:{ex.InnerException.StackTrace}|{ex.Message}");
                    }
                    else
                    {
                        _syslogger.Error($"Error:{ex.Source}|{ex.StackTrace}{ex.Message}");
                    }
                    IoC.Get<ILogManager>().Logger.Error($"{AppResources.UpdateErrorText}:{ex.Message}");

                    var ErrorMessage = new QUAREFEN.Common.Tool.Events.ErrorEventArgs();
                    ErrorMessage.ErrorCode = "true";
                    UpdateFailed?.Invoke(this, ErrorMessage);

                    _viewModel.NotifyOfPropertyChange(() => _viewModel.NotInstall);
                    IoC.Get<MainViewModel>().UpdateViewModel();
                }
            });

        }

        /// <summary>
        /// Synchronous work wrapped in a completed Task. Whatever is at appPath is deleted, and
        /// appPath.backup is moved into its place. The result is true whenever nothing throws,
        /// including when no backup exists. It is false only when the delete or move fails, and
        /// that failure is logged.
        /// </summary>
        private Task<bool> RollBackAsync(string appPath)
        {
            bool retVal = false;
            try
            {

                // For example, C:\Apps\App1 pairs with C:\Apps\App1.backup, the same name
                // ReplaceWithBackupAsync and RemoveBackUpAsync use.
                var backPath = appPath + ".backup";
                if (Directory.Exists(backPath))
                {
                    IoC.Get<ILogManager>().SystemLogger.Info($"开始回滚:{backPath} -> {appPath}");
                    if (Directory.Exists(appPath))
                    {
                        Directory.Delete(appPath, true);
                    }
                    Directory.Move(backPath, appPath);
                    IoC.Get<ILogManager>().SystemLogger.Info($"回滚完成");
                    retVal = true;
                }
                retVal = true;
            }
            catch (Exception ex)
            {
                IoC.Get<TeltaDex.Managers.LogManager>().SystemLogger.Error(ex.Message);
            }
            return System.Threading.Tasks.Task.FromResult<bool>(retVal);
        }

        /// <summary>
        /// Moves the app folder to appPath.backup after deleting any older backup. Returns true
        /// only when the folder existed and was moved; errors are logged and give false.
        /// </summary>
        private Task<bool> BackUpAsync(string appPath)
        {
            bool retVal = false;
            try
            {
              
                if (Directory.Exists(appPath))
                {
                    string backPath = appPath + ".backup";
                    if (Directory.Exists(backPath))
                    {
                        Directory.Delete(backPath, true);
                    }
                    IoC.Get<ILogManager>().SystemLogger.Info($"开始备份:{appPath} -> {backPath}");
                    Directory.Move(appPath, backPath);
                    IoC.Get<ILogManager>().SystemLogger.Info($"备份完成");
                    retVal = true;
                }

            }
            catch (Exception ex)
            {
                IoC.Get<TeltaDex.Managers.LogManager>().SystemLogger.Error(ex.Message);
            }

            return System.Threading.Tasks.Task.FromResult<bool>(retVal);
        }


        /// <summary>
        /// Deletes file by file and keeps going on a locked or protected file, adding it to the
        /// returned list instead. The caller can therefore report partial success rather than fail
        /// outright.
        /// </summary>
        private List<string> DeleteDirectorySkipLocked(string dirPath, Action<double> progressCallback)
        {
            List<string> lockedFiles = new List<string>();

            // 所有文件（含子目录）
            var files = Directory.GetFiles(dirPath, "*", SearchOption.AllDirectories);
            // The file list is taken once up front, so files created during the loop are not
            // deleted.
            int totalFiles = files.Length;
            int processed = 0;

            foreach (var file in files)
            {
                try
                {
                    // Clearing attributes lets read-only files be deleted. A failure here is
                    // caught the same way as a failed delete.
                    File.SetAttributes(file, FileAttributes.Normal);
                    File.Delete(file);
                }
                catch (IOException)
                {
                    lockedFiles.Add(file);
                    _logger.Warn($"文件被占用，跳过: {file}");
                }
                catch (UnauthorizedAccessException)
                {
                    lockedFiles.Add(file);
                    _logger.Warn($"无权限删除，跳过: {file}");
                }

                processed++;
                // Counts every file, deleted or skipped, so progress reaches 100 even when some
                // files remain. For example, 3 of 12 gives 25.0.
                progressCallback?.Invoke((processed * 100.0) / Math.Max(totalFiles, 1));
            }

            // 逐层删除子目录（从最深的开始）
            foreach (var dir in Directory.GetDirectories(dirPath, "*", SearchOption.AllDirectories)
                                          .OrderByDescending(d => d.Length))
            {
                // Directories are tried longest path first, so children come before parents. A
                // folder is deleted only when empty, so one still holding a skipped file stays,
                // and so do all folders above it.
                try
                {
                    if (!Directory.EnumerateFileSystemEntries(dir).Any())
                        Directory.Delete(dir);
                }
                catch { /* ignore */ }
            }

            // 删除根目录
            try
            {
                // The root folder goes only when nothing at all is left under it. Failures are
                // ignored, because the list of skipped files already tells the caller what
                // remains.
                if (!Directory.EnumerateFileSystemEntries(dirPath).Any())
                    Directory.Delete(dirPath);
            }
            catch { /* ignore */ }

            return lockedFiles;
        }

        /// <summary>
        /// Returns true only when a backup existed and was deleted. A missing backup gives false,
        /// as does a failed delete, which is also logged.
        /// </summary>
        private Task<bool> RemoveBackUpAsync(string appPath)
        {
            bool retVal = false;
            try
            {
                string backPath = appPath + ".backup";
                if (Directory.Exists(backPath))
                {
                    Directory.Delete(backPath, true);
                    IoC.Get<ILogManager>().SystemLogger.Info($"删除备份:{backPath}");
                    retVal = true;
                }

            }
            catch (Exception ex)
            {

                IoC.Get<TeltaDex.Managers.LogManager>().SystemLogger.Error(ex.Message);
            }
            return System.Threading.Tasks.Task.FromResult<bool>(retVal);

        }

        /// <summary>
        /// Builds the temporary folder name from the app folder's name and places it beside that
        /// folder.
        /// </summary>
        private string CreateUpdateTempRoot(string appPath)
        {
            var parentDir = new DirectoryInfo(appPath);
            // Placing it beside the app folder keeps it on the same volume, which Directory.Move
            // requires. A root path with no parent falls back to placing it inside appPath itself.
            var tempRoot = Path.Combine(
                parentDir.Parent?.FullName ?? appPath,
                parentDir.Name + ".update_tmp");

            // A leftover from an earlier failed update is removed, so the extraction starts from
            // an empty folder.
            if (Directory.Exists(tempRoot))
            {
                IoC.Get<ILogManager>().SystemLogger.Info($"清理旧临时目录:{tempRoot}");
                Directory.Delete(tempRoot, true);
            }

            // 先准备一个空的临时目录，后续统一整体替换
            Directory.CreateDirectory(tempRoot);
            IoC.Get<ILogManager>().SystemLogger.Info($"创建临时目录:{tempRoot}");
            return tempRoot;
        }

        /// <summary>
        /// Picks the folder that will replace the app folder. The cases are tried in order, and the
        /// first match wins.
        /// </summary>
        private string ResolveExtractedAppDir(string tempRoot, string appFolderName)
        {
            // First choice: a subfolder named like the app. For example, tempRoot\App1 for an
            // archive that wraps the app in its own folder.
            var nestedDir = Path.Combine(tempRoot, appFolderName);
            if (Directory.Exists(nestedDir))
            {
                IoC.Get<ILogManager>().SystemLogger.Info($"使用解压目录:{nestedDir}");
                return nestedDir;
            }

            // Second choice: the only subfolder, whatever its name; for example, an archive
            // holding only Setup\... gives tempRoot\Setup. Otherwise, when there are files at the
            // top level or several folders, tempRoot itself is returned.
            var childDirectories = Directory.GetDirectories(tempRoot);
            if (childDirectories.Length == 1 && Directory.Exists(childDirectories[0]))
            {
                IoC.Get<ILogManager>().SystemLogger.Info($"使用解压目录(单目录):{childDirectories[0]}");
                return childDirectories[0];
            }

            IoC.Get<ILogManager>().SystemLogger.Info($"使用解压根目录:{tempRoot}");
            return tempRoot;
        }

        /// <summary>
        /// Swaps the extracted folder in place of appPath, keeping the old contents at
        /// appPath.backup. On failure it tries to put the old folder back and then rethrows.
        /// </summary>
        private Task ReplaceWithBackupAsync(string appPath, string extractedDir, string tempRoot)
        {
            var backupPath = appPath + ".backup";
            // True when the archive had no wrapping folder, so tempRoot itself is moved into place
            // and there is nothing left to delete afterwards. The comparison ignores case,
            // matching Windows paths.
            var isDirectRootExtraction = string.Equals(
                Path.GetFullPath(extractedDir),
                Path.GetFullPath(tempRoot),
                StringComparison.OrdinalIgnoreCase);
            // Set once the installed folder is out of the way; until then appPath is still the
            // installed app and a failure must leave it in place.
            var appMovedAside = false;

            try
            {
                // Any older backup is removed first, because Directory.Move fails when the
                // destination already exists.
                if (Directory.Exists(backupPath))
                {
                    IoC.Get<ILogManager>().SystemLogger.Info($"删除旧备份:{backupPath}");
                    Directory.Delete(backupPath, true);
                }

                // An absent app folder is allowed; the swap then just moves the new folder into
                // place.
                if (Directory.Exists(appPath))
                {
                    IoC.Get<ILogManager>().SystemLogger.Info($"移动当前目录到备份:{appPath} -> {backupPath}");
                    Directory.Move(appPath, backupPath);
                }
                appMovedAside = true;

                // Directory.Move needs the target path to be free, so anything still at appPath is
                // cleared before the new folder moves in.
                if (Directory.Exists(appPath))
                {
                    IoC.Get<ILogManager>().SystemLogger.Info($"删除残留目录:{appPath}");
                    Directory.Delete(appPath, true);
                }

                IoC.Get<ILogManager>().SystemLogger.Info($"移动新目录到正式目录:{extractedDir} -> {appPath}");
                // Consumes extractedDir. When it is a subfolder of tempRoot, the now-empty
                // temporary folder is removed next.
                Directory.Move(extractedDir, appPath);

                // Skipped on a direct extraction, because tempRoot no longer exists after being
                // moved to appPath.
                if (!isDirectRootExtraction && Directory.Exists(tempRoot))
                {
                    IoC.Get<ILogManager>().SystemLogger.Info($"清理临时目录:{tempRoot}");
                    Directory.Delete(tempRoot, true);
                }
            }
            catch
            {
                try
                {
                    // Only a new folder that was already placed is removed. Before the move aside,
                    // appPath still holds the installed app and is left alone.
                    if (appMovedAside && Directory.Exists(appPath))
                    {
                        IoC.Get<ILogManager>().SystemLogger.Error($"替换失败，清理当前目录:{appPath}");
                        Directory.Delete(appPath, true);
                    }
                }
                catch
                {
                    // 忽略清理异常
                }

                try
                {
                    // Moves the old folder back from the backup. Each cleanup step has its own
                    // try, so one failing step does not stop the next.
                    if (Directory.Exists(backupPath))
                    {
                        IoC.Get<ILogManager>().SystemLogger.Error($"替换失败，尝试回滚:{backupPath} -> {appPath}");
                        Directory.Move(backupPath, appPath);
                    }
                }
                catch
                {
                    // 忽略回滚异常，保留原始异常
                }

                try
                {
                    if (!isDirectRootExtraction && Directory.Exists(tempRoot))
                    {
                        IoC.Get<ILogManager>().SystemLogger.Info($"清理临时目录:{tempRoot}");
                        Directory.Delete(tempRoot, true);
                    }
                }
                catch
                {
                    // 忽略临时目录清理异常
                }

                // A bare throw keeps the original exception and stack, so UpdateApp's handlers see
                // the real cause and not a cleanup error.
                throw;
            }

            return Task.FromResult(true);
        }




        /// <summary>
        /// 保存路径验证
        /// </summary>
        private bool savePathCheck(string savePath, out string message)
        {
            // The rules are checked in order: empty, then CJK characters, then whitespace. The
            // first failure sets message; on success message is "". For example, "C:\My Apps"
            // fails on the space.
            if (string.IsNullOrEmpty(savePath))
            {
                message = AppResources.PathNotNull;
                return false;
            }
            // Matches any character in U+4E00 to U+9FA5, the common CJK ideograph block.
            if (Regex.IsMatch(savePath, @"[\u4E00-\u9FA5]"))
            {
                message = AppResources.PathNoChinese;
                return false;
            }
            if (savePath.Any(x => char.IsWhiteSpace(x)))
            {
                message = AppResources.PathNoSpace;
                return false;
            }
            message = "";
            return true;
        }

        /// <summary>
        /// 取消下载
        /// </summary>
        public void CancelDownload()
        {
            // Cancels only the most recent foreground token. A background pre-download uses
            // _backUpdateCancelTokenSource and keeps running.
            _cancellationTokenSource?.Cancel();
        }

        /// <summary>
        /// 打开用户所在路径文件夹
        /// </summary>
        public void OpenFileDictionary()
        {
            // Needs a registry entry for the app, because StartupPath is read from the lookup
            // result without a null check.
            var startupPath = RegistryKeyManager.Instance.GetAppInfo(_appInfo.name).StartupPath;
            if (Directory.Exists(startupPath))
            {
                Process.Start("explorer.exe", startupPath);
            }
            else
            {
                NewMessageBox.Show(AppResources.FileNotExist, Resources.Error, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// 卸载应用程序
        /// </summary>
        public async void DeleteApp(bool needToCheck = true)
        {
            // The main button stays disabled through confirmation and the process check. Declining
            // the confirmation restores it at once.
            _viewModel.MainButtonEnable = false;
            _viewModel.Installing = true;           
            _viewModel.DownloadLabel = AppResources.Checking;


            if (needToCheck)
            {
                // needToCheck false skips this confirmation. The process check below still runs.
                if (!NewMessageBox.Show(AppResources.ConfirmUninstallation, Resources.Tip, MessageBoxButton.OKCancel, MessageBoxImage.Information))
                {
                    _viewModel.Installing = false;
                    _viewModel.DownloadLabel = "";
                    _viewModel.MainButtonEnable = true;
                    return;
                }
                
            }

            //执行一个进程检查
            var processes = await CheckProcess();
            // The busy flags are cleared once the process check is done, whether or not deletion
            // follows.
            _viewModel.Installing = false;
            _viewModel.DownloadLabel = "";

            bool? canDelete = false;
            if (processes.Count > 0)
            {

                // The dialog lists the running processes; its bool? result decides whether
                // deletion goes ahead.
                AppProcessCheckViewModel pcVm = new AppProcessCheckViewModel(processes);
                Execute.OnUIThread(() =>
                {

                    // Execute.OnUIThread runs synchronously, and .Result blocks until the dialog
                    // has a result, so canDelete is set before it is read.
                    canDelete = IoC.Get<IWindowManager>().ShowDialogAsync(pcVm).Result;
                });
            }
            else
            {
                canDelete = true;
            }
            if (canDelete.Value)
            {
                System.Threading.Thread.Sleep(500);
                // TryDeleteApp is async void and not awaited, so MainButtonEnable is restored
                // while deletion may still be running.
                TryDeleteApp(needToCheck);
            }
            _viewModel.MainButtonEnable = true;
           
        }

        /// <summary>
        /// needToCheck controls the message boxes and whether the registry entry is removed. With
        /// false, the files are deleted but the entry stays.
        /// </summary>
        private async void TryDeleteApp(bool needToCheck = true)
        {
            try
            {
                _viewModel.Installing = true;
                _viewModel.DownloadLabel = AppResources.Uninstalling;
                // 卸载
                _viewModel.CanCancel = false;
                _viewModel.Downloading = true;
                _viewModel.InstallProgress = 0;
                //执行脚本清理

                if (_appScriptManager != null)
                {
                    // The pre-uninstall script runs on a pool thread, and only when a script
                    // manager exists, that is, when the app was registered at construction or
                    // installed in this session.
                    await System.Threading.Tasks.Task.Run(() =>
                    {
                        _appScriptManager.BeforeUninstall();
                    });
                }

                // The open history is copied to the temp folder before the files go, so a later
                // install or update can restore it through RestoreOpenHistory.
                BackupOpenHistory();
                // Needs the registry entry. It is read after BackupOpenHistory, which also needs
                // it.
                QUAREFEN.Common.Tool.Models.AppCache app = RegistryKeyManager.Instance.GetAppInfo(_appInfo.name);

                List<string> lockedFiles = new List<string>();
                // When the folder is already gone, nothing is deleted and progress jumps to 100.
                if (Directory.Exists(app.StartupPath))
                {
                    await Task.Run(() =>
                        {
                            lockedFiles = DeleteDirectorySkipLocked(app.StartupPath, progress =>
                            {
                                Application.Current.Dispatcher.Invoke(new System.Action(() =>
                                {
                                    _viewModel.InstallProgress = progress;
                                }));

                            });
                        });
                }
                else
                {
                    _viewModel.InstallProgress = 100;
                }

                _viewModel.DownloadLabel = AppResources.UninstallDone;
                if (needToCheck)
                {
                    // Locked files do not count as a failure; they only add a tip to the
                    // completion message.
                    if (lockedFiles.Count > 0)
                        NewMessageBox.Show(AppResources.UninstallDone + "\n\n" + AppResources.UnauthorizedAccessExceptionTip);
                    else
                        NewMessageBox.Show(AppResources.UninstallDone);
                }
                // Clearing the record stops a later DownloadApp call from resuming an old
                // interrupted download for this app.
                _viewModel.DownloadRecorderInfo = null;

            }
            catch (UnauthorizedAccessException ex)
            {
                if (needToCheck)
                {
                    NewMessageBox.Show(AppResources.UnauthorizedAccessExceptionTip);
                }
                IoC.Get<ILogManager>().SystemLogger.Error("删除失败:" + ex.Message);
                IoC.Get<ILogManager>().Logger.Error(ex.Message);
            }
            catch (Exception ex)
            {
                if (needToCheck)
                {
                    NewMessageBox.Show(AppResources.uninstallError + ":" + ex.Message);
                }
                IoC.Get<ILogManager>().SystemLogger.Error("删除失败:" + ex.Message);
                IoC.Get<ILogManager>().Logger.Error(ex.Message);
            }
            finally
            {
                //避免在下载过程中卸载导致异常
                _viewModel.Function.Installed = false;
                // Runs on success and failure alike, so the view always ends in the not-installed
                // state, even when files remain on disk.
                _viewModel.Function.HaveNewVersion = false;
                _viewModel.Installing = false;
                _viewModel.CanCancel = true;
                _viewModel.Downloading = false;
                _viewModel.Installed = false;
                _viewModel.Info = string.Empty;
                _viewModel.MrtdInfo = string.Empty;
                _viewModel.MrtdLatestVersion = string.Empty;
                _viewModel.UpdateLog = null;
                _viewModel.CanUpdate = false;
                _viewModel.NotifyOfPropertyChange(() => _viewModel.NotInstall);
                // The registry entry is removed only in the checked mode. StartApp's
                // TryDeleteApp(true) call therefore removes it as well.
                if (needToCheck && RegistryKeyManager.Instance.HasAppInfo(_appInfo.name))
                {
                    RegistryKeyManager.Instance.DeleteAppInfo(_appInfo.name);
                }
                var OriFun = IoC.Get<MainViewModel>().UserFunctions.Where(x => x.appDetailViewModel == _viewModel).FirstOrDefault();
                if (OriFun != null)
                {
                    OriFun.Installed = false;
                }
                var mainVm = IoC.Get<MainViewModel>();
                // A logged-in user keeps the function in the list, marked not installed. A
                // logged-out user loses it entirely, matched by Title, after the detail view
                // closes.
                if (mainVm.IsLogin)
                {
                    IoC.Get<MainViewModel>().UpdateViewModel();
                }
                else
                {
                    //登出则删除
                    mainVm.CloseDetail();
                    var OriFunLogout = IoC.Get<MainViewModel>().UserFunctions.Where(x => x.Title == _viewModel.Title).FirstOrDefault();
                    if (OriFunLogout != null)
                    {
                        IoC.Get<MainViewModel>().UserFunctions.Remove(OriFunLogout);
                    }
                    IoC.Get<MainViewModel>().UpdateViewModel();

                }
                // IsRemove and IsUpdate both set tell listeners that the app was removed.
                var message = new UpdateAppMessage();
                message.AppName = _appInfo.name;
                message.IsRemove = true;
                message.IsUpdate = true;
                SendFunctionMessage(message);


            }

        }

        /// <summary>
        /// Copies &lt;StartupPath&gt;\RecentlyList.json to &lt;system temp&gt;\&lt;app
        /// name&gt;\RecentlyList.json, overwriting an older copy. Copy errors are logged, not
        /// thrown. Needs the registry entry, and the folder creation sits outside the try.
        /// </summary>
        private void BackupOpenHistory()
        {
            var app = RegistryKeyManager.Instance.GetAppInfo(_appInfo.name);
            var historyPath = Path.Combine(app.StartupPath, "RecentlyList.json");
            if (File.Exists(historyPath))
            {
                // Keyed by the registry entry's Name, while RestoreOpenHistory builds its path
                // from _appInfo.name. Both resolve to the same folder when those names match.
                string backFile = Path.Combine(Path.GetTempPath(), app.Name);
                var backHistoryPath = Path.Combine(backFile, "RecentlyList.json");
                if (!Directory.Exists(backFile))
                {
                    Directory.CreateDirectory(backFile);
                }
                try
                {
                    File.Copy(historyPath, backHistoryPath, true);
                }
                catch (Exception ex)
                {
                    IoC.Get<ILogManager>().SystemLogger.Error("备份失败:" + ex.Message);
                    IoC.Get<TeltaDex.Managers.LogManager>().Logger.Error(ex.Message);
                }
            }
        }

        /// <summary>
        /// The temp copy is never deleted, so every later install or update of the app restores the
        /// same saved history.
        /// </summary>
        private void RestoreOpenHistory(string appname)
        {
            var backHistoryPath = Path.Combine(Path.GetTempPath(), appname, "RecentlyList.json");
            var app = RegistryKeyManager.Instance.GetAppInfo(appname);
            // Restores only when the saved copy exists, the app is registered and its folder
            // exists; otherwise it does nothing.
            if (File.Exists(backHistoryPath) && app != null && Directory.Exists(app.StartupPath))
            {
                try
                {
                    File.Copy(backHistoryPath, Path.Combine(app.StartupPath, "RecentlyList.json"), true);
                }
                catch (Exception ex)
                {
                    IoC.Get<ILogManager>().SystemLogger.Error("恢复失败:" + ex.Message);
                }
            }
        }

        /// <summary>
        /// 获取当前版本号
        /// </summary>
        public string GetVersion()
        {
            // Reads softwareInfo.json in the app folder and formats branch name and edition
            // number. For example, "main" and "2.1" give "<VersionText>：main_2.1". Returns null
            // when the app is unregistered or when reading or parsing fails.
            try
            {
                var registerKeyManager = RegistryKeyManager.Instance;
                var _info = registerKeyManager.GetAppInfo(_appInfo.name);
                if (_info != null)
                {

                    var localInfoContent = File.ReadAllText(Path.Combine(_info.StartupPath, "softwareInfo.json"));
                    var localInfo = JsonConvert.DeserializeObject<SoftwareVersionInfo>(localInfoContent);
                    return $"{AppResources.VersionText}：{localInfo.Branch.Name}_{localInfo.Edition.Number}";

                }
                return null;
            }
            catch (Exception ex)
            {
                IoC.Get<ILogManager>().SystemLogger.Error("获取软件版本失败:" + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Returns the raw text of UpdateHistory.md from the app folder. Returns null when the app
        /// is unregistered or the file cannot be read.
        /// </summary>
        public string GetUpdateLog()
        {
            try
            {
                var registerKeyManager = RegistryKeyManager.Instance;
                var _info = registerKeyManager.GetAppInfo(_appInfo.name);
                if (_info != null)
                {
                    return File.ReadAllText(Path.Combine(_info.StartupPath, "UpdateHistory.md"));
                }
                return null;
            }
            catch (Exception ex)
            {
                IoC.Get<ILogManager>().SystemLogger.Error("获取更新日志失败:" + ex.Message);
                return null;
            }
        }
        /// <summary>
        /// 获取MRT当前版本号
        /// </summary>
        public string GetMrtdVersion()
        {
            // Reads MrtdVersionInfo.json with the same model type as softwareInfo.json and uses
            // only the edition number.
            try
            {
                var registerKeyManager = RegistryKeyManager.Instance;
                var _info = registerKeyManager.GetAppInfo(_appInfo.name);
                if (_info != null)
                {

                    var localInfoContent = File.ReadAllText(Path.Combine(_info.StartupPath, "MrtdVersionInfo.json"));
                    var localInfo = JsonConvert.DeserializeObject<SoftwareVersionInfo>(localInfoContent);
                    return AppResources.MRTVersion + "：" + localInfo?.Edition.Number;

                }
                // "" means the app is unregistered, while null comes from the catch when reading
                // fails, so callers can see two different empty states.
                return "";
            }
            catch (Exception ex)
            {
                IoC.Get<ILogManager>().SystemLogger.Error("获取MRT版本失败:" + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// 是否有最新版本
        /// </summary>
        public Tuple<bool, VersionInfo> HasNewVersion()
        {
            // A null response or status "400" gives (false, null). Otherwise hasNewVersion comes
            // from the server, and versionInfo is filled only when it is true.
            bool hasNew = false;
            VersionInfo versionInfo = null;
            var latestVersions = GetFuncVersions();
            if (latestVersions != null && latestVersions.status != "400")
            {
                hasNew = latestVersions.data.hasNewVersion;
                if (hasNew)
                {
                    // Reverse works in place, so element 0 becomes the last entry the server sent;
                    // for example, [v1, v2, v3] gives v3. The list held in the response is
                    // reordered too.
                    latestVersions.data.versionInfo.Reverse();//倒序
                    versionInfo = latestVersions.data.versionInfo[0];
                }
            }
            return new Tuple<bool, VersionInfo>(hasNew, versionInfo);
        }

        //获取最新版本号
        public string GetLatestVersion(string appName = null)
        {
            // Logs in again to fetch the user's software list, then uses the versionName of the
            // last version entry for appName, which defaults to this app. Returns a formatted
            // label when found, "" when login fails or nothing matches, and null when an exception
            // is thrown, such as a non-numeric statusCode.
            try
            {
                if (appName == null)
                {
                    appName = this._appInfo.name;
                }
                string version = string.Empty;
                var vm = IoC.Get<MainViewModel>();
                //软件版本检查
                var loginStatus = vm.LoginController.Login(vm.LoginedUser?.LoginUserName, vm.LoginedUser?.LoginPassword, 5000);
                // Requires status "200" and a statusCode that parses to 0. int.Parse throws on
                // other text, which leads to the null result.
                if (loginStatus != null && loginStatus.status == "200" && int.Parse(loginStatus.data.statusCode) == 0)
                {
                    var software = loginStatus.data.user.softwares.Where(p => p.name == appName).FirstOrDefault();
                    if (software != null && software.versions != null && software.versions.Count > 0)
                    {
                        // The last entry is taken as the latest, which relies on the server's
                        // ordering.
                        version = software.versions.LastOrDefault().versionName;
                        if (appName == "MRTD")
                        {
                            return AppResources.MRTLatestVersion + "：" + version;
                        }
                        else
                        {
                            return $"{AppResources.LatestVersion}：{software.branch}_{version}";
                        }
                  

                    }
                }
                return version;

            }
            catch (Exception ex)
            {
                IoC.Get<ILogManager>().SystemLogger.Error("获取MRT版本失败:" + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// 获取功能最新版本信息
        /// </summary>
        public VersionStatus GetFuncVersions()
        {
            // Logs in for a token on every call, then sends the local softwareInfo.json for
            // comparison. Returns null when the app is unregistered or the file is missing.
            VersionStatus versionResponse = null;
            var vm = IoC.Get<MainViewModel>();
            //软件版本检查
            LoginController loginController = new LoginController() { WebUrl = vm.WebUrlManager };
            VersionController versionController = new VersionController() { WebUrl = vm.WebUrlManager };
            // No try here, so a failed login or a missing LoginedUser throws to the caller, unlike
            // GetLatestVersion.
            var token = loginController.Login(vm.LoginedUser.LoginUserName, vm.LoginedUser.LoginPassword).data.token;//获取长期token
            var localConfig = RegistryKeyManager.Instance.GetAppInfo(this._appInfo.name);
            if (localConfig != null)
            {
                var appFilePath = Path.Combine(localConfig.StartupPath, "softwareInfo.json");
                if (File.Exists(appFilePath))
                {
                    versionResponse = versionController.GetVersionInfo(appFilePath, token);
                }
            }

            return versionResponse;
        }

        /// <summary>
        /// Needs the registry entry. When compilers are missing, it opens the installer at once.
        /// When they are present, it refreshes the compiler info and asks before reopening the
        /// installer. UpdateCompilerInfo runs again after any dialog closes.
        /// </summary>
        public async void InstallEMCompilersAsync()
        {
            var registerKeyManager = RegistryKeyManager.Instance;
            var _info = registerKeyManager.GetAppInfo(_appInfo.name);
            compilersHelper = IoC.Get<MainViewModel>().CompilersHelper;
            var installed = compilersHelper.CompilersCheck(_info.StartupPath);
            if (!installed)
            {
                //加载EM安装器
                System.Collections.Generic.IDictionary<string, object> settings = new System.Collections.Generic.Dictionary<string, object>();
                settings["ResizeMode"] = ResizeMode.NoResize;
                settings["Title"] = AppResources.CompilerInstller;
                await IoC.Get<IWindowManager>().ShowDialogAsync(new CompilerDetailViewModel(_info.StartupPath), null, settings);
                var path = _info.StartupPath ?? "";
                compilersHelper.UpdateCompilerInfo(path);
            }
            else
            {
                var appPath = _info.StartupPath;
                //提示重装
                compilersHelper.UpdateCompilerInfo(appPath);
                bool reInstall = NewMessageBox.Show(AppResources.ComplierExist, Resources.Tip, MessageBoxButton.YesNo, MessageBoxImage.Information);
                if (reInstall)
                {
                    //加载EM安装器
                    System.Collections.Generic.IDictionary<string, object> settings = new System.Collections.Generic.Dictionary<string, object>();
                    settings["ResizeMode"] = ResizeMode.NoResize;
                    settings["Title"] = AppResources.CompilerInstller;
                    await IoC.Get<IWindowManager>().ShowDialogAsync(new CompilerDetailViewModel(_info.StartupPath), null, settings);
                    compilersHelper.UpdateCompilerInfo(appPath ?? "");
                }

            }
        }

        /// <summary>
        /// 启动应用程序
        /// </summary>
        public async void StartApp()
        {

            // There are three outcomes: launch; missing executable, which goes to the confirmed
            // uninstall; or missing folder or registry entry, which goes to a direct uninstall.
            // Each publishes UpdateAppMessage, with IsRemove telling whether a removal was
            // started.
            var registerKeyManager = RegistryKeyManager.Instance;
            var _info = registerKeyManager.GetAppInfo(_appInfo.name);

            var message = new UpdateAppMessage();
            message.AppName = _appInfo.name;



            try
            {
                // A null registry entry and a missing folder take the same branch.
                if (_info != null && Directory.Exists(_info.StartupPath))
                {
                    if (_needCompiler)
                    {
                        compilersHelper = IoC.Get<MainViewModel>().CompilersHelper;
                        var installed = compilersHelper.CompilersCheck(_info.StartupPath);
                        //未安装则打开安装器
                        if (!installed)
                        {
                            //加载EM安装器
                            System.Collections.Generic.IDictionary<string, object> settings = new System.Collections.Generic.Dictionary<string, object>();
                            settings["ResizeMode"] = ResizeMode.NoResize;
                            settings["Title"] = AppResources.CompilerInstller;
                            CompilerDetailViewModel vm = new CompilerDetailViewModel(_info.StartupPath);
                            // Only an explicit false result aborts the launch. A null result
                            // carries on as if the compilers were installed.
                            var installResult= await IoC.Get<IWindowManager>().ShowDialogAsync(vm, null, settings);
                            if (installResult != null && !installResult.Value)
                            {
                                //安装失败
                                return;
                            }
                        }
                        var path = _info.StartupPath ?? "";
                        compilersHelper.UpdateCompilerInfo(path);
                    }
                    // The executable path is the registered folder plus StartupName.
                    var startUpPath = Path.Combine(_info.StartupPath, _info.StartupName);
                    if (File.Exists(startUpPath))
                    {
                        // The pre-start script runs right before launch. The process gets the
                        // registered arguments, with the app folder as its working directory.
                        _appScriptManager.BeforeStart();//启动执行前置脚本
                        StartAppUtility.ExecuteProcessUnElevated(startUpPath, _info.StartupArgs, _info.StartupPath);
                        message.IsRemove = false;
                    }
                    else
                    {
                        NewMessageBox.Show(string.Format(AppResources.CannotfindStartup, startUpPath));
                        // DeleteApp is async void and not awaited, so the message below is
                        // published while the confirmation may still be open.
                        DeleteApp(true);
                        message.IsRemove = true;
                    }
                }
                else
                {
                    // Neither branch of this block asks for confirmation or checks processes
                    // before deleting.
                    NewMessageBox.Show(AppResources.FileError + "!" + AppResources.TryDownload, Resources.Tip, MessageBoxButton.OK, MessageBoxImage.Error);
                    var mv = IoC.Get<MainViewModel>();
                    mv.CloseDetail();
                    if (mv.IsLogin)
                    {

                        // TryDeleteApp(true) removes the registry entry and shows its own message
                        // boxes. It is not awaited, so the list refresh right after may run before
                        // deletion finishes.
                        TryDeleteApp(true);
                        IoC.Get<MainViewModel>().UpdateViewModel();

                    }
                    else
                    {
                        // For a logged-out user, the function is also removed from the list by
                        // Title, matching what TryDeleteApp does in its own finally.
                        TryDeleteApp(true);
                        var OriFunLogout = IoC.Get<MainViewModel>().UserFunctions.Where(x => x.Title == _viewModel.Title).FirstOrDefault();
                        if (OriFunLogout != null)
                        {
                            IoC.Get<MainViewModel>().UserFunctions.Remove(OriFunLogout);
                        }
                        IoC.Get<MainViewModel>().UpdateViewModel();
                    }


                    message.IsRemove = true;
                }

                // Published on both the launch path and the removal path. An exception earlier in
                // the try skips it.
                SendFunctionMessage(message);
            }
            catch (Exception e)
            {
                IoC.Get<ILogManager>().SystemLogger.Error("启动软件失败:" + e.Message);
                NewMessageBox.Show(e.Message, Resources.Error ?? "", MessageBoxButton.OK, MessageBoxImage.Information);
            }

        }

        /// <summary>
        /// PublishOnCurrentThreadAsync is not awaited. Handlers start on the caller's thread, which
        /// inside the download tasks is a pool thread.
        /// </summary>
        public void SendFunctionMessage(UpdateAppMessage message)
        {
            _eventAggregator.PublishOnCurrentThreadAsync(message);
        }

        /// <summary>
        /// Only downloads the package for a later UpdateApp. Progress goes into the
        /// AppBackUpdateInfo row, not the detail view. reDownload true deletes any existing zip and
        /// ".tmp" first; otherwise an existing zip counts as already finished.
        /// </summary>
        public async void BackgroundDownloadUpdate(AppBackUpdateInfo info, bool reDownload = false)
        {
       
         
            // Same path formula as UpdateApp, which reuses the file from this path when it already
            // exists.
            string zipPath = Path.Combine(TeltaDexTempHelper.GetTeltaDexAppInstallPackageDir(_appInfo.name, _appInfo.branch), _appInfo.name + "_" + info.VersionId + ".zip");
            _backUpdateCancelTokenSource = new CancellationTokenSource();
            info.DownloadLabel = AppResources.Downloading;
            info.IsDownloading = true;
            info.IsCancel = false;
            info.CanCancel = true;
            await Task.Run(async () =>
            {
                string checkPointPath = "";
                try
                {
                    // Deletion happens only in reDownload mode. The WebException retry passes
                    // reDownload false, so a retry keeps the partial files.
                    if (reDownload)
                    {
                        if (File.Exists(zipPath))
                        {
                            File.Delete(zipPath);
                        }
                        string zipTmpPath = zipPath + ".tmp";
                        if (File.Exists(zipTmpPath))
                        {
                            File.Delete(zipTmpPath);
                        }
                    }
                    // Skipping the download when the zip exists makes a repeated call finish
                    // immediately and go straight to the notification.
                    if (!File.Exists(zipPath))
                    {
                        IoC.Get<MainViewModel>();
                        var downloader = new UpdateDownloader(IoC.Get<MainViewModel>().WebUrlManager);
                        downloader.DownloaderReady += (sender, args) =>
                        {
                            checkPointPath = args.Details;
                        };
                        downloader.Completed += (sender, args) =>
                        {
                            IoC.Get<ILogManager>().Logger.Info("下载成功");
                        };
                        downloader.ProgressChanged += (sender, args) =>
                        {
                            System.Windows.Application.Current.Dispatcher.Invoke(new System.Action(() =>
                            {
                                info.InstallProgress = args.Progress;
                            }));
                        };
                        downloader.Canceled += (sender, args) =>
                        {
                        };
                        string token = UserTokenHelper.GetToken(IoC.Get<MainViewModel>().LoginedUser.LoginUserName, IoC.Get<MainViewModel>().LoginedUser.LoginPassword, IoC.Get<MainViewModel>().WebUrlManager);                    
                        await downloader.ResumableDownloadStart(zipPath, info.VersionId, token, TeltaDexTempHelper.GetTeltaDexCheckpointDir(), _backUpdateCancelTokenSource.Token, cloud: "online");
                    }
                    // These row fields are set from the pool thread, unlike the progress value,
                    // which goes through the dispatcher.
                    info.InstallProgress = 100;
                    info.CanCancel = false;
                    info.IsDownloading = false;
                    info.DownloadLabel = AppResources.NeedUpdate;
                    Execute.OnUIThread(() =>
                    {
                        var mainView = IoC.Get<MainViewModel>().View;
                        // The balloon shows only if the row is still in the settings update list.
                        // For one fixed app name, CompilersCheckLocalFile must also return true.
                        // The new-version flags below are set in every case.
                        if (IoC.Get<MainSettingViewModel>().AppUpdateList.Any(p => p.Name == info.Name))
                        {
                            if (info.Name == "VCarEM")
                            {
                                compilersHelper = IoC.Get<MainViewModel>().CompilersHelper;
                                var result = compilersHelper.CompilersCheckLocalFile();
                                if (result)
                                    mainView.notify.ShowBalloonTip(5000, "", info.Name + "  " + AppResources.DownloadDoneText, Syncfusion.Windows.Tools.Controls.BalloonTipIcon.Info);
                            }
                            else
                                mainView.notify.ShowBalloonTip(5000, "", info.Name + "   " + AppResources.DownloadDoneText, Syncfusion.Windows.Tools.Controls.BalloonTipIcon.Info);
                        }
                        // Both flags are set so the function list and the detail view both offer
                        // the update.
                        _viewModel.Function.HaveNewVersion = true;
                        _viewModel.HaveNewVersion = true;
                    });

                }
                catch (WebException e)
                {
                    // Network failure during the background download.
                    var sysLogger = IoC.Get<ILogManager>().SystemLogger;
                    if (e.InnerException != null)
                    {
                        sysLogger.Error($"Error:{e.Source}|{e.StackTrace}|InnerException: {e.InnerException.Message}|InnerExceptionstackTrace:{e.InnerException.StackTrace}|{e.Message}");
                    }
                    else
                    {
                        sysLogger.Error($"Error:{e.Source}|{e.StackTrace}{e.Message}");
                    }
                    IoC.Get<ILogManager>().Logger.Error($"更新出错:" + (e.Message));

                    // Waits 15000 ms on a pool thread before retrying.
                    await System.Threading.Tasks.Task.Run(() =>
                    {
                        Thread.Sleep(15000);
                    });
                    // Restarts on the UI thread with reDownload false. There is no retry counter,
                    // so every network failure schedules another attempt.
                    Task.Run(() =>
                    {                            
                        Application.Current.Dispatcher.Invoke(new System.Action(() =>
                        {
                            BackgroundDownloadUpdate(info);
                        }));                            

                    });
                }
                catch (OperationCanceledException e)
                {
                    // Cancellation is only logged. The row keeps IsDownloading and CanCancel as
                    // they were set before the download.
                    if (e.InnerException != null)
                    {
                        _syslogger.Error($"Error:{e.Source}|{e.StackTrace}|InnerException: {e.InnerException.Message}|InnerExceptionstackTrace:{e.InnerException.StackTrace}|{e.Message}");
                    }
                    else
                    {
                        _syslogger.Error($"Error:{e.Source}|{e.StackTrace}{e.Message}");
                    }
                    IoC.Get<ILogManager>().Logger.Error("后台下载失败:" + (e.Message));
                }
                catch (Exception e)
                {
                    // The package, ".tmp" and checkpoint are deleted so the next background
                    // attempt starts from nothing. Deletion errors are logged before the original
                    // error.
                    try
                    {
                        if (File.Exists(zipPath)) //可能部分下载了
                        {
                            File.Delete(zipPath);
                        }
                        string zipTmpPath = zipPath + ".tmp";
                        if (File.Exists(zipTmpPath)) //可能部分下载了                       
                        {
                            File.Delete(zipTmpPath);
                        }
                        if (!string.IsNullOrEmpty(checkPointPath) && File.Exists(checkPointPath))
                        {
                            File.Delete(checkPointPath);
                        }

                    }
                    catch (Exception ex)
                    {
                        _syslogger.Error($"删除Error:{ex.Source}|{ex.StackTrace}{ex.Message}");
                    }

                    if (e.InnerException != null)
                    {
                        _syslogger.Error($"Error:{e.Source}|{e.StackTrace}|InnerException: {e.InnerException.Message}|InnerExceptionstackTrace:{e.InnerException.StackTrace}|{e.Message}");
                    }
                    else
                    {
                        _syslogger.Error($"Error:{e.Source}|{e.StackTrace}{e.Message}");
                    }
                    IoC.Get<ILogManager>().Logger.Error(_appInfo.name + "后台下载失败:" + (e.Message));
                }
            });
        }
       

        /// <summary>
        /// Clears the new-version flags immediately, whether or not a background download was
        /// running.
        /// </summary>
        public void CancelBackUpdate()
        {
            _backUpdateCancelTokenSource?.Cancel();
            _viewModel.Function.HaveNewVersion = false;
            _viewModel.HaveNewVersion = false;
        }

        /// <summary>
        /// Uses the same path as BackgroundDownloadUpdate and deletes only the zip and its ".tmp"
        /// sibling; any checkpoint file is left alone.
        /// </summary>
        public void DeleteBackUpdateZip(AppBackUpdateInfo info)
        {
            string zipPath = Path.Combine(TeltaDexTempHelper.GetTeltaDexAppInstallPackageDir(_appInfo.name, _appInfo.branch), _appInfo.name + "_" + info.VersionId + ".zip");
            try
            {
                if (File.Exists(zipPath)) //可能部分下载了
                {
                    File.Delete(zipPath);
                }
                string zipTmpPath = zipPath + ".tmp";
                if (File.Exists(zipTmpPath)) //可能部分下载了                       
                {
                    File.Delete(zipTmpPath);
                }
            }
            catch (Exception ex)
            {
                _syslogger.Error($"删除Error:{ex.Source}|{ex.StackTrace}{ex.Message}");
            }
        }
    }
}
