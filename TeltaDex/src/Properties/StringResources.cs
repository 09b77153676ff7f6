using System.Resources;
using System.Runtime.CompilerServices;

namespace TeltaDex.Properties;

/// <summary>
/// Lookup shared by the string classes: each class T reads the embedded resources named after its
/// full name, with the satellite of the current UI culture (zh-Hans) or else the English neutral set.
/// </summary>
public abstract class StringResources<T>
{
    public static ResourceManager ResourceManager { get; } = new ResourceManager(typeof(T).FullName, typeof(T).Assembly);

    protected static string Get([CallerMemberName] string name = null) => ResourceManager.GetString(name);
}
