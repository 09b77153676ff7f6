/*
 * Carries one chosen VersionInfo, stored by the constructor and still publicly settable.
 */
namespace TeltaDex.Modules.MainWindow.Models
{
    class VersionSelectEvent
    {
        public VersionInfo SelectedVersion { get; set; }

        public VersionSelectEvent(VersionInfo selectedVersion) 
        {
            this.SelectedVersion = selectedVersion;
        }
    }
}
