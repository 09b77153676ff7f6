/*
 * Window code-behind that only loads the layout defined in its XAML through InitializeComponent.
 */
using System.Windows;

namespace TeltaDex.Modules.MainWindow.Views;

/// <summary>
///     VersionSelectView.xaml 的交互逻辑
/// </summary>
public partial class VersionSelectView : Window
{
    public VersionSelectView()
    {
        InitializeComponent();
    }
}
