/*
 * Supplies the Kraken specifics for the shared container base. Create builds a REST and socket
 * client pair for the environment named in the key, and the Generate methods map the app's API-key
 * and proxy models onto Kraken credentials and update options. Unlike the other containers here,
 * credentials are built from an explicit HMACCredential, which is why
 * CryptoExchange.Net.Authentication is imported.
 */
using CryptoExchange.Net.Authentication;
using CryptoExchange.Net.Objects.Options;
using Kraken.Net;
using Kraken.Net.Clients;
using Kraken.Net.Objects.Options;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using JalbeDex.ApplicationCore.Primitives.Models.Configuration.ApiKey;
using JalbeDex.ApplicationCore.Primitives.Models.Configuration.Proxy;
using JalbeDex.DataAccessLayer.Managers;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Provider.Base;

using static JalbeDex.DataAccessLayer.Services.CryptoServices.Provider.ExchangeClientContainerManager;

namespace JalbeDex.DataAccessLayer.Services.CryptoServices.Provider;

public sealed class KrakenECC : ExchangeClientContainerBase<KrakenRestClient, KrakenSocketClient, KrakenCredentials>
{
    public KrakenECC(ILoggerFactory loggerFactory) : base(CommonExchangeType.Kraken, loggerFactory) { }

    protected override ConcreteExchangeClientDuo<KrakenRestClient, KrakenSocketClient> Create(VariantEnvironmentKey key)
    {
        // One environment object feeds both option sets, keeping REST and socket traffic on the
        // same Kraken environment.
        var environment = KrakenEnvironment.GetEnvironmentByName(key.Environment);

        var restOptions = new KrakenRestOptions
        {
            Environment = environment,
        };

        var socketOptions = new KrakenSocketOptions
        {
            Environment = environment,
        };

        return CreateBase(
            key: key,
            restOptions: restOptions,
            socketOptions: socketOptions,
            createRest: (httpClient, options) => new KrakenRestClient(httpClient, LoggerFactory, Options.Create(options)),
            createSocket: (options) => new KrakenSocketClient(Options.Create(options), LoggerFactory)
        );
    }

    public sealed override KrakenCredentials GenerateCredentials(ApiKeyConfigurationModel? apiKey)
    {
        if (apiKey is null)
        {
            // A null key still produces a credentials object, wrapping an HMAC credential with an
            // empty key and secret, so the method never returns null.
            return new KrakenCredentials(new HMACCredential(string.Empty, string.Empty), null);
        }

        // The second constructor argument is passed as null in both branches.
        return new KrakenCredentials(new HMACCredential(apiKey.Key, apiKey.Secret), null);
    }

    public sealed override UpdateOptions<KrakenCredentials> GenerateUpdateOptions(ProxyConfigurationModel? proxy)
    {
        if (proxy is null)
        {
            return new UpdateOptions<KrakenCredentials>();
        }

        return new UpdateOptions<KrakenCredentials>
        {
            Proxy = proxy.ApiProxy
        };
    }
}
