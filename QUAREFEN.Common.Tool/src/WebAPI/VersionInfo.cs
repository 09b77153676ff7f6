/*
 * One released version: file name and MD5 string, software, firmware and hardware version names,
 * and detail text with an En variant.
 */
namespace QUAREFEN.Common.Tool.WebAPI;
[System.Serializable]
public class VersionInfo
{
    public string? id { get; set; }

    public string? fileName { get; set; }

    public string? fileMd5 { get; set; }

    public string? versionName { get; set; }

    public string? firmwareVersion { get; set; }

    public string? hardwareVersion { get; set; }

    public string? versionDetailInfo { get; set; }

    public string? versionDetailInfoEn { get; set; }
}
