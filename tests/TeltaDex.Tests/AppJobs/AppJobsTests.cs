/*
 * Runs the main window's jobs without a UI: the favourites on the home page, the latest-version
 * lookup, the install dialogs and their path checks, the start and uninstall scripts, replacing
 * and rolling back an update, the launcher update download and the compiler install. View models
 * and the actuator are made without their constructors through TestIoC, and only the fields each
 * path reads are set. Session puts a MainViewModel holding the login into the shared IoC, where
 * the code under test finds it. Private methods are called by name through Call, so any exception
 * they throw arrives wrapped in TargetInvocationException.
 */
using System.Collections.ObjectModel;
using System.IO.Compression;
using System.Reflection;
using QUAREFEN.Common.Tool.Helpers;
using QUAREFEN.Common.Tool.Implementations;
using QUAREFEN.Common.Tool.WebAPI;
using TeltaDex.Managers;
using TeltaDex.Managers.Interfaces;
using TeltaDex.Modules;
using TeltaDex.Modules.MainWindow.Models;
using TeltaDex.Modules.MainWindow.ViewModels;
using TeltaDex.Modules.Settings.ViewModels;
using TeltaDex.Modules.SubModules.Apps.ViewModels;
using TeltaDex.Modules.Update;
using TeltaDex.Properties;
using TeltaDex.Tests.App;
using TeltaDex.Tests.Web;
using Xunit;
using User = TeltaDex.Modules.MainWindow.Models.User;
using VersionInfo = QUAREFEN.Common.Tool.WebAPI.VersionInfo;

namespace TeltaDex.Tests.AppJobs;

/// <summary>
/// The main window's jobs as far as they run without WPF and the registry: the view models and
/// actuator are made without their constructors (those build images and read the registry) and
/// given only the members each path reads; the platform is the stand-in.
/// </summary>
[Collection("IoC")]
public class AppJobsTests : IClassFixture<WebPlatformFixture>
{
    /// <summary>
    /// The fixture is shared by all tests in the class. It gives the platform's address, optionally
    /// on another port, and fresh working folders.
    /// </summary>
    private readonly WebPlatformFixture web;

    /// <summary>
    /// xUnit makes a new instance for each test, so this constructor sets up the IoC before every
    /// test.
    /// </summary>
    public AppJobsTests(WebPlatformFixture web)
    {
        this.web = web;
        // The loggers the actuator and helpers take from IoC.
        TestIoC.Get<ILogManager>();
    }

    /// <summary>
    /// Includes non-public members so that private methods can be reached.
    /// </summary>
    private const BindingFlags Any = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

    /// <summary>
    /// Looks the method up by name alone, so an overloaded name makes GetMethod throw
    /// AmbiguousMatchException. Out parameters are written back into the args array.
    /// </summary>
    private static object? Call(object target, string method, params object?[] args) => target.GetType().GetMethod(method, Any)!.Invoke(target, args);

    /// <summary>The shared MainViewModel as the login leaves it: web address, login controller and session user.</summary>
    private MainViewModel Session(string user = "demo", string password = "demo123", int? port = null)
    {
        // Registers a new instance each time and replaces the earlier one, so a test can switch
        // the login part-way through, as the latest-version test does.
        var main = TestIoC.Use(TestIoC.New<MainViewModel>());
        // Without a port the fixture's own address is used; a free port has nothing listening on
        // it, so requests to it fail.
        main.WebUrlManager = web.Url(port);
        main.LoginController = new LoginController { WebUrl = main.WebUrlManager };
        main.LoginedUser = new User { Name = user, LoginUserName = user, LoginPassword = password };
        return main;
    }

    private static Function App(string title)
    {
        var function = new Function();
        // Sets Title through reflection, which reaches the setter even where it isn't public.
        typeof(Function).GetProperty(nameof(Function.Title))!.SetValue(function, title);
        return function;
    }

    /// <summary>A shell script under a Windows script's name: the app runs it the same way.</summary>
    private static void Script(string path, string body)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        File.WriteAllText(path, "#!/bin/sh\n" + body + "\n");
        // The owner gets read, write and execute rights so that the OS can run the script through
        // its shebang line. SetUnixFileMode is not supported on Windows, so these tests need a
        // Unix host.
        File.SetUnixFileMode(path, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
    }

