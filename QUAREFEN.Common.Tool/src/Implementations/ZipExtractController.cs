/*
 * Unpacks a zip on a pool thread, one entry at a time, raising ExtractProgressChanged after each
 * entry and once more at the end. Any exception fails the returned Task, and then no completed
 * event is raised.
 */
using QUAREFEN.Common.Tool.Delegates;
using QUAREFEN.Common.Tool.Events;
using System.IO.Compression;

namespace QUAREFEN.Common.Tool.Implementations
{
    /// <summary>
    /// Unpacks a zip, overwriting, and reports Progress as entries done out of all entries,
    /// ending with one 100 (IsCompleted).
    /// </summary>
    public class ZipExtractController
    {
        public event DownloadDelegates.ExtractChangedEventHandler ExtractProgressChanged;

        public Task ExtractToDirectoryWithProgress(string zipPath, string destDir, bool deleteZip)
        {
            return Task.Run(() =>
            {
                string root = Path.GetFullPath(destDir);
                using (ZipArchive archive = ZipFile.OpenRead(zipPath))
                {
                    // Folder entries count toward the total too.
                    int total = archive.Entries.Count;
                    int done = 0;
                    foreach (ZipArchiveEntry entry in archive.Entries)
                    {
                        string target = Path.GetFullPath(Path.Combine(root, entry.FullName));
                        // An empty Name marks a folder entry, whose FullName ends with '/'.
                        if (entry.Name.Length == 0)
                        {
                            Directory.CreateDirectory(target);
                        }
                        else
                        {
                            Directory.CreateDirectory(Path.GetDirectoryName(target)!);
                            entry.ExtractToFile(target, true);
                        }
                        // With 4 entries this reports 25, 50 and 75, then skips the last one, so
                        // the only 100 is the final event with IsCompleted. An empty zip raises
                        // just that 100.
                        if (++done < total)
                        {
                            ExtractProgressChanged?.Invoke(this, new ProgressChangedEventArgs { Progress = done * 100.0 / total });
                        }
                    }
                }
                // Deletion comes after the using block, because the open archive still holds the
                // file.
                if (deleteZip)
                {
                    File.Delete(zipPath);
                }
                ExtractProgressChanged?.Invoke(this, new ProgressChangedEventArgs { Progress = 100, IsCompleted = true });
            });
        }
    }
}
