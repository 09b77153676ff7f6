namespace QUAREFEN.Common.Tool.Models;

/// <summary>
/// Port is 0 and Address is null unless set.
/// </summary>
public class WebServiceConfig
{
    /// <summary>
    /// 监听IP
    /// </summary>
    public string? Address { get; set; }
    /// <summary>
    /// 监听端口
    /// </summary>
    public int Port { get; set; }
}