    [Fact]
    public void HomeFavourites_SavedOrderFirst_UnknownSkipped_ToppedUpToFour_DefaultIsFirstFour()
    {
        string dir = web.Dir();
        // The real HomeViewModel is registered so that updateHomePageFunctions can find it through
        // IoC and fill its list.
        var home = TestIoC.Use(new HomeViewModel());
        var main = TestIoC.Use(TestIoC.New<MainViewModel>());
        TestIoC.Set(main, "localPath", dir);
        // The installed apps, in order; the favourites are taken only from these.
        TestIoC.Set(main, "_userFunctions", new[] { "A", "B", "C", "D", "E" }.Select(App).ToList());

        // With no favourites file, the result is the first four installed apps.
        main.updateHomePageFunctions();
        Assert.Equal(["A", "B", "C", "D"], home.FavouriteFunctions.Select(f => f.Title));

        // E and B keep their saved order and Gone is dropped because it isn't installed. The list
        // is then topped up from the installed apps not yet in it, so A and C are added to reach
        // four.
        File.WriteAllText(Path.Combine(dir, "FavouriteFunctions.json"), """[{"AppName":"E"},{"AppName":"Gone"},{"AppName":"B"}]""");
        main.updateHomePageFunctions();
        Assert.Equal(["E", "B", "A", "C"], home.FavouriteFunctions.Select(f => f.Title));

        // With fewer than four installed nothing is topped up.
        TestIoC.Set(main, "_userFunctions", new[] { "A", "B", "C" }.Select(App).ToList());
        File.WriteAllText(Path.Combine(dir, "FavouriteFunctions.json"), """[{"AppName":"C"}]""");
        main.updateHomePageFunctions();
        Assert.Equal(["C"], home.FavouriteFunctions.Select(f => f.Title));
    }

    [Fact]
    public void AppDetails_LatestVersionIsBranchAndNewestVersionOfTheSessionLogin_EmptyOrNullWhenItCannotBeHad()
    {
        Session();
        var actuator = TestIoC.New<AppActuator>();
        TestIoC.Set(actuator, "_appInfo", new SoftwareInfo { name = "VCarEM" });
        // The result is a resource label, then Master_1.1.0, which is the branch and newest
        // version the platform returns for this app.
        string latest = actuator.GetLatestVersion();
        Assert.Equal($"{AppResources.LatestVersion}：Master_1.1.0", latest);

        // Passing MRTD gives another label and the version alone, without a branch.
        Assert.Equal($"{AppResources.MRTLatestVersion}：1.2.0", actuator.GetLatestVersion("MRTD"));
        // An app the platform doesn't know gives an empty string, and so does a login that fails.
        Assert.Equal("", actuator.GetLatestVersion("NoSuchApp"));
        Session(password: "wrong");
        Assert.Equal("", actuator.GetLatestVersion());
        Session(port: WebPlatformFixture.FreePort());
        // When the platform can't be reached at all, the result is null rather than empty.
        Assert.Null(actuator.GetLatestVersion());
    }

    [Fact]
    public void InstallDialogs_OnlineAndOffline_RefreshTheAppFromTheSessionLogin_AndPreselectTheNewestVersion()
    {
        Session();
        // Using dynamic lets one loop body reach both dialog types' members by name.
        foreach (dynamic dialog in new object[] { TestIoC.New<InstallSettingViewModel>(), TestIoC.New<OfflineInstallSettingViewModel>() })
        {
            // No constructor ran, so each collection the path reads is set here.
            TestIoC.Set(dialog, "_softwareInfo", new SoftwareInfo { name = "VCarEM" });
            TestIoC.Set(dialog, "_softwareVersions", new ObservableCollection<SoftwareVersion>());
            TestIoC.Set(dialog, "_branchs", new ObservableCollection<string>());
            TestIoC.Set(dialog, "_versionInfos", new Dictionary<string, List<SoftwareVersion>>());
            // The order matters: the dialog first reloads the app from the session login, and only
            // then builds the branches and versions, newest first, and preselects the newest.
            Call(dialog, "UpdateSoftwareInfo");
            Call(dialog, "InitVersions");
            Assert.Equal(["Master"], (IEnumerable<string>)dialog.Branchs);
            Assert.Equal(["1.1.0", "1.0.0"], ((IEnumerable<SoftwareVersion>)dialog.SoftwareVersions).Select(v => v.versionName));
            Assert.Equal("em-110", dialog.SelectedVersion.versionId);
        }
    }

