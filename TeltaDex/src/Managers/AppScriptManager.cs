/*
 * Runs optional batch scripts from a "Script" subfolder of an application directory at three
 * points: after install, before start and before uninstall. Each hook builds its script path from
 * ScriptPath and does nothing if the file is absent. Otherwise it runs the script with no window,
 * with the script folder as working directory, blocks until the script exits, then pauses 500 ms.
 * ScriptPath is set by the constructor but stays publicly settable, so changing it later redirects
 * every hook.
 */
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace TeltaDex.Managers
{
    public class AppScriptManager
    {
        public string ScriptPath
        {
            get; set;
        }
        public AppScriptManager(string appPath)
        {
            // Example: appPath C:\Apps\X gives C:\Apps\X\Script, where the hooks look for
            // AfterInstall.bat, BeforeStart.bat and BeforeUninstall.bat.
            ScriptPath = Path.Combine(appPath, "Script");
        }
        public void AfterInstall()
        {
            string file = Path.Combine(ScriptPath, "AfterInstall.bat");
            // A missing script is not an error; the hook simply returns.
            if (File.Exists(file))
            {
                using Process ExternalProcess = new Process
                {
                    StartInfo =
                {
                FileName = file,
                WorkingDirectory = Path.GetDirectoryName(file),
                UseShellExecute = false,
                CreateNoWindow = true
            }
                };
                ExternalProcess.Start();
                // Blocks the caller for the script's whole run; the exit code is not read, so a
                // failing script does not stop the caller.
                ExternalProcess.WaitForExit();
                // Adds a fixed half-second delay after each script, so a hook that finds a script
                // takes at least 500 ms beyond the script itself.
                Thread.Sleep(500);
            }
        }
        public void BeforeStart()
        {
            string file = Path.Combine(ScriptPath, "BeforeStart.bat");
            if (File.Exists(file))
            {
                using Process ExternalProcess = new Process
                {
                    StartInfo =
                {
                FileName = file,
                WorkingDirectory = Path.GetDirectoryName(file),
                UseShellExecute = false,
                CreateNoWindow = true
            }
                };
                ExternalProcess.Start();
                // Same blocking wait and 500 ms pause as AfterInstall.
                ExternalProcess.WaitForExit();
                Thread.Sleep(500);
            }
        }
        public void BeforeUninstall()
        {
            string file = Path.Combine(ScriptPath, "BeforeUninstall.bat");
            if (File.Exists(file))
            {
                using Process ExternalProcess = new Process
                {
                    StartInfo =
                {
                    FileName = file,
                    WorkingDirectory = Path.GetDirectoryName(file),
                    UseShellExecute = false,
                    CreateNoWindow = true
                }
                };
                ExternalProcess.Start();
                // Same blocking wait and 500 ms pause as the other hooks.
                ExternalProcess.WaitForExit();
                Thread.Sleep(500);
            }
        }
    }
}
