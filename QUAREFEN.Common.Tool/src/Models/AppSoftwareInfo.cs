/*
 * Describes a software product by its type, branch name and edition number, bound to lower-camel
 * JSON keys; branch and edition start as empty objects.
 */
using Newtonsoft.Json;

namespace QUAREFEN.Common.Tool.Models;

public class AppSoftwareInfo
{
    [JsonProperty("softwareType")]
    public string? SoftwareType { get; set; }

    [JsonProperty("branch")]
    public Branch? Branch { get; set; } = new Branch();

    [JsonProperty("edition")]
    public Edition? Edition { get; set; } = new Edition();
}

public class Branch
{
    [JsonProperty("name")]
    public string? Name { get; set; }
}

public class Edition
{
    [JsonProperty("number")]
    public string? Number { get; set; }
}
