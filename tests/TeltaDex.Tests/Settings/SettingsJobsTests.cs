using System.Collections.ObjectModel;
using System.Net;
using System.Net.Sockets;
using QUAREFEN.Common.Tool.WebAPI;
using TeltaDex.Managers;
using TeltaDex.Managers.Interfaces;
using TeltaDex.Modules;
using TeltaDex.Modules.MainWindow.Models;
using TeltaDex.Modules.MainWindow.ViewModels;
using TeltaDex.Modules.Settings;
using TeltaDex.Modules.Settings.Helpers;
using TeltaDex.Modules.Settings.Models;
using TeltaDex.Modules.Settings.ViewModels;
using TeltaDex.Modules.Settings.Views;
using TeltaDex.Modules.SubModules.RemoteApps.Apps.MRTD.ViewModels;
using TeltaDex.Properties;
using TeltaDex.Tests.App;
using TeltaDex.Tests.Web;
using Xunit;

namespace TeltaDex.Tests.Settings;

/// <summary>The settings page's jobs without their windows: the view models and helpers their buttons reach.</summary>
[Collection("IoC")]
public class SettingsJobsTests
{
    private static readonly string Temp = TeltaDexTempHelper.GetTeltaDexTemp();

    /// <summary>
    /// Nothing is updating: the user has no apps, the RTPC and the launcher are idle. AppDetailViewModel (an app's
    /// download state and record) cannot be loaded without WPF, so the reset's repair step, which clears the apps'
    /// records, is not run here; its status check is.
    /// </summary>
    private static void Idle()
    {
        TestIoC.Get<AppsViewModel>().MyFunctions = new ObservableCollection<Function>();
        TestIoC.Get<MRTDViewModel>().IsBusy = false;
        TestIoC.Get<MainSettingViewModel>().IsDownloading = false;
    }

    [Fact]
    public void AutoUpdateAndBackgroundDownload_AreSavedInAppSettings()
    {
        var settings = TestIoC.Get<MainSettingViewModel>();
        try
        {
            settings.TeltadexAutoUpdate = false;
            settings.IsDownloadAppBackground = true;
            AppSettings.Default.Reload();
            Assert.False(AppSettings.Default.TeltadexAutoUpdate);
            Assert.True(AppSettings.Default.AppUpdateBackground);
        }
        finally
        {
            settings.TeltadexAutoUpdate = true;
            settings.IsDownloadAppBackground = false;
        }
    }

    [Fact]
    public void UpdateChecks_PassWhenIdle_FailWithTheirReasonWhileTheRtpcOrTheLauncherIsBusy()
    {
        Idle();
        string message = "kept";
        Assert.True(UpdateHelper.AppUpdateCheck(ref message) && UpdateHelper.RTPCUpdateCheck(ref message) && UpdateHelper.TeltadexUpdateCheck(ref message));
        Assert.Equal("kept", message);

        TestIoC.Get<MRTDViewModel>().IsBusy = true;
        Assert.False(UpdateHelper.RTPCUpdateCheck(ref message));
        Assert.Equal(SettingResources.RTPCUpdateingErrorText, message);

        TestIoC.Get<MainSettingViewModel>().IsDownloading = true;
        Assert.False(UpdateHelper.TeltadexUpdateCheck(ref message));
        Assert.Equal(SettingResources.TeltadexUpdagingErrorText, message);
        Idle();
    }

    [Fact]
    public async Task CleanCache_DeletesAppPackagesAndTheMrtdCache_KeepsCheckpoints()
    {
        Idle();
        string package = Path.Combine(TeltaDexTempHelper.GetTeltaDexAppInstallPackageDir("SettingsTestApp", "Master"), "SettingsTestApp_1.zip");
        string mrtd = Directory.CreateDirectory(Path.Combine(Temp, "MRTD")).FullName;
        File.WriteAllText(package, "zip");
        File.WriteAllText(Path.Combine(mrtd, "mrtd.deb"), "deb");
        string checkpoints = TeltaDexTempHelper.GetTeltaDexCheckpointDir();

        var clean = new CleanCacheViewModel();
        clean.StartCleanUp();
        Assert.False(clean.IsCleaning);
        await TestWait.Until(() => clean.IsCleaning);

        Assert.Equal((5, ""), (clean.SelectStepIndex, clean.ErrorMessage));
        Assert.False(Directory.Exists(Path.Combine(Temp, "SettingsTestApp")) || Directory.Exists(mrtd));
        Assert.True(Directory.Exists(checkpoints));
    }

    [Fact]
    public async Task CleanAndReset_WhileSomethingUpdates_StopAtTheCheckWithItsReason_AndDeleteNothing()
    {
        Idle();
        TestIoC.Get<MRTDViewModel>().IsBusy = true;
        string package = Path.Combine(TeltaDexTempHelper.GetTeltaDexAppInstallPackageDir("SettingsTestApp", "Master"), "SettingsTestApp_1.zip");
        File.WriteAllText(package, "zip");
        string record = TeltaDexTempHelper.GetTeltaDexDownloadRecordFilePath();
        try
        {
            var clean = new CleanCacheViewModel();
            clean.StartCleanUp();
            await TestWait.Until(() => clean.IsCleaning);
            Assert.Equal((1, SettingResources.ErrorText + SettingResources.RTPCUpdateingErrorText), (clean.SelectStepIndex, clean.ErrorMessage));

            Idle();
            TestIoC.Get<MainSettingViewModel>().IsDownloading = true;
            var reset = new ResetDownloadInfoViewModel();
            reset.StartReset();
            await TestWait.Until(() => reset.CanResetting);
            Assert.Equal((1, SettingResources.ErrorText + SettingResources.TeltadexUpdagingErrorText), (reset.SelectStepIndex, reset.ErrorMessage));
            Assert.True(File.Exists(package) && File.Exists(record));
        }
        finally
        {
            Idle();
            Directory.Delete(Path.Combine(Temp, "SettingsTestApp"), true);
        }
    }

