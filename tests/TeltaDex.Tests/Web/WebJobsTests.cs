using System.IO.Compression;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using Aliyun.OSS.Common;
using QUAREFEN.Common.Tool;
using QUAREFEN.Common.Tool.Helpers;
using QUAREFEN.Common.Tool.Implementations;
using QUAREFEN.Common.Tool.Interfaces;
using QUAREFEN.Common.Tool.Models;
using QUAREFEN.Common.Tool.Properties;
using Xunit;

namespace TeltaDex.Tests.Web;

/// <summary>The library's web-platform jobs against the stand-in platform, then their rules and error paths.</summary>
[Collection("Web")]
public class WebJobsTests(WebPlatformFixture web)
{
    /// <summary>
    /// Fills only the type, branch name and edition number, the fields the public version query is
    /// given here.
    /// </summary>
    private static AppSoftwareInfo App(string type, string branch, string number) =>
        new() { SoftwareType = type, Branch = new Branch { Name = branch }, Edition = new Edition { Number = number } };

    /// <summary>
    /// Uppercase hex MD5 of the whole file; it is compared case-insensitively with the platform's
    /// fileMd5.
    /// </summary>
    private static string Md5(string path) => Convert.ToHexString(MD5.HashData(File.ReadAllBytes(path)));

    [Fact]
    public void Login_GivesTokenAndSoftwares_StatusCodesOtherwise_AndNoServerIsNetConnectionError()
    {
        var login = new LoginController { WebUrl = web.Url() };
        var ok = login.Login("demo", "demo123");
        // "200" is the response status and "0" the data status on success. Below, "5" means a
        // wrong password, "2" an unknown user and "1" a null password.
        Assert.Equal(("200", "0"), (ok!.status, ok.data!.statusCode));
        Assert.Equal(ok.data.token, login.Token);
        Assert.Equal(["1.0.0", "1.1.0"], Assert.Single(ok.data.user!.softwares, s => s.name == "VCarEM").versions.Select(v => v.versionName));
        Assert.Equal("5", login.Login("demo", "wrong")!.data!.statusCode);
        Assert.Equal("2", login.Login("nobody", "demo123")!.data!.statusCode);
        Assert.Equal("1", login.Login("demo", null!)!.data!.statusCode);

        // FreePort gives a port with no listener, so Login throws WebException carrying
        // NetConnectionError.
        var down = new LoginController { WebUrl = web.Url(WebPlatformFixture.FreePort()) };
        Assert.Equal(Resources.NetConnectionError, Assert.Throws<WebException>(() => down.Login("demo", "demo123")).Message);
    }

    [Fact]
    public void VersionCheck_OffersNewerOldestFirst_NoneWhenCurrent_AndWithToken()
    {
        var versions = new VersionController { WebUrl = web.Url() };
        var old = versions.GetPublicVersionInfo(App("teltadex", "Release", "0.9"), 5000)!.data!;
        // From edition 0.9, both newer versions are offered oldest first, and one of them forces
        // the update.
        Assert.True(old.hasNewVersion && old.hasForceUpdate == true);
        Assert.Equal(["1.0.0", "2.0.0"], old.versionInfo!.Select(v => v.versionName));
        Assert.False(versions.GetPublicVersionInfo(App("teltadex", "Release", "2.0.0"), 5000)!.data!.hasNewVersion);

        string json = Path.Combine(web.Dir(), "softwareInfo.json");
        File.WriteAllText(json, """{"SoftwareType":"VCarEM","Branch":{"Name":"Master"},"Edition":{"Number":"1.0.0"}}""");
        // GetVersionInfo reads the type, branch and edition from the JSON file. For VCarEM 1.0.0
        // with a valid token, only 1.1.0 is newer.
        var withToken = versions.GetVersionInfo(json, UserTokenHelper.GetToken("demo", "demo123", web.Url()))!;
        Assert.Equal("1.1.0", Assert.Single(withToken.data!.versionInfo!).versionName);
    }

