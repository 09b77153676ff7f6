/*
 * Holds a website user account's fields as returned with a login; the software list is created
 * empty in the constructor.
 */
using System.Collections.Generic;

namespace QUAREFEN.Common.Tool.WebAPI;

/// <summary>
/// 官网用户类
/// </summary>
[System.Serializable]
public class User
{
    public string? username { get; set; }

    public string? password { get; set; }

    public string? account { get; set; }

    public string? userRole { get; set; }

    public string? userMechanism { get; set; }

    public string? userEmail { get; set; }

    public List<SoftwareInfo> softwares { get; set; }

    public User()
    {
        softwares = new List<SoftwareInfo>();
    }
}
