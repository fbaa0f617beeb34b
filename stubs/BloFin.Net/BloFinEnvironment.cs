// Stand-in for BloFin.Net (not served here): the BloFin environment, credentials and client options. Every environment answers from
// the same stand-in exchange "BloFin".
using CryptoExchange.Net.Authentication;
using CryptoExchange.Net.Objects.Options;

namespace BloFin.Net
{
    public class BloFinEnvironment
    {
        private BloFinEnvironment(string name)
        {
            Name = name;
        }

        public string Name { get; }

        public static BloFinEnvironment Live { get; } = new("live");

        /// <summary>The environment with the given name; null for an unknown name.</summary>
        public static BloFinEnvironment? GetEnvironmentByName(string? name)
            => string.Equals(name, Live.Name, StringComparison.OrdinalIgnoreCase) ? Live : null;

        public override string ToString() => Name;
    }

    public class BloFinCredentials : ApiCredentials
    {
        public BloFinCredentials()
        {
        }

        public BloFinCredentials(string key, string secret) : base(key, secret)
        {
        }

        public BloFinCredentials(string key, string secret, string pass) : base(key, secret, pass)
        {
        }
    }
}

namespace BloFin.Net.Objects.Options
{
    public class BloFinRestOptions : RestExchangeOptions
    {
        public BloFinEnvironment? Environment { get; set; } = BloFinEnvironment.Live;

        /// <summary>Broker id sent with orders.</summary>
        public string? BrokerId { get; set; }
    }

    public class BloFinSocketOptions : SocketExchangeOptions
    {
        public BloFinEnvironment? Environment { get; set; } = BloFinEnvironment.Live;
    }

    public class BloFinOptions : LibraryOptions<BloFinOptions, ExchangeSocketOptions>
    {
        public BloFinEnvironment? Environment { get; set; } = BloFinEnvironment.Live;
    }

    public class BloFinOrderBookOptions : OrderBookOptions
    {
        internal static BloFinOrderBookOptions From(Action<BloFinOrderBookOptions>? configure)
        {
            var options = new BloFinOrderBookOptions();
            configure?.Invoke(options);
            return options;
        }
    }
}
