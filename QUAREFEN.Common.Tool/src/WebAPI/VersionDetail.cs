/*
 * Version check result: whether a newer or forced update exists, plus version entries;
 * hasForceUpdate defaults to false and versionInfo starts empty.
 */
using System.Collections.Generic;

namespace QUAREFEN.Common.Tool.WebAPI;

[System.Serializable]
public class VersionDetail
{
    /// <summary>
    /// 是否有新版本
    /// </summary>
    public bool hasNewVersion { get; set; }

    /// <summary>
    /// 是否强制升级
    /// </summary>
    public bool? hasForceUpdate { get; set; } = false;

    public List<VersionInfo>? versionInfo { get; set; }

    public VersionDetail()
    {
        this.versionInfo = new List<VersionInfo>();
    }
}
