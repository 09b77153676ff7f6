/*
 * Code-behind for a control hosted inside another view; it adds no behaviour beyond loading its
 * XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace TeltaDex.Modules.SubModules.Drivers.Views
{
    /// <summary>
    /// Interaction logic for DriverAppsView.xaml
    /// </summary>
    public partial class DriverAppsView : UserControl
    {
        public DriverAppsView()
        {
            InitializeComponent();
        }
    }
}
