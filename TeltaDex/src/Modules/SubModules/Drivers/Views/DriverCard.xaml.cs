/*
 * Code-behind for an embeddable control with no logic of its own beyond the XAML layout.
 */
using System.Windows;
using System.Windows.Controls;

namespace TeltaDex.Modules.SubModules.Drivers.Views
{
    /// <summary>
    /// DriverCard.xaml 的交互逻辑
    /// </summary>
    public partial class DriverCard : UserControl
    {
        public DriverCard()
        {
            InitializeComponent();
        }
    }
}
