// Stand-in for Bitget.Net (not served here): the client options the project sets (environment, referral channel code, socket
// reconnects) and the order book options.
using CryptoExchange.Net.Objects.Options;

namespace Bitget.Net.Objects.Options
{
    public class BitgetRestOptions : RestExchangeOptions
    {
        public BitgetEnvironment? Environment { get; set; } = BitgetEnvironment.Live;
        public string? ChannelCode { get; set; }
    }

    public class BitgetSocketOptions : SocketExchangeOptions
    {
        public BitgetEnvironment? Environment { get; set; } = BitgetEnvironment.Live;
    }

    public class BitgetLibraryRestOptions : LibraryRestOptions
    {
        public string? ChannelCode { get; set; }
    }

    /// <summary>DI-wide options of the Bitget clients.</summary>
    public class BitgetOptions : LibraryOptions<BitgetOptions, ExchangeSocketOptions>
    {
        public BitgetOptions()
        {
            base.Rest = new BitgetLibraryRestOptions();
        }

        public BitgetEnvironment Environment { get; set; } = BitgetEnvironment.Live;

        public new BitgetLibraryRestOptions Rest
        {
            get => (BitgetLibraryRestOptions)base.Rest;
            set => base.Rest = value;
        }
    }

    public class BitgetOrderBookOptions : OrderBookOptions
    {
    }
}
