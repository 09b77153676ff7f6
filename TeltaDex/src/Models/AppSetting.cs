/*
 * Holds a single Language string; no logic or defaults.
 */
namespace TeltaDex.Models
{
    public class AppSetting
    {
        public string Language { get; set; }
      
    }
}
