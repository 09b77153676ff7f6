/*
 * Sends one request to the web platform and turns the JSON answer into T. Network, stream and
 * parse failures are wrapped in exceptions that carry localized text.
 */
using Newtonsoft.Json;
using System.Net;
using System.Text;
using WebRequest = System.Net.WebRequest;

namespace QUAREFEN.Common.Tool.Implementations
{
    /// <summary>
    /// One JSON request to the web platform (POST when a body is given, else GET), with the
    /// language header and an optional token; errors are mapped as in LoginController.
    /// </summary>
    internal static class PlatformRequest
    {
        internal static T? Send<T>(string url, string? body, string? language, string? token, int timeout)
        {
            try
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
                // Only "en" adds a header; any other value, null included, sends none.
                if (language == "en")
                {
                    request.Headers.Add("language", "en");
                }
                if (!string.IsNullOrEmpty(token))
                {
                    request.Headers.Add("Authorization", "Bearer " + token);
                }
                // Timeout bounds GetResponse and GetRequestStream, while ReadWriteTimeout bounds
                // reading and writing the streams; both get the same milliseconds.
                request.Timeout = timeout;
                request.ReadWriteTimeout = timeout;
                // An empty string body still makes a POST of zero length; only null makes a GET.
                request.Method = body == null ? "GET" : "POST";
                if (body != null)
                {
                    byte[] data = Encoding.UTF8.GetBytes(body);
                    request.ContentType = "application/json; charset=utf-8";
                    // Counts UTF-8 bytes, not characters, so non-ASCII text is sized right.
                    request.ContentLength = data.Length;
                    using (Stream stream = request.GetRequestStream())
                    {
                        stream.Write(data, 0, data.Length);
                    }
                }
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                using (StreamReader reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
                {
                    // An empty answer deserializes to null, so callers must check for it.
                    return JsonConvert.DeserializeObject<T>(reader.ReadToEnd());
                }
            }
            catch (WebException webex)
            {
                // GetResponse also throws WebException on 4xx and 5xx statuses; the original is
                // kept as the inner exception.
                throw new WebException(LoginController.NetErrorText(webex), webex);
            }
            catch (IOException ioex)
            {
                throw new Exception(Properties.Resources.NetDataError, ioex);
            }
            catch (JsonException jsonex)
            {
                throw new Exception(Properties.Resources.NetDataError, jsonex);
            }
        }
    }
}
