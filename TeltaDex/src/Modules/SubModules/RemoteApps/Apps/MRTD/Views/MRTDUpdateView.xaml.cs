namespace TeltaDex.Modules.SubModules.RemoteApps.Apps.MRTD.Views
{
    /// <summary>
    /// Interaction logic for MRTDUpdateView.xaml
    /// </summary>
    public partial class MRTDUpdateView
    {
        public MRTDUpdateView()
        {
            // Loads the XAML; the button named Update binds to the same-named view-model method.
            InitializeComponent();
        }
    }
}
