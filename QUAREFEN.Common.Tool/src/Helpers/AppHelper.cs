using System.Diagnostics;

namespace QUAREFEN.Common.Tool.Helpers
{
    public static class AppHelper
    {
        /// <summary>
        /// The running processes whose executable lies under appDir, as pid to process name.
        /// </summary>
        public static Dictionary<int, string> ProcessCheck(string appDir)
        {
            string root = Path.TrimEndingDirectorySeparator(Path.GetFullPath(appDir)) + Path.DirectorySeparatorChar;
            var processes = new Dictionary<int, string>();
            foreach (Process process in Process.GetProcesses())
            {
                using (process)
                {
                    try
                    {
                        string? path = process.MainModule?.FileName;
                        if (path != null && path.StartsWith(root, StringComparison.OrdinalIgnoreCase))
                        {
                            processes[process.Id] = process.ProcessName;
                        }
                    }
                    catch (Exception)
                    {
                        // Processes of the system or of other users deny access; they are not the app's.
                    }
                }
            }
            return processes;
        }

        /// <summary>
        /// Asks each process to close its main window, kills it when it has none or is still
        /// running after 3 s, and waits for it to end.
        /// </summary>
        public static void TryCloseProcesses(Dictionary<int, string> processes)
        {
            foreach (int pid in processes.Keys)
            {
                try
                {
                    using Process process = Process.GetProcessById(pid);
                    if (!process.CloseMainWindow() || !process.WaitForExit(3000))
                    {
                        process.Kill(true);
                        process.WaitForExit();
                    }
                }
                catch (ArgumentException)
                {
                    // Already ended.
                }
                catch (InvalidOperationException)
                {
                    // Ended meanwhile.
                }
            }
        }
    }
}
