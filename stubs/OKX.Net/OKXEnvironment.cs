// Stand-in for OKX.Net (not served here): the OKX environments the project names and the API credentials type (key, secret and
// passphrase). Every environment answers from the same stand-in exchange ("OKX").
using CryptoExchange.Net.Authentication;

namespace OKX.Net
{
    public class OKXEnvironment
    {
        private OKXEnvironment(string name)
        {
            Name = name;
        }

        public string Name { get; }

        public static OKXEnvironment Live { get; } = new("live");
        public static OKXEnvironment Europe { get; } = new("europe");
        public static OKXEnvironment Demo { get; } = new("demo");

        /// <summary>The environment with the given name; null for an unknown name.</summary>
        public static OKXEnvironment? GetEnvironmentByName(string? name)
            => new[] { Live, Europe, Demo }.FirstOrDefault(e => string.Equals(e.Name, name, StringComparison.OrdinalIgnoreCase));

        public override string ToString() => Name;
    }

    public class OKXCredentials : ApiCredentials
    {
        public OKXCredentials()
        {
        }

        public OKXCredentials(string key, string secret, string passphrase) : base(key, secret, passphrase)
        {
        }
    }
}
