namespace QUAREFEN.Common.Tool.Models;

/// <summary>
/// All four launch values are nullable strings and stay null unless set.
/// </summary>
public class AppCache
{
    /// <summary>
    /// 程序名字
    /// </summary>
    public string? Name { get; set; }

    /// <summary>
    /// 启动参数
    /// </summary>
    public string? StartupArgs { get; set; }

    /// <summary>
    /// 启动路径
    /// </summary>
    public string? StartupPath { get; set; }

    /// <summary>
    /// 启动程序
    /// </summary>
    public string? StartupName { get; set; }
}
