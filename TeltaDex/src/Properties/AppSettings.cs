using System;
using System.Configuration;
using System.Security.Cryptography;
using System.Text;

namespace TeltaDex.Properties;

/// <summary>
/// Per-user settings of the launcher, kept by the settings provider in the user's user.config.
/// </summary>
public sealed class AppSettings : ApplicationSettingsBase
{
    public static AppSettings Default { get; } = (AppSettings)Synchronized(new AppSettings());

    /// <summary>
    /// Folder the install folder dialog starts in.
    /// </summary>
    [UserScopedSetting, DefaultSettingValue("")]
    public string FolderDefaultDialogPath { get => (string)this[nameof(FolderDefaultDialogPath)]; set => this[nameof(FolderDefaultDialogPath)] = value; }

    [UserScopedSetting, DefaultSettingValue("False")]
    public bool IsRemember { get => (bool)this[nameof(IsRemember)]; set => this[nameof(IsRemember)] = value; }

    [UserScopedSetting, DefaultSettingValue("False")]
    public bool IsAutoLogin { get => (bool)this[nameof(IsAutoLogin)]; set => this[nameof(IsAutoLogin)] = value; }

    [UserScopedSetting, DefaultSettingValue("")]
    public string UserName { get => (string)this[nameof(UserName)]; set => this[nameof(UserName)] = value; }

    [UserScopedSetting, DefaultSettingValue("")]
    public string UserPassword { get => Unprotect((string)this[nameof(UserPassword)]); set => this[nameof(UserPassword)] = Protect(value); }

    /// <summary>
    /// Install launcher updates by itself (at night, when the user is idle).
    /// </summary>
    [UserScopedSetting, DefaultSettingValue("True")]
    public bool TeltadexAutoUpdate { get => (bool)this[nameof(TeltadexAutoUpdate)]; set => this[nameof(TeltadexAutoUpdate)] = value; }

    [UserScopedSetting, DefaultSettingValue("False")]
    public bool AppUpdateBackground { get => (bool)this[nameof(AppUpdateBackground)]; set => this[nameof(AppUpdateBackground)] = value; }

    [UserScopedSetting, DefaultSettingValue("False")]
    public bool UpdateHaveNewVersion { get => (bool)this[nameof(UpdateHaveNewVersion)]; set => this[nameof(UpdateHaveNewVersion)] = value; }

    /// <summary>
    /// Keep the RTPC login (user, password, IP address) below between runs.
    /// </summary>
    [UserScopedSetting, DefaultSettingValue("False")]
    public bool IsSaveMRTDConfig { get => (bool)this[nameof(IsSaveMRTDConfig)]; set => this[nameof(IsSaveMRTDConfig)] = value; }

    [UserScopedSetting, DefaultSettingValue("")]
    public string MRTDLoginUserName { get => (string)this[nameof(MRTDLoginUserName)]; set => this[nameof(MRTDLoginUserName)] = value; }

    [UserScopedSetting, DefaultSettingValue("")]
    public string MRTDLoginUserPassword { get => Unprotect((string)this[nameof(MRTDLoginUserPassword)]); set => this[nameof(MRTDLoginUserPassword)] = Protect(value); }

    [UserScopedSetting, DefaultSettingValue("")]
    public string MRTDLoginIPAddress { get => (string)this[nameof(MRTDLoginIPAddress)]; set => this[nameof(MRTDLoginIPAddress)] = value; }

    /// <summary>
    /// Passwords are kept encrypted for the current Windows user (DPAPI), never as plain text.
    /// </summary>
    private static string Protect(string password) =>
        Convert.ToBase64String(ProtectedData.Protect(Encoding.UTF8.GetBytes(password ?? ""), null, DataProtectionScope.CurrentUser));

    /// <summary>
    /// Nothing stored, or a value this user can't decrypt, gives an empty password to type again.
    /// </summary>
    private static string Unprotect(string stored)
    {
        try
        {
            return Encoding.UTF8.GetString(ProtectedData.Unprotect(Convert.FromBase64String(stored ?? ""), null, DataProtectionScope.CurrentUser));
        }
        catch (Exception)
        {
            return "";
        }
    }
}
