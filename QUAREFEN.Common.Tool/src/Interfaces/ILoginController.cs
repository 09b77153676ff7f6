/*
 * Contract for logging in to the web platform that WebUrl addresses.
 */
using QUAREFEN.Common.Tool.WebAPI;

namespace QUAREFEN.Common.Tool.Interfaces
{
    public interface ILoginController
    {
        string? Token { get; }

        IWebUrl WebUrl { get; set; }

        LoginStatus? Login(string username, string password, int timeout = 10000);
    }
}
