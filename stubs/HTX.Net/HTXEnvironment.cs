// Stand-in for HTX.Net (not served here): the HTX environment, credentials and client options. Every environment answers from
// the same stand-in exchange "HTX".
using CryptoExchange.Net.Authentication;
using CryptoExchange.Net.Objects.Options;

namespace HTX.Net
{
    public class HTXEnvironment
    {
        private HTXEnvironment(string name)
        {
            Name = name;
        }

        public string Name { get; }

        public static HTXEnvironment Live { get; } = new("live");

        /// <summary>The environment with the given name; null for an unknown name.</summary>
        public static HTXEnvironment? GetEnvironmentByName(string? name)
            => string.Equals(name, Live.Name, StringComparison.OrdinalIgnoreCase) ? Live : null;

        public override string ToString() => Name;
    }

    public class HTXCredentials : ApiCredentials
    {
        public HTXCredentials()
        {
        }

        public HTXCredentials(string key, string secret) : base(key, secret)
        {
        }
    }
}

namespace HTX.Net.Objects.Options
{
    public class HTXRestOptions : RestExchangeOptions
    {
        public HTXEnvironment? Environment { get; set; } = HTXEnvironment.Live;
    }

    public class HTXSocketOptions : SocketExchangeOptions
    {
        public HTXEnvironment? Environment { get; set; } = HTXEnvironment.Live;
    }

    public class HTXOptions : LibraryOptions<HTXOptions, ExchangeSocketOptions>
    {
        public HTXEnvironment? Environment { get; set; } = HTXEnvironment.Live;
    }

    public class HTXOrderBookOptions : OrderBookOptions
    {
        /// <summary>Number of levels per side the book keeps.</summary>
        public int? Levels
        {
            get => Limit;
            set => Limit = value;
        }

        internal static HTXOrderBookOptions From(Action<HTXOrderBookOptions>? configure)
        {
            var options = new HTXOrderBookOptions();
            configure?.Invoke(options);
            return options;
        }
    }
}
