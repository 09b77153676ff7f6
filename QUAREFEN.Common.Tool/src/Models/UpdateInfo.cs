namespace QUAREFEN.Common.Tool.Models;

/// <summary>
/// AppName, NewVersion and Details are optional; the two type properties are declared without ?.
/// </summary>
public class UpdateInfo
{
    /// <summary>
    /// 当前APP名字
    /// </summary>
    public string? AppName { get; set; }

    /// <summary>
    /// 最新版本
    /// </summary>
    public string? NewVersion { get; set; }

    /// <summary>
    /// 详情
    /// </summary>
    public string? Details { get; set; }

    /// <summary>
    /// 更新方式
    /// </summary>
    public UpdateType UpdateType { get; set; }

    /// <summary>
    /// 安装包类型
    /// </summary>
    public InstallerType InstallerType { get; set; }
}
