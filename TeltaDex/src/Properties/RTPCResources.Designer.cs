namespace TeltaDex.Properties;

/// <summary>
/// Strings of RTPCResources.resx (English) and RTPCResources.zh-Hans.resx, looked up in the current UI culture.
/// </summary>
public class RTPCResources : StringResources<RTPCResources>
{
    public static string UpdateComponentsText => Get();
}
