/*
 * Code-behind that only loads the XAML defining the home view.
 */
using System.Windows.Controls;

namespace TeltaDex.Modules.MainWindow.Views;

public partial class HomeView : UserControl
{
    public HomeView()
    {
        InitializeComponent();
    }
}
