using CryptoExchange.Net.Objects;

namespace JalbeDex.ApplicationCore.Primitives.Interfaces.Proxy
{
    public interface IAccountProxyUtility
    {
        /// <summary>
        /// The proxy the next exchange client is built with, or null when none is configured.
        /// </summary>
        ApiProxy? NextProxy { get; }
    }
}
