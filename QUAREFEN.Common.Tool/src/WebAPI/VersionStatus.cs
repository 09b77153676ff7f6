/*
 * Version check response: base status and message, with version detail.
 */
namespace QUAREFEN.Common.Tool.WebAPI;

[System.Serializable]
public class VersionStatus : BaseStatus
{
    public VersionDetail? data { get; set; }
}
