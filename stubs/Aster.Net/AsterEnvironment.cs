// Stand-in for Aster.Net (not served here): the Aster environment, credentials and client options. Every environment answers from
// the same stand-in exchange "Aster".
using Aster.Net.Objects.Options;
using CryptoExchange.Net.Authentication;
using CryptoExchange.Net.Objects.Options;

namespace Aster.Net
{
    public class AsterEnvironment
    {
        private AsterEnvironment(string name)
        {
            Name = name;
        }

        public string Name { get; }

        public static AsterEnvironment Live { get; } = new("live");

        /// <summary>The environment with the given name; null for an unknown name.</summary>
        public static AsterEnvironment? GetEnvironmentByName(string? name)
            => string.Equals(name, Live.Name, StringComparison.OrdinalIgnoreCase) ? Live : null;

        public override string ToString() => Name;
    }

    public class AsterCredentials : ApiCredentials
    {
        public AsterCredentials()
        {
        }

        public AsterCredentials(string key, string secret) : base(key, secret)
        {
        }
    }
}

namespace Aster.Net.Objects.Options
{
    public class AsterRestOptions : RestExchangeOptions
    {
        public AsterEnvironment? Environment { get; set; } = AsterEnvironment.Live;
    }

    public class AsterSocketOptions : SocketExchangeOptions
    {
        public AsterEnvironment? Environment { get; set; } = AsterEnvironment.Live;
    }

    public class AsterOptions : LibraryOptions<AsterOptions, ExchangeSocketOptions>
    {
        public AsterEnvironment? Environment { get; set; } = AsterEnvironment.Live;
    }

    public class AsterOrderBookOptions : OrderBookOptions
    {
        internal static AsterOrderBookOptions From(Action<AsterOrderBookOptions>? configure)
        {
            var options = new AsterOrderBookOptions();
            configure?.Invoke(options);
            return options;
        }
    }
}
