using System.Net.Http;

namespace JalbeDex.DataAccessLayer.Services.CryptoServices.Phemex
{
    /// <summary>
    /// Exception thrown when a Phemex API rate limit is exceeded.
    /// </summary>
    public sealed class PhemexRateLimitException : HttpRequestException
    {
        /// <summary>
        /// Deriving from HttpRequestException lets callers that already catch HTTP failures handle
        /// a rate-limit rejection without a separate catch.
        /// </summary>
        public PhemexRateLimitException(string message)
            : base(message) { }
    }
}
