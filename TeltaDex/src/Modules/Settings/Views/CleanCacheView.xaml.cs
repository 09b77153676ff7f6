/*
 * WPF window whose constructor only loads its XAML-defined layout.
 */
using System.Windows;

namespace TeltaDex.Modules.Settings.Views
{
    /// <summary>
    /// CleanCacheView.xaml 的交互逻辑
    /// </summary>
    public partial class CleanCacheView : Window
    {
        public CleanCacheView()
        {
            // Named elements from the markup exist only after this returns.
            InitializeComponent();
        }
    }
}
