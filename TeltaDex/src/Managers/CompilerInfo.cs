/*
 * Holds a compiler name and an MD5 string, filled by deserializing a JSON list.
 */
namespace TeltaDex.Managers
{
    public class CompilerInfo
    {
        public string CompilersName { get; set; }
        public string MD5 { get; set; }
    }
}
