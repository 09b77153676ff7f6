using System.Diagnostics;
using System.IO.Compression;
using System.Reflection;
using QUAREFEN.Common.Tool.Implementations;
using QUAREFEN.Common.Tool.WebAPI;
using TeltaDex.Managers;
using TeltaDex.Modules.MainWindow.ViewModels;
using TeltaDex.Modules.SubModules.RemoteApps.Apps.MRTD;
using TeltaDex.Modules.SubModules.RemoteApps.Apps.MRTD.Models;
using TeltaDex.Modules.SubModules.RemoteApps.Apps.MRTD.ViewModels;
using TeltaDex.Properties;
using TeltaDex.Tests.App;
using TeltaDex.Tests.Web;
using Xunit;
using User = TeltaDex.Modules.MainWindow.Models.User;

namespace TeltaDex.Tests.Mrtd;

/// <summary>
/// The MRTD page's jobs through MRTDActuator and its step dialogs against the stand-in RTPC host of
/// stubs/RTPC (this machine, set up once by setup.sh; reset-state.sh lays its state anew before each test). The page's own commands
/// end in WPF message boxes, so the tests start one step further in. They share /tmp/mrtd and the
/// host, so they run one at a time (collection "IoC").
/// </summary>
[Collection("IoC")]
public class MrtdJobTests : IClassFixture<WebPlatformFixture>
{
    private static readonly string Root = WebPlatformFixture.Root;
    private static readonly Dictionary<string, string> Env = File.ReadLines(Path.Combine(Root, "stubs", "RTPC", "rtpc.env"))
        .Where(l => !l.StartsWith('#') && l.Contains('=')).Select(l => l.Split('=', 2)).ToDictionary(p => p[0], p => p[1]);
    private const string InfoFile = "/opt/mrtd/SoftwareInfo.json";
    private static readonly string Downloads = $"/home/{Env["RTPC_USER"]}/Downloads/";
    private readonly WebPlatformFixture _web;

    public MrtdJobTests(WebPlatformFixture web)
    {
        _web = web;
        using var reset = Process.Start("bash", [Path.Combine(Root, "stubs", "RTPC", "reset-state.sh")]);
        Assert.True(reset.WaitForExit(30000) && reset.ExitCode == 0, "stubs/RTPC/reset-state.sh failed");
        if (Directory.Exists(Downloads))
            Directory.Delete(Downloads, true);
        // Reboot and DRTD restart waits read this; one second keeps them short.
        Directory.CreateDirectory(Path.Combine(Environment.CurrentDirectory, "Config"));
        File.WriteAllText(Path.Combine(Environment.CurrentDirectory, "Config", "RTPCReboot.config"), "{\"WaitingTime\":1}");
        TestIoC.Get<MRTDViewModel>();
    }

    [Fact]
    public void StatusJob_ReadsVersionAndWhichServicesRun()
    {
        File.WriteAllText(Path.Combine(Env["RTPC_STATE"], "drtd"), "inactive\n");

        var status = Actuator().GetRTPCStatus();

        Assert.Equal((Env["RTPC_MRTD_VERSION"], true, false), (status.RTPCVersion, status.MRTDStatus, status.DRTDStatus));
    }

    [Fact]
    public void SyncClockJob_SetsTheRtpcClockToThePcTime()
    {
        string message = "";

        Assert.True(Actuator().SyncRTPCTime(ref message));

        Assert.Equal(Resources.SyncSuccess, message);
        var set = DateTime.Parse(File.ReadAllText(Path.Combine(Env["RTPC_STATE"], "clock"))[..19]);
        Assert.InRange(set, DateTime.Now.AddSeconds(-10), DateTime.Now.AddSeconds(1));
    }

    [Fact]
    public async Task ClusterConfigJob_ReadsTheNodeConfigThenWritesItAndRestartsDrtd()
    {
        var actuator = Actuator();
        var read = actuator.GetOrCreateRTPCConfigInfo();
        Assert.Equal(("master", "rtpc", Env["RTPC_HOST"]), (read.nodeType, read.nodeName, read.masterIP));
        File.WriteAllText(Path.Combine(Env["RTPC_STATE"], "drtd"), "inactive\n");

        var steps = new RTPCConfigStatusViewModel(new RTPCConfigInfo { nodeType = "slave", nodeName = "node2", masterIP = "10.0.0.2" }, actuator);
        await TestWait.Until(() => steps.SelectStepIndex == 100, 20);

        Assert.Equal("重启完成，修改配置成功", steps.Message);
        read = actuator.GetOrCreateRTPCConfigInfo();
        Assert.Equal(("slave", "node2", "10.0.0.2"), (read.nodeType, read.nodeName, read.masterIP));
        Assert.Equal("active", State("drtd"));
    }

