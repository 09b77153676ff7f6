/*
 * Checks that AppHelper.ProcessCheck maps the id to the name of each process whose executable lies
 * under a given folder, and that TryCloseProcesses ends those processes. A copy of /bin/sleep runs
 * from a temporary folder, which is deleted afterwards.
 */
using System.Diagnostics;
using QUAREFEN.Common.Tool.Helpers;
using Xunit;

namespace TeltaDex.Tests.Web;

public class AppHelperTests
{
    [Fact]
    public void ProcessCheck_FindsProcessesRunningFromTheAppFolder_AndTryCloseEndsThem()
    {
        string dir = Directory.CreateTempSubdirectory("teltadex-app").FullName;
        try
        {
            string exe = Path.Combine(dir, "bin", "sleep");
            Directory.CreateDirectory(Path.GetDirectoryName(exe)!);
            // The copy makes the running executable's path lie inside dir, which is what
            // ProcessCheck matches on.
            File.Copy("/bin/sleep", exe);
            File.SetUnixFileMode(exe, UnixFileMode.UserRead | UnixFileMode.UserExecute);
            using var app = Process.Start(exe, "60");
            var running = AppHelper.ProcessCheck(dir);
            Assert.Equal("sleep", running[app.Id]);
            // The test host itself runs from elsewhere and must not be reported.
            Assert.DoesNotContain(Environment.ProcessId, running.Keys);
            AppHelper.TryCloseProcesses(running);
            Assert.True(app.HasExited);
            Assert.Empty(AppHelper.ProcessCheck(dir));
        }
        finally
        {
            Directory.Delete(dir, true);
        }
    }
}
