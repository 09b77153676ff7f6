/*
 * WPF window code-behind that only loads its XAML layout.
 */
using System.Windows;

namespace TeltaDex.Modules.Update.Views;

public partial class UpdateDetailView : Window
{
    public UpdateDetailView()
    {
        InitializeComponent();
    }
}
