// Stand-in for CryptoExchange.Net (not served here): registers an exchange library's REST and socket clients (and the interfaces
// they implement) in DI, with the library's DI-wide options configured by the caller.
using CryptoExchange.Net.Clients;
using Microsoft.Extensions.DependencyInjection.Extensions;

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
            Register(services, typeof(TRestClient), ServiceLifetime.Transient);
            Register(services, typeof(TSocketClient), socketLifetime);
            return services;
        }

        private static void Register(IServiceCollection services, Type client, ServiceLifetime lifetime)
        {
            services.TryAdd(new ServiceDescriptor(client, sp => ActivatorUtilities.CreateInstance(sp, client), lifetime));
            foreach (var contract in client.GetInterfaces())
            {
                if (contract == typeof(IDisposable) || contract.Namespace?.StartsWith("CryptoExchange.Net", StringComparison.Ordinal) == true)
                    continue;
                services.TryAdd(new ServiceDescriptor(contract, sp => sp.GetRequiredService(client), lifetime));
            }
        }
    }
}
