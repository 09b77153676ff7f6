/*
 * Pairs an EnvirmentName with an EnvirmentPath; holds no logic.
 */
namespace TeltaDex.Models
{
    public class AppEnvironmentInfo
    {
        public string EnvirmentName { get; set;}
        public string EnvirmentPath { get; set;}
    }
    
}
