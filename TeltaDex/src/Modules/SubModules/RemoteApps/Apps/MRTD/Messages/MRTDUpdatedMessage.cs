/*
 * Carries no data; the type itself is the whole message.
 */
namespace TeltaDex.Modules.SubModules.RemoteApps.Apps.MRTD.Messages
{
    public class MRTDUpdatedMessage
    {
    }
}
