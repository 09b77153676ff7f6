using System.Windows.Controls;

namespace TeltaDex.Modules.MainWindow.Views;

/// <summary>
///     AppCard.xaml 的交互逻辑
/// </summary>
public partial class AppCard : UserControl
{
    public AppCard()
    {
        // Loads AppCard.xaml; named elements are only reachable after this call.
        InitializeComponent();
    }
}
