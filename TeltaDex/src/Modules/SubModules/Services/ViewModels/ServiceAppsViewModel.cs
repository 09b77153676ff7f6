/*
 * Declares an empty Caliburn Micro screen, exported through MEF under its own type, with no state
 * or behaviour of its own.
 */
using Caliburn.Micro;
using System.ComponentModel.Composition;

namespace TeltaDex.Modules.SubModules.Services.ViewModels
{
    [Export(typeof(ServiceAppsViewModel))]
#pragma warning disable CS0101 // 命名空间中已包含“ServiceAppsViewModel”的定义
    public class ServiceAppsViewModel : Screen
#pragma warning restore CS0101 // 命名空间中已包含“ServiceAppsViewModel”的定义
    {

    }
}
