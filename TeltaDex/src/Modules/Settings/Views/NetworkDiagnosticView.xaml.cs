/*
 * WPF window code-behind; the constructor only loads the layout declared in its XAML.
 */
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Windows;

namespace TeltaDex.Modules.Settings.Views
{
    /// <summary>
    /// NetworkDiagnosticView.xaml 的交互逻辑
    /// </summary>
    public partial class NetworkDiagnosticView : Window
    {
        public NetworkDiagnosticView()
        {
            // Builds the window's content from its markup.
            InitializeComponent();
        }
    }
}
