/*
 * One version entry. Only VersionId is publicly settable; VersionSelectViewModel fills the title,
 * icon, code and update log within the assembly.
 */
using System.Windows.Media.Imaging;

namespace TeltaDex.Modules.MainWindow.Models;

public class VersionInfo
{
    public string VersionId { get; set; }

    public BitmapImage IconSource { get; internal set; }

    public string Title { get; internal set; }

    public string Size { get; internal set; }

    public string UpdateTime { get; internal set; }

    public string VersionCode { get; internal set; }

    public string UpdateLog { get; internal set; }
}
