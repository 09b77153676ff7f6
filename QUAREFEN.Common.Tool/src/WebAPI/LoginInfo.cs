namespace QUAREFEN.Common.Tool.WebAPI;

/// <summary>
/// 登陆信息类
/// </summary>
[System.Serializable]
public class LoginInfo
{
    /// <summary>
    /// 访问令牌
    /// </summary>
    public string? token { get; set; }

    /// <summary>
    /// 用户信息
    /// </summary>
    public User? user { get; set; }

    /// <summary>
    /// 返回码
    /// </summary>
    public string? statusCode { get; set; }

    /// <summary>
    /// 错误信息
    /// </summary>
    public string? errorInfo { get; set; }
}
