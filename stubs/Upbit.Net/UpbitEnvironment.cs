// Stand-in for Upbit.Net (not served here): the Upbit environment and client options. Every environment answers from the same
// stand-in exchange "Upbit". Upbit has no credentials type of its own: its clients take the core ApiCredentials.
using CryptoExchange.Net.Objects.Options;

namespace Upbit.Net
{
    public class UpbitEnvironment
    {
        private UpbitEnvironment(string name)
        {
            Name = name;
        }

        public string Name { get; }

        public static UpbitEnvironment Live { get; } = new("live");

        /// <summary>The environment with the given name; null for an unknown name.</summary>
        public static UpbitEnvironment? GetEnvironmentByName(string? name)
            => string.Equals(name, Live.Name, StringComparison.OrdinalIgnoreCase) ? Live : null;

        public override string ToString() => Name;
    }
}

namespace Upbit.Net.Objects.Options
{
    public class UpbitRestOptions : RestExchangeOptions
    {
        public UpbitEnvironment? Environment { get; set; } = UpbitEnvironment.Live;
    }

    public class UpbitSocketOptions : SocketExchangeOptions
    {
        public UpbitEnvironment? Environment { get; set; } = UpbitEnvironment.Live;
    }

    public class UpbitOptions : LibraryOptions<UpbitOptions, ExchangeSocketOptions>
    {
        public UpbitEnvironment? Environment { get; set; } = UpbitEnvironment.Live;
    }

    public class UpbitOrderBookOptions : OrderBookOptions
    {
        internal static UpbitOrderBookOptions From(Action<UpbitOrderBookOptions>? configure)
        {
            var options = new UpbitOrderBookOptions();
            configure?.Invoke(options);
            return options;
        }
    }
}
