// Stand-in for BingX.Net (not served here): the BingX environment, credentials and client options. Every environment answers from
// the same stand-in exchange "BingX".
using CryptoExchange.Net.Authentication;
using CryptoExchange.Net.Objects.Options;

namespace BingX.Net
{
    public class BingXEnvironment
    {
        private BingXEnvironment(string name)
        {
            Name = name;
        }

        public string Name { get; }

        public static BingXEnvironment Live { get; } = new("live");

        /// <summary>The environment with the given name; null for an unknown name.</summary>
        public static BingXEnvironment? GetEnvironmentByName(string? name)
            => string.Equals(name, Live.Name, StringComparison.OrdinalIgnoreCase) ? Live : null;

        public override string ToString() => Name;
    }

    public class BingXCredentials : ApiCredentials
    {
        public BingXCredentials()
        {
        }

        public BingXCredentials(string key, string secret) : base(key, secret)
        {
        }
    }
}

namespace BingX.Net.Objects.Options
{
    public class BingXRestOptions : RestExchangeOptions
    {
        public BingXEnvironment? Environment { get; set; } = BingXEnvironment.Live;
    }

    public class BingXSocketOptions : SocketExchangeOptions
    {
        public BingXEnvironment? Environment { get; set; } = BingXEnvironment.Live;
    }

    public class BingXOptions : LibraryOptions<BingXOptions, ExchangeSocketOptions>
    {
        public BingXEnvironment? Environment { get; set; } = BingXEnvironment.Live;
    }

    public class BingXOrderBookOptions : OrderBookOptions
    {
        internal static BingXOrderBookOptions From(Action<BingXOrderBookOptions>? configure)
        {
            var options = new BingXOrderBookOptions();
            configure?.Invoke(options);
            return options;
        }
    }
}
