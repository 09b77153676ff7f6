/*
 * Carries a single version string as a plain settable property.
 */
namespace TeltaDex.Modules.MainWindow.Models;

public class MrtdVersionInfo
{
    public string Version { get; set; }
}
