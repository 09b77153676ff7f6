namespace QUAREFEN.Common.Tool.Models;

/// <summary>
/// 硬件授权信息类
/// </summary>
public class AuthInfo
{
    /// <summary>
    /// 授权列表
    /// </summary>
    public List<AuthMsg>? license { get; set; }
    /// <summary>
    /// 特征唯一ID
    /// </summary>
    public string? hardwareId { get; set; }
}
