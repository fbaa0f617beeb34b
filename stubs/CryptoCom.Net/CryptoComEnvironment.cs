// Stand-in for CryptoCom.Net (not served here): the CryptoCom environment, credentials and client options. Every environment answers from
// the same stand-in exchange "CryptoCom".
using CryptoExchange.Net.Authentication;
using CryptoExchange.Net.Objects.Options;

namespace CryptoCom.Net
{
    public class CryptoComEnvironment
    {
        private CryptoComEnvironment(string name)
        {
            Name = name;
        }

        public string Name { get; }

        public static CryptoComEnvironment Live { get; } = new("live");

        /// <summary>The environment with the given name; null for an unknown name.</summary>
        public static CryptoComEnvironment? GetEnvironmentByName(string? name)
            => string.Equals(name, Live.Name, StringComparison.OrdinalIgnoreCase) ? Live : null;

        public override string ToString() => Name;
    }

    public class CryptoComCredentials : ApiCredentials
    {
        public CryptoComCredentials()
        {
        }

        public CryptoComCredentials(string key, string secret) : base(key, secret)
        {
        }
    }
}

namespace CryptoCom.Net.Objects.Options
{
    public class CryptoComRestOptions : RestExchangeOptions
    {
        public CryptoComEnvironment? Environment { get; set; } = CryptoComEnvironment.Live;
    }

    public class CryptoComSocketOptions : SocketExchangeOptions
    {
        public CryptoComEnvironment? Environment { get; set; } = CryptoComEnvironment.Live;
    }

    public class CryptoComOptions : LibraryOptions<CryptoComOptions, ExchangeSocketOptions>
    {
        public CryptoComEnvironment? Environment { get; set; } = CryptoComEnvironment.Live;
    }

    public class CryptoComOrderBookOptions : OrderBookOptions
    {
        internal static CryptoComOrderBookOptions From(Action<CryptoComOrderBookOptions>? configure)
        {
            var options = new CryptoComOrderBookOptions();
            configure?.Invoke(options);
            return options;
        }
    }
}