    [Fact]
    public async Task Download_CanceledPartWay_ResumesFromCheckpoint_EndsAt100_AndPublicMd5IsChecked()
    {
        var url = web.Url();
        string dir = web.Dir(), save = Path.Combine(dir, "VCarEM.zip"), checkpoints = Path.Combine(dir, "cp");
        var login = new LoginController { WebUrl = url }.Login("demo", "demo123")!;
        string token = login.data!.token!;
        using var cts = new CancellationTokenSource();
        var first = new UpdateDownloader(url);
        string? checkpoint = null;
        bool canceled = false;
        // Details holds the checkpoint file's path, which must survive the cancel.
        first.DownloaderReady += (s, e) => checkpoint = e.Details;
        // Canceling once progress passes 60% leaves part of the file done and recorded in the
        // checkpoint.
        first.ProgressChanged += (s, e) => { if (e.Progress > 60) cts.Cancel(); };
        first.Canceled += (s, e) => canceled = true;
        await Assert.ThrowsAnyAsync<OperationCanceledException>(() => first.ResumableDownloadStart(save, "em-110", token, checkpoints, cts.Token, cloud: "online"));
        // After the cancel the checkpoint stays and no finished file exists yet.
        Assert.True(canceled && File.Exists(checkpoint) && !File.Exists(save));

        var second = new UpdateDownloader(url);
        var progress = new List<double>();
        bool completedBeforeEnd = false;
        second.ProgressChanged += (s, e) => progress.Add(e.Progress);
        // Completed must fire only after progress has reached 100.
        second.Completed += (s, e) => completedBeforeEnd = progress.LastOrDefault() == 100;
        await second.ResumableDownloadStart(save, "em-110", token, checkpoints, CancellationToken.None);
        // A first report above 40% shows that the second run resumed from the checkpoint rather
        // than from zero.
        Assert.True(progress[0] > 40, $"resumed at {progress[0]}%");
        Assert.Equal(100, progress[^1]);
        // A finished download removes both its checkpoint and its .tmp file.
        Assert.True(completedBeforeEnd && !File.Exists(checkpoint) && !File.Exists(save + ".tmp"));
        string md5 = login.data.user!.softwares[0].versions.Single(v => v.versionId == "em-110").fileMd5!;
        Assert.Equal(md5, Md5(save), ignoreCase: true);

        string setup = Path.Combine(dir, "setup.exe");
        // [^1] takes the last, newest version offered to edition 1.0.0.
        var update = new VersionController { WebUrl = url }.GetPublicVersionInfo(App("teltadex", "Release", "1.0.0"), 5000)!.data!.versionInfo![^1];
        await new UpdateDownloader(url).DownloadPublic(setup, update.fileMd5!, update.id!, CancellationToken.None, checkpoints);
        Assert.True(File.Exists(setup));
        var wrong = new UpdateDownloader(url);
        bool error = false;
        wrong.Error += (s, e) => error = true;
        // "00" cannot match the real MD5, so the download raises Error, throws IOException and
        // deletes the file it wrote.
        await Assert.ThrowsAsync<IOException>(() => wrong.DownloadPublic(setup, "00", update.id!, CancellationToken.None, checkpoints));
        Assert.True(error && !File.Exists(setup));
    }

    [Fact]
    public async Task Unzip_WithProgressToOneHundred_DeletesZip_AndPlainUnzipHonoursOverwrite()
    {
        // CreateDirectory returns bin; Parent.Parent is src, so the zip's entries begin with
        // VCarEM/.
        string dir = web.Dir(), source = Directory.CreateDirectory(Path.Combine(dir, "src", "VCarEM", "bin")).Parent!.Parent!.FullName;
        File.WriteAllText(Path.Combine(source, "VCarEM", "a.txt"), "a");
        File.WriteAllText(Path.Combine(source, "VCarEM", "bin", "b.txt"), "b");
        string zip = Path.Combine(dir, "app.zip"), install = Path.Combine(dir, "install");
        ZipFile.CreateFromDirectory(source, zip);
        // The copy is kept because the extraction with progress deletes its source zip.
        File.Copy(zip, zip + ".copy");

        var progress = new List<double>();
        var extractor = new ZipExtractController();
        extractor.ExtractProgressChanged += (s, e) => progress.Add(e.Progress);
        await extractor.ExtractToDirectoryWithProgress(zip, install, true);
        Assert.Equal("b", File.ReadAllText(Path.Combine(install, "VCarEM", "bin", "b.txt")));
        // Progress never goes down: sorting the list leaves it unchanged.
        Assert.Equal(progress.Order(), progress);
        Assert.Equal(100, progress[^1]);
        Assert.False(File.Exists(zip));

        // With overwrite false, files that already exist make the extraction throw IOException.
        Assert.Throws<IOException>(() => ZipHelper.ExtractToDirectory(zip + ".copy", install, false));
        File.WriteAllText(Path.Combine(install, "VCarEM", "a.txt"), "changed");
        ZipHelper.ExtractToDirectory(zip + ".copy", install, true);
        Assert.Equal("a", File.ReadAllText(Path.Combine(install, "VCarEM", "a.txt")));
    }

