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

/// <summary>
/// Applies the options every exchange client shares.
/// </summary>
public static class RestClientExchangeSetEncapsulation
{
    /// <summary>
    /// TRestOptions must take socket options of type ExchangeSocketOptions and have a parameterless
    /// constructor, which the client registration needs.
    /// </summary>
    public static void SetOptions<TRestClient, TSocketClient, TRestOptions>(IServiceCollection services,
        Action<TRestOptions> func)
        where TRestClient : ExchangeRestClient
        where TSocketClient : ExchangeSocketClient
        where TRestOptions : LibraryOptions<TRestOptions, ExchangeSocketOptions>, new()
    {
        services.AddRestClient<TRestClient, TSocketClient, TRestOptions>(options =>
        {
            // When the rate limit is hit, requests fail at once and do not wait.
            options.Rest.RateLimitingBehaviour = CryptoExchange.Net.Objects.RateLimitingBehaviour.Fail;
            options.Rest.RequestTimeout = TimeSpan.FromSeconds(10);
            options.Socket.AutoReconnect = true;
            options.Socket.ReconnectInterval = TimeSpan.FromSeconds(5);
            options.Socket.Timeout = TimeSpan.FromSeconds(15);

            // The per-exchange callback runs last, so it can override any default above.
            func(options);
        });
    }
}
