/*
 * Obtains, validates, installs and places compiler toolchains for an EM folder. The installer
 * executable in the temp package folder is fetched in one of two ways. DownloadCompilers reports
 * to a detail view model. BackgroundDownloadCompilers reports through the "EMCompilers" entry of
 * the settings update list. Both ask the version service for the id and MD5 that are passed to
 * UpdateDownloader. InstallCompilers runs that installer. CompilersCheck accepts either three
 * named subfolders in the EM folder or a registry path holding CompilersMD5.json, whose list
 * CopyCompilersToEM later extracts. EMCompilersBackup moves the named folders aside and back, and
 * UpdateCompilerInfo writes the registry compiler path to environment JSON files.
 */
using Caliburn.Micro;
using QUAREFEN.Common.Tool.Delegates;
using QUAREFEN.Common.Tool.Events;
using QUAREFEN.Common.Tool.Helpers;
using QUAREFEN.Common.Tool.Implementations;
using QUAREFEN.Common.Tool.Interfaces;
using QUAREFEN.Common.Tool.Models;
using QUAREFEN.Common.Tool.WebAPI;
using Newtonsoft.Json;
using NLog;
using Svg;
using System;
using System.Collections.Generic;
using System.IO;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using TeltaDex.Modules.MainWindow.ViewModels;
using TeltaDex.Modules.Settings.Models;
using TeltaDex.Modules.Settings.ViewModels;
using TeltaDex.Modules.SubModules.Apps.ViewModels;
using TeltaDex.Managers.Interfaces;

