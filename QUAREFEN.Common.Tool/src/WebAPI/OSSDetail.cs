/*
 * Holds object-storage access credentials and an object name, bound to lower-camel JSON keys
 * through System.Text.Json attributes.
 */
using System.Text.Json.Serialization;

namespace QUAREFEN.Common.Tool.WebAPI;
public class OSSDetail
{
    /// <summary>
    /// 证书
    /// </summary>
    [JsonPropertyName("accessKeyId")]
    public string? AccessKeyId { get; set; }

    /// <summary>
    /// 密匙
    /// </summary>
    [JsonPropertyName("accessKeySecret")]
    public string? AccessKeySecret { get; set; }

    /// <summary>
    /// 对象名字
    /// </summary>
    [JsonPropertyName("objectName")]
    public string? ObjectName { get; set; }
}
