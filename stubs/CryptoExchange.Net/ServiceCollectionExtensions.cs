// Stand-in for CryptoExchange.Net (not served here): registers an exchange library's REST and socket clients (and the interfaces
// they implement) in DI, with the library's DI-wide options configured by the caller. Each client it builds gets the resolvers
// configured as ResolverAdapterFactoryOptions<TOptions> applied (its proxy, then the resolver's configure callback).
using CryptoExchange.Net.Clients;
using CryptoExchange.Net.Objects.Options;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.Options;

namespace Microsoft.Extensions.DependencyInjection
{
    public static class CryptoExchangeServiceCollectionExtensions
    {
        public static IServiceCollection AddRestClient<TRestClient, TSocketClient, TOptions>(this IServiceCollection services, Action<TOptions>? configure)
            where TRestClient : ExchangeRestClient
            where TSocketClient : ExchangeSocketClient
            where TOptions : class, new()
        {
            var options = new TOptions();
            configure?.Invoke(options);
            services.AddSingleton(options);
            var socketLifetime = (ServiceLifetime?)typeof(TOptions).GetProperty("SocketClientLifeTime")?.GetValue(options) ?? ServiceLifetime.Singleton;
            Register<TOptions>(services, typeof(TRestClient), ServiceLifetime.Transient);
            Register<TOptions>(services, typeof(TSocketClient), socketLifetime);
            return services;
        }

        private static void Register<TOptions>(IServiceCollection services, Type client, ServiceLifetime lifetime)
        {
            services.TryAdd(new ServiceDescriptor(client, sp => Build<TOptions>(sp, client), lifetime));
            foreach (var contract in client.GetInterfaces())
            {
                if (contract == typeof(IDisposable) || contract.Namespace?.StartsWith("CryptoExchange.Net", StringComparison.Ordinal) == true)
                    continue;
                services.TryAdd(new ServiceDescriptor(contract, sp => sp.GetRequiredService(client), lifetime));
            }
        }

        private static object Build<TOptions>(IServiceProvider sp, Type client)
        {
            var built = (BaseClient)ActivatorUtilities.CreateInstance(sp, client);
            var resolvers = sp.GetService<IOptions<ResolverAdapterFactoryOptions<TOptions>>>()?.Value.Resolvers;
            foreach (var resolver in resolvers ?? [])
                resolver.Apply(sp, built);
            return built;
        }
    }
}
