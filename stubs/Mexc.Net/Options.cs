// Stand-in for Mexc.Net (not served here): the client options the project sets (environment, socket reconnects) and the order book
// options.
using CryptoExchange.Net.Objects.Options;

namespace Mexc.Net.Objects.Options
{
    public class MexcRestOptions : RestExchangeOptions
    {
        public MexcEnvironment? Environment { get; set; } = MexcEnvironment.Live;
    }

    public class MexcSocketOptions : SocketExchangeOptions
    {
        public MexcEnvironment? Environment { get; set; } = MexcEnvironment.Live;
    }

    /// <summary>DI-wide options of the MEXC clients.</summary>
    public class MexcOptions : LibraryOptions<MexcOptions, ExchangeSocketOptions>
    {
        public MexcEnvironment Environment { get; set; } = MexcEnvironment.Live;
    }

    public class MexcOrderBookOptions : OrderBookOptions
    {
    }
}
