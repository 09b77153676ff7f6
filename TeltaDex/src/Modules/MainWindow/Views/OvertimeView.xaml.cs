/*
 * Window code-behind that only loads its XAML-defined layout; any behavior comes from the markup.
 */
using System.Windows;

namespace TeltaDex.Modules.MainWindow.Views
{
    /// <summary>
    /// OvertimeView.xaml 的交互逻辑
    /// </summary>
    public partial class OvertimeView : Window
    {
        public OvertimeView()
        {
            InitializeComponent();
        }
    }
}
