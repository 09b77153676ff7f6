namespace QUAREFEN.Common.Tool.WebAPI;

/// <summary>
/// 下载请求返回
/// </summary>
public class DownloadInfo : BaseStatus
{
    /// <summary>
    /// 下载链接
    /// </summary>
    public string? data { get; set; }
}
