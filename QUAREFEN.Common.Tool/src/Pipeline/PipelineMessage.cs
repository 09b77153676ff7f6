namespace QUAREFEN.Common.Tool.Pipeline;

/// <summary>
/// 管道消息模型
/// </summary>
[System.Serializable]
public class PipelineMessage
{
    /// <summary>
    /// 功能码
    /// </summary>
    public int FunCode { get; set; }

    /// <summary>
    /// 参数
    /// </summary>
    public List<string> Args { get; set; } = new List<string>();
}
