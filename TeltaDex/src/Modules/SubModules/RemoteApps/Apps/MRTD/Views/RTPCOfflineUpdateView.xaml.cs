/*
 * Code-behind for a user control that loads its XAML layout and adds no logic of its own.
 */
using System.Windows.Controls;

namespace TeltaDex.Modules.SubModules.RemoteApps.Apps.MRTD.Views
{
    /// <summary>
    /// RTPCOfflineUpdateView.xaml 的交互逻辑
    /// </summary>
    public partial class RTPCOfflineUpdateView : UserControl
    {
        public RTPCOfflineUpdateView()
        {
            InitializeComponent();
        }
    }
}
