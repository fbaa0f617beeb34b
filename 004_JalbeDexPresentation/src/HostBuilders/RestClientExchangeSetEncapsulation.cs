/*
 * Registers one exchange library's REST and socket clients. It applies a common set of defaults
 * and then the caller's overrides, and attaches a proxy resolver that feeds each client the
 * account proxy utility's next proxy and a reverse resolver. Every exchange registration in
 * AddServices passes through SetOptions, so changes here reach all of them.
 */
using Bitget.Net.Clients;
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using JalbeDex.DataAccessLayer.Managers;
using CryptoExchange.Net.Clients;
using CryptoExchange.Net.CommonObjects;
using CryptoExchange.Net.Interfaces;
using CryptoExchange.Net.Interfaces.Clients;
using CryptoExchange.Net.Objects.Options;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using JalbeDex.ApplicationCore.Primitives.Interfaces.Proxy;

namespace JalbeDex.Presentation.HostBuilders;

public static class RestClientExchangeSetEncapsulation
{
    /// <summary>
    /// Rate limiting set to Fail makes requests over a limit fail instead of waiting. The other
    /// defaults are a 10-second request timeout, automatic reconnect every 5 seconds and a
    /// 15-second socket timeout. func runs last, so its values win; for Binance, the 2-second
    /// interval replaces the 5-second one.
    /// </summary>
    public static void SetOptions<TRestClient, TSocketClient, TRestOptions>(IServiceCollection services,
        Action<TRestOptions> func)
        where TRestClient : ExchangeRestClient
        where TSocketClient : ExchangeSocketClient
        where TRestOptions : LibraryOptions<TRestOptions, ExchangeSocketOptions>, new()
    {
        services.AddRestClient<TRestClient, TSocketClient, TRestOptions>(options =>
        {
            options.Rest.RateLimitingBehaviour = CryptoExchange.Net.Objects.RateLimitingBehaviour.Fail;
            options.Rest.RequestTimeout = TimeSpan.FromSeconds(10);
            options.Socket.AutoReconnect = true;
            options.Socket.ReconnectInterval = TimeSpan.FromSeconds(5);
            options.Socket.Timeout = TimeSpan.FromSeconds(15);

            func(options);
        });
        
        RegisterProxyResolver<TRestClient, TRestOptions, TSocketClient>(services);
    }

    private static void RegisterProxyResolver<TRestClient, TRestOptions, TSocketClient>(IServiceCollection services)
        where TRestOptions : LibraryOptions<TRestOptions, ExchangeSocketOptions>, new()
        where TRestClient : ExchangeRestClient
        where TSocketClient : ExchangeSocketClient
    {
        // Configure callbacks for the same options type accumulate. Each one clears the list
        // before adding, so calling SetOptions twice for one library still leaves a single
        // resolver adapter.
        services.Configure<ResolverAdapterFactoryOptions<TRestOptions>>(opt =>
        {
            opt.Resolvers.Clear();
            opt.Resolvers.Add(new CryptoExchangeProxyResolverAdapter(
                source: sp =>
                {
                    try
                    {
                        // NextProxy is read each time the adapter asks for a source. Any exception
                        // is logged against TRestClient's type, and null is returned instead of
                        // rethrown.
                        return sp.GetRequiredService<IAccountProxyUtility>().NextProxy;
                    }
                    catch (Exception ex)
                    {
                        sp.GetRequiredService<DataAccessLayer.Services.ServerQueryServices.CentralLogService>()
                            .LogException(typeof(TRestClient), "RegisterProxyResolver", ex, null);
                        return null;
                    }
                },
                configure: (sp, client) =>
                {
                    try
                    {
                        // GetService returns null when no ICachedReverseResolverAdapter is
                        // registered, and that null is passed on as is. Errors here are logged,
                        // and the client keeps whatever was already set.
                        var reverseResolver = sp.GetService<ICachedReverseResolverAdapter>();
                        if (client.ApiClient is { } rest)
                        {
                            rest.SetReverseResolver(reverseResolver);
                        }
                        if (client.SocketApiClient is { } socket)
                        {
                            socket.SetReverseResolver(reverseResolver);
                        }
                    }
                    catch (Exception ex)
                    {
                        sp.GetRequiredService<DataAccessLayer.Services.ServerQueryServices.CentralLogService>()
                            .LogException(typeof(TRestClient), "RegisterProxyResolver", ex, null);
                        return;
                    }
                }));
        });
    }
}
