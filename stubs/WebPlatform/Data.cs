// Stand-in for the vendor's web platform: the shapes of its data folder (users.json, softwares.json,
// package objects under oss/<bucket>/) and the plain seed written when that folder is empty.
using System.IO.Compression;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace WebPlatform;

/// <summary>state: "active", "unreviewed" (login code 3) or "invalid" (code 4); softwares: names the user may use.</summary>
record UserRec(string username, string password, string state, string? account, string? userRole, string? userMechanism, string? userEmail, string[] softwares);
record VersionRec(string versionId, string versionName, string branch, bool force, string? detail, string? detailEn);
/// <summary>isPublic: checked and downloaded without a token (the launcher itself, the compilers).</summary>
record SoftwareRec(string name, string? logo, string? intro, string? desc, string[]? images, string? installMode, string? startUp, string branch, bool isPublic, VersionRec[] versions);
record LoginBody(string? userName, string? password);
record AppInfo(string? softwareType, NameRec? branch, NumberRec? edition);
record NameRec(string? name);
record NumberRec(string? number);
/// <summary>A temporary object-storage key: its secret signs requests for the one object it was issued for.</summary>
record Grant(string Secret, string ObjectName, DateTime Expires);

static class Data
{
    public const string Bucket = "teltadex";
    static readonly JsonSerializerOptions Json = new(JsonSerializerDefaults.Web) { WriteIndented = true };

    public static T[] Read<T>(string dir, string file) => JsonSerializer.Deserialize<T[]>(File.ReadAllText(Path.Combine(dir, file)), Json) ?? [];

    /// <summary>The object of a version: "packages/<id>.zip", or "offline/<id>.zip" for the offline installer.</summary>
    public static string ObjectName(string versionId, string? cloud) => (cloud == "offline" ? "offline/" : "packages/") + versionId + ".zip";

    public static string ObjectPath(string dir, string objectName) => Path.Combine(dir, "oss", Bucket, objectName);

    public static string? Md5(string dir, string versionId)
    {
        string path = ObjectPath(dir, ObjectName(versionId, "online"));
        if (!File.Exists(path)) return null;
        using var stream = File.OpenRead(path);
        return Convert.ToHexString(MD5.HashData(stream)).ToLowerInvariant();
    }

    public static Version V(string? text) => Version.TryParse(text, out var v) ? v : new Version(0, 0);

    public static void EnsureData(string dir)
    {
        if (File.Exists(Path.Combine(dir, "users.json"))) return;
        Directory.CreateDirectory(dir);
        UserRec[] users =
        [
            new("demo", "demo123", "active", "demo", "user", "Demo Lab", "demo@example.com", ["VCarEM", "MRTD"]),
            new("pending", "pending123", "unreviewed", "pending", "user", "Demo Lab", "pending@example.com", ["VCarEM"]),
            new("frozen", "frozen123", "invalid", "frozen", "user", "Demo Lab", "frozen@example.com", ["VCarEM"]),
        ];
        SoftwareRec[] softwares =
        [
            new("VCarEM", Logo("EM"), "Vehicle model editor", "建模;仿真", [], "both", "VCarEM.exe", "Master", false,
                [new("em-100", "1.0.0", "Master", false, "首个版本", "First release"), new("em-110", "1.1.0", "Master", false, "问题修复", "Fixes")]),
            new("MRTD", Logo("RT"), "RTPC runtime", "", [], "online", "", "Master", false,
                [new("mrtd-110", "1.1.0", "Master", false, "首个版本", "First release"), new("mrtd-120", "1.2.0", "Master", false, "问题修复", "Fixes")]),
            new("teltadex", Logo("TD"), "Launcher", "", [], "online", "TeltaDex.exe", "Release", true,
                [new("td-100", "1.0.0", "Release", false, "首个版本", "First release"), new("td-200", "2.0.0", "Release", true, "必须更新", "Required update")]),
            new("EMCompilers", Logo("EC"), "Compilers", "", [], "online", "EMComplier.exe", "Master", true,
                [new("emc-100", "1.0.0", "Master", false, "编译器", "Compilers")]),
        ];
        File.WriteAllText(Path.Combine(dir, "users.json"), JsonSerializer.Serialize(users, Json));
        File.WriteAllText(Path.Combine(dir, "softwares.json"), JsonSerializer.Serialize(softwares, Json));
        foreach (var s in softwares)
            foreach (var v in s.versions)
            {
                WritePackage(ObjectPath(dir, ObjectName(v.versionId, "online")), s.name, s.name, v);
                if (s.installMode is "offline" or "both")
                    WritePackage(ObjectPath(dir, ObjectName(v.versionId, "offline")), s.name + "_offline", s.name, v);
            }
    }

    static string Logo(string text) => Convert.ToBase64String(Encoding.UTF8.GetBytes(
        $"<svg xmlns=\"http://www.w3.org/2000/svg\" width=\"64\" height=\"64\"><rect width=\"64\" height=\"64\" rx=\"12\" fill=\"#2a7ab0\"/><text x=\"32\" y=\"40\" font-size=\"22\" text-anchor=\"middle\" fill=\"#fff\">{text}</text></svg>"));

    /// <summary>A zip with one top folder named after the app, its softwareInfo.json and about 1 MB of payload;
    /// for MRTD the RTPC package: mrtd/mrtd-install-{version} (stubs/RTPC's installer) and mrtd/mrtd_w64.zip (the Windows part).</summary>
    static void WritePackage(string path, string folder, string name, VersionRec v)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        using var zip = ZipFile.Open(path, ZipArchiveMode.Create);
        void Add(string name, byte[] bytes, ZipArchive? to = null)
        {
            using var entry = (to ?? zip).CreateEntry(to == null ? $"{folder}/{name}" : name, CompressionLevel.NoCompression).Open();
            entry.Write(bytes);
        }
        byte[] info = JsonSerializer.SerializeToUtf8Bytes(new { SoftwareType = name, Branch = new { Name = v.branch }, Edition = new { Number = v.versionName } });
        if (name == "MRTD")
        {
            folder = "mrtd";
            Add($"mrtd-install-{v.versionName}", File.ReadAllBytes(Path.Combine(AppContext.BaseDirectory, "mrtd-install-template.sh")));
            var w64 = new MemoryStream();
            using (var inner = new ZipArchive(w64, ZipArchiveMode.Create, true))
            {
                Add("SoftwareInfo.json", info, inner);
                Add("UpdateDetails.json", Encoding.UTF8.GetBytes("[{\"ApplicationName\":\"VCarEM\",\"FileList\":[{\"MrtdPath\":\"/SoftwareInfo.json\",\"AppPath\":\"/Mrtd/SoftwareInfo.json\",\"Des\":\"MRTD\"}]}]"), inner);
            }
            Add("mrtd_w64.zip", w64.ToArray());
            return;
        }
        Add("softwareInfo.json", info);
        Add("UpdateHistory.md", Encoding.UTF8.GetBytes($"# {v.versionName}\n{v.detailEn}\n"));
        Add("payload.bin", RandomNumberGenerator.GetBytes(1 << 20));
    }
}
