/*
 * Carries no data; only its type distinguishes it.
 */
namespace TeltaDex.Messages
{
    public class UpdateAppinfoMessage
    {
    }
}
