// Stand-in for Bybit.Net (not served here): the Bybit environments the project names and the API credentials type. Every
// environment answers from the same stand-in exchange ("Bybit").
using CryptoExchange.Net.Authentication;

namespace Bybit.Net
{
    public class BybitEnvironment
    {
        private BybitEnvironment(string name)
        {
            Name = name;
        }

        public string Name { get; }

        public static BybitEnvironment Live { get; } = new("live");
        public static BybitEnvironment DemoTrading { get; } = new("demo");
        public static BybitEnvironment Kazakhstan { get; } = new("kazakhstan");
        public static BybitEnvironment Georgia { get; } = new("georgia");
        public static BybitEnvironment Turkey { get; } = new("turkey");

        /// <summary>The environment with the given name; null for an unknown name.</summary>
        public static BybitEnvironment? GetEnvironmentByName(string? name)
            => new[] { Live, DemoTrading, Kazakhstan, Georgia, Turkey }.FirstOrDefault(e => string.Equals(e.Name, name, StringComparison.OrdinalIgnoreCase));

        public override string ToString() => Name;
    }

    public class BybitCredentials : ApiCredentials
    {
        public BybitCredentials()
        {
        }

        public BybitCredentials(string key, string secret) : base(key, secret)
        {
        }
    }
}
