// Stand-in for GateIo.Net (not served here): the client options the project sets (environment, broker id, socket reconnects) and
// the order book options.
using CryptoExchange.Net.Objects.Options;

namespace GateIo.Net.Objects.Options
{
    public class GateIoRestOptions : RestExchangeOptions
    {
        public GateIoEnvironment? Environment { get; set; } = GateIoEnvironment.Live;
        public string? BrokerId { get; set; }
    }

    public class GateIoSocketOptions : SocketExchangeOptions
    {
        public GateIoEnvironment? Environment { get; set; } = GateIoEnvironment.Live;
    }

    public class GateIoLibraryRestOptions : LibraryRestOptions
    {
        public string? BrokerId { get; set; }
    }

    /// <summary>DI-wide options of the Gate.io clients.</summary>
    public class GateIoOptions : LibraryOptions<GateIoOptions, ExchangeSocketOptions>
    {
        public GateIoOptions()
        {
            base.Rest = new GateIoLibraryRestOptions();
        }

        public GateIoEnvironment Environment { get; set; } = GateIoEnvironment.Live;

        public new GateIoLibraryRestOptions Rest
        {
            get => (GateIoLibraryRestOptions)base.Rest;
            set => base.Rest = value;
        }
    }

    public class GateIoOrderBookOptions : OrderBookOptions
    {
    }
}
