/*
 * Holds one application name as a plain, freely settable string.
 */
namespace TeltaDex.Modules.MainWindow.Models;

public class ServiceAppInfo
{
    public string AppName { get; set; }
}
