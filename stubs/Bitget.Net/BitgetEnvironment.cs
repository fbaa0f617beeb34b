// Stand-in for Bitget.Net (not served here): the Bitget environments the project names and the API credentials type (key, secret
// and passphrase). Every environment answers from the same stand-in exchange ("Bitget").
using CryptoExchange.Net.Authentication;

namespace Bitget.Net
{
    public class BitgetEnvironment
    {
        private BitgetEnvironment(string name)
        {
            Name = name;
        }

        public string Name { get; }

        public static BitgetEnvironment Live { get; } = new("live");
        public static BitgetEnvironment DemoTrading { get; } = new("demo");

        /// <summary>The environment with the given name; null for an unknown name.</summary>
        public static BitgetEnvironment? GetEnvironmentByName(string? name)
            => new[] { Live, DemoTrading }.FirstOrDefault(e => string.Equals(e.Name, name, StringComparison.OrdinalIgnoreCase));

        public override string ToString() => Name;
    }

    public class BitgetCredentials : ApiCredentials
    {
        public BitgetCredentials()
        {
        }

        public BitgetCredentials(string key, string secret, string passphrase) : base(key, secret, passphrase)
        {
        }
    }
}
