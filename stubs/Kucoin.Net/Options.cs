// Stand-in for Kucoin.Net (not served here): the client options the project sets (environment, socket reconnects) and the order
// book options.
using CryptoExchange.Net.Objects.Options;

namespace Kucoin.Net.Objects.Options
{
    public class KucoinRestOptions : RestExchangeOptions
    {
        public KucoinEnvironment? Environment { get; set; } = KucoinEnvironment.Live;
    }

    public class KucoinSocketOptions : SocketExchangeOptions
    {
        public KucoinEnvironment? Environment { get; set; } = KucoinEnvironment.Live;
    }

    /// <summary>DI-wide options of the KuCoin clients.</summary>
    public class KucoinOptions : LibraryOptions<KucoinOptions, ExchangeSocketOptions>
    {
        public KucoinEnvironment Environment { get; set; } = KucoinEnvironment.Live;
    }

    public class KucoinOrderBookOptions : OrderBookOptions
    {
    }
}
