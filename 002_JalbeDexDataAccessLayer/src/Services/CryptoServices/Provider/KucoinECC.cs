/*
 * Supplies the Kucoin specifics for the shared container base. Create pairs a REST and socket
 * client for the environment named in the key, and the Generate methods convert the app's API-key
 * and proxy models into Kucoin credentials and update options. Kucoin credentials take a third
 * value, read from the model's PassPhase property.
 */
using CryptoExchange.Net.Objects.Options;
using Kucoin.Net;
using Kucoin.Net.Objects.Options;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using JalbeDex.ApplicationCore.Primitives.Models.Configuration.ApiKey;
using JalbeDex.ApplicationCore.Primitives.Models.Configuration.Proxy;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Provider.Base;
using Kucoin.Net.Clients;

using static JalbeDex.DataAccessLayer.Services.CryptoServices.Provider.ExchangeClientContainerManager;

namespace JalbeDex.DataAccessLayer.Services.CryptoServices.Provider;

public sealed class KucoinECC : ExchangeClientContainerBase<KucoinRestClient, KucoinSocketClient, KucoinCredentials>
{
    public KucoinECC(ILoggerFactory loggerFactory) : base(CommonExchangeType.Kucoin, loggerFactory) { }

    protected override ConcreteExchangeClientDuo<KucoinRestClient, KucoinSocketClient> Create(VariantEnvironmentKey key)
    {
        // The environment is resolved once and set on both option sets, so the two clients share
        // it.
        var environment = KucoinEnvironment.GetEnvironmentByName(key.Environment);

        var restOptions = new KucoinRestOptions
        {
            Environment = environment,
        };

        var socketOptions = new KucoinSocketOptions
        {
            Environment = environment,
        };

        return CreateBase(
            key: key,
            restOptions: restOptions,
            socketOptions: socketOptions,
            createRest: (httpClient, options) => new KucoinRestClient(httpClient, LoggerFactory, Options.Create(options)),
            createSocket: (options) => new KucoinSocketClient(Options.Create(options), LoggerFactory)
        );
    }

    public sealed override KucoinCredentials GenerateCredentials(ApiKeyConfigurationModel? apiKey)
    {
        if (apiKey is null)
        {
            return new KucoinCredentials();
        }

        // A null PassPhase is replaced with an empty string, so a key configured without one still
        // builds credentials instead of passing null.
        return new KucoinCredentials(apiKey.Key, apiKey.Secret, apiKey.PassPhase ?? string.Empty);
    }

    public sealed override UpdateOptions<KucoinCredentials> GenerateUpdateOptions(ProxyConfigurationModel? proxy)
    {
        // No proxy model means default update options with no proxy set. Otherwise only the API
        // proxy is applied.
        if (proxy is null)
        {
            return new UpdateOptions<KucoinCredentials>();
        }

        return new UpdateOptions<KucoinCredentials>
        {
            Proxy = proxy.ApiProxy
        };
    }
}
