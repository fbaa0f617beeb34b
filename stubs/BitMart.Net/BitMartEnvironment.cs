// Stand-in for BitMart.Net (not served here): the BitMart environment, credentials and client options. Every environment answers from
// the same stand-in exchange "BitMart".
using CryptoExchange.Net.Authentication;
using CryptoExchange.Net.Objects.Options;

namespace BitMart.Net
{
    public class BitMartEnvironment
    {
        private BitMartEnvironment(string name)
        {
            Name = name;
        }

        public string Name { get; }

        public static BitMartEnvironment Live { get; } = new("live");

        /// <summary>The environment with the given name; null for an unknown name.</summary>
        public static BitMartEnvironment? GetEnvironmentByName(string? name)
            => string.Equals(name, Live.Name, StringComparison.OrdinalIgnoreCase) ? Live : null;

        public override string ToString() => Name;
    }

    public class BitMartCredentials : ApiCredentials
    {
        public BitMartCredentials()
        {
        }

        public BitMartCredentials(string key, string secret) : base(key, secret)
        {
        }

        public BitMartCredentials(string key, string secret, string pass) : base(key, secret, pass)
        {
        }
    }
}

namespace BitMart.Net.Objects.Options
{
    public class BitMartRestOptions : RestExchangeOptions
    {
        public BitMartEnvironment? Environment { get; set; } = BitMartEnvironment.Live;
    }

    public class BitMartSocketOptions : SocketExchangeOptions
    {
        public BitMartEnvironment? Environment { get; set; } = BitMartEnvironment.Live;
    }

    public class BitMartOptions : LibraryOptions<BitMartOptions, ExchangeSocketOptions>
    {
        public BitMartEnvironment? Environment { get; set; } = BitMartEnvironment.Live;
    }

    public class BitMartOrderBookOptions : OrderBookOptions
    {
        internal static BitMartOrderBookOptions From(Action<BitMartOrderBookOptions>? configure)
        {
            var options = new BitMartOrderBookOptions();
            configure?.Invoke(options);
            return options;
        }
    }
}
