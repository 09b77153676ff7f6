/*
 * Window code-behind that only loads the layout defined in its XAML through InitializeComponent.
 */
using System.Windows;

namespace TeltaDex.Modules.MainWindow.Views;

/// <summary>
///     DeleteCheckView.xaml 的交互逻辑
/// </summary>
public partial class DeleteCheckView : Window
{
    public DeleteCheckView()
    {
        InitializeComponent();
    }
}
