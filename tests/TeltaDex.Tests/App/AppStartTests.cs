/*
 * Checks what the app does at start, against the real settings file and temp folder rather than a
 * copy: the saved settings and how they are read back, where the temp folders go, and which log
 * file each logger writes to. The settings tests write and delete one fixed settings file, and the
 * temp test removes what it makes, so later tests start from a known state.
 */
using TeltaDex.Helpers;
using TeltaDex.Managers;
using TeltaDex.Models;
using Xunit;

namespace TeltaDex.Tests.App;

// The settings file path and the temp folder are shared with the other app tests, so these run in
// their collection, one at a time.
[Collection("IoC")]
public class AppStartTests
{
    /// <summary>
    /// The tests delete and overwrite this file directly, so it must be the same path the helper
    /// reads and writes.
    /// </summary>
    private const string SettingFile = @"C:\Program Files\Teltadex\Teltadexsettings.json";

    [Fact]
    public void LanguageSetting_SavedAndReadBackAtNextStart()
    {
        var setting = TeltaDexHelper.GetAppSetting();
        setting.Language = "zh-Hans";
        TeltaDexHelper.SaveAppSetting(setting);

        // The value is set, saved and then read in a fresh call, so the assertion only passes if
        // the save reached the file that the next read loads.
        Assert.Equal("zh-Hans", TeltaDexHelper.GetAppSetting().Language);
    }

    [Fact]
    public void LanguageSetting_MissingFileGivesDefaultsAndEmptyFileGivesNull()
    {
        // Read first so that the folder exists: File.Delete throws DirectoryNotFoundException when
        // the folder is missing.
        TeltaDexHelper.GetAppSetting();
        File.Delete(SettingFile);
        Assert.Null(TeltaDexHelper.GetAppSetting().Language);
        Assert.True(File.Exists(SettingFile));

        // An empty file is not the same as a missing one: it gives a null setting object rather
        // than defaults. The file is deleted afterwards so the next read starts from defaults.
        File.WriteAllText(SettingFile, "");
        Assert.Null(TeltaDexHelper.GetAppSetting());
        File.Delete(SettingFile);
    }

    [Fact]
    public void TempFolders_AreMadeUnderTheTeltaDexTempFolder()
    {
        string temp = TeltaDexTempHelper.GetTeltaDexTemp();
        // The temp root is the system temp path plus a fixed folder name.
        Assert.Equal(Path.Combine(Path.GetTempPath(), "TeltadexTemp"), temp);

        // The package folder is root/app/branch and is created on request; only the app folder is
        // removed afterwards, leaving the shared root.
        string appDir = TeltaDexTempHelper.GetTeltaDexAppInstallPackageDir("TestApp", "Master");
        Assert.Equal(Path.Combine(temp, "TestApp", "Master"), appDir);
        Assert.True(Directory.Exists(appDir));
        Assert.True(Directory.Exists(TeltaDexTempHelper.GetTeltaDexCheckpointDir()));
        Directory.Delete(Path.Combine(temp, "TestApp"), true);
    }

    [Fact]
    public void Logs_UserAndSystemMessagesGoEachToTheirOwnFile()
    {
        var logs = new LogManager();
        // Fresh GUIDs match only this run's lines, even though the day's log files may already
        // hold entries from earlier runs.
        string user = Guid.NewGuid().ToString(), system = Guid.NewGuid().ToString();
        logs.Logger.Info(user);
        logs.SystemLogger.Info(system);
        // Flushes the shared logging factory so that both messages are on disk before the files
        // are read.
        logs.Logger.Factory.Flush();

        // Each logger writes to its own folder under the base directory, in a file named by the
        // local date in yyyy-MM-dd form.
        string Log(string folder) => File.ReadAllText(Path.Combine(AppContext.BaseDirectory, folder, DateTime.Now.ToString("yyyy-MM-dd") + ".log"));
        string userLog = Log("logs"), systemLog = Log("Systemlog");
        Assert.True(userLog.Contains(user) && !userLog.Contains(system), "user log");
        Assert.True(systemLog.Contains(system) && !systemLog.Contains(user), "system log");
    }
}
