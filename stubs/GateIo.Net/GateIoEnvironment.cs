// Stand-in for GateIo.Net (not served here): the Gate.io environment the project names and the API credentials type. The
// environment answers from the stand-in exchange ("GateIo").
using CryptoExchange.Net.Authentication;

namespace GateIo.Net
{
    public class GateIoEnvironment
    {
        private GateIoEnvironment(string name)
        {
            Name = name;
        }

        public string Name { get; }

        public static GateIoEnvironment Live { get; } = new("live");

        /// <summary>The environment with the given name; null for an unknown name.</summary>
        public static GateIoEnvironment? GetEnvironmentByName(string? name)
            => string.Equals(Live.Name, name, StringComparison.OrdinalIgnoreCase) ? Live : null;

        public override string ToString() => Name;
    }

    public class GateIoCredentials : ApiCredentials
    {
        public GateIoCredentials()
        {
        }

        public GateIoCredentials(string key, string secret) : base(key, secret)
        {
        }
    }
}
