namespace TeltaDex.Modules.SubModules.RemoteApps.Apps.MRTD.Views
{
    /// <summary>
    /// Interaction logic for RTPCConfigView.xaml
    /// </summary>
    public partial class RTPCConfigView
    {
        public RTPCConfigView()
        {
            // Under Caliburn.Micro conventions the button named Confirm binds to a same-named
            // view-model method.
            InitializeComponent();
        }
    }
}
