// Stand-in for CryptoExchange.Net (not served here): proxy resolution for the clients AddRestClient builds. A resolver names where a
// client's proxy comes from and what is set on the client once it is built; AddRestClient applies the resolvers configured for the
// library's options (ResolverAdapterFactoryOptions<TOptions>) to every REST and socket client it builds.
using CryptoExchange.Net.Authentication;
using CryptoExchange.Net.Objects;
using CryptoExchange.Net.Objects.Options;

namespace CryptoExchange.Net.Clients
{
    public class CryptoExchangeProxyResolverAdapter
    {
        private readonly Func<IServiceProvider, ApiProxy?> _source;
        private readonly Action<IServiceProvider, ProxyResolvedClient>? _configure;

        public CryptoExchangeProxyResolverAdapter(Func<IServiceProvider, ApiProxy?> source,
            Action<IServiceProvider, ProxyResolvedClient>? configure = null)
        {
            _source = source;
            _configure = configure;
        }

        /// <summary>Gives a newly built client the proxy from the source (none when it answers null), then runs the configure callback.</summary>
        public void Apply(IServiceProvider serviceProvider, BaseClient client)
        {
            var proxy = _source(serviceProvider);
            if (proxy != null)
                client.SetOptions(new UpdateOptions<ApiCredentials> { Proxy = proxy });
            _configure?.Invoke(serviceProvider, new ProxyResolvedClient(client as BaseRestClient, client as BaseSocketClient));
        }
    }

    /// <summary>The client a resolver configures: the REST side or the socket side, the other one null.</summary>
    public class ProxyResolvedClient
    {
        public ProxyResolvedClient(BaseRestClient? apiClient, BaseSocketClient? socketApiClient)
        {
            ApiClient = apiClient;
            SocketApiClient = socketApiClient;
        }

        public BaseRestClient? ApiClient { get; }
        public BaseSocketClient? SocketApiClient { get; }
    }
}

namespace CryptoExchange.Net.Objects.Options
{
    /// <summary>The resolvers applied to the clients built for the library whose DI-wide options are <typeparamref name="TOptions"/>.</summary>
    public class ResolverAdapterFactoryOptions<TOptions>
    {
        public List<CryptoExchange.Net.Clients.CryptoExchangeProxyResolverAdapter> Resolvers { get; } = [];
    }
}

namespace CryptoExchange.Net.Interfaces
{
    /// <summary>A reverse resolver a client keeps (SetReverseResolver).</summary>
    public interface ICachedReverseResolverAdapter
    {
    }
}
