/*
 * Code-behind that only loads the XAML defining the close window.
 */
using System.Windows;

namespace TeltaDex.Modules.MainWindow.Views;

public partial class CloseView : Window
{
    public CloseView()
    {
        InitializeComponent();
    }
}
