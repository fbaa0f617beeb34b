/*
 * Supplies the Gate.io specifics for the shared container base. Create turns an environment key
 * into a REST and socket client pair, and the Generate methods convert the app's API-key and proxy
 * models into Gate.io credentials and update options. Create resolves one environment from the key
 * and gives it to both option sets, so the two clients target the same environment.
 */
using CryptoExchange.Net.Objects.Options;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using JalbeDex.ApplicationCore.Primitives.Models.Configuration.ApiKey;
using JalbeDex.ApplicationCore.Primitives.Models.Configuration.Proxy;
using JalbeDex.DataAccessLayer.Managers;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Provider.Base;
using System;
using System.Net.Http;
using GateIo.Net;
using GateIo.Net.Clients;
using GateIo.Net.Objects.Options;

using static JalbeDex.DataAccessLayer.Services.CryptoServices.Provider.ExchangeClientContainerManager;

namespace JalbeDex.DataAccessLayer.Services.CryptoServices.Provider;

public sealed class GateECC : ExchangeClientContainerBase<GateIoRestClient, GateIoSocketClient, GateIoCredentials>
{
    public GateECC(ILoggerFactory loggerFactory) : base(CommonExchangeType.Gate, loggerFactory) { }

    protected override ConcreteExchangeClientDuo<GateIoRestClient, GateIoSocketClient> Create(VariantEnvironmentKey key)
    {
        var environment = GateIoEnvironment.GetEnvironmentByName(key.Environment);

        // Only the REST options get the referral broker id, which is looked up for Gate with the
        // Spot market type. The socket options below carry none.
        var restOptions = new GateIoRestOptions
        {
            Environment = environment,
            BrokerId = ExchangeReferralHelper.Get(CommonExchangeType.Gate, MarketType.Spot),
        };

        var socketOptions = new GateIoSocketOptions
        {
            Environment = environment,
        };

        // Options.Create wraps each options object as an IOptions for the client constructors. The
        // REST delegate takes whatever HttpClient its caller passes in, and both delegates use the
        // base LoggerFactory.
        return CreateBase(
            key: key,
            restOptions: restOptions,
            socketOptions: socketOptions,
            createRest: (httpClient, options) => new GateIoRestClient(httpClient, LoggerFactory, Options.Create(options)),
            createSocket: (options) => new GateIoSocketClient(Options.Create(options), LoggerFactory)
        );
    }

    public sealed override GateIoCredentials GenerateCredentials(ApiKeyConfigurationModel? apiKey)
    {
        if (apiKey is null)
        {
            return new GateIoCredentials();
        }

        return new GateIoCredentials(apiKey.Key, apiKey.Secret);
    }

    public sealed override UpdateOptions<GateIoCredentials> GenerateUpdateOptions(ProxyConfigurationModel? proxy)
    {
        // With no proxy model the result is default update options with Proxy left unset.
        // Otherwise only the API proxy is copied across.
        if (proxy is null)
        {
            return new UpdateOptions<GateIoCredentials>();
        }

        return new UpdateOptions<GateIoCredentials>
        {
            Proxy = proxy.ApiProxy
        };
    }
}