    [Fact]
    public void InstallPaths_MustBeSetWithoutChineseOrWhitespace_InstallFolderAtMostSevenLevels()
    {
        foreach (object dialog in new object[] { TestIoC.New<InstallSettingViewModel>(), TestIoC.New<OfflineInstallSettingViewModel>() })
            foreach (var (path, text) in new[] { ("", AppResources.PathNotNull), (@"D:\软件", AppResources.PathNoChinese),
                                                 (@"D:\My Apps", AppResources.PathNoSpace), (@"D:\Apps", "") })
            {
                // The second slot receives the out message. An empty message means the path
                // passed, and the method returns true only in that case.
                object?[] args = [path, null];
                Assert.Equal(text == "", Call(dialog, "savePathCheck", args));
                Assert.Equal(text, args[1]);
            }
        var install = TestIoC.New<InstallSettingViewModel>();
        // With a limit of 8, a path of seven segments counting the drive passes, and one more
        // segment fails.
        Assert.True((bool)Call(install, "IsPathWithinDepthLimit", @"C:\a\b\c\d\e\f", 8)!);
        Assert.False((bool)Call(install, "IsPathWithinDepthLimit", @"C:\a\b\c\d\e\f\g", 8)!);
    }

    [Fact]
    public void StartApp_BeforeStartScriptRunsInTheScriptFolderFirst_ThenTheAppStartsInItsFolderWithItsArgs()
    {
        string app = Path.Combine(web.Dir(), "VCarEM"), exe = Path.Combine(app, "VCarEM.exe");
        // The script writes its working folder into before.txt, one level up in the app folder, so
        // the next line can check that it ran from the Script folder.
        Script(Path.Combine(app, "Script", "BeforeStart.bat"), "pwd > ../before.txt");
        // The fake exe writes its arguments only if before.txt exists in its working folder, so
        // started.txt shows both the order of the steps and the folder the app ran in.
        Script(exe, "test -f before.txt && echo \"$@\" > started.txt");
        var scripts = new AppScriptManager(app);
        scripts.BeforeStart();
        Assert.Equal(Path.Combine(app, "Script"), File.ReadAllText(Path.Combine(app, "before.txt")).Trim());
        // Starts the app with the app folder as its working folder, so the script's relative file
        // names resolve there.
        using var started = StartAppUtility.ExecuteProcessUnElevated(exe, "-p demo", app)!;
        started.WaitForExit();
        Assert.Equal("-p demo", File.ReadAllText(Path.Combine(app, "started.txt")).Trim());
    }

    [Fact]
    public void Uninstall_RunsBeforeUninstall_DeletesTheFolderWithProgressTo100()
    {
        string root = web.Dir(), app = Path.Combine(root, "VCarEM");
        // The marker goes two levels up from the Script folder, to the root outside the app
        // folder, so that it outlives the deletion.
        Script(Path.Combine(app, "Script", "BeforeUninstall.bat"), "touch ../../uninstalled");

        new AppScriptManager(app).BeforeUninstall();
        Assert.True(File.Exists(Path.Combine(root, "uninstalled")));
        var progress = new List<double>();
        // Returns the files that could not be deleted because they were locked, and reports the
        // percentage done through the callback.
        var locked = (List<string>)Call(TestIoC.New<AppActuator>(), "DeleteDirectorySkipLocked", app, (Action<double>)progress.Add)!;
        Assert.Empty(locked);
        Assert.False(Directory.Exists(app));
        // Comparing the list with its sorted copy checks that progress never goes backwards.
        Assert.Equal(progress.Order(), progress);
        Assert.Equal(100, progress[^1]);
    }

