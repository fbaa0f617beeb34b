// Stand-in for Coinbase.Net (not served here): the Coinbase environment, credentials and client options. Every environment answers from
// the same stand-in exchange "Coinbase".
using CryptoExchange.Net.Authentication;
using CryptoExchange.Net.Objects.Options;

namespace Coinbase.Net
{
    public class CoinbaseEnvironment
    {
        private CoinbaseEnvironment(string name)
        {
            Name = name;
        }

        public string Name { get; }

        public static CoinbaseEnvironment Live { get; } = new("live");

        /// <summary>The environment with the given name; null for an unknown name.</summary>
        public static CoinbaseEnvironment? GetEnvironmentByName(string? name)
            => string.Equals(name, Live.Name, StringComparison.OrdinalIgnoreCase) ? Live : null;

        public override string ToString() => Name;
    }

    public class CoinbaseCredentials : ApiCredentials
    {
        public CoinbaseCredentials()
        {
        }

        public CoinbaseCredentials(string key, string secret) : base(key, secret)
        {
        }
    }
}

namespace Coinbase.Net.Objects.Options
{
    public class CoinbaseRestOptions : RestExchangeOptions
    {
        public CoinbaseEnvironment? Environment { get; set; } = CoinbaseEnvironment.Live;
    }

    public class CoinbaseSocketOptions : SocketExchangeOptions
    {
        public CoinbaseEnvironment? Environment { get; set; } = CoinbaseEnvironment.Live;
    }

    public class CoinbaseOptions : LibraryOptions<CoinbaseOptions, ExchangeSocketOptions>
    {
        public CoinbaseEnvironment? Environment { get; set; } = CoinbaseEnvironment.Live;
    }

    public class CoinbaseOrderBookOptions : OrderBookOptions
    {
        internal static CoinbaseOrderBookOptions From(Action<CoinbaseOrderBookOptions>? configure)
        {
            var options = new CoinbaseOrderBookOptions();
            configure?.Invoke(options);
            return options;
        }
    }
}
