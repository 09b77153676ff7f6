namespace TeltaDex.Models
{
    public class AppEnvirmentInfo
    {
        public string EnvirmentName { get; set;}
        public string EnvirmentPath { get; set;}
    }
    
}
