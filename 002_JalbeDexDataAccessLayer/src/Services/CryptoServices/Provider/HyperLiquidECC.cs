/*
 * Supplies the HyperLiquid specifics for the shared container base. It pairs a REST and socket
 * client per environment key and converts the app's API-key and proxy models into HyperLiquid
 * credentials and update options. It differs from the sibling containers in two ways: it reports
 * no auto-timestamp support, and it explicitly sets the builder fee to null on both option sets.
 * The environment is resolved once from the key and shared by both clients.
 */
using CryptoExchange.Net.Objects.Options;
using HyperLiquid.Net;
using HyperLiquid.Net.Clients;
using HyperLiquid.Net.Objects.Options;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using JalbeDex.ApplicationCore.Primitives.Models.Configuration.ApiKey;
using JalbeDex.ApplicationCore.Primitives.Models.Configuration.Proxy;
using JalbeDex.DataAccessLayer.Managers;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Provider.Base;

using static JalbeDex.DataAccessLayer.Services.CryptoServices.Provider.ExchangeClientContainerManager;

namespace JalbeDex.DataAccessLayer.Services.CryptoServices.Provider;

public sealed class HyperLiquidECC : ExchangeClientContainerBase<HyperLiquidRestClient, HyperLiquidSocketClient, HyperLiquidCredentials>
{
    public HyperLiquidECC(ILoggerFactory loggerFactory) : base(CommonExchangeType.HyperLiquid, loggerFactory) { }

    /// <summary>
    /// This is the only container among these that overrides this flag, and it reports false for
    /// HyperLiquid.
    /// </summary>
    protected sealed override bool SupportsAutoTimestamp => false;

    protected override ConcreteExchangeClientDuo<HyperLiquidRestClient, HyperLiquidSocketClient> Create(VariantEnvironmentKey key)
    {
        var environment = HyperLiquidEnvironment.GetEnvironmentByName(key.Environment);

        // BuilderFeePercentage is set to null on both the REST and the socket options, so the two
        // clients are configured with the same builder fee value.
        var restOptions = new HyperLiquidRestOptions
        {
            Environment = environment,
            BuilderFeePercentage = null
        };

        var socketOptions = new HyperLiquidSocketOptions
        {
            Environment = environment,
            BuilderFeePercentage = null
        };

        return CreateBase(
            key: key,
            restOptions: restOptions,
            socketOptions: socketOptions,
            createRest: (httpClient, options) => new HyperLiquidRestClient(httpClient, LoggerFactory, Options.Create(options)),
            createSocket: (options) => new HyperLiquidSocketClient(Options.Create(options), LoggerFactory)
        );
    }

    public sealed override HyperLiquidCredentials GenerateCredentials(ApiKeyConfigurationModel? apiKey)
    {
        // A missing key yields parameterless credentials. Otherwise the key and secret are passed
        // in that order.
        if (apiKey is null)
        {
            return new HyperLiquidCredentials();
        }

        return new HyperLiquidCredentials(apiKey.Key, apiKey.Secret);
    }

    public sealed override UpdateOptions<HyperLiquidCredentials> GenerateUpdateOptions(ProxyConfigurationModel? proxy)
    {
        if (proxy is null)
        {
            return new UpdateOptions<HyperLiquidCredentials>();
        }

        return new UpdateOptions<HyperLiquidCredentials>
        {
            Proxy = proxy.ApiProxy
        };
    }
}