    [Fact]
    public async Task Update_ReplacesTheFolderKeepingABackup_RollBackRestoresIt_AFailedReplaceRestoresAtOnce()
    {
        string root = web.Dir(), app = Path.Combine(root, "VCarEM"), package = Path.Combine(root, "VCarEM_em-110.zip");
        Directory.CreateDirectory(app);
        File.WriteAllText(Path.Combine(app, "version.txt"), "1.0.0");
        string source = Directory.CreateDirectory(Path.Combine(root, "src", "VCarEM")).FullName;
        File.WriteAllText(Path.Combine(source, "version.txt"), "1.1.0");
        // The zip is made from src without its base folder, so its entries sit under VCarEM/,
        // holding version 1.1.0.
        ZipFile.CreateFromDirectory(Path.GetDirectoryName(source)!, package);
        var actuator = TestIoC.New<AppActuator>();
        string Version() => File.ReadAllText(Path.Combine(app, "version.txt"));

        // The temp root is a sibling folder, the app's path plus .update_tmp.
        string temp = (string)Call(actuator, "CreateUpdateTempRoot", app)!;
        Assert.Equal(app + ".update_tmp", temp);
        await new ZipExtractController().ExtractToDirectoryWithProgress(package, temp, true);
        string extracted = (string)Call(actuator, "ResolveExtractedAppDir", temp, "VCarEM")!;
        Assert.Equal(Path.Combine(temp, "VCarEM"), extracted);
        // The replace step moves the old folder to app.backup, moves the extracted folder in and
        // removes the temp root.
        await (Task)Call(actuator, "ReplaceWithBackupAsync", app, extracted, temp)!;
        Assert.Equal("1.1.0", Version());
        Assert.False(Directory.Exists(temp));
        Assert.True(Directory.Exists(app + ".backup"));

        // A failure after the replacement (e.g. in AfterInstall) rolls back to the backup.
        Assert.True(await (Task<bool>)Call(actuator, "RollBackAsync", app)!);
        // The rollback moves the backup back into place and returns true. Afterwards no backup is
        // left.
        Assert.Equal("1.0.0", Version());
        Assert.False(Directory.Exists(app + ".backup"));

        // A replacement that fails puts the old folder back before the error goes on.
        temp = (string)Call(actuator, "CreateUpdateTempRoot", app)!;
        // A source folder that doesn't exist raises DirectoryNotFoundException. The old folder is
        // already back in place and the temp root is gone, so there is no backup for
        // RemoveBackUpAsync to remove.
        var error = await Assert.ThrowsAsync<TargetInvocationException>(() => (Task)Call(actuator, "ReplaceWithBackupAsync", app, Path.Combine(temp, "missing"), temp)!);
        Assert.IsType<DirectoryNotFoundException>(error.InnerException);
        Assert.Equal("1.0.0", Version());
        Assert.False(Directory.Exists(temp));
        Assert.False(await (Task<bool>)Call(actuator, "RemoveBackUpAsync", app)!);

        // A failure to move the installed folder aside (here a file is in the backup's place) leaves it installed.
        File.WriteAllText(app + ".backup", "");
        await Assert.ThrowsAsync<TargetInvocationException>(() => (Task)Call(actuator, "ReplaceWithBackupAsync", app, extracted, temp)!);
        Assert.Equal("1.0.0", Version());
    }

    [Fact]
    public void Update_ExtractedFolderIsTheAppsName_ElseTheOnlyFolder_ElseTheTempRoot()
    {
        var actuator = TestIoC.New<AppActuator>();
        string temp = Directory.CreateDirectory(Path.Combine(web.Dir(), "VCarEM.update_tmp")).FullName;
        File.WriteAllText(Path.Combine(temp, "softwareInfo.json"), "{}");
        // The temp root holds only a file and no folders, so the temp root itself is the extracted
        // folder.
        Assert.Equal(temp, Call(actuator, "ResolveExtractedAppDir", temp, "VCarEM"));
        string only = Directory.CreateDirectory(Path.Combine(temp, "VCarEM_1.1.0")).FullName;
        // A single folder, even one not named after the app, is taken as the extracted folder.
        Assert.Equal(only, Call(actuator, "ResolveExtractedAppDir", temp, "VCarEM"));
    }

