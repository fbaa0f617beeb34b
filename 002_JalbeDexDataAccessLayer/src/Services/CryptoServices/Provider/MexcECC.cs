/*
 * Supplies the Mexc specifics for the shared container base. Create pairs a REST and socket client
 * for the environment named in the key, and the Generate methods turn the app's API-key and proxy
 * models into Mexc credentials and update options. Both option sets receive the same environment,
 * and this is the only setting made on either of them here.
 */
using CryptoExchange.Net.Objects.Options;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Mexc.Net;
using Mexc.Net.Clients;
using Mexc.Net.Objects.Options;
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using JalbeDex.ApplicationCore.Primitives.Models.Configuration.ApiKey;
using JalbeDex.ApplicationCore.Primitives.Models.Configuration.Proxy;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Provider.Base;
using System;
using System.Net.Http;

using static JalbeDex.DataAccessLayer.Services.CryptoServices.Provider.ExchangeClientContainerManager;

namespace JalbeDex.DataAccessLayer.Services.CryptoServices.Provider;

public sealed class MexcECC : ExchangeClientContainerBase<MexcRestClient, MexcSocketClient, MexcCredentials>
{
    public MexcECC(ILoggerFactory loggerFactory) : base(CommonExchangeType.Mexc, loggerFactory) { }

    protected override ConcreteExchangeClientDuo<MexcRestClient, MexcSocketClient> Create(VariantEnvironmentKey key)
    {
        var environment = MexcEnvironment.GetEnvironmentByName(key.Environment);

        var restOptions = new MexcRestOptions
        {
            Environment = environment,
        };

        var socketOptions = new MexcSocketOptions
        {
            Environment = environment,
        };

        // The REST factory gets an HttpClient from its caller. The socket factory builds its
        // client from the options and the base LoggerFactory alone.
        return CreateBase(
            key: key,
            restOptions: restOptions,
            socketOptions: socketOptions,
            createRest: (httpClient, options) => new MexcRestClient(httpClient, LoggerFactory, Options.Create(options)),
            createSocket: (options) => new MexcSocketClient(Options.Create(options), LoggerFactory)
        );
    }

    public sealed override MexcCredentials GenerateCredentials(ApiKeyConfigurationModel? apiKey)
    {
        // Without a key the method returns parameterless credentials rather than null. With a key,
        // the key and secret are passed through unchanged.
        if (apiKey is null)
        {
            return new MexcCredentials();
        }

        return new MexcCredentials(apiKey.Key, apiKey.Secret);
    }

    public sealed override UpdateOptions<MexcCredentials> GenerateUpdateOptions(ProxyConfigurationModel? proxy)
    {
        if (proxy is null)
        {
            return new UpdateOptions<MexcCredentials>();
        }

        return new UpdateOptions<MexcCredentials>
        {
            Proxy = proxy.ApiProxy
        };
    }
}
