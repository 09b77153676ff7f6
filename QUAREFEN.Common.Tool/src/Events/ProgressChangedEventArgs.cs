namespace QUAREFEN.Common.Tool.Events
{
    /// <summary>
    /// Progress of a download, extraction or deletion, as a percent from 0 to 100.
    /// </summary>
    public class ProgressChangedEventArgs : System.EventArgs
    {
        public double Progress { get; set; }

        public string? Detail { get; set; }

        public bool IsCompleted { get; set; }
    }

    public class CompletedEventArgs : System.EventArgs
    {
    }

    public class CancelEventArgs : System.EventArgs
    {
    }

    /// <summary>
    /// ErrorCode "true" means the rollback after the error succeeded.
    /// </summary>
    public class ErrorEventArgs : System.EventArgs
    {
        public string ErrorCode { get; set; } = string.Empty;
    }
}
