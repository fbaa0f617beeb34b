// Stand-in for Mexc.Net (not served here): the MEXC environment the project names and the API credentials type. The environment
// answers from the stand-in exchange ("Mexc").
using CryptoExchange.Net.Authentication;

namespace Mexc.Net
{
    public class MexcEnvironment
    {
        private MexcEnvironment(string name)
        {
            Name = name;
        }

        public string Name { get; }

        public static MexcEnvironment Live { get; } = new("live");

        /// <summary>The environment with the given name; null for an unknown name.</summary>
        public static MexcEnvironment? GetEnvironmentByName(string? name)
            => string.Equals(Live.Name, name, StringComparison.OrdinalIgnoreCase) ? Live : null;

        public override string ToString() => Name;
    }

    public class MexcCredentials : ApiCredentials
    {
        public MexcCredentials()
        {
        }

        public MexcCredentials(string key, string secret) : base(key, secret)
        {
        }
    }
}

namespace Mexc.Net.Extensions
{
    // The project imports this namespace; it uses no type from it.
    internal static class NamespaceAnchor
    {
    }
}

namespace Mexc.Net.Objects
{
    // The project imports this namespace; it uses no type from it.
    internal static class NamespaceAnchor
    {
    }
}
