/*
 * Code-behind for a separate top-level window whose visible content is declared entirely in its
 * XAML file.
 */
using System.Windows;
using System.Windows.Controls;

namespace TeltaDex.Modules.SubModules.Apps.Views
{
    /// <summary>
    /// HILTestNotSupportView.xaml 的交互逻辑
    /// </summary>
    public partial class HILTestNotSupportView : Window
    {
        public HILTestNotSupportView()
        {
            InitializeComponent();
        }
    }
}
