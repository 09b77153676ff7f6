namespace QUAREFEN.Common.Tool.WebAPI;
/// <summary>
/// 接口返回基础信息
/// </summary>
[System.Serializable]
public class BaseStatus
{
    /// <summary>
    /// 状态码
    /// </summary>
    public string? status { get; set; }

    /// <summary>
    /// 返回信息
    /// </summary>
    public string? message { get; set; }
}
