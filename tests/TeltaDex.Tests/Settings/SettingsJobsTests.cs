using System.Collections.ObjectModel;
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using TeltaDex.Managers;
using TeltaDex.Managers.Interfaces;
using TeltaDex.Modules.MainWindow.Models;
using TeltaDex.Modules.MainWindow.ViewModels;
using TeltaDex.Modules.Settings;
using TeltaDex.Modules.Settings.Helpers;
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
    public void Language_TheCulturesTheButtonSavesShowTheirOwnTexts()
    {
        var before = CultureInfo.CurrentUICulture;
        try
        {
            CultureInfo.CurrentUICulture = new CultureInfo("zh-Hans");
            var zh = (SettingResources.LanguageRestartTip, EnumHelper.GetEnumDescription(LocationType.China));
            CultureInfo.CurrentUICulture = new CultureInfo("en-US");
            var en = (SettingResources.LanguageRestartTip, EnumHelper.GetEnumDescription(LocationType.China));
            Assert.Equal("中国", zh.Item2);
            Assert.Equal("China", en.Item2);
            Assert.NotEqual(zh.Item1, en.Item1);
        }
        finally
        {
            CultureInfo.CurrentUICulture = before;
        }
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
        string package = Path.Combine(TeltaDexTempHelper.GetTeltaDexAppInstallPDir("SettingsTestApp", "Master"), "SettingsTestApp_1.zip");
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
        string package = Path.Combine(TeltaDexTempHelper.GetTeltaDexAppInstallPDir("SettingsTestApp", "Master"), "SettingsTestApp_1.zip");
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

    /// <summary>A peer of the test's own on 127.0.0.1 that serves the given number of connections.</summary>
    private static int Peer(int connections, Action<Socket> serve)
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        new Thread(() =>
        {
            for (int i = 0; i < connections; i++)
                try { using var socket = listener.AcceptSocket(); serve(socket); } catch (Exception) { }
            listener.Stop();
        }) { IsBackground = true }.Start();
        return ((IPEndPoint)listener.LocalEndpoint).Port;
    }

    /// <summary>Reads the 1 KB packet of the stability check, then after a pause sends the given bytes and closes.</summary>
    private static Action<Socket> Reply(int bytes, int pauseMs = 0) => socket =>
    {
        if (new NetworkStream(socket).ReadAtLeast(new byte[1024], 1024, throwOnEndOfStream: false) < 1024)
            return;
        Thread.Sleep(pauseMs);
        socket.Send(new byte[bytes]);
    };

    [Fact]
    public void NetworkDiagnostics_ServerFromServiceConfig_IsReachedAndRatedGood()
    {
        TestIoC.Get<ILogManager>();
        int port = Peer(2, Reply(1024 * 1024));
        string dir = Path.Combine(Environment.CurrentDirectory, "Config"), file = Path.Combine(dir, "Service.config");
        bool made = !Directory.Exists(dir);
        Directory.CreateDirectory(dir);
        try
        {
            File.WriteAllText(file, $$"""{"Address":"127.0.0.1","Port":{{port}}}""");
            var (ip, serverPort) = NetworkDiagnosticHelper.GetServerAddress("default-host", 31080);
            Assert.Equal(("127.0.0.1", port), (ip, serverPort));
            Assert.True(NetworkDiagnosticHelper.CheckNetworkStatus(ip, serverPort));
            Assert.Equal(Resources.GoodText, NetworkDiagnosticHelper.CheckNetworkStabilityBySocket(ip, serverPort));

            File.WriteAllText(file, """{"Address":"http://127.0.0.1:8081/platform","Port":0}""");
            Assert.Equal(("127.0.0.1", 8081), NetworkDiagnosticHelper.GetServerAddress("default-host", 31080));
            File.Delete(file);
            Assert.Equal(("default-host", 31080), NetworkDiagnosticHelper.GetServerAddress("default-host", 31080));
        }
        finally
        {
            File.Delete(file);
            if (made)
                Directory.Delete(dir);
        }
    }

    [Fact]
    public void NetworkDiagnostics_NoServerIsErrorAndUnavailable_ASlowServerIsPoor()
    {
        TestIoC.Get<ILogManager>();
        int closed = WebPlatformFixture.FreePort();
        Assert.False(NetworkDiagnosticHelper.CheckNetworkStatus("127.0.0.1", closed));
        Assert.Equal(Resources.UnavailableText, NetworkDiagnosticHelper.CheckNetworkStabilityBySocket("127.0.0.1", closed));
        Assert.Equal(Resources.PoorText, NetworkDiagnosticHelper.CheckNetworkStabilityBySocket("127.0.0.1", Peer(1, Reply(16, 300))));
    }

    [Fact]
    public void NetworkDiagnostics_ProxyIsTriedOnlyWhenSet_AndDnsResolvesLocally()
    {
        TestIoC.Get<ILogManager>();
        const string host = "www.service-portal.example";
        Assert.True(NetworkDiagnosticHelper.CheckNetworkAgent(host));
        Assert.True(NetworkDiagnosticHelper.CheckDNSServer("localhost"));

        var before = WebRequest.DefaultWebProxy;
        int proxy = Peer(1, socket =>
        {
            var reader = new StreamReader(new NetworkStream(socket));
            while (reader.ReadLine() is { Length: > 0 }) { }
            socket.Send("HTTP/1.1 200 OK\r\nContent-Length: 0\r\nConnection: close\r\n\r\n"u8.ToArray());
        });
        try
        {
            // Requests to 127.0.0.1 from tests running alongside bypass these proxies.
            WebRequest.DefaultWebProxy = new WebProxy($"http://127.0.0.1:{proxy}", BypassOnLocal: true);
            Assert.True(NetworkDiagnosticHelper.CheckNetworkAgent(host));
            WebRequest.DefaultWebProxy = new WebProxy($"http://127.0.0.1:{WebPlatformFixture.FreePort()}", BypassOnLocal: true);
            Assert.False(NetworkDiagnosticHelper.CheckNetworkAgent(host));
        }
        finally
        {
            WebRequest.DefaultWebProxy = before;
        }
    }
}
