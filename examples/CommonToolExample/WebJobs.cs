/*
 * Each step feeds the next: the login gives the token and the first software, whose versions drive
 * the token version check and the download. The downloaded zip is unzipped into the install folder
 * that the download records point at. All files go under one temp folder that the finally block
 * removes. A WebException from any step skips the remaining steps and prints the address tried;
 * any other exception still propagates after the cleanup.
 */
using System.IO.Compression;
using System.Net;
using Newtonsoft.Json;
using QUAREFEN.Common.Tool.Helpers;
using QUAREFEN.Common.Tool.Implementations;
using QUAREFEN.Common.Tool.Models;

namespace CommonToolExample;

/// <summary>
/// The library's web-platform jobs against a running stand-in platform:
///   dotnet run --project stubs/WebPlatform -- --port 5080 --data /tmp/webplatform
///   dotnet run --project examples/CommonToolExample [-- http://127.0.0.1:5080]
/// The address is the first http(s) argument, else Config/Service.config in the current folder
/// (WebServiceConfig {Address, Port}, read as the app reads it), else WebUrlManager's default.
/// </summary>
internal static class WebJobs
{
    public static async Task RunAsync(string[] args)
    {
        var url = new WebUrlManager { Language = "en" };
        string? address = args.FirstOrDefault(a => a.StartsWith("http://") || a.StartsWith("https://"));
        string config = Path.Combine(Environment.CurrentDirectory, "Config", "Service.config");
        if (address != null)
        {
            url.BaseUrl = address;
        }
        else if (File.Exists(config))
        {
            var service = JsonConvert.DeserializeObject<WebServiceConfig>(File.ReadAllText(config))!;
            if (service.Port == 0)
                url.BaseUrl = service.Address!;
            else
                url.Configure(service.Address!, service.Port);
        }
        string dir = Directory.CreateTempSubdirectory("tdx-web-").FullName;
        try
        {
            // 1. Log in: the token and the user's softwares, then a wrong password's statusCode.
            var login = new LoginController { WebUrl = url };
            var status = login.Login("demo", "demo123")!;
            // Only the first listed software is used from here on, so an empty list throws before
            // any later step runs.
            var software = status.data!.user!.softwares[0];
            string token = login.Token!;
            Console.WriteLine($"Login at {url.BaseUrl}: statusCode {status.data.statusCode}, softwares {string.Join(", ", status.data.user.softwares.Select(s => s.name))}");
            // The second login reuses the same controller; only its statusCode and errorInfo are
            // printed, and the ! expects the platform to answer a refusal with a body.
            var refused = login.Login("demo", "wrong")!.data!;
            Console.WriteLine($"Wrong password: statusCode {refused.statusCode} ({refused.errorInfo})");

            // 2. Version checks: public (the launcher itself) and with the token (an installed app's softwareInfo.json).
            var versions = new VersionController { WebUrl = url };
            var launcher = new AppSoftwareInfo { SoftwareType = "teltadex", Branch = new Branch { Name = "Release" }, Edition = new Edition { Number = "1.0.0" } };
            var update = versions.GetPublicVersionInfo(launcher, 5000)!.data!;
            // The last entry of versionInfo is printed as the newest; with an empty list, ?.
            // yields null, which prints as nothing.
            Console.WriteLine($"Public check from 1.0.0: new {update.hasNewVersion}, force {update.hasForceUpdate}, newest {update.versionInfo!.LastOrDefault()?.versionName}");
            string info = Path.Combine(dir, "softwareInfo.json");
            // Written in the same shape as AppSoftwareInfo (SoftwareType, Branch.Name,
            // Edition.Number) with the software's first version, so the token check asks what is
            // newer than that one.
            File.WriteAllText(info, JsonConvert.SerializeObject(new { SoftwareType = software.name, Branch = new { Name = software.branch }, Edition = new { Number = software.versions[0].versionName } }));
            var own = versions.GetVersionInfo(info, token)!.data!;
            Console.WriteLine($"{software.name} {software.versions[0].versionName} with token: new {own.hasNewVersion}, newest {own.versionInfo!.LastOrDefault()?.versionName}");

            // 3. Download: cancel part way, then the same checkpoint folder resumes it.
            string zip = Path.Combine(dir, software.name + ".zip"), checkpoints = Path.Combine(dir, "checkpoints");
            // versions[^1] takes the last listed version for the download, while the checks and
            // first record use versions[0].
            string versionId = software.versions[^1].versionId!;
            using (var cts = new CancellationTokenSource())
            {
                var first = new UpdateDownloader(url);
                // Cancel can fire on several progress events past 50; calling it again on an
                // already canceled source does nothing.
                first.ProgressChanged += (s, e) => { if (e.Progress > 50) cts.Cancel(); };
                first.Canceled += (s, e) => Console.WriteLine("Download canceled past 50%");
                try
                {
                    // The cancellation is swallowed so the resume below runs; it must use the same
                    // zip path and checkpoint folder for the saved progress to be found.
                    await first.ResumableDownloadStart(zip, versionId, token, checkpoints, cts.Token, cloud: "online");
                }
                catch (OperationCanceledException)
                {
                }
            }
            var second = new UpdateDownloader(url);
            double? resumedAt = null, last = null;
            // ??= keeps only the first progress value the second downloader reports, so a resumed
            // download shows a start above 0, near 50, while last tracks the final value.
            second.ProgressChanged += (s, e) => { resumedAt ??= e.Progress; last = e.Progress; };
            second.Completed += (s, e) => Console.WriteLine($"Download resumed at {resumedAt:0}%, ended at {last}%: {new FileInfo(zip).Length} bytes");
            await second.ResumableDownloadStart(zip, versionId, token, checkpoints, CancellationToken.None, cloud: "online");

            // 4. Unzip with progress, as an install does.
            string install = Path.Combine(dir, "install");
            var extractor = new ZipExtractController();
            // The listing is printed once, on the completed event, after every entry is under
            // install.
            extractor.ExtractProgressChanged += (s, e) => { if (e.IsCompleted) Console.WriteLine($"Unzipped: {string.Join(", ", Directory.GetFileSystemEntries(install, "*", SearchOption.AllDirectories).Select(p => Path.GetRelativePath(install, p)))}"); };
            await extractor.ExtractToDirectoryWithProgress(zip, install, true);

            // 5. Download records: append, replace by app name, get, remove.
            string records = Path.Combine(dir, "LatestDownloadInfo.json");
            // Both records use the same AppName with different Ids; the printed Id shows which one
            // GetRecorderInfo returns for that name.
            DownloadRecorderHelper.AppendDownloadInfo(new DownloadRecorderInfo { AppName = software.name!, Id = software.versions[0].versionId!, InstallPath = install, CheckPointFilePath = "" }, records);
            DownloadRecorderHelper.AppendDownloadInfo(new DownloadRecorderInfo { AppName = software.name!, Id = versionId, InstallPath = install, CheckPointFilePath = "" }, records);
            Console.WriteLine($"Record of {software.name}: version {DownloadRecorderHelper.GetRecorderInfo(records, software.name!)?.Id}");
            DownloadRecorderHelper.RemoveRecorderInfo(records, software.name!);
            // Prints "no record" only when the lookup after the removal returns null.
            Console.WriteLine($"After remove: {(DownloadRecorderHelper.GetRecorderInfo(records, software.name!) == null ? "no record" : "still there")}");
        }
        catch (WebException e)
        {
            // Only WebException is caught here; the finally block below still removes the temp
            // folder with the zip, checkpoints and install folder.
            Console.WriteLine($"Web platform at {url.BaseUrl} not reached: {e.Message} (start stubs/WebPlatform first)");
        }
        finally
        {
            Directory.Delete(dir, true);
        }
    }
}
