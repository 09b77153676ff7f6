using System.Diagnostics;

namespace QUAREFEN.Common.Tool.Helpers
{
    public static class StartAppUtility
    {
        /// <summary>
        /// Starts an installed app without admin rights: from an elevated launcher on Windows the
        /// command goes through runas with the basic-user trust level, otherwise it starts as is.
        /// </summary>
        public static Process? ExecuteProcessUnElevated(string exePath, string? args, string? workingDir)
        {
            var info = new ProcessStartInfo(exePath, args ?? "") { WorkingDirectory = workingDir ?? "", UseShellExecute = true };
            if (OperatingSystem.IsWindows() && Environment.IsPrivilegedProcess)
            {
                info = new ProcessStartInfo("runas.exe", $"/trustlevel:0x20000 \"\\\"{exePath}\\\" {args}\"")
                {
                    WorkingDirectory = workingDir ?? "",
                    UseShellExecute = false,
                    CreateNoWindow = true
                };
            }
            return Process.Start(info);
        }
    }
}
