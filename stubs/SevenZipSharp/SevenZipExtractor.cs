// Stand-in for SevenZipSharp (namespace SevenZip), which no registry here serves: only the members
// SevenZipExtractController calls. The archive is read and extracted by SharpCompress, so no native
// 7z library is loaded.
using SharpCompress.Archives;
using SharpCompress.Archives.SevenZip;
using SharpCompress.Common;

namespace SevenZip
{
    public abstract class SevenZipBase
    {
        /// <summary>The real package loads its native 7z library from this path; SharpCompress needs none.</summary>
        public static void SetLibraryPath(string libraryPath)
        {
        }
    }

    public class ProgressEventArgs : EventArgs
    {
        public ProgressEventArgs(byte percentDone)
        {
            PercentDone = percentDone;
        }

        /// <summary>Percent of the archive's bytes extracted so far, 0-100.</summary>
        public byte PercentDone { get; }
    }

    public class SevenZipExtractor : SevenZipBase, IDisposable
    {
        private readonly string _archivePath;

        public SevenZipExtractor(string archiveFullName)
        {
            _archivePath = archiveFullName;
        }

        public event EventHandler<ProgressEventArgs>? Extracting;

        public event EventHandler<EventArgs>? ExtractionFinished;

        public void ExtractArchive(string directory)
        {
            using var archive = SevenZipArchive.Open(_archivePath);
            var entries = archive.Entries.Where(e => !e.IsDirectory).ToList();
            long total = Math.Max(1, entries.Sum(e => e.Size));
            long done = 0;
            foreach (var entry in entries)
            {
                entry.WriteToDirectory(directory, new ExtractionOptions { ExtractFullPath = true, Overwrite = true });
                done += entry.Size;
                Extracting?.Invoke(this, new ProgressEventArgs((byte)(done * 100 / total)));
            }
            ExtractionFinished?.Invoke(this, EventArgs.Empty);
        }

        public void Dispose()
        {
        }
    }
}
