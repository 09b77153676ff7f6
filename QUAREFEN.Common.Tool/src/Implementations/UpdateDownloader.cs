using Aliyun.OSS;
using QUAREFEN.Common.Tool.Delegates;
using QUAREFEN.Common.Tool.Events;
using QUAREFEN.Common.Tool.Events.EventArgs;
using QUAREFEN.Common.Tool.Interfaces;
using QUAREFEN.Common.Tool.WebAPI;
using System.Security.Cryptography;

namespace QUAREFEN.Common.Tool.Implementations
{
    /// <summary>
    /// Downloads a version package: the web platform names the object and hands a temporary key
    /// (OSSDetail), then the object is fetched from the region AliYunOSSHelper selects, resumably:
    /// the partial file is "savePath.tmp" and the checkpoint lies in checkpointDir.
    /// </summary>
    public class UpdateDownloader
    {
        private const string BucketName = "teltadex";
        private readonly IWebUrl _webUrl;

        public event DownloadDelegates.DownloaderReadyEventHandler DownloaderReady;
        public event DownloadDelegates.ProgressChangedEventHandler ProgressChanged;
        public event DownloadDelegates.DownloadCompletedEventHandler Completed;
        public event DownloadDelegates.DownloadCanceledEventHandler Canceled;
        public event DownloadDelegates.DownloadErrorEventHandler Error;

        public UpdateDownloader(IWebUrl webUrl)
        {
            _webUrl = webUrl;
        }

        /// <summary>
        /// cloud "online" is the app package, "offline" the offline installer.
        /// </summary>
        public Task ResumableDownloadStart(string savePath, string versionId, string token, string checkpointDir, CancellationToken ct, string cloud = "online")
        {
            return Download(savePath, versionId, token, checkpointDir, ct, cloud, null);
        }

        /// <summary>
        /// A package of a public software (no token); the file must match fileMd5 unless that is empty.
        /// </summary>
        public Task DownloadPublic(string savePath, string fileMd5, string versionId, CancellationToken ct, string checkpointDir)
        {
            return Download(savePath, versionId, null, checkpointDir, ct, "online", fileMd5);
        }

        private Task Download(string savePath, string versionId, string? token, string checkpointDir, CancellationToken ct, string cloud, string? fileMd5)
        {
            return Task.Run(() =>
            {
                try
                {
                    ct.ThrowIfCancellationRequested();
                    var answer = PlatformRequest.Send<OssStatus>($"{_webUrl.GetOssInfoUrl}?versionId={Uri.EscapeDataString(versionId)}&cloud={cloud}", null, _webUrl.Language, token, 10000);
                    OSSDetail? oss = answer?.status == "200" ? answer.data : null;
                    if (string.IsNullOrEmpty(oss?.ObjectName))
                    {
                        throw new IOException(Properties.Resources.NoInstallerDataText);
                    }
                    Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(savePath))!);
                    var request = new DownloadObjectRequest(BucketName, oss.ObjectName, savePath) { CheckpointDir = checkpointDir };
                    // Raised before any data moves, so callers can keep the checkpoint for a resume.
                    DownloaderReady?.Invoke(this, new DownloaderReadyArgs { Details = request.CheckpointFile });
                    request.StreamTransferProgress = (sender, e) =>
                    {
                        ct.ThrowIfCancellationRequested();
                        // Transfer reports stay below 100; the one 100 comes when the file is in place.
                        if (e.TransferredBytes < e.TotalBytes)
                        {
                            ProgressChanged?.Invoke(this, new ProgressChangedEventArgs { Progress = e.TransferredBytes * 100.0 / e.TotalBytes });
                        }
                    };
                    new OssClient(AliYunOSSHelper.GetEndpoint(_webUrl), oss.AccessKeyId!, oss.AccessKeySecret!).ResumableDownloadObject(request);
                    if (!string.IsNullOrEmpty(fileMd5))
                    {
                        string md5;
                        using (FileStream stream = File.OpenRead(savePath))
                        {
                            md5 = Convert.ToHexString(MD5.HashData(stream));
                        }
                        if (!md5.Equals(fileMd5, StringComparison.OrdinalIgnoreCase))
                        {
                            File.Delete(savePath);
                            throw new IOException("文件MD5校验失败: " + savePath);
                        }
                    }
                    ProgressChanged?.Invoke(this, new ProgressChangedEventArgs { Progress = 100, IsCompleted = true });
                    Completed?.Invoke(this, new CompletedEventArgs());
                }
                catch (OperationCanceledException)
                {
                    Canceled?.Invoke(this, new CancelEventArgs());
                    throw;
                }
                catch (Exception)
                {
                    Error?.Invoke(this, new Events.ErrorEventArgs());
                    throw;
                }
            });
        }

        private class OssStatus : BaseStatus
        {
            public OSSDetail? data { get; set; }
        }
    }
}
