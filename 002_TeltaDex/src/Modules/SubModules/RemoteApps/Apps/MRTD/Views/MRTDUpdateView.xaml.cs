namespace TeltaDex.Modules.SubModules.RemoteApps.Apps.MRTD.Views
{
    /// <summary>
    /// Interaction logic for MRTDUpdateView.xaml
    /// </summary>
    public partial class MRTDUpdateView
    {
        public MRTDUpdateView()
        {
            // Loads the XAML; this window declares no named elements or event handlers.
            InitializeComponent();
        }
    }
}
