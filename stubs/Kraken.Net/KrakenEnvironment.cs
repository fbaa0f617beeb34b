// Stand-in for Kraken.Net (not served here): the Kraken environment, credentials and client options. Every environment answers from
// the same stand-in exchange "Kraken".
using CryptoExchange.Net.Authentication;
using CryptoExchange.Net.Objects.Options;

namespace Kraken.Net
{
    public class KrakenEnvironment
    {
        private KrakenEnvironment(string name)
        {
            Name = name;
        }

        public string Name { get; }

        public static KrakenEnvironment Live { get; } = new("live");

        /// <summary>The environment with the given name; null for an unknown name.</summary>
        public static KrakenEnvironment? GetEnvironmentByName(string? name)
            => string.Equals(name, Live.Name, StringComparison.OrdinalIgnoreCase) ? Live : null;

        public override string ToString() => Name;
    }

    /// <summary>Kraken credentials: the spot API's HMAC key and, optionally, a separate one for the futures API.</summary>
    public class KrakenCredentials : ApiCredentials
    {
        public KrakenCredentials(HMACCredential spotCredential, HMACCredential? futuresCredential)
            : base(spotCredential.Key, spotCredential.Secret)
        {
            SpotCredential = spotCredential;
            FuturesCredential = futuresCredential;
        }

        public HMACCredential SpotCredential { get; }
        public HMACCredential? FuturesCredential { get; }
    }
}

namespace Kraken.Net.Objects.Options
{
    public class KrakenRestOptions : RestExchangeOptions
    {
        public KrakenEnvironment? Environment { get; set; } = KrakenEnvironment.Live;
    }

    public class KrakenSocketOptions : SocketExchangeOptions
    {
        public KrakenEnvironment? Environment { get; set; } = KrakenEnvironment.Live;
    }

    public class KrakenOptions : LibraryOptions<KrakenOptions, ExchangeSocketOptions>
    {
        public KrakenEnvironment? Environment { get; set; } = KrakenEnvironment.Live;
    }

    public class KrakenOrderBookOptions : OrderBookOptions
    {
        internal static KrakenOrderBookOptions From(Action<KrakenOrderBookOptions>? configure)
        {
            var options = new KrakenOrderBookOptions();
            configure?.Invoke(options);
            return options;
        }
    }
}
