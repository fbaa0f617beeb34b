// Stand-in for CryptoExchange.Net (not served here): builds the HTTP handler a REST client's HttpClient uses (proxy from the options).
using System.Net;
using System.Net.Http;
using CryptoExchange.Net.Objects.Options;

namespace CryptoExchange.Net
{
    public static class LibraryHelpers
    {
        public static HttpMessageHandler CreateHttpClientMessageHandler(RestExchangeOptions options)
        {
            var handler = new SocketsHttpHandler { PooledConnectionIdleTimeout = options.HttpKeepAliveInterval };
            if (options.Proxy != null)
            {
                handler.Proxy = new WebProxy(options.Proxy.Host, options.Proxy.Port)
                {
                    Credentials = options.Proxy.Login == null ? null : new NetworkCredential(options.Proxy.Login, options.Proxy.Password)
                };
                handler.UseProxy = true;
            }
            return handler;
        }
    }
}
