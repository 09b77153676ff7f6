namespace QUAREFEN.Common.Tool.Interfaces
{
    /// <summary>
    /// Addresses of the web platform's endpoints and the UI language sent with each request.
    /// </summary>
    public interface IWebUrl
    {
        string? GetLoginDataUrl { get; }

        /// <summary>
        /// Two-letter UI language; "en" adds the header "language: en" to requests.
        /// </summary>
        string? Language { get; }
    }
}
