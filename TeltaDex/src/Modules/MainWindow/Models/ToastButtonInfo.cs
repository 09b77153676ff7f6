/*
 * Holds button content along with a class name, method name and parameter string.
 */
namespace TeltaDex.Modules.MainWindow.Models;

public class ToastButtonInfo
{
    public string Content { get; set; }

    public string ClassName { get; set; }

    public string MethodName { get; set; }

    public string Param { get; set; }
}
