// Stand-in for the Aliyun OSS SDK (not served here): only the members UpdateDownloader calls.
// ResumableDownloadObject really downloads the object over HTTP in Range parts into "<file>.tmp"
// and records the finished parts in a checkpoint file, so a broken download resumes where it stopped.
using System.Net;
using System.Net.Http.Headers;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using Aliyun.OSS.Common;

namespace Aliyun.OSS
{
    public class StreamTransferProgressArgs : EventArgs
    {
        public StreamTransferProgressArgs(long transferredBytes, long totalBytes)
        {
            TransferredBytes = transferredBytes;
            TotalBytes = totalBytes;
        }

        public long TransferredBytes { get; }

        public long TotalBytes { get; }
    }

    public class DownloadObjectRequest
    {
        public DownloadObjectRequest(string bucketName, string key, string downloadFile)
        {
            BucketName = bucketName;
            Key = key;
            DownloadFile = downloadFile;
        }

        public string BucketName { get; }

        public string Key { get; }

        public string DownloadFile { get; }

        /// <summary>Without a folder no checkpoint is kept and every start begins at byte 0.</summary>
        public string? CheckpointDir { get; set; }

        /// <summary>Raised for every block written; an exception thrown by the handler stops the download.</summary>
        public EventHandler<StreamTransferProgressArgs>? StreamTransferProgress { get; set; }

        /// <summary>The checkpoint file of this object and target file inside CheckpointDir.</summary>
        public string? CheckpointFile => CheckpointDir == null ? null : Path.Combine(CheckpointDir,
            Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes($"{BucketName}/{Key}|{Path.GetFullPath(DownloadFile)}"))) + ".dcp");
    }

    public class OssClient
    {
        /// <summary>
        /// This stub always fetches 256 KiB parts one after another and has no PartSize or
        /// ParallelThreadCount on the request, unlike the SDK, whose DownloadObjectRequest takes
        /// both.
        /// </summary>
        private const long PartSize = 256 * 1024;
        private static readonly HttpClient Http = new HttpClient();
        private readonly string _endpoint;
        private readonly string _accessKeyId;
        private readonly string _accessKeySecret;

        public OssClient(string endpoint, string accessKeyId, string accessKeySecret)
        {
            _endpoint = endpoint.TrimEnd('/');
            _accessKeyId = accessKeyId;
            _accessKeySecret = accessKeySecret;
        }

        /// <summary>
        /// Returns nothing in this stub, unlike the SDK, whose ResumableDownloadObject returns the
        /// object's metadata.
        /// </summary>
        public void ResumableDownloadObject(DownloadObjectRequest request)
        {
            string resource = $"/{request.BucketName}/{request.Key}";
            long size;
            string etag;
            using (HttpResponseMessage head = Send(HttpMethod.Head, resource, null))
            {
                size = head.Content.Headers.ContentLength ?? 0;
                etag = head.Headers.ETag?.Tag ?? "";
            }
            string tmp = request.DownloadFile + ".tmp";
            string? checkpointFile = request.CheckpointFile;
            Checkpoint? cp = checkpointFile != null && File.Exists(checkpointFile)
                ? JsonSerializer.Deserialize<Checkpoint>(File.ReadAllText(checkpointFile)) : null;
            // A checkpoint counts only for the same object version and while its bytes are still in the temp file.
            if (cp == null || cp.ETag != etag || cp.Size != size || !File.Exists(tmp) || new FileInfo(tmp).Length < cp.Downloaded)
                cp = new Checkpoint { ETag = etag, Size = size };
            if (checkpointFile != null)
                Directory.CreateDirectory(Path.GetDirectoryName(checkpointFile)!);
            using (var file = new FileStream(tmp, FileMode.OpenOrCreate, FileAccess.Write))
            {
                file.SetLength(cp.Downloaded);
                file.Position = cp.Downloaded;
                byte[] buffer = new byte[81920];
                while (cp.Downloaded < size)
                {
                    long end = Math.Min(size, cp.Downloaded + PartSize) - 1;
                    long position = cp.Downloaded;
                    using (HttpResponseMessage part = Send(HttpMethod.Get, resource, new RangeHeaderValue(position, end)))
                    using (Stream body = part.Content.ReadAsStream())
                    {
                        if (part.StatusCode != HttpStatusCode.PartialContent)
                            throw new OssException($"Range not served: {(int)part.StatusCode} {resource}");
                        int read;
                        while ((read = body.Read(buffer, 0, buffer.Length)) > 0)
                        {
                            file.Write(buffer, 0, read);
                            position += read;
                            request.StreamTransferProgress?.Invoke(this, new StreamTransferProgressArgs(position, size));
                        }
                    }
                    if (position != end + 1)
                        throw new OssException($"Part ended early at byte {position}: {resource}");
                    file.Flush(true);
                    cp.Downloaded = position;
                    if (checkpointFile != null)
                        File.WriteAllText(checkpointFile, JsonSerializer.Serialize(cp));
                }
            }
            File.Move(tmp, request.DownloadFile, true);
            if (checkpointFile != null)
                File.Delete(checkpointFile);
        }

        private HttpResponseMessage Send(HttpMethod method, string resource, RangeHeaderValue? range)
        {
            var message = new HttpRequestMessage(method, _endpoint + resource);
            // This stub signs only the method and resource with HMAC-SHA256 and sends no Date
            // header, unlike the SDK, whose OSS signature is an HMAC-SHA1 over the verb, content
            // headers, Date and resource.
            string signature = Convert.ToBase64String(HMACSHA256.HashData(Encoding.UTF8.GetBytes(_accessKeySecret), Encoding.UTF8.GetBytes($"{method.Method}\n{resource}")));
            message.Headers.TryAddWithoutValidation("Authorization", $"OSS {_accessKeyId}:{signature}");
            message.Headers.Range = range;
            HttpResponseMessage response;
            try
            {
                response = Http.Send(message, HttpCompletionOption.ResponseHeadersRead);
            }
            catch (HttpRequestException e)
            {
                throw new OssException($"{e.Message} ({_endpoint})", e);
            }
            if (!response.IsSuccessStatusCode)
            {
                response.Dispose();
                throw new OssException($"{(int)response.StatusCode} {response.StatusCode}: {resource}");
            }
            return response;
        }

        private class Checkpoint
        {
            public string ETag { get; set; } = "";

            public long Size { get; set; }

            public long Downloaded { get; set; }
        }
    }
}
