/*
 * WPF window code-behind that only loads its XAML layout on construction.
 */
using System.Windows;

namespace TeltaDex.Modules.Settings.Views
{
    /// <summary>
    /// ResetDownloadInfoView.xaml 的交互逻辑
    /// </summary>
    public partial class ResetDownloadInfoView : Window
    {
        public ResetDownloadInfoView()
        {
            // Without this call the window opens with no content.
            InitializeComponent();
        }
    }
}
