namespace TeltaDex.Modules.SubModules.RemoteApps.Apps.MRTD.Views
{
    /// <summary>
    /// Interaction logic for RTPCStatusView.xaml
    /// </summary>
    public partial class RTPCStatusView
    {
        public RTPCStatusView()
        {
            // Assigns busyIndicator; Caliburn.Micro conventions bind the button named Close to a
            // same-named method.
            InitializeComponent();
        }
    }
}
