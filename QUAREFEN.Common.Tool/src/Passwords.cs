namespace QUAREFEN.Common.Tool;

/// <summary>
/// 安全传输Massage类
/// </summary>
public class Passwords<Msg>
{
    /// <summary>
    /// 加密密文
    /// </summary>
    public string Password { get; set; }

    /// <summary>
    /// 加密内容
    /// </summary>
    public Msg Message { get; set; }

    /// <summary>
    /// Unlike Key, Code has no default and starts null.
    /// </summary>
    public string Code { get; set; }

    /// <summary>
    ///  加密key
    /// </summary>
    public string Key { get; set; } = "";
}
