/*
 * Holds a name plus a login user name and password, all strings.
 */
namespace TeltaDex.Modules.MainWindow.Models;

public class User
{
    public string Name { get; set; }

    public string LoginUserName { get; set; }

    public string LoginPassword { get; set; }
}
