namespace QUAREFEN.Common.Tool.Models;

/// <summary>
/// WaitingTime is 0 unless set.
/// </summary>
public class RTPCRebootConfig
{
    /// <summary>
    /// 等待时间
    /// </summary>
    public int WaitingTime { get; set; }
}
