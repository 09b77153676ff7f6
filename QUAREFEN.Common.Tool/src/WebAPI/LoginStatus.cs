/*
 * Login response: base status and message, with login data.
 */
namespace QUAREFEN.Common.Tool.WebAPI;
[System.Serializable]
public class LoginStatus : BaseStatus
{
    public LoginInfo? data { get; set; }
}
