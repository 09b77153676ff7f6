/*
 * Deletes a folder while raising progress events through DeleteProgressChanged. DeleteDirectory
 * counts the folder's direct files and subfolders, removes the top-level files whose path contains
 * ".exe", then deletes the rest through DeleteDirectoryContents, which reports progress via
 * ReportProgress for top-level entries only. One ProgressChangedEventArgs instance is reused for
 * every event, so handlers see it change between calls. A final event with Progress 100 and
 * IsCompleted set follows the deletion of the folder itself.
 */
using QUAREFEN.Common.Tool.Delegates;
using QUAREFEN.Common.Tool.Events;
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;

namespace QUAREFEN.Common.Tool.Implementations
{
    public class DeleteFolderController
    {
        public event DownloadDelegates.DeleteChangedEventHandler DeleteProgressChanged;
        public ProgressChangedEventArgs progressChangedEventArgs { get; set; }
        public void DeleteDirectory(string dirPath, bool recursive = true)
        {
            try
            {
                // A missing folder returns at once and raises no event.
                if (!Directory.Exists(dirPath))
                {
                    return;
                }

                // Only direct children count; nested entries add nothing. For example, 2 exe
                // files, 2 other files and 1 subfolder give a total of 5.
                double totalCount = GetEntryCount(dirPath);
                var progressArgs = new ProgressChangedEventArgs();
                // The exe count seeds deletedCount, so in that example the next file reports 3 of
                // 5 = 60%, then 80%, then 100% for the subfolder.
                int exeCount = DeleteExeFiles(dirPath);
                DeleteDirectoryContents(dirPath, totalCount, exeCount, progressArgs, true);

                // The folder should be empty by now; with recursive false, Directory.Delete throws
                // if anything remains.
                Directory.Delete(dirPath, recursive);

                progressArgs.Progress = 100;
                progressArgs.IsCompleted = true;
                DeleteProgressChanged?.Invoke(this, progressArgs);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        private int DeleteExeFiles(string dirPath)
        {
            int count = 0;

            // Matches ".exe" anywhere in the full path, not only as the extension, and does not
            // look inside subfolders.
            var files = Directory.GetFiles(dirPath).Where(f => f.Contains(".exe")).ToList();
            if (files != null && files.Count > 0)
            {
                foreach (var exeFile in files)
                {
                    FileInfo file = new FileInfo(exeFile);
                    file.Delete();
                    count++;
                }
            }
            return count;
        }

        private double GetEntryCount(string dirPath)
        {
            int fileCount = Directory.GetFiles(dirPath).Length;
            int folderCount = Directory.GetDirectories(dirPath).Length;
            return fileCount + folderCount;
        }

        /// <summary>
        /// deletedCount is passed by value, so increments inside a nested call never reach the
        /// caller's tally.
        /// </summary>
        private void DeleteDirectoryContents(string dirPath, double totalCount, double deletedCount,
    ProgressChangedEventArgs progressArgs, bool needCount = false)
        {
            foreach (var file in Directory.GetFiles(dirPath))
            {
                FileInfo fileInfo = new FileInfo(file);
                fileInfo.Delete();
                if (needCount)
                {
                    deletedCount++;
                    ReportProgress(totalCount, deletedCount, progressArgs);
                }
            }

            // Each subfolder is emptied by the nested call, which reports nothing, before
            // DirectoryInfo.Delete, which needs an empty folder.
            foreach (var directory in Directory.GetDirectories(dirPath))
            {
                DeleteDirectoryContents(directory, totalCount, deletedCount, progressArgs, false);
                DirectoryInfo directoryInfo = new DirectoryInfo(directory);
                directoryInfo.Delete();
                if (needCount)
                {
                    deletedCount++;
                    ReportProgress(totalCount, deletedCount, progressArgs);
                }
            }
        }

        private void ReportProgress(double totalCount, double deletedCount, ProgressChangedEventArgs progressArgs)
        {
            // A total of zero skips the event instead of dividing by zero.
            if (totalCount > 0)
            {
                double progress = (deletedCount * 100) / totalCount;
                progressArgs.Progress = progress;
                DeleteProgressChanged?.Invoke(this, progressArgs);
            }
        }
    }
}
