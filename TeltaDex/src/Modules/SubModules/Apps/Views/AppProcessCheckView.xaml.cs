/*
 * Code-behind for a top-level window; all of its content and layout come from the paired XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace TeltaDex.Modules.SubModules.Apps.Views
{
    /// <summary>
    /// AppProcessCheckView.xaml 的交互逻辑
    /// </summary>
    public partial class AppProcessCheckView : Window
    {
        public AppProcessCheckView()
        {
            InitializeComponent();
        }
    }
}
