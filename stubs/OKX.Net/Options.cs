// Stand-in for OKX.Net (not served here): the client options the project sets (environment, socket reconnects) and the order
// book options.
using CryptoExchange.Net.Objects.Options;

namespace OKX.Net.Objects.Options
{
    public class OKXRestOptions : RestExchangeOptions
    {
        public OKXEnvironment? Environment { get; set; } = OKXEnvironment.Live;
    }

    public class OKXSocketOptions : SocketExchangeOptions
    {
        public OKXEnvironment? Environment { get; set; } = OKXEnvironment.Live;
    }

    /// <summary>DI-wide options of the OKX clients.</summary>
    public class OKXOptions : LibraryOptions<OKXOptions, ExchangeSocketOptions>
    {
        public OKXEnvironment Environment { get; set; } = OKXEnvironment.Live;
    }

    public class OKXOrderBookOptions : OrderBookOptions
    {
    }
}