    [Fact]
    public async Task RebootJob_RebootsAndWaitsTheConfiguredTimeForTheRtpc()
    {
        var before = DateTime.UtcNow.AddSeconds(0.5); // the reboot runs a second after the dialog opens

        var steps = new RTPCRebootStatusViewModel(Actuator());
        await TestWait.Until(() => steps.SelectStepIndex == 100, 20);

        Assert.Equal(Resources.RebootDone, steps.Message);
        Assert.True(File.GetLastWriteTimeUtc(Path.Combine(Env["RTPC_STATE"], "mrtd")) >= before, "reboot did not run");
        await TestWait.Until(() => State("mrtd") == "active" && State("drtd") == "active", 5);
    }

    [Fact]
    public async Task VersionCheck_ComparesTheChosenVersionWithTheRtpcs()
    {
        Assert.Equal(0, await Actuator(v: Version(Env["RTPC_MRTD_VERSION"])).GetVersionCheckResult());
        Assert.Equal(1, await Actuator(v: Version("1.2.0")).GetVersionCheckResult());
        Assert.Equal(-1, await Actuator(v: Version("0.9.0")).GetVersionCheckResult());
        Assert.Equal(-1, await Actuator().GetVersionCheckResult("/any/offline.zip"));
    }

    [Fact]
    public async Task OnlineUpdateJob_UploadsInstallsRebootsAndChecksThePlatformsNewestMrtd()
    {
        var version = await PlatformPackage();
        var steps = TestIoC.New<RTPCUpdateStatusViewModel>();

        // The reboot wait is the configured one, so the RTPC is tried at once, not after 29 s of 180.
        // One app to adapt, which the package has no files for: its error stays in view at the end.
        TestIoC.Get<MRTDViewModel>().IsUpdateApp = true;
        Assert.False(await PasswordShownWhile(Actuator(v: version).StartUpdate(steps, new CancellationTokenSource(), updateApps: ["VCarEA"]).WaitAsync(TimeSpan.FromSeconds(25))),
            "the sudo password stood in a command line on the RTPC");

        Assert.Equal(($"VCarEA {AppResources.UpdateErrorText}：{AppResources.UpdateErrorText}", 100), (steps.Message, steps.SelectStepIndex));
        Assert.Contains($"\"number\":\"{version.versionName}\"", File.ReadAllText(InfoFile));
        Assert.True(File.Exists(Downloads + "mrtd-install-" + version.versionName));
        Assert.Equal(("active", "active"), (State("mrtd"), State("drtd")));
    }

