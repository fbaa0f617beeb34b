/*
 * Supplies the HTX specifics for the shared container base. Create maps an environment key to a
 * REST and socket client pair, and the two Generate methods turn the app's API-key and proxy
 * configuration into HTX credentials and update options. A single environment object, resolved by
 * name from the key, is set on both option sets so the clients stay on the same environment.
 * Unlike the Gate container, no broker id is set.
 */
using CryptoExchange.Net.Objects.Options;
using HTX.Net;
using HTX.Net.Clients;
using HTX.Net.Objects.Options;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using JalbeDex.ApplicationCore.Primitives.Models.Configuration.ApiKey;
using JalbeDex.ApplicationCore.Primitives.Models.Configuration.Proxy;
using JalbeDex.DataAccessLayer.Managers;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Provider.Base;

using static JalbeDex.DataAccessLayer.Services.CryptoServices.Provider.ExchangeClientContainerManager;

namespace JalbeDex.DataAccessLayer.Services.CryptoServices.Provider;

public sealed class HTXECC : ExchangeClientContainerBase<HTXRestClient, HTXSocketClient, HTXCredentials>
{
    public HTXECC(ILoggerFactory loggerFactory) : base(CommonExchangeType.HTX, loggerFactory) { }

    protected override ConcreteExchangeClientDuo<HTXRestClient, HTXSocketClient> Create(VariantEnvironmentKey key)
    {
        var environment = HTXEnvironment.GetEnvironmentByName(key.Environment);

        var restOptions = new HTXRestOptions
        {
            Environment = environment,
        };

        var socketOptions = new HTXSocketOptions
        {
            Environment = environment,
        };

        // Both factories share the base LoggerFactory, and the REST one also receives an
        // HttpClient from its caller.
        return CreateBase(
            key: key,
            restOptions: restOptions,
            socketOptions: socketOptions,
            createRest: (httpClient, options) => new HTXRestClient(httpClient, LoggerFactory, Options.Create(options)),
            createSocket: (options) => new HTXSocketClient(Options.Create(options), LoggerFactory)
        );
    }

    public sealed override HTXCredentials GenerateCredentials(ApiKeyConfigurationModel? apiKey)
    {
        // A missing key gives parameterless credentials instead of null. A present key passes only
        // the key and secret.
        if (apiKey is null)
        {
            return new HTXCredentials();
        }

        return new HTXCredentials(apiKey.Key, apiKey.Secret);
    }

    public sealed override UpdateOptions<HTXCredentials> GenerateUpdateOptions(ProxyConfigurationModel? proxy)
    {
        if (proxy is null)
        {
            return new UpdateOptions<HTXCredentials>();
        }

        return new UpdateOptions<HTXCredentials>
        {
            Proxy = proxy.ApiProxy
        };
    }
}
