/*
 * Code-behind that only loads the XAML defining the main window.
 */
using System.Windows;

namespace TeltaDex.Modules.MainWindow.Views;

public partial class MainView : Window
{
    public MainView()
    {
        InitializeComponent();
    }
}
