namespace QUAREFEN.Common.Tool.WebAPI;

/// <summary>
/// 登陆提交
/// </summary>
public class LoginUser
{
    /// <summary>
    /// 用户名
    /// </summary>
    public string? UserName { get; set; }

    /// <summary>
    /// 用户秘密
    /// </summary>
    public string? UserPassword { get; set; }
}
