/*
 * Describes a web-API software entry with its versions, plus a version record of type, branch and
 * edition. These Branch and Edition classes are separate from the same-named Models classes and
 * carry no JSON name attributes.
 */
using System.Collections.Generic;

namespace QUAREFEN.Common.Tool.WebAPI;

public class SoftwareInfo
{
    public string? name { get; set; }

    public List<SoftwareVersion> versions { get; set; }

    public string? logo { get; set; }

    public string? intro { get; set; }

    public string? branch { get; set; }

    public string? installMode { get; set; }

    public string? desc { get; set; }

    public string[]? images { get; set; }

    public string? startUp { get; set; }

    /// <summary>
    /// versions starts as an empty list, so callers can add to it or enumerate it without a null
    /// check.
    /// </summary>
    public SoftwareInfo()
    {
        this.versions = new List<SoftwareVersion>();
    }
}

public class SoftwareVersion
{
    public string? versionId { get; set; }

    public string? versionName { get; set; }

    public string? branch { get; set; }

    public string? fileMd5 { get; set; }
}

public class Branch
{
    public string? Name { get; set; }
}

public class Edition
{
    public string? Number { get; set; }
}

public class SoftwareVersionInfo
{
    public string? SoftwareType { get; set; }

    public Branch? Branch { get; set; }

    public Edition? Edition { get; set; }
}