    [Fact]
    public async Task LauncherUpdate_ForcedOfferSetsIsForceUpdate_InstallerDownloadsAndItsRecordIsRemoved()
    {
        var main = Session();
        var manager = new TeltaDexUpdateManager();
        // The offer comes from the platform for the session login. It is a forced one, so it also
        // sets IsForceUpdate on the shared MainViewModel.
        var offer = manager.TeltadexVersionCheck()!;
        Assert.Equal(("1.0.0", "2.0.0"), (VersionHelper.GetCurrentVersion(), offer.versionName));
        Assert.True(main.IsForceUpdate);

        var settings = TestIoC.New<MainSettingViewModel>();
        string installer = Path.Combine(web.Dir(), $"TeltadexUpdate_{offer.versionName}.exe");
        // The settings page gets its download messages and its IsDownloading flag from this call.
        await manager.TryDownloadInstaller(offer, installer, new CancellationTokenSource(), settings);
        Assert.True(File.Exists(installer));
        Assert.Equal(("下载完成", false), (settings.DownloadMessage, settings.IsDownloading));
        // Once the download has finished, its entry in the download record is removed.
        Assert.Null(DownloadRecorderHelper.GetRecorderInfo(TeltaDexTempHelper.GetTeltaDexDownloadRecordFilePath(), "TeltaDexInstaller"));
    }

    [Fact]
    public async Task LauncherUpdate_CanceledDownloadReportsAndRaises_AMissingPackageIsAnUpdateError()
    {
        Session();
        var settings = TestIoC.New<MainSettingViewModel>();
        settings.IsDownloading = true;
        var offer = new VersionInfo { id = "td-200", fileMd5 = "" };
        using var canceled = new CancellationTokenSource();
        // The token is cancelled before the download starts. ThrowsAnyAsync also accepts derived
        // types such as TaskCanceledException.
        canceled.Cancel();
        await Assert.ThrowsAnyAsync<OperationCanceledException>(() =>
            new TeltaDexUpdateManager().TryDownloadInstaller(offer, Path.Combine(web.Dir(), "x.exe"), canceled, settings));
        // Even when the download is cancelled, the message is set and IsDownloading is reset to
        // false.
        Assert.Equal(("下载取消", false), (settings.DownloadMessage, settings.IsDownloading));

        // A package the platform doesn't have is an update error on the settings page.
        TestIoC.Set(settings, "_teltadexcancellationTokenSource", new CancellationTokenSource());
        await settings.StartUpdate(new VersionInfo { id = "nope", fileMd5 = "" }, Path.Combine(web.Dir(), "y.exe"));
        // StartUpdate does not throw here: the failure ends up in DownloadErrorMessage, made from
        // two resources joined by a colon.
        Assert.Equal(Resources.UpdateErrorText + ":" + QUAREFEN.Common.Tool.Properties.Resources.NoInstallerDataText, settings.DownloadErrorMessage);
    }

    [Fact]
    public async Task Compilers_FoundInTheAppFolder_PartialInstallerDiscarded_InstalledWhenTheInstallerExitsWith0()
    {
        var helper = new CompilersHelper(web.Url());
        string em = web.Dir();
        // The three compiler folders the check looks for in the app folder.
        foreach (string name in new[] { "gcc-arm-9.2-2019.12-mingw-w64-i686-aarch64-none-linux-gnu", "x86_64-8.1.0-release-win32-seh-rt_v6-rev0", "x86_64-pc-linux-gnu" })
            Directory.CreateDirectory(Path.Combine(em, name));
        Assert.True(helper.CompilersCheck(em));

        // Only the full-size installer counts as downloaded; another file is thrown away.
        string installer = Path.Combine(TeltaDexTempHelper.GetTeltaDexAppInstallPackageDir("EMCompilers", "Master"), "EMComplier.exe");
        // A file that is too small to be the full installer is not counted as downloaded and is
        // deleted.
        File.WriteAllText(installer, "part");
        Assert.False(helper.CompilersCheckLocalFile());
        Assert.False(File.Exists(installer));

        // There is no installer at all now, so the install fails. After that, only an installer
        // that exits with 0 counts as installed.
        Assert.False(await helper.InstallCompilers());
        Script(installer, "exit 3");
        Assert.False(await helper.InstallCompilers());
        Script(installer, "exit 0");
        Assert.True(await helper.InstallCompilers());
        // The package folder is in the shared temp root, so the installer is removed.
        File.Delete(installer);
    }
}
