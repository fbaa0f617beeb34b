// Stand-in for Kucoin.Net (not served here): the KuCoin environment the project names and the API credentials type (key, secret and
// passphrase). The environment answers from the stand-in exchange ("Kucoin").
using CryptoExchange.Net.Authentication;

namespace Kucoin.Net
{
    public class KucoinEnvironment
    {
        private KucoinEnvironment(string name)
        {
            Name = name;
        }

        public string Name { get; }

        public static KucoinEnvironment Live { get; } = new("live");

        /// <summary>The environment with the given name; null for an unknown name.</summary>
        public static KucoinEnvironment? GetEnvironmentByName(string? name)
            => string.Equals(Live.Name, name, StringComparison.OrdinalIgnoreCase) ? Live : null;

        public override string ToString() => Name;
    }

    public class KucoinCredentials : ApiCredentials
    {
        public KucoinCredentials()
        {
        }

        public KucoinCredentials(string key, string secret, string passphrase) : base(key, secret, passphrase)
        {
        }
    }
}
