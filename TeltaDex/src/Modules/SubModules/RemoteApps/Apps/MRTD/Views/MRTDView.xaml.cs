/*
 * Code-behind that hands a hyperlink click and two password-box changes to the bound
 * MRTDViewModel; each handler does nothing when no such view model is set.
 */
using System.Windows;
using TeltaDex.Modules.SubModules.RemoteApps.Apps.MRTD.ViewModels;

namespace TeltaDex.Modules.SubModules.RemoteApps.Apps.MRTD.Views
{
    /// <summary>
    /// MRTDView.xaml 的交互逻辑
    /// </summary>
    public partial class MRTDView
    {
        public MRTDView()
        {
            InitializeComponent();
        }

        private void Hyperlink_Click(object sender, RoutedEventArgs e)
        {
           var viewModel = this.DataContext as MRTDViewModel;
           viewModel?.MRTDOfflineUpdate();
        }

        /// <summary>
        /// The sending control is passed on as is, because the event arguments carry no password
        /// text.
        /// </summary>
        private void Pw_PasswordChanged(object sender, RoutedEventArgs e)
        {
            (DataContext as MRTDViewModel)?.PasswordChanged(sender);
        }

        private void Sudopw_PasswordChanged(object sender, RoutedEventArgs e)
        {
            (DataContext as MRTDViewModel)?.SudoPasswordChanged(sender);
        }
    }
}
