/*
 * Message title, icon source and update time, all held as strings.
 */
namespace TeltaDex.Modules.MainWindow.Models;

public class MessageInfo
{
    public string Title { get; set; }

    public string IconSource { get; set; }

    public string UpdateTime { get; set; }
}
