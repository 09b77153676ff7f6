/*
 * Window code-behind whose constructor only loads the layout defined in its XAML; any behavior
 * comes from the markup.
 */
using System.Windows;

namespace TeltaDex.Modules.MainWindow.Views
{
    /// <summary>
    /// OfflineInstallSettingView.xaml 的交互逻辑
    /// </summary>
    public partial class OfflineInstallSettingView : Window
    {
        public OfflineInstallSettingView()
        {
            InitializeComponent();
        }
    }
}
