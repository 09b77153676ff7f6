namespace TeltaDex.Modules.SubModules.RemoteApps.Apps.MRTD.Views
{
    /// <summary>
    /// Interaction logic for RTPCConfigStatusView.xaml
    /// </summary>
    public partial class RTPCConfigStatusView
    {
        public RTPCConfigStatusView()
        {
            // Loads the XAML and assigns the named field grid, which stays null until this runs.
            InitializeComponent();
        }
    }
}
