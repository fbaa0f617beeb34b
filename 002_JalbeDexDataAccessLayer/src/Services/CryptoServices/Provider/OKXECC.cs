/*
 * Supplies the OKX specifics for the shared container base. Create pairs a REST and socket client
 * for the environment named in the key, and the Generate methods convert the app's API-key and
 * proxy models into OKX credentials and update options. Like Kucoin, OKX credentials take the
 * model's PassPhase in addition to the key and secret.
 */
using CryptoExchange.Net.Objects.Options;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using OKX.Net;
using OKX.Net.Clients;
using OKX.Net.Objects.Options;
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using JalbeDex.ApplicationCore.Primitives.Models.Configuration.ApiKey;
using JalbeDex.ApplicationCore.Primitives.Models.Configuration.Proxy;
using JalbeDex.DataAccessLayer.Managers;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Provider.Base;

using static JalbeDex.DataAccessLayer.Services.CryptoServices.Provider.ExchangeClientContainerManager;

namespace JalbeDex.DataAccessLayer.Services.CryptoServices.Provider;

public sealed class OKXECC : ExchangeClientContainerBase<OKXRestClient, OKXSocketClient, OKXCredentials>
{
    public OKXECC(ILoggerFactory loggerFactory) : base(CommonExchangeType.OKX, loggerFactory) { }

    protected override ConcreteExchangeClientDuo<OKXRestClient, OKXSocketClient> Create(VariantEnvironmentKey key)
    {
        // The environment is looked up by the key's environment name and shared by both option
        // sets, so REST and socket calls target one environment.
        var environment = OKXEnvironment.GetEnvironmentByName(key.Environment);

        var restOptions = new OKXRestOptions
        {
            Environment = environment, 
        };

        var socketOptions = new OKXSocketOptions
        {
            Environment = environment,
        };

        return CreateBase(
            key: key,
            restOptions: restOptions,
            socketOptions: socketOptions,
            createRest: (httpClient, options) => new OKXRestClient(httpClient, LoggerFactory, Options.Create(options)),
            createSocket: (options) => new OKXSocketClient(Options.Create(options), LoggerFactory)
        );
    }

    public sealed override OKXCredentials GenerateCredentials(ApiKeyConfigurationModel? apiKey)
    {
        if (apiKey is null)
        {
            return new OKXCredentials();
        }

        // A missing PassPhase becomes an empty string, so the three-argument constructor never
        // receives null for it.
        return new OKXCredentials(apiKey.Key, apiKey.Secret, apiKey.PassPhase ?? string.Empty);
    }

    public sealed override UpdateOptions<OKXCredentials> GenerateUpdateOptions(ProxyConfigurationModel? proxy)
    {
        // A null proxy model gives default update options. Otherwise only its API proxy is carried
        // over.
        if (proxy is null)
        {
            return new UpdateOptions<OKXCredentials>();
        }

        return new UpdateOptions<OKXCredentials>
        {
            Proxy = proxy.ApiProxy
        };
    }
}
