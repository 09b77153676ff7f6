/*
 * Code-behind for an embeddable control rather than a window; its constructor only builds the
 * XAML-defined content.
 */
using System.Windows;
using System.Windows.Controls;

namespace TeltaDex.Modules.SubModules.Apps.Views
{
    /// <summary>
    /// CompilerDetailView.xaml 的交互逻辑
    /// </summary>
    public partial class CompilerDetailView : UserControl
    {
        public CompilerDetailView()
        {
            InitializeComponent();
        }
    }
}
