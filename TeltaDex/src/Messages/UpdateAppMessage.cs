/*
 * Carries an optional AppName plus IsRemove and IsUpdate flags.
 */
namespace TeltaDex.Messages
{
    public class UpdateAppMessage
    {
        public string? AppName { get; set; }
        public bool IsRemove { get; set; }
        public bool IsUpdate { get; set; }
    }
}
