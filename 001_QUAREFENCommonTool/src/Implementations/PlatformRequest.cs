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
                if (language == "en")
                {
                    request.Headers.Add("language", "en");
                }
                if (!string.IsNullOrEmpty(token))
                {
                    request.Headers.Add("Authorization", "Bearer " + token);
                }
                request.Timeout = timeout;
                request.ReadWriteTimeout = timeout;
                request.Method = body == null ? "GET" : "POST";
                if (body != null)
                {
                    byte[] data = Encoding.UTF8.GetBytes(body);
                    request.ContentType = "application/json; charset=utf-8";
                    request.ContentLength = data.Length;
                    using (Stream stream = request.GetRequestStream())
                    {
                        stream.Write(data, 0, data.Length);
                    }
                }
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                using (StreamReader reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
                {
                    return JsonConvert.DeserializeObject<T>(reader.ReadToEnd());
                }
            }
            catch (WebException webex)
            {
                string messge = Properties.Resources.NetrequestError;
                // .NET reports a refused connection as UnknownError around a ConnectionError.
                switch (webex.InnerException is HttpRequestException { HttpRequestError: HttpRequestError.ConnectionError } ? WebExceptionStatus.ConnectFailure : webex.Status)
                {
                    case WebExceptionStatus.ConnectFailure:
                        messge = Properties.Resources.NetConnectionError;
                        break;
                    case WebExceptionStatus.Timeout:
                        messge = Properties.Resources.TimedoutError;
                        break;
                }
                throw new WebException(messge, webex);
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
