using QUAREFEN.Common.Tool.Implementations;
using QUAREFEN.Common.Tool.Interfaces;

namespace QUAREFEN.Common.Tool.Helpers
{
    public static class UserTokenHelper
    {
        /// <summary>
        /// Logs in and returns the token; a refused login throws Resources.FetchTokenError, while
        /// network errors come through as LoginController maps them.
        /// </summary>
        public static string GetToken(string userName, string password, IWebUrl webUrl)
        {
            var loginStatus = new LoginController { WebUrl = webUrl }.Login(userName, password);
            if (loginStatus != null && loginStatus.status == "200" && loginStatus.data?.statusCode == "0" && !string.IsNullOrEmpty(loginStatus.data.token))
            {
                return loginStatus.data.token;
            }
            throw new Exception(Properties.Resources.FetchTokenError);
        }
    }
}