    [Fact]
    public void Records_AppendReplacesByAppName_GetAndRemove_EmptyFileHoldsNone()
    {
        string file = Path.Combine(web.Dir(), "LatestDownloadInfo.json");
        // An empty file must read as holding no records.
        File.WriteAllText(file, "");
        Assert.Null(DownloadRecorderHelper.GetRecorderInfo(file, "VCarEM"));
        DownloadRecorderHelper.AppendDownloadInfo(new DownloadRecorderInfo { AppName = "VCarEM", Id = "em-100", CheckPointFilePath = "a.dcp" }, file);
        DownloadRecorderHelper.AppendDownloadInfo(new DownloadRecorderInfo { AppName = "MRTD", Id = "m-1" }, file);
        DownloadRecorderHelper.AppendDownloadInfo(new DownloadRecorderInfo { AppName = "VCarEM", Id = "em-110", InstallPath = "/apps" }, file);
        var record = DownloadRecorderHelper.GetRecorderInfo(file, "VCarEM")!;
        // The third append replaces VCarEM's whole record, so the checkpoint path from the first
        // is gone.
        Assert.Equal(("em-110", "/apps", null), (record.Id, record.InstallPath, record.CheckPointFilePath));
        DownloadRecorderHelper.RemoveRecorderInfo(file, "VCarEM");
        Assert.Null(DownloadRecorderHelper.GetRecorderInfo(file, "VCarEM"));
        // Removing VCarEM's record leaves MRTD's record in place.
        Assert.Equal("m-1", DownloadRecorderHelper.GetRecorderInfo(file, "MRTD")!.Id);
    }

    [Fact]
    public void TokenHelper_GivesToken_OrFetchTokenErrorOnBadPassword()
    {
        Assert.NotEmpty(UserTokenHelper.GetToken("demo", "demo123", web.Url()));
        // A bad password surfaces as a plain Exception with FetchTokenError as its message.
        Assert.Equal(Resources.FetchTokenError, Assert.Throws<Exception>(() => UserTokenHelper.GetToken("demo", "bad", web.Url())).Message);
    }

    /// <summary>The platform's addresses, with the object storage at another address.</summary>
    private sealed class OssAt(IWebUrl platform, string ossUrl) : IWebUrl
    {
        public string? GetLoginDataUrl => platform.GetLoginDataUrl;
        public string? Language => platform.Language;
        public string? GetPublicVersionUrl => platform.GetPublicVersionUrl;
        public string? GetVersionUrl => platform.GetVersionUrl;
        public string? GetOssInfoUrl => platform.GetOssInfoUrl;
        /// <summary>
        /// Only the storage address differs; it points at the local peer below.
        /// </summary>
        public string? GetOssUrl => ossUrl;
    }

    [Fact]
    public async Task RegionSwitch_ChangesTheRegionPathTheDownloaderRequests()
    {
        var requests = new List<string>();
        int storage = WebPlatformFixture.Peer(2, socket =>
        {
            // Each connection's first line, the request line, is recorded; the headers are read up
            // to the blank line, then a 404 with no body is returned.
            var reader = new StreamReader(new NetworkStream(socket));
            requests.Add(reader.ReadLine()!);
            while (reader.ReadLine() is { Length: > 0 }) { }
            socket.Send("HTTP/1.1 404 Not Found\r\nContent-Length: 0\r\nConnection: close\r\n\r\n"u8.ToArray());
        });
        var url = new OssAt(web.Url(), $"http://127.0.0.1:{storage}/oss");
        try
        {
            // Each pair selects a region, then expects that region's segment in the storage path.
            foreach (var (select, region) in new (Action, string)[] { (AliYunOSSHelper.SetInternational, "intl"), (AliYunOSSHelper.SetChinaLocation, "cn") })
            {
                select();
                // The 404 from the peer surfaces as OssException, after the request line has been
                // recorded.
                await Assert.ThrowsAsync<OssException>(() => new UpdateDownloader(url).DownloadPublic(Path.Combine(web.Dir(), "x"), "", "emc-100", CancellationToken.None, web.Dir()));
                // The leading space matches the gap after the method in the request line.
                Assert.Contains($" /oss/{region}/", requests[^1]);
            }
        }
        finally
        {
            // Restores the China region even when an assert above fails.
            AliYunOSSHelper.SetChinaLocation();
        }
    }

    [Fact]
    public async Task Download_WithoutPackage_IsNoInstallerData_AndRaisesError()
    {
        var url = web.Url();
        var downloader = new UpdateDownloader(url);
        bool error = false;
        downloader.Error += (s, e) => error = true;
        var ex = await Assert.ThrowsAsync<IOException>(() => downloader.ResumableDownloadStart(Path.Combine(web.Dir(), "x.zip"), "nope", UserTokenHelper.GetToken("demo", "demo123", url), web.Dir(), CancellationToken.None));
        // An id with no package makes the download raise Error and throw IOException with
        // NoInstallerDataText.
        Assert.True(error && ex.Message == Resources.NoInstallerDataText);
    }
}