namespace TeltaDex.Managers
{
    public class CompilersHelper
    {
        /// <summary>
        /// Version-service client that gets the IWebUrl passed to the constructor and answers every
        /// version query in this class.
        /// </summary>
        VersionController _versionController;
        public string UpdaterInstallPath {get;set;}
        /// <summary>
        /// Token of the current DownloadCompilers call, handed on to
        /// UpdateDownloader.DownloadPublic.
        /// </summary>
        System.Threading.CancellationToken _canceltoken;
        /// <summary>
        /// Shared by BackgroundDownloadCompilers, DownloadCompilersAsync and
        /// CancelDownloadCompilers, so cancelling it stops whichever background download is using
        /// its token. It is replaced only when it is null or already cancelled.
        /// </summary>
        private CancellationTokenSource _backCanceltoken;
        /// <summary>
        /// Three folder names, filled in the constructor. CompilersCheck looks for them directly
        /// under the EM folder, and EMCompilersBackup and the rollback in CopyCompilersToEM move or
        /// delete them.
        /// </summary>
        List<string> compilersName = new List<string>();
        /// <summary>
        /// Null until CompilersCheck succeeds through its registry branch. CopyCompilersToEM
        /// iterates this list, so that check must have run first.
        /// </summary>
        List<CompilerInfo> compilerInfos;
        /// <summary>
        /// Resolving the package folder also creates TeltadexTemp\EMCompilers\Master under the temp
        /// folder if it is missing. The constructor recomputes the same value.
        /// </summary>
        private string EMCompilerInstallerPath = Path.Combine(TeltaDexTempHelper.GetTeltaDexAppInstallPackageDir("EMCompilers", "Master"), "EMComplier.exe");
        private NLog.ILogger _log;
        /// <summary>
        /// Needs an ILogManager registered in the IoC container, because the logger is taken from
        /// it here.
        /// </summary>
        public CompilersHelper(IWebUrl WebUrlManager) {
            EMCompilerInstallerPath = Path.Combine(TeltaDexTempHelper.GetTeltaDexAppInstallPackageDir("EMCompilers", "Master"), "EMComplier.exe");
            _versionController = new VersionController();
            _versionController.WebUrl = WebUrlManager;
            _log = IoC.Get<ILogManager>().Logger;
            compilersName.Add("gcc-arm-9.2-2019.12-mingw-w64-i686-aarch64-none-linux-gnu");
            compilersName.Add("x86_64-8.1.0-release-win32-seh-rt_v6-rev0");
            compilersName.Add("x86_64-pc-linux-gnu");
        }
        /// <summary>
        /// Makes sure the installer is on disk for an interactive install. Returns true at once
        /// when a local copy passes the size check. Otherwise it returns true only after a download
        /// completes or when the installer already exists. It returns false when no current version
        /// is known, when the service reports no new version, or when the downloader raises
        /// Canceled or Error. Cancellation and other failures are rethrown with a localized
        /// message.
        /// </summary>
        public async Task<bool> DownloadCompilers(CompilerDetailViewModel vm, System.Threading.CancellationToken cancellationToken) {
            var downloadresult = false;
            AppSoftwareInfo appinfo;
            VersionInfo latestVersion = null;
            // This check deletes a file of the wrong size, so the code below starts with no
            // installer file present.
            if (CompilersCheckLocalFile())
            {
                return true;
            }

            appinfo = new AppSoftwareInfo();
            // Install stays disabled from here on; within this method only the general failure
            // path below sets it back to true.
            vm.CanInstall = false;
            if (!string.IsNullOrEmpty(VersionHelper.GetCurrentVersion())) {
                appinfo.SoftwareType = "EMCompilers";
                appinfo.Branch.Name = "Master";
                appinfo.Edition.Number = "0.0.1";
                // Asks for the EMCompilers Master releases, passing 5000 as the timeout argument.
                // A null reply, missing data or hasNewVersion being false ends the method with
                // false.
                var vsinfo = _versionController.GetPublicVersionInfo(appinfo,5000);
                if (vsinfo != null && vsinfo.data != null && vsinfo.data.hasNewVersion)
                {
                    if (vsinfo.data != null && vsinfo.data.versionInfo.Count > 0)
                    {
                        // The last listed version is taken as the newest, and its id and fileMd5
                        // drive the download.
                        latestVersion = vsinfo.data.versionInfo.LastOrDefault();


                        var setting = IoC.Get<MainSettingViewModel>();
                        //删除队列中的
                        var info = setting.AppUpdateList.Where(p =>
                         p.Name == "EMCompilers" ).FirstOrDefault();
                        // A background entry for the same package is cancelled and removed,
                        // because both downloads target the same installer path.
                        if (info != null)
                        {
                            if (info.IsDownloading)
                            {
                                info.IsAutoCancel = true;
                                // Cancels the shared background token source, which stops the
                                // background download that holds its token.
                                CancelDownloadCompilers(info);
                            }
                            // The list and its shown copy are changed on the UI thread through the
                            // dispatcher. The call is awaited before the download starts.
                            await Application.Current.Dispatcher.InvokeAsync(() =>
                            {
                                IoC.Get<MainSettingViewModel>().AppUpdateList.Remove(info);
                                IoC.Get<MainSettingViewModel>().UpdateShowList();
                            });
                        }

                        _canceltoken = cancellationToken;
                        try
                        {
                            // An installer that appeared after the size check is taken as already
                            // downloaded.
                            if (!File.Exists(EMCompilerInstallerPath))
                            {
                                vm.IsDownloading = true;
                                vm.InstallProgress = 0;
                                vm.TipMessage = Properties.Resources.GetingCompilerResources;
                                await Task.Run(async () =>
                                {
                                    var updateDownloader = new UpdateDownloader(IoC.Get<MainViewModel>().WebUrlManager);

                                    // These handlers run on whatever thread the downloader raises
                                    // its events from. Completed is the only handler that sets the
                                    // result to true.
                                    updateDownloader.ProgressChanged += (object sender, ProgressChangedEventArgs args) =>
                                    {
                                        vm.TipMessage = $"{Properties.Resources.Downloading}......{(int)args.Progress}%";
                                        vm.InstallProgress = (int)args.Progress;
                                    };

                                    updateDownloader.Completed += (object sender, CompletedEventArgs args) =>
                                    {
                                        vm.TipMessage = TeltaDex.Properties.Resources.DownloadDoneText;
                                        vm.IsDownloading = false;
                                        downloadresult = true;
                                    };

                                    updateDownloader.Canceled += (object sender, CancelEventArgs args) =>
                                    {
                                        downloadresult = false;
                                    };

                                    updateDownloader.Error += (object sender, QUAREFEN.Common.Tool.Events.ErrorEventArgs args) =>
                                    {
                                        downloadresult = false;
                                       
                                    };

                                    // latestVersion is non-null here because the list was checked
                                    // to be non-empty. The checkpoint folder is passed along, and
                                    // the same token cancels both the download and the Task.Run.
                                    await updateDownloader.DownloadPublic(EMCompilerInstallerPath, latestVersion.fileMd5, latestVersion.id, _canceltoken, TeltaDexTempHelper.GetTeltaDexCheckpointDir());
                                }, cancellationToken);
                            }
                            else
                            {
                                downloadresult = true;
                            }
                            
                        }
                        catch (OperationCanceledException ex)
                        {
                            // Cancellation is logged and rethrown as a new
                            // OperationCanceledException that carries only the localized text.
                            // CanInstall stays false on this path.
                            _log.Error(Properties.Resources.DonwloadCanceled + "：" + ex.Message);
                            throw new OperationCanceledException(Properties.Resources.DonwloadCanceled ?? "");
                        }
                        catch (Exception c)
                        {
                            // Any other failure re-enables install, logs the error, and throws a
                            // plain Exception with the same localized text, so callers lose the
                            // original exception type.
                            vm.CanInstall = true;
                            _log.Error(Properties.Resources.DonwloadCanceled + "：" + c.Message);
                            downloadresult = false;
                            throw new Exception(Properties.Resources.DonwloadCanceled ?? "");
                        }

                    }
                }
                
            }
            // Reached without a download when the version checks fail, in which case the result is
            // false.
            return downloadresult;

        }
        /// <summary>
        /// Runs the installer at EMCompilerInstallerPath on a thread-pool thread and waits for it
        /// to exit. Returns true only for exit code 0; any non-zero code gives false. A start
        /// failure, such as a missing file, is logged to both the system and user loggers and also
        /// gives false.
        /// </summary>
        public async Task<bool> InstallCompilers()
        {
            bool installResult = false;
            try
            {
                await Task.Run(() =>
                {
                    using var myProcess = new System.Diagnostics.Process();
                    myProcess.StartInfo.FileName = EMCompilerInstallerPath;
                    myProcess.Start();
                    myProcess.WaitForExit();
                    var exitCode = myProcess.ExitCode;
                    if (exitCode == 0)
                    {
                        installResult = true;
                    }
                });
            }
            catch (Exception ex) 
            {
                IoC.Get<ILogManager>().SystemLogger.Error(ex.Message);
                IoC.Get<ILogManager>().Logger.Error(ex.Message);
                installResult = false;
            }
            return installResult;

        }
        /// <summary>
        /// Publishes the registry compiler path as a one-entry JSON list named Compiler. The list
        /// is written to the VCarEM environment folder, to a Teltadex folder under common
        /// application data, and to appPath when appPath is non-empty. A missing registry value is
        /// written as an empty path. Write errors are not caught and reach the caller.
        /// </summary>
        public void UpdateCompilerInfo(string appPath="")
        {
            List<Models.AppEnvironmentInfo> applist = new List<Models.AppEnvironmentInfo>();
            
            var compilerPath = RegistryKeyManager.Instance.GetCompilerPath();
            string vcarappEnvironmentPath = Path.Combine(TeltaDexTempHelper.GetTeltadexAppEnvironmentInfoPath("VCarEM"), "Envirments.json");
            string cachePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),"Teltadex");
            string cachePathFile = Path.Combine(cachePath,"Envirments.json");
            // The common-data folder is created here; the VCarEM folder was already created by the
            // helper call above.
            if (!Directory.Exists(cachePath))
            {
                Directory.CreateDirectory(cachePath);
            }
            Models.AppEnvironmentInfo compilerInfo = new Models.AppEnvironmentInfo() { EnvirmentName = "Compiler", EnvirmentPath = compilerPath ?? "" };
            applist.Add(compilerInfo);
            var json = JsonConvert.SerializeObject(applist);
            // Every copy receives the same serialized text and overwrites any earlier file.
            File.WriteAllText(vcarappEnvironmentPath, json);
            File.WriteAllText(cachePathFile, json);
            if (!string.IsNullOrEmpty(appPath))
            {
                File.WriteAllText(Path.Combine(appPath, "Envirments.json"), json);
            }
        }
        /// <summary>
        /// Accepts a downloaded installer only when its length equals the fixed byte count below.
        /// Any other size is treated as incomplete or stale: the file is deleted and false is
        /// returned, so the next download starts over. Returns false when no file exists.
        /// </summary>
        public bool CompilersCheckLocalFile() {
            if (File.Exists(EMCompilerInstallerPath)) {
                var fileinfo = new FileInfo(EMCompilerInstallerPath);
                var filesize = fileinfo.Length;
                long oldCompilerSize = 942524372;
                if (filesize == oldCompilerSize) {
                    return true;
                }
                File.Delete(EMCompilerInstallerPath);
                return false;
            }
            return false;
        }
        /// <summary>
        /// GetDirectories treats subfolderName as a search pattern, so it matches an exact name
        /// only when the name contains no wildcard characters.
        /// </summary>
        private bool ContainsSubfolder(DirectoryInfo parentFolder, string subfolderName)
        {
            return parentFolder.GetDirectories(subfolderName, SearchOption.TopDirectoryOnly).Length > 0;
        }
        /// <summary>
        /// Returns true when EMPath already holds all three named compiler folders at its top
        /// level. Otherwise it falls back to the registry compiler path. It returns true only when
        /// that folder exists and its CompilersMD5.json yields a non-empty list, which is stored in
        /// compilerInfos for CopyCompilersToEM.
        /// </summary>
        public bool CompilersCheck(string EMPath) {
           // EMPath must exist, because GetDirectories throws for a missing folder and nothing
           // here catches it.
           var currentPath= new DirectoryInfo(EMPath);
            bool result = true;
            // Stops at the first missing name; one absent folder is enough to send the check to
            // the registry.
            foreach (var name in compilersName) { 
                if(!ContainsSubfolder(currentPath, name))
                {
                    result = false; break;
                }
            }
            // This early true leaves compilerInfos unchanged, so it stays null if it was never
            // set.
            if (result)
            {return true;
            }

            //注册表检查
            var registerPath = RegistryKeyManager.Instance.GetCompilerPath();
            if (!string.IsNullOrEmpty(registerPath))
            {
                if (Directory.Exists(registerPath))
                {
                    var compilerInfo = GetCompilers(registerPath);
                    if (compilerInfo != null && compilerInfo.Count > 0)
                    {
                        compilerInfos = compilerInfo;
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return false;
            }
          
        }
        /// <summary>
        /// Checks existence only; unlike CompilersCheckLocalFile, it neither checks the size nor
        /// deletes anything.
        /// </summary>
        public bool CompilerInstallerCheck()
        {
            if (File.Exists(EMCompilerInstallerPath))
            {
                return true;
            }
            return false;

        }
        /// <summary>
        /// Extracts one zip per compilerInfos entry from compilersPath into emPath, updating the
        /// busy message with a 1-based counter. Returns false without touching emPath when
        /// compilersPath is missing. Any failure removes all three named compiler folders from
        /// emPath and returns false, with nothing thrown to the caller. This includes cancellation
        /// and a null compilerInfos.
        /// </summary>
        public async Task<bool> CopyCompilersToEM(string compilersPath, string emPath, Interface.IBusyIndicatorWindow vm, System.Threading.CancellationToken cancellationToken) {
            bool copyResult = false;

            if (Directory.Exists(compilersPath))
            {
                try
                {
                    await Task.Run(() =>
                    {
                        try
                        {
                            for (int i = 0; i < compilerInfos.Count; i++)
                            {
                                // Cancellation is checked between archives, not during one, so an
                                // extraction already in progress runs to the end.
                                cancellationToken.ThrowIfCancellationRequested();
                                var compiler = compilerInfos[i];

                                vm.BusyMessage = $"正在添加编译器......({i + 1}/{compilerInfos.Count})";
                                // A CompilersName of abc reads compilersPath\abc.zip. A missing
                                // archive makes ExtractCompilerZip throw, which starts the
                                // rollback.
                                var sourceZip = Path.Combine(compilersPath, compiler.CompilersName+".zip");
                                ExtractCompilerZip(sourceZip, emPath);
                            }
                            vm.BusyMessage = $"编译器添加完成";
                            // Holds the completion message for 3000 ms before success is reported.
                            Thread.Sleep(3000);
                            copyResult = true;
                        }
                        catch (Exception ex)
                        {
                            // Folders with the three known names are deleted whether or not this
                            // call created them. Folders moved aside by EMCompilersBackup
                            // beforehand are not affected.
                            copyResult = false;
                            vm.BusyMessage = "编译器添加失败:" + ex.Message;
                            vm.BusyMessage = "开始还原EM";
                            //还原EM刚下载的Compilers
                            foreach (var compilername in compilersName)
                            {
                                var desfolder = Path.Combine(emPath, compilername);
                                if (Directory.Exists(desfolder))
                                {
                                    Directory.Delete(desfolder, true);
                                }
                            }
                            vm.BusyMessage = "还原成功EM";
                            // Rethrown so the outer catch sees it. The outer catch runs the same
                            // removal again, which finds nothing left.
                            throw ex;
                        }

                    }, cancellationToken);
                }
                catch (Exception ex)
                {
                    // Also reached when the token is already cancelled before Task.Run starts the
                    // work. The exception is swallowed and copyResult stays false.
                    vm.BusyMessage = "编译器添加失败:" + ex.Message;
                    vm.BusyMessage = "开始还原EM";
                    foreach (var compilername in compilersName)
                    {
                        var desfolder = Path.Combine(emPath, compilername);
                        if (Directory.Exists(desfolder))
                        {
                            Directory.Delete(desfolder, true);
                        }
                    }
                    vm.BusyMessage = "还原成功EM";
                }
            }
            return copyResult;
        }
        /// <summary>
        /// Moves the three named compiler folders from emPath into a CompilersBackup folder beside
        /// it; with isRollback it moves them back. For example, emPath C:\Tools\EM uses
        /// C:\Tools\CompilersBackup. A root path has no parent and throws before the try. Errors
        /// during the moves are swallowed and give false, and moves already done stay in place.
        /// </summary>
        public async Task<bool> EMCompilersBackup(string emPath, bool isRollback = false) {
            bool backupResult=false;
            var emdir = new DirectoryInfo(emPath);
            string backupPath = Path.Combine(emdir.Parent.FullName, "CompilersBackup");
            if (!Directory.Exists(backupPath))
            {
                Directory.CreateDirectory(backupPath);
            }
            try
            {
                await Task.Run(() =>
                {
                    foreach (var name in compilersName)
                    {
                        // Only folders present in emPath are moved. Directory.Move throws if the
                        // backup already holds a folder of that name, which ends the loop with
                        // false.
                        if (!isRollback)
                        {
                            var srcdir = Path.Combine(emPath, name);
                            if (Directory.Exists(srcdir))
                            {
                                MoveCompilers(srcdir, Path.Combine(backupPath, name));
                            }
                        }
                        else
                        {
                            var desdir = Path.Combine(emPath, name);
                            // A name is restored only when emPath lacks it, so a folder extracted
                            // since the backup is kept and its backup copy stays where it is.
                            if (!Directory.Exists(desdir))
                            {
                                MoveCompilers(Path.Combine(backupPath, name), desdir);
                            }
                        }
                    }
                });
                backupResult = true;
            }
            catch (Exception ex)
            {
                backupResult = false;
            }
            return backupResult;

        }
        /// <summary>
        /// Returns true whenever it does not throw, including when srcdir is absent and nothing
        /// moves.
        /// </summary>
        public bool MoveCompilers(string srcdir, string desdir)
        {
            if (Directory.Exists(srcdir))
            {
                Directory.Move(srcdir, desdir);
            }
            return true;
        }
        /// <summary>
        /// When the archive is missing, throws with the localized not-found text followed by the
        /// path. CopyCompilersToEM relies on this exception to start its rollback.
        /// </summary>
        public void ExtractCompilerZip(string zipPath, string emPath)
        {
            
            if (File.Exists(zipPath))
            {
                ZipHelper.ExtractToDirectory(zipPath, emPath, false);
            }
            else
            {
                throw new Exception(Properties.Resources.Cannotfindfile +zipPath);
            }
        }
       private bool CheckCompilers(string compilersPath) {
            return false;
        }

        /// <summary>
        /// Reads CompilersMD5.json from the given folder. Returns null when the file is missing or
        /// the JSON is invalid, and logs the error in the invalid case. An empty JSON array gives
        /// an empty list, which CompilersCheck treats as failure.
        /// </summary>
        List<CompilerInfo> GetCompilers(string path) {
            List<CompilerInfo> result = null;
            var filePath = Path.Combine(path, "CompilersMD5.json");
            if (File.Exists(filePath))
            {
                try
                {
                    result = JsonConvert.DeserializeObject<List<CompilerInfo>>(File.ReadAllText(filePath));
                }
                catch (Exception ex)
                {
                    _log.Error(ex.Message);
                }
                
            }
            return result;
        }
        /// <summary>
        /// Fire-and-forget background fetch of the installer, tracked by the EMCompilers entry of
        /// the settings update list. An existing entry is resumed when it is neither finished nor
        /// downloading. Otherwise a new entry is added; if the local installer fails the size
        /// check, the latest version is downloaded, and if it passes, the entry is marked complete.
        /// Cancellation ends quietly. Web errors retry after five minutes and other errors after 30
        /// seconds, by calling this method again.
        /// </summary>
        public async void BackgroundDownloadCompilers(CancellationTokenSource cancellationToken=null) {
           
            try
            {
                // A live source is kept, so a caller's source is adopted only when none exists or
                // the old one was cancelled. With no argument, a new source is created.
                if (_backCanceltoken == null || _backCanceltoken.IsCancellationRequested)
                {
                    if (cancellationToken == null)
                    {
                        cancellationToken = new CancellationTokenSource();
                    }
                    _backCanceltoken = cancellationToken;
                }
               
                //app下载列表

                var setting = IoC.Get<MainSettingViewModel>();
              
                var info = setting.AppUpdateList.Where(p =>
                      p.Name == "EMCompilers").FirstOrDefault();
                if (info != null)
                {
                    // An entry already at 100 or already downloading is left alone, so repeated
                    // calls do not start a second download.
                    if (info.InstallProgress != 100 && info.IsDownloading == false)
                    {
                        info.IsDownloading = true;
                        await DownloadCompilersAsync(info, _backCanceltoken);
                    }
                }
                else
                {
                    VersionInfo latestVersion = null;
                    AppSoftwareInfo appinfo = new AppSoftwareInfo();
                    
                    if (!string.IsNullOrEmpty(VersionHelper.GetCurrentVersion()))
                    {

                        appinfo.SoftwareType = "EMCompilers";
                        appinfo.Branch.Name = "Master";
                        appinfo.Edition.Number = "0.0.1";
                        // The entry starts with placeholder version 1.0.0 and the Waiting label
                        // until the service supplies the real version.
                        info = new AppBackUpdateInfo();
                        info.Name = "EMCompilers";
                        info.Branch = "Master";
                        info.Version = "1.0.0";
                        info.DownloadLabel = Properties.Resources.Waiting ?? "";
                        // This check deletes a wrong-sized file, so a fresh download follows.
                        if (!CompilersCheckLocalFile())
                        {
                            Application.Current.Dispatcher.Invoke(() =>
                            {
                                setting.AppUpdateList.Add(info);
                                setting.UpdateShowList();
                            });
                            var vsinfo = _versionController.GetPublicVersionInfo(appinfo, 5000);
                            // When no versions are returned, the entry stays listed with the
                            // Waiting label and nothing is downloaded.
                            if (vsinfo?.data != null && vsinfo.data.versionInfo.Count > 0)
                            {
                                latestVersion = vsinfo.data.versionInfo.LastOrDefault();
                                info.Version = latestVersion.versionName;
                                info.VersionId = latestVersion.id;
                                info.IsDownloading = true;
                                await DownloadCompilersAsync(info, _backCanceltoken);
                                return;
                            }
                        }
                        else {
                            // A complete local installer is shown as finished at once, without any
                            // network call.
                            info.InstallProgress = 100;
                            info.DownloadLabel = Properties.Resources.NeedUpdate??"";
                            Application.Current.Dispatcher.Invoke(() =>
                            {
                                setting.AppUpdateList.Add(info);
                                setting.UpdateShowList();
                            });
                        }
                    }
                }
            }
            catch (OperationCanceledException)
            {
                // Covers cancellation through the shared token source, including cancellation from
                // CancelDownloadCompilers.
                return;
            }
            catch (WebException ex)
            {
                // The entry is marked as not downloading so that the retry's progress check can
                // start it again.
                var info = IoC.Get<MainSettingViewModel>().AppUpdateList.Where(p =>
                      p.Name == "EMCompilers").FirstOrDefault();
                if (info != null)
                {
                    info.IsDownloading = false;
                }
                // Thread.Sleep blocks the current thread for 5 × 60 × 1000 = 300000 ms; the retry
                // then reuses the current token source.
                System.Threading.Thread.Sleep(5 * 60 * 1000);
                BackgroundDownloadCompilers(_backCanceltoken);
                return;
            }
            catch (Exception ex)
            {
                var info = IoC.Get<MainSettingViewModel>().AppUpdateList.Where(p =>
                      p.Name == "EMCompilers").FirstOrDefault();
                if (info != null)
                {
                    info.IsDownloading = false;
                }
                // Same recovery as for web errors, but with a 30000 ms wait.
                System.Threading.Thread.Sleep(30 * 1000);
                BackgroundDownloadCompilers(_backCanceltoken);
                return;
            }

        }

        /// <summary>
        /// Downloads the installer for a list entry. An entry without a VersionId takes the newest
        /// listed version. An entry with an id looks up that version's MD5, and if no listed
        /// version matches, the MD5 stays empty. Progress is copied to the entry on the UI thread.
        /// The result is judged by InstallProgress reaching exactly 100, not by the downloader's
        /// events.
        /// </summary>
        private async Task DownloadCompilersAsync(AppBackUpdateInfo info, CancellationTokenSource cancellationToken)
        {
            info.DownloadLabel = Properties.Resources.Downloading ?? "";
            await Task.Run(async () =>
                    {

                        var updateDownloader = new UpdateDownloader(IoC.Get<MainViewModel>().WebUrlManager);
                        updateDownloader.ProgressChanged += (object sender, ProgressChangedEventArgs args) =>
                            {
                                Application.Current.Dispatcher.Invoke(() =>
                                {
                                    info.InstallProgress = args.Progress;
                                });
                            };

                        updateDownloader.Completed += (object sender, CompletedEventArgs args) =>
                            {
                                
                            };

                        updateDownloader.Canceled += (object sender, CancelEventArgs args) =>
                            {

                            };

                        updateDownloader.Error += (object sender, QUAREFEN.Common.Tool.Events.ErrorEventArgs args) =>
                            {

                            };
                        string fileMd5 = "";
                        AppSoftwareInfo appinfo = new AppSoftwareInfo();

                        appinfo.SoftwareType = "EMCompilers";
                        appinfo.Branch.Name = "Master";
                        appinfo.Edition.Number = "0.0.1";
                        var vsinfo = _versionController.GetPublicVersionInfo(appinfo, 5000);
                        // A failed or empty version query still leads to a download, using an
                        // empty MD5 and the entry's current VersionId.
                        if (vsinfo != null && vsinfo.data != null && vsinfo.data.versionInfo.Count > 0)
                        {
                            if (string.IsNullOrEmpty(info.VersionId))
                            {
                                var latestVersion = vsinfo.data.versionInfo.LastOrDefault();
                                info.Version = latestVersion.versionName;
                                info.VersionId = latestVersion.id;
                                fileMd5 = latestVersion.fileMd5;
                            }
                            else
                            {
                                var version = vsinfo.data.versionInfo.LastOrDefault(p => p.id == info.VersionId);
                                if (version != null)
                                {
                                    fileMd5 = version.fileMd5;
                                }
                            }
                        }

                        // The checkpoint folder is passed along, and the background token source
                        // cancels both this call and the Task.Run.
                        await updateDownloader.DownloadPublic(EMCompilerInstallerPath, fileMd5, info.VersionId, cancellationToken.Token, TeltaDexTempHelper.GetTeltaDexCheckpointDir());
                        // Below 100, the entry keeps IsDownloading set to true and keeps its
                        // Downloading label.
                        if (info.InstallProgress == 100)
                        {
                            info.DownloadLabel = Properties.Resources.NeedUpdate ?? "";
                            info.IsDownloading = false;
                        }

                    }, cancellationToken.Token);
        }
        /// <summary>
        /// Cancels the shared background token source whatever entry is passed. Does nothing when
        /// no background download has created a source.
        /// </summary>
        public void CancelDownloadCompilers(AppBackUpdateInfo info)
        {
           
             _backCanceltoken?.Cancel();
        }
       

    }
}
