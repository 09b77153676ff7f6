namespace QUAREFEN.Common.Tool
{
    /// <summary>
    /// How ConfigSet writes its file: a new file, or lines appended to the existing one.
    /// </summary>
    public enum ConfigFile
    {
        newFile,
        appendFile
    }
}