    /// <summary>Offline update from a local package: a wrong login password is reported by the upload as a
    /// device validation error (not later as an install failure), a refused sudo stops the install; the RTPC
    /// keeps its version either way.</summary>
    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public async Task OfflineUpdateJob_FailedUploadOrInstallIsReportedAndChangesNothing(bool wrongLogin)
    {
        string package = Path.Combine(Directory.CreateTempSubdirectory("mrtd-offline").FullName, "rtpc.zip");
        using (var zip = ZipFile.Open(package, ZipArchiveMode.Create))
            zip.CreateEntryFromFile(Path.Combine(Root, "stubs", "RTPC", "mrtd-install-template.sh"), "mrtd/mrtd-install-1.3.0");
        var steps = TestIoC.New<RTPCUpdateStatusViewModel>();

        await Actuator(wrongLogin ? "wrong" : null, wrongLogin ? null : "wrong").StartUpdate(steps, new CancellationTokenSource(), package).WaitAsync(TimeSpan.FromSeconds(30));

        string error = wrongLogin ? Resources.DeviceValidationError : AppResources.UpdateErrorText;
        Assert.Equal($"{AppResources.UpdateErrorText}:{AppResources.InstallErrorText}:{error}", steps.Message);
        Assert.Equal(!wrongLogin, File.Exists(Downloads + "mrtd-install-1.3.0"));
        Assert.Contains($"\"number\":\"{Env["RTPC_MRTD_VERSION"]}\"", File.ReadAllText(InfoFile));

        // A package that can't be unpacked (a file left from an interrupted update is in the way) is the user's and stays.
        if (!wrongLogin)
        {
            Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "mrtd"));
            File.WriteAllText(Path.Combine(Path.GetTempPath(), "mrtd", "mrtd-install-1.3.0"), "");
            await Actuator().StartUpdate(TestIoC.New<RTPCUpdateStatusViewModel>(), new CancellationTokenSource(), package).WaitAsync(TimeSpan.FromSeconds(30));
            Assert.True(File.Exists(package));
        }
        Directory.Delete(Path.GetDirectoryName(package)!, true);
    }

    [Fact]
    public async Task AppAdaptationJob_FetchesAndUnpacksThePackageAndRefusesAnAppItHasNoFilesFor()
    {
        var version = await PlatformPackage();
        var actuator = new MRTDActuator(version, TestIoC.Get<MRTDUpdateViewModel>());

        var error = await Assert.ThrowsAsync<Exception>(() => actuator.UpdateSingleApp("VCarEA"));

        Assert.Equal(AppResources.UpdateErrorText, error.Message);
        Assert.Contains("\"VCarEM\"", File.ReadAllText(Path.Combine(Path.GetTempPath(), "mrtd", "windows", "UpdateDetails.json")));
        Directory.Delete(Path.Combine(Path.GetTempPath(), "mrtd"), true);
    }

    [Fact]
    public void InputChecks_ShowTheFirstMissingOrInvalidField()
    {
        var check = typeof(MRTDViewModel).GetMethod("UpdateLoginInfoCheck", BindingFlags.NonPublic | BindingFlags.Instance)!;
        string Check(string user, string password, string sudo, string ip, bool needSudo = true)
        {
            var page = TestIoC.New<MRTDViewModel>();
            (page.UserName, page.Password, page.SudoPassword, page.IpAddress) = (user, password, sudo, ip);
            try { check.Invoke(page, [needSudo]); return null; }
            catch (TargetInvocationException e) { return e.InnerException!.Message; }
        }

        Assert.Equal(Resources.UsernameNotEmpty, Check("", "p", "s", "127.0.0.1"));
        Assert.Equal(Resources.PasswordNotEmpty, Check("u", "", "s", "127.0.0.1"));
        Assert.Equal(Resources.SudopasswordNotEmpty, Check("u", "p", "", "127.0.0.1"));
        Assert.Null(Check("u", "p", "", "127.0.0.1", needSudo: false));
        Assert.Equal(Resources.IpNotEmpty, Check("u", "p", "s", " "));
        Assert.Equal(Resources.IpNotValide, Check("u", "p", "s", "256.1.1.1"));
    }

    [Fact]
    public async Task WrongSudoPassword_FailsConfigWriteAndReboot()
    {
        var actuator = Actuator(sudo: "wrong");

        var write = Assert.Throws<Exception>(() => actuator.UpdateRTPCConfigInfo(new RTPCConfigInfo { nodeType = "simple", nodeName = "n" }, TestIoC.New<RTPCConfigStatusViewModel>()));
        Assert.Equal("修改RTPC配置失败,请检查Sudo密码是否正确", write.Message);
        var reboot = new RTPCRebootStatusViewModel(actuator);
        await TestWait.Until(() => reboot.SelectStepIndex == 1, 20);
        Assert.Equal(Resources.RestartError, reboot.Message);
        Assert.Contains("\"nodeType\":\"master\"", File.ReadAllText("/opt/mrtd/rtpcConfig.json"));
    }

    private static MRTDActuator Actuator(string password = null, string sudo = null, SoftwareVersion v = null)
        => new(Env["RTPC_USER"], password ?? Env["RTPC_PASSWORD"], sudo ?? Env["RTPC_PASSWORD"], Env["RTPC_HOST"], v);

    private static SoftwareVersion Version(string name) => new() { versionId = "v" + name, versionName = name, branch = "Master" };

    private static string State(string unit) => File.ReadAllText(Path.Combine(Env["RTPC_STATE"], unit)).Trim();

    /// <summary>Whether the sudo password stood in any process's command line on the RTPC (this machine) while the job ran.</summary>
    private static async Task<bool> PasswordShownWhile(Task job)
    {
        var watch = Task.Run(() =>
        {
            while (!job.IsCompleted)
                foreach (string cmdline in Directory.GetDirectories("/proc").Select(d => Path.Combine(d, "cmdline")))
                    try { if (File.ReadAllText(cmdline).Contains(Env["RTPC_PASSWORD"])) return true; } catch (IOException) { }
            return false;
        });
        await job;
        return await watch;
    }

    /// <summary>
    /// The platform's newest MRTD version, read from a login here (the app's WebPlatformHelper takes the main window,
    /// which the test host can't load), its package fetched to where the app's download puts it. The app's own
    /// download reports progress on the WPF dispatcher, which the test host lacks; finding the file, it
    /// logs in and skips the download.
    /// </summary>
    private async Task<SoftwareVersion> PlatformPackage()
    {
        var main = TestIoC.Get<MainViewModel>();
        main.WebUrlManager = _web.Url();
        main.LoginedUser = new User { LoginUserName = "demo", LoginPassword = "demo123" };
        var login = new LoginController { WebUrl = main.WebUrlManager };
        var mrtd = login.Login("demo", "demo123")!.data!.user!.softwares.Single(s => s.name == "MRTD");
        var version = mrtd.versions.Last();
        version.branch = mrtd.branch;
        string zip = Path.Combine(TeltaDexTempHelper.GetTeltaDexTemp(), "MRTD", version.branch, $"mrtd_{version.versionName}.zip");
        if (File.Exists(zip))
            File.Delete(zip);
        await new UpdateDownloader(main.WebUrlManager).ResumableDownloadStart(zip, version.versionId, login.Token, TeltaDexTempHelper.GetTeltaDexCheckpointDir(), CancellationToken.None);
        return version;
    }
}
