/*
 * Enums for an update's kind and an installer's package format.
 */
namespace QUAREFEN.Common.Tool.Models
{
    public enum UpdateType
    {
        Optional,
        Force
    }

    public enum InstallerType
    {
        Zip,
        Exe
    }
}
