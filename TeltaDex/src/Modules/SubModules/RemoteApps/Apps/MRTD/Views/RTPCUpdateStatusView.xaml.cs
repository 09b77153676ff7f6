namespace TeltaDex.Modules.SubModules.RemoteApps.Apps.MRTD.Views
{
    /// <summary>
    /// Interaction logic for RTPCUpdateStatusView.xaml
    /// </summary>
    public partial class RTPCUpdateStatusView
    {
        public RTPCUpdateStatusView()
        {
            // Loads the XAML and assigns the named field grid, which stays null until this runs.
            InitializeComponent();
        }
    }
}
