using System.Windows;
using System.Windows.Controls;
using TeltaDex.Modules.MainWindow.Models;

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

    // A card is an item of a list, not a view model's view, so its buttons call the item itself.
    private void OpenDetail_Click(object sender, RoutedEventArgs e) => (DataContext as Function)?.OpenDetail();

    private void ButtonClick_Click(object sender, RoutedEventArgs e) => (DataContext as Function)?.ButtonClick();
}
