// Stand-in for Binance.Net (not served here): Binance environment, credentials and options. Every environment answers from the
// same stand-in exchange ("Binance").
using CryptoExchange.Net.Authentication;
using CryptoExchange.Net.Objects.Options;

namespace Binance.Net
{
    public class BinanceEnvironment
    {
        private BinanceEnvironment(string name)
        {
            Name = name;
        }

        public string Name { get; }

        public static BinanceEnvironment Live { get; } = new("live");
        public static BinanceEnvironment Testnet { get; } = new("testnet");
        public static BinanceEnvironment Demo { get; } = new("demo");

        /// <summary>The environment with the given name; null when there is none.</summary>
        public static BinanceEnvironment? GetEnvironmentByName(string? name)
            => new[] { Live, Testnet, Demo }.FirstOrDefault(e => string.Equals(e.Name, name, StringComparison.OrdinalIgnoreCase));

        public override string ToString() => Name;
    }

    public class BinanceCredentials : ApiCredentials
    {
        public BinanceCredentials()
        {
        }

        public BinanceCredentials(string key, string secret) : base(key, secret)
        {
        }
    }
}

namespace Binance.Net.Objects.Options
{
    public class BinanceRestOptions : RestExchangeOptions
    {
        public BinanceEnvironment Environment { get; set; } = BinanceEnvironment.Live;
    }

    public class BinanceSocketOptions : SocketExchangeOptions
    {
        public BinanceEnvironment Environment { get; set; } = BinanceEnvironment.Live;
    }

    /// <summary>DI-wide Binance options (AddRestClient).</summary>
    public class BinanceOptions : LibraryOptions<BinanceOptions, ExchangeSocketOptions>
    {
        public BinanceEnvironment Environment { get; set; } = BinanceEnvironment.Live;
    }

    public class BinanceOrderBookOptions : OrderBookOptions
    {
    }
}
