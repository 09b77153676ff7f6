/*
 * Code-behind that only loads the layout defined in this control's XAML.
 */
using System.Windows.Controls;

namespace TeltaDex.Modules.MainWindow.Views;

/// <summary>
///     AppsView.xaml 的交互逻辑
/// </summary>
public partial class AppsView : UserControl
{
    public AppsView()
    {
        InitializeComponent();
    }
}
