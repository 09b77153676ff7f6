namespace TeltaDex.Properties;

/// <summary>
/// Strings of AppResources.resx (English) and AppResources.zh-Hans.resx, looked up in the current UI culture.
/// </summary>
public class AppResources : StringResources<AppResources>
{
    public static string AdaptingText => Get();
    public static string AlreadyLatestVersion => Get();
    public static string BranchNotMatch => Get();
    public static string CancelDownloadTip => Get();
    public static string CancelUpdateCheck => Get();
    public static string CannotfindCompilerTip => Get();
    public static string CannotfindStartup => Get();
    public static string CheckError => Get();
    public static string Checking => Get();
    public static string CompilerInstller => Get();
    public static string ComplierExist => Get();
    public static string ConfirmUninstallation => Get();
    public static string Delete => Get();
    public static string DownloadDoneText => Get();
    public static string Downloading => Get();
    public static string DownloadInterrupted => Get();
    public static string DownloadInterruptText => Get();
    public static string Fetching => Get();
    public static string FileError => Get();
    public static string FileNotExist => Get();
    public static string GetingDownloadResources => Get();
    public static string GetVersionError => Get();
    public static string InstallCompilersError => Get();
    public static string InstallDone => Get();
    public static string InstallErrorText => Get();
    public static string InstallingText => Get();
    public static string InstallText => Get();
    public static string InstllerExite => Get();
    public static string LatestVersion => Get();
    public static string LoginFirst => Get();
    public static string MRTLatestVersion => Get();
    public static string MRTVersion => Get();
    public static string NeedUpdate => Get();
    public static string PathLimit => Get();
    public static string PathNoChinese => Get();
    public static string PathNoSpace => Get();
    public static string PathNotNull => Get();
    public static string ProcessCheck => Get();
    public static string ProcessCheckText => Get();
    public static string ProcessCheckText1 => Get();
    public static string ProcessNotClosed => Get();
    public static string ReplugTip => Get();
    public static string RestartingRTPC => Get();
    public static string RestartRTPCText => Get();
    public static string ResumeDownloadTip => Get();
    public static string Retrievinginformation => Get();
    public static string RetrievingInstllinformation => Get();
    public static string SelectFolder => Get();
    public static string ServerError => Get();
    public static string StartUpdateApp => Get();
    public static string TeltaDexCheckTip => Get();
    public static string TryDownload => Get();
    public static string UnauthorizedAccessExceptionTip => Get();
    public static string UninstallDone => Get();
    public static string uninstallError => Get();
    public static string Uninstalling => Get();
    public static string Unzipping => Get();
    public static string UpdateCanceled => Get();
    public static string UpdateDone => Get();
    public static string UpdateErrorText => Get();
    public static string UpdateText => Get();
    public static string Updating => Get();
    public static string Uploading => Get();
    public static string VersionText => Get();
}
