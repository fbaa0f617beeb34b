// Stand-in for Bybit.Net (not served here): the client options the project sets (environment, referral code, socket reconnects).
using CryptoExchange.Net.Objects.Options;

namespace Bybit.Net.Objects.Options
{
    public class BybitRestOptions : RestExchangeOptions
    {
        public BybitEnvironment? Environment { get; set; } = BybitEnvironment.Live;
        public string? Referer { get; set; }
    }

    public class BybitSocketOptions : SocketExchangeOptions
    {
        public BybitEnvironment? Environment { get; set; } = BybitEnvironment.Live;
    }

    public class BybitLibraryRestOptions : LibraryRestOptions
    {
        public string? Referer { get; set; }
    }

    /// <summary>DI-wide options of the Bybit clients.</summary>
    public class BybitOptions : LibraryOptions<BybitOptions, ExchangeSocketOptions>
    {
        public BybitOptions()
        {
            base.Rest = new BybitLibraryRestOptions();
        }

        public BybitEnvironment Environment { get; set; } = BybitEnvironment.Live;

        public new BybitLibraryRestOptions Rest
        {
            get => (BybitLibraryRestOptions)base.Rest;
            set => base.Rest = value;
        }
    }
}
