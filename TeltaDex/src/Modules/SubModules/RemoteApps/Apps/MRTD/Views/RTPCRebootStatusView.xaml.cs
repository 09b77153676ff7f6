namespace TeltaDex.Modules.SubModules.RemoteApps.Apps.MRTD.Views
{
    /// <summary>
    /// Interaction logic for RTPCRebootStatusView.xaml
    /// </summary>
    public partial class RTPCRebootStatusView
    {
        public RTPCRebootStatusView()
        {
            // Loads the XAML and assigns the named field grid, which stays null until this runs.
            InitializeComponent();
        }
    }
}
