namespace TeltaDex.Properties;

/// <summary>
/// Strings of SettingResources.resx (English) and SettingResources.zh-Hans.resx, looked up in the current UI culture.
/// </summary>
public class SettingResources : StringResources<SettingResources>
{
    public static string AppUpdateingErrorText => Get();
    public static string CheckStatusText => Get();
    public static string China => Get();
    public static string CleanApplicationCacheText => Get();
    public static string CleanDone => Get();
    public static string CleanErrorText => Get();
    public static string CleanMRTCacheText => Get();
    public static string DNSserviceText => Get();
    public static string DoneText => Get();
    public static string ErrorText => Get();
    public static string International => Get();
    public static string LanguageRestartTip => Get();
    public static string NetworkDiagnosisText => Get();
    public static string NetworkdiagnosisTip => Get();
    public static string NetworkDiagnosticCanceled => Get();
    public static string NetworkDiagnosticIncomplete => Get();
    public static string NetworkErrorText => Get();
    public static string NetworkproxyText => Get();
    public static string NormalText => Get();
    public static string RepairingText => Get();
    public static string ResultText => Get();
    public static string RTPCUpdateingErrorText => Get();
    public static string Serverstability => Get();
    public static string StartClearText => Get();
    public static string StartText => Get();
    public static string TeltadexUpdagingErrorText => Get();
    public static string undergoingdiagnosisText => Get();
}
