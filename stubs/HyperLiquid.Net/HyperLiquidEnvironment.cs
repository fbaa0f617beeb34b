// Stand-in for HyperLiquid.Net (not served here): the HyperLiquid environment, credentials and client options. Every environment answers from
// the same stand-in exchange "HyperLiquid".
using CryptoExchange.Net.Authentication;
using CryptoExchange.Net.Objects.Options;

namespace HyperLiquid.Net
{
    public class HyperLiquidEnvironment
    {
        private HyperLiquidEnvironment(string name)
        {
            Name = name;
        }

        public string Name { get; }

        /// <summary>
        /// Base address of the REST API for calls made without the client: JALBEDEX_HYPERLIQUID_URL when set (a server on this machine
        /// standing in for HyperLiquid's), else HyperLiquid's own.
        /// </summary>
        public string RestClientAddress { get; } = Environment.GetEnvironmentVariable("JALBEDEX_HYPERLIQUID_URL") ?? "https://api.hyperliquid.xyz/";

        public static HyperLiquidEnvironment Live { get; } = new("live");

        /// <summary>The environment with the given name; null for an unknown name.</summary>
        public static HyperLiquidEnvironment? GetEnvironmentByName(string? name)
            => string.Equals(name, Live.Name, StringComparison.OrdinalIgnoreCase) ? Live : null;

        public override string ToString() => Name;
    }

    public class HyperLiquidCredentials : ApiCredentials
    {
        public HyperLiquidCredentials()
        {
        }

        public HyperLiquidCredentials(string key, string secret) : base(key, secret)
        {
        }
    }
}

namespace HyperLiquid.Net.Objects.Options
{
    public class HyperLiquidRestOptions : RestExchangeOptions
    {
        public HyperLiquidEnvironment? Environment { get; set; } = HyperLiquidEnvironment.Live;

        /// <summary>Builder fee the client adds to orders (null: none).</summary>
        public decimal? BuilderFeePercentage { get; set; }
    }

    public class HyperLiquidSocketOptions : SocketExchangeOptions
    {
        public HyperLiquidEnvironment? Environment { get; set; } = HyperLiquidEnvironment.Live;

        /// <summary>Builder fee the client adds to orders (null: none).</summary>
        public decimal? BuilderFeePercentage { get; set; }
    }

    public class HyperLiquidOptions : LibraryOptions<HyperLiquidOptions, ExchangeSocketOptions>
    {
        public HyperLiquidEnvironment? Environment { get; set; } = HyperLiquidEnvironment.Live;
    }

    public class HyperLiquidOrderBookOptions : OrderBookOptions
    {
        internal static HyperLiquidOrderBookOptions From(Action<HyperLiquidOrderBookOptions>? configure)
        {
            var options = new HyperLiquidOrderBookOptions();
            configure?.Invoke(options);
            return options;
        }
    }
}
