namespace QUAREFEN.Common.Tool.Events.EventArgs
{
    /// <summary>
    /// Raised before a download moves data; Details is the checkpoint file path.
    /// </summary>
    public class DownloaderReadyArgs : System.EventArgs
    {
        public string? Details { get; set; }
    }
}
