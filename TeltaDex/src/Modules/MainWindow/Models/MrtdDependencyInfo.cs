/*
 * Carries a single application name as a plain string property.
 */
namespace TeltaDex.Modules.MainWindow.Models;

public class MrtdDependencyInfo
{
    public string AppName { get; set; }
}
