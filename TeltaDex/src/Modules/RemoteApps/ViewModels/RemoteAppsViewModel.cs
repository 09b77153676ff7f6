/*
 * MEF-exported Caliburn Micro screen that holds a bindable, initially empty collection of
 * RemoteFunction items, so that bound views see items as they are added or removed.
 */
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using Caliburn.Micro;
using TeltaDex.Modules.SubModules.RemoteApps.Apps.MRTD.Models;

namespace TeltaDex.Modules.RemoteApps.ViewModels
{
#pragma warning disable CS0101 // 命名空间中已包含“RemoteAppsViewModel”的定义
    [Export]
    public class RemoteAppsViewModel : Screen
    {
        public ObservableCollection<RemoteFunction> RemoteFunctions { get; set; } = new ObservableCollection<RemoteFunction>();
    }
    #pragma warning restore CS0101 // 命名空间中已包含“RemoteAppsViewModel”的定义
}
