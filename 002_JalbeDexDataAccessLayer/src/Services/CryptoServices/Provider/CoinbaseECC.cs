/*
 * Builds Coinbase REST and socket clients for a variant and environment key, and turns optional
 * API key and proxy settings into Coinbase credentials and update options for the shared container
 * base. Create fixes both option sets to the Live environment and passes them, with two local
 * factory functions, to the base's CreateBase.
 */
using Coinbase.Net;
using Coinbase.Net.Clients;
using Coinbase.Net.Objects.Options;
using CryptoExchange.Net.Objects.Options;
using Microsoft.Extensions.Logging;
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using JalbeDex.ApplicationCore.Primitives.Models.Configuration.ApiKey;
using JalbeDex.ApplicationCore.Primitives.Models.Configuration.Proxy;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Provider.Base;
using System.Net.Http;
using static JalbeDex.DataAccessLayer.Services.CryptoServices.Provider.ExchangeClientContainerManager;

namespace JalbeDex.DataAccessLayer.Services.CryptoServices.Provider;

public class CoinbaseECC(ILoggerFactory loggerFactory) 
    : ExchangeClientContainerBase<CoinbaseRestClient, CoinbaseSocketClient, CoinbaseCredentials>(
        CommonExchangeType.Coinbase, loggerFactory)
{
    protected override ConcreteExchangeClientDuo<CoinbaseRestClient, CoinbaseSocketClient> Create(
        VariantEnvironmentKey key)
    {
        // The key's environment is never read here, so every key, whatever its Environment value,
        // gets Live options.
        var environment = CoinbaseEnvironment.Live;

        var restOptions = new CoinbaseRestOptions
        {
            Environment = environment
        };

        var socketOptions = new CoinbaseSocketOptions
        {
            Environment = environment,
        };

        return CreateBase(key, restOptions, socketOptions,
            RestClientFactory, SocketClientFactory);

        // Local functions declared after the return are still in scope for the call above. Each
        // wraps its options with Options.Create and passes the base's LoggerFactory.
        CoinbaseRestClient RestClientFactory(HttpClient httpClient, CoinbaseRestOptions opt) =>
            new(httpClient, LoggerFactory, Microsoft.Extensions.Options.Options.Create(opt));

        CoinbaseSocketClient SocketClientFactory(CoinbaseSocketOptions opt) =>
            new(Microsoft.Extensions.Options.Options.Create(opt), LoggerFactory);
    }

    public override CoinbaseCredentials GenerateCredentials(ApiKeyConfigurationModel? apiKey)
    {
        // A null key yields parameterless credentials instead of null.
        if (apiKey is null)
        {
            return new CoinbaseCredentials();
        }

        return new CoinbaseCredentials(apiKey.Key, apiKey.Secret);
    }

    public override UpdateOptions<CoinbaseCredentials> GenerateUpdateOptions(ProxyConfigurationModel? proxy)
    {
        // With no proxy, the default update options are returned with Proxy left unset.
        if (proxy is null)
        {
            return new UpdateOptions<CoinbaseCredentials>();
        }

        var ret = new UpdateOptions<CoinbaseCredentials>
        {
            Proxy = proxy.ApiProxy
        };
        return ret;
    }
}