    /// <summary>
    /// Re-download of a background update the page canceled: the item is no longer marked canceled, so the
    /// 10-minute check stops restarting it. Without a session user the download itself ends in the logged error.
    /// </summary>
    [Fact]
    public void BackgroundUpdate_StartedAgainAfterCancel_IsNoLongerCanceled()
    {
        TestIoC.Use(TestIoC.New<MainViewModel>());
        var actuator = TestIoC.New<AppActuator>();
        TestIoC.Set(actuator, "_appInfo", new SoftwareInfo { name = "BackgroundTestApp", branch = "Master" });
        TestIoC.Set(actuator, "_syslogger", TestIoC.Get<ILogManager>().SystemLogger);
        var item = new AppBackUpdateInfo { Name = "BackgroundTestApp", VersionId = "nope", IsCancel = true };
        actuator.BackgroundDownloadUpdate(item, reDownload: true);
        Assert.False(item.IsCancel);
    }

    /// <summary>Reads the 1 KB packet of the stability check, then after a pause sends the given bytes and closes.</summary>
    private static Action<Socket> Reply(int bytes, int pauseMs = 0) => socket =>
    {
        if (new NetworkStream(socket).ReadAtLeast(new byte[1024], 1024, throwOnEndOfStream: false) < 1024)
            return;
        Thread.Sleep(pauseMs);
        socket.Send(new byte[bytes]);
    };

    /// <summary>
    /// The page probes the host and port of the app's platform address, which may be a host name (WebUrlManager's
    /// default is localhost). The page's own CheckNetwork can't load here: it shows a WPF message box on error.
    /// </summary>
    [Fact]
    public void NetworkDiagnostics_ThePlatformHostByName_IsReachedAndRatedGood()
    {
        TestIoC.Get<ILogManager>();
        int port = WebPlatformFixture.Peer(2, Reply(1024 * 1024));
        Assert.True(NetworkDiagnosticHelper.CheckNetworkStatus("localhost", port));
        Assert.Equal(Resources.GoodText, NetworkDiagnosticHelper.CheckNetworkStabilityBySocket("localhost", port));
    }

    [Fact]
    public void NetworkDiagnostics_NoServerIsErrorAndUnavailable_ASlowServerIsPoor()
    {
        TestIoC.Get<ILogManager>();
        int closed = WebPlatformFixture.FreePort();
        Assert.False(NetworkDiagnosticHelper.CheckNetworkStatus("127.0.0.1", closed));
        Assert.Equal(Resources.UnavailableText, NetworkDiagnosticHelper.CheckNetworkStabilityBySocket("127.0.0.1", closed));
        Assert.Equal(Resources.PoorText, NetworkDiagnosticHelper.CheckNetworkStabilityBySocket("127.0.0.1", WebPlatformFixture.Peer(1, Reply(16, 300))));
        // A documentation address (RFC 5737) answers no ping.
        Assert.Equal(Resources.UnavailableText, NetworkDiagnosticHelper.CheckNetworkStability("192.0.2.77"));
    }

    [Fact]
    public void NetworkDiagnostics_ProxyIsTriedOnlyWhenSet_AndDnsResolvesLocally()
    {
        TestIoC.Get<ILogManager>();
        const string host = "http://www.service-portal.example/";
        Assert.True(NetworkDiagnosticHelper.CheckNetworkProxy(host));
        Assert.True(NetworkDiagnosticHelper.CheckDNSServer("localhost"));
        Assert.True(NetworkDiagnosticHelper.CheckDNSServer("192.0.2.77")); // a platform address given as an IP without a reverse name

        var before = WebRequest.DefaultWebProxy;
        int proxy = WebPlatformFixture.Peer(1, socket =>
        {
            var reader = new StreamReader(new NetworkStream(socket));
            while (reader.ReadLine() is { Length: > 0 }) { }
            socket.Send("HTTP/1.1 200 OK\r\nContent-Length: 0\r\nConnection: close\r\n\r\n"u8.ToArray());
        });
        try
        {
            // Requests to 127.0.0.1 from tests running alongside bypass these proxies.
            WebRequest.DefaultWebProxy = new WebProxy($"http://127.0.0.1:{proxy}", BypassOnLocal: true);
            Assert.True(NetworkDiagnosticHelper.CheckNetworkProxy(host));
            WebRequest.DefaultWebProxy = new WebProxy($"http://127.0.0.1:{WebPlatformFixture.FreePort()}", BypassOnLocal: true);
            Assert.False(NetworkDiagnosticHelper.CheckNetworkProxy(host));
        }
        finally
        {
            WebRequest.DefaultWebProxy = before;
        }
    }
}
