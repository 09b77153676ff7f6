/*
 * Code-behind that forwards the save button's click to the bound view model's Save method and has
 * no other logic.
 */
using TeltaDex.Modules.SubModules.RemoteApps.Apps.MRTD.ViewModels;

namespace TeltaDex.Modules.SubModules.RemoteApps.Apps.MRTD.Views
{
    /// <summary>
    /// Interaction logic for HMSConfigView.xaml
    /// </summary>
    public partial class HMSConfigView
    {
        public HMSConfigView()
        {
            InitializeComponent();
        }

        private void Btn_Save_OnClick(object sender, System.Windows.RoutedEventArgs e)
        {
            // If the DataContext is not an HMSConfigViewModel, the click does nothing.
            if (DataContext is HMSConfigViewModel viewModel) viewModel.Save();
        }
    }
}
