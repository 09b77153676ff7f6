using System.Collections.Generic;

namespace QUAREFEN.Common.Tool.Models.AppUpdateModel;

/// <summary>
/// 程序更新信息
/// </summary>
public class MrtdUpdateInfo
{
    /// <summary>
    /// 应用名字
    /// </summary>
    public string? ApplicationName { get; set; }

    /// <summary>
    /// 文件复制集合
    /// </summary>
    public List<AppCopyData>? FileList { get; set; }

    /// <summary>
    /// 文件夹复制集合
    /// </summary>
    public List<AppCopyData>? FolderList { get; set; }

    /// <summary>
    /// 清空文件夹集合
    /// </summary>
    public List<AppClearData>? ClearFolderList { get; set; }

    /// <summary>
    /// 清空文件集合
    /// </summary>
    public List<AppClearData>? ClearFileList { get; set; }
}

/// <summary>
/// 程序复制数据
/// </summary>
public class AppCopyData
{
    /// <summary>
    /// MRTV升级包内文件或文件夹相对路径
    /// </summary>
    public string? MrtdPath { get; set; }

    /// <summary>
    /// 程序内对应文件或文件夹路径
    /// </summary>
    public string? AppPath { get; set; }

    /// <summary>
    /// 是否需要先清空原始数据
    /// </summary>
    public bool NeedClear { get; set; } = false;

    /// <summary>
    /// 描述
    /// </summary>
    public string? Des { get; set; }
}

/// <summary>
/// 程序清空数据类
/// </summary>
public class AppClearData
{
    /// <summary>
    /// 程序内对应文件或文件夹路径
    /// </summary>
    public string? AppPath { get; set; }

    /// <summary>
    /// 是否迭代删除
    /// </summary>
    public bool? IsRecursive { get; set; }
    /// <summary>
    /// 描述
    /// </summary>
    public string? Des { get; set; }
}
