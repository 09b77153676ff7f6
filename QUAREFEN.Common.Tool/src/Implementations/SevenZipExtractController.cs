/*
 * Extracts a .7z archive with the 7-Zip library and reports progress through
 * ExtractProgressChanged. The path is checked for a .7z extension and for existence, the target
 * folder is created if needed, and lib\7z.dll under the application's base directory is registered
 * before the extractor is built. Both extractor handlers update one shared
 * ProgressChangedEventArgs. When deleteZip is true the archive is deleted after extraction.
 */
using QUAREFEN.Common.Tool.Delegates;
using QUAREFEN.Common.Tool.Events;
using SevenZip;
using System;
using System.IO;

namespace QUAREFEN.Common.Tool.Implementations
{
    public class SevenZipExtractController
    {
        public event DownloadDelegates.ExtractChangedEventHandler ExtractProgressChanged;
        public ProgressChangedEventArgs progressChangedEventArgs { get; set; }

        public void Extract7zFileWithProgress(string zipPath, string extractPath, 
            bool deleteZip=true,bool overwrite = true)
        {
            // The extension check ignores case, so "A.7Z" passes.
            if (string.IsNullOrEmpty(zipPath) 
                || !Path.GetExtension(zipPath).Equals(".7z", StringComparison.OrdinalIgnoreCase))
            {
                throw new Exception("文件名不合法");
            }
            if(!File.Exists(zipPath))
            {
                throw new Exception("解压文件不存在");
            }
            if (!Directory.Exists(extractPath))
            {
                Directory.CreateDirectory(extractPath);
            }
            try
            {
                ProgressChangedEventArgs progressArgs = new ProgressChangedEventArgs();
                progressArgs.Detail = "开始解压";
                string libPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory,"lib", "7z.dll");
                if (!File.Exists(libPath))
                {
                    throw new Exception("7z.dll文件不存在");
                }
                // Must come before SevenZipExtractor is created, as the library path has to be set
                // for it to load the native code.
                SevenZipBase.SetLibraryPath(libPath);
                using (var extractor = new SevenZipExtractor(zipPath))
                {
                    extractor.ExtractionFinished += (sender, e) =>
                    {
                        progressArgs.Detail = "解压完成";
                        progressArgs.Progress = 100;
                        progressArgs.IsCompleted = true;

                        ExtractProgressChanged?.Invoke(this, progressArgs);
                    };
                    extractor.Extracting += (sender, e) =>
                    {
                        // PercentDone is the library's own percentage, passed on unchanged.
                        progressArgs.Progress = Convert.ToDouble(e.PercentDone);
                        progressArgs.IsCompleted = false;
                        ExtractProgressChanged?.Invoke(this, progressArgs);

                    };
                    extractor.ExtractArchive(extractPath);
                }
                // Runs after the using block, so the extractor is already disposed when the
                // archive is removed.
                if(deleteZip)
                {
                    File.Delete(zipPath);
                } 
            }
            catch (UnauthorizedAccessException)
            {
                // Access and path-length failures are replaced by resource messages; other
                // exceptions are thrown again.
                throw new Exception(Properties.Resources.UnauthorizedAccessError);
            }
            catch (PathTooLongException)
            {
                throw new Exception(Properties.Resources.PathTooLongError);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
    }
}
