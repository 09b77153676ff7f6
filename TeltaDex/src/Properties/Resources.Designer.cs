namespace TeltaDex.Properties;

/// <summary>
/// Strings of Resources.resx (English) and Resources.zh-Hans.resx, looked up in the current UI culture.
/// </summary>
public class Resources : StringResources<Resources>
{
    public static string AccountInvalidText => Get();
    public static string AlreadyStartedText => Get();
    public static string AppText => Get();
    public static string AttemptingConnect => Get();
    public static string CancelText => Get();
    public static string CannotClose => Get();
    public static string Cannotfindfile => Get();
    public static string CanupdateText => Get();
    public static string ConnectionError => Get();
    public static string DeviceValidationError => Get();
    public static string DonwloadCanceled => Get();
    public static string DownloadDoneText => Get();
    public static string Downloading => Get();
    public static string Error => Get();
    public static string GetingCompilerResources => Get();
    public static string GoodText => Get();
    public static string HomeText => Get();
    public static string InstallerRuningText => Get();
    public static string IpNotEmpty => Get();
    public static string IpNotValide => Get();
    public static string LoginRequired => Get();
    public static string LogoutCheck => Get();
    public static string LoseUpdateFile => Get();
    public static string ManuallyUpdate => Get();
    public static string NeedUpdate => Get();
    public static string NoAccessText => Get();
    public static string NotUpdateFile => Get();
    public static string OfflineUpdate => Get();
    public static string OpenSSHClient => Get();
    public static string OvertimeError => Get();
    public static string PasswordInvalidText => Get();
    public static string PasswordNotEmpty => Get();
    public static string PoorText => Get();
    public static string RebootDone => Get();
    public static string RebootRTPC => Get();
    public static string RestartError => Get();
    public static string RestartingRTPC => Get();
    public static string RetrieveError => Get();
    public static string RTPCText => Get();
    public static string RunningText => Get();
    public static string SaveSuccessText => Get();
    public static string SaveText => Get();
    public static string SelectUpdateFile => Get();
    public static string Stable => Get();
    public static string StatusText => Get();
    public static string StopedText => Get();
    public static string SudopasswordNotEmpty => Get();
    public static string SynchFailed => Get();
    public static string Synchronizationsuccessful => Get();
    public static string SynchronizingRTPCtime => Get();
    public static string SyncSuccess => Get();
    public static string Tip => Get();
    public static string TipsText => Get();
    public static string UnavailableText => Get();
    public static string UpdateComponentsDone => Get();
    public static string UpdateComponentsText => Get();
    public static string UpdateErrorText => Get();
    public static string UsernameNotEmpty => Get();
    public static string UsernotexistText => Get();
    public static string UsernotreviewedText => Get();
    public static string UserpasswordNullText => Get();
    public static string Waiting => Get();
    public static string Warning => Get();
}
