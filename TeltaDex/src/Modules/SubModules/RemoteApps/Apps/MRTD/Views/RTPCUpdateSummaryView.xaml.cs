namespace TeltaDex.Modules.SubModules.RemoteApps.Apps.MRTD.Views
{
    /// <summary>
    /// Interaction logic for RTPCUpdateSummaryView.xaml
    /// </summary>
    public partial class RTPCUpdateSummaryView
    {
        public RTPCUpdateSummaryView()
        {
            // Loads the XAML; this window declares no event handlers.
            InitializeComponent();
        }
    }
}
