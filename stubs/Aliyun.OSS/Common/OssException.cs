// Stand-in for the Aliyun OSS SDK (not served here): the exception its calls throw when the object
// storage answers with an error or cannot be reached.
namespace Aliyun.OSS.Common
{
    public class OssException : Exception
    {
        public OssException(string message, Exception? innerException = null) : base(message, innerException)
        {
        }
    }
}
