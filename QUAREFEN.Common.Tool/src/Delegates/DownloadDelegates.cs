/*
 * Signatures of the events raised while downloading, unpacking, deleting and updating apps. Each
 * handler pairs the sender with the argument that carries progress, completion, an error code, a
 * cancel or a checkpoint path.
 */
using QUAREFEN.Common.Tool.Events;
using QUAREFEN.Common.Tool.Events.EventArgs;

namespace QUAREFEN.Common.Tool.Delegates
{
    public class DownloadDelegates
    {
        /// <summary>
        /// ZipExtractController raises its progress through this handler.
        /// </summary>
        public delegate void ExtractChangedEventHandler(object sender, ProgressChangedEventArgs e);

        public delegate void DeleteChangedEventHandler(object sender, ProgressChangedEventArgs e);

        public delegate void AppUpdateCompletedEventHandler(object sender, CompletedEventArgs e);

        public delegate void AppUpdateErrorEventHandler(object sender, Events.ErrorEventArgs e);

        public delegate void DownloadCompletedEventHandler(object sender, CompletedEventArgs e);

        public delegate void DownloadErrorEventHandler(object sender, Events.ErrorEventArgs e);

        /// <summary>
        /// UpdateDownloader raises this with the checkpoint file path before data moves.
        /// </summary>
        public delegate void DownloaderReadyEventHandler(object sender, DownloaderReadyArgs e);

        public delegate void ProgressChangedEventHandler(object sender, ProgressChangedEventArgs e);

        public delegate void DownloadCanceledEventHandler(object sender, Events.CancelEventArgs e);
    }
}
