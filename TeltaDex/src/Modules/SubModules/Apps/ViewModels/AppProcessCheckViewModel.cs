using Caliburn.Micro;
using System.Collections.Generic;
using System.Linq;

namespace TeltaDex.Modules.SubModules.Apps.ViewModels
{
    /// <summary>
    /// Lists the processes still running from an app's folder before it is uninstalled. The dialog
    /// result true means go on uninstalling.
    /// </summary>
    public class AppProcessCheckViewModel : Screen
    {
        public AppProcessCheckViewModel(Dictionary<int, string> processes)
        {
            Processes = processes.Select(p => $"{p.Value}(PID: {p.Key})").ToList();
        }

        public List<string> Processes { get; }

        public void Confirm()
        {
            TryCloseAsync(true);
        }

        public void Cancel()
        {
            TryCloseAsync(false);
        }
    }
}
