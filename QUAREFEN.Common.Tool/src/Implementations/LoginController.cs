/*
 * Logs a user in to the web platform and keeps the returned token. Login encrypts the password
 * with RSAHelper's default public key, posts it with the user name as JSON to WebUrl's login
 * address, and parses the reply as LoginStatus. WebUrl must be set before Login is called. Network
 * failures are rewrapped with the text chosen by NetErrorText, and read or parse failures with a
 * data-error message, keeping the original as the inner exception.
 */
using QUAREFEN.Common.Tool.Encryptions;
using QUAREFEN.Common.Tool.Interfaces;
using QUAREFEN.Common.Tool.Models;
using QUAREFEN.Common.Tool.WebAPI;
using Newtonsoft.Json;
using System;
using System.IO;
using System.Net;
using System.Text;
using WebRequest = System.Net.WebRequest;
namespace QUAREFEN.Common.Tool.Implementations
{
    public class LoginController : ILoginController
    {
        /// <summary>
        /// Starts empty, so Token is "" rather than null until a login reply carries a token.
        /// </summary>
        private string _token = string.Empty;
        public string? Token => _token;

        public IWebUrl WebUrl { get; set; }

        public LoginStatus? Login(string username, string password, int timeout = 10000)
        {
            LoginStatus? loginStatus = null;
            try
            {
                // Only the encrypted form of the password is put in the request body.
                string encryptedPassword = RSAHelper.EncryptContent(password, RSAHelper.DefaultPublicKey);
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(WebUrl.GetLoginDataUrl!);
                // Any language other than "en" sends no language header at all.
                if (WebUrl.Language == "en")
                {
                    request.Headers.Add("language", "en");
                }
                request.Timeout = timeout;
                request.ReadWriteTimeout = timeout;
                request.Method = "POST";
                request.ContentType = "application/json; charset=utf-8";
                //构造请求参数
                var jsonData = new
                {
                    userName = username,
                    password =encryptedPassword
                };
                string postData = JsonConvert.SerializeObject(jsonData);
                byte[] data = Encoding.UTF8.GetBytes(postData);
                // Set from the UTF-8 byte count, so a non-ASCII user name counts several bytes per
                // character.
                request.ContentLength = data.Length;

                using (StreamWriter streamWriter = new StreamWriter(request.GetRequestStream()))
                {
                    streamWriter.Write(postData);
                    streamWriter.Flush();
                }
                //发送请求，获取响应
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                {
                    string encoding = response.ContentEncoding;
                    // Falls back to UTF-8 when the response names no encoding.
                    if (encoding == null || encoding.Length < 1)
                    {
                        encoding = "UTF-8";
                    }
                    using (Stream responseStream = response.GetResponseStream())
                    using (StreamReader reader = new StreamReader(responseStream, Encoding.GetEncoding(encoding)))
                    {
                        loginStatus = JsonConvert.DeserializeObject<LoginStatus>(reader.ReadToEnd());
                        // A reply without data leaves any earlier token in place, while the parsed
                        // status is still returned to the caller.
                        if (loginStatus != null && loginStatus.data != null)
                            this._token = loginStatus.data.token;
                    }
                }
            }
            catch (WebException webex)
            {
                // WebException, IOException and JsonException are caught before the general catch,
                // which wraps anything else as a login error.
                throw new WebException(NetErrorText(webex),webex);
            }
            catch (IOException ioex)
            {
                throw new Exception(Properties.Resources.NetDataError, ioex);
            } 
            catch (JsonException jsonex)
            {
                throw new Exception(Properties.Resources.NetDataError, jsonex);
            } 
            catch (Exception ex)
            {
                throw new Exception($"{Properties.Resources.LoginError}", ex);
            }
            return loginStatus;
        }

        /// <summary>
        /// The text shown for a failed request to the web platform.
        /// </summary>
        internal static string NetErrorText(WebException webex)
        {
            string message = Properties.Resources.NetrequestError;
            // Connection failures (which .NET reports as UnknownError around a ConnectionError)
            // and timeouts get their own messages; every other status uses the generic one.
            switch(webex.InnerException is HttpRequestException { HttpRequestError: HttpRequestError.ConnectionError } ? WebExceptionStatus.ConnectFailure : webex.Status)
            {
                case WebExceptionStatus.ConnectFailure:
                    message= Properties.Resources.NetConnectionError;
                    break;
                case WebExceptionStatus.Timeout:
                    message=Properties.Resources.TimedoutError;
                    break;
            }
            return message;
        }
 
    }
}
