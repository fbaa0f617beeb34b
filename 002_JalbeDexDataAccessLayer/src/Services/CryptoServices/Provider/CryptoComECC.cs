/*
 * Builds Crypto.com REST and socket clients for a variant and environment key, and turns optional
 * API key and proxy settings into Crypto.com credentials and update options for the shared
 * container base. Create resolves the environment from the key, so both option sets point at the
 * same environment. It then passes them, with two local factory functions, to CreateBase.
 */
using CryptoCom.Net;
using CryptoCom.Net.Clients;
using CryptoCom.Net.Objects.Options;
using CryptoExchange.Net.Objects.Options;
using Microsoft.Extensions.Logging;
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using JalbeDex.ApplicationCore.Primitives.Models.Configuration.ApiKey;
using JalbeDex.ApplicationCore.Primitives.Models.Configuration.Proxy;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Provider.Base;
using System.Net.Http;
using static JalbeDex.DataAccessLayer.Services.CryptoServices.Provider.ExchangeClientContainerManager;

namespace JalbeDex.DataAccessLayer.Services.CryptoServices.Provider;

public class CryptoComECC(ILoggerFactory loggerFactory) 
    : ExchangeClientContainerBase<CryptoComRestClient, CryptoComSocketClient, CryptoComCredentials>(
        CommonExchangeType.CryptoCom, loggerFactory)
{
    protected override ConcreteExchangeClientDuo<CryptoComRestClient, CryptoComSocketClient> Create(
        VariantEnvironmentKey key)
    {
        // CryptoCom.Net의 CryptoComEnvironment.GetEnvironmentByName()로 매칭. 없으면 Live 기본.
        var environment = CryptoComEnvironment.GetEnvironmentByName((string)key.Environment) ?? CryptoComEnvironment.Live;

        var restOptions = new CryptoComRestOptions
        {
            Environment = environment
        };

        var socketOptions = new CryptoComSocketOptions
        {
            Environment = environment,
        };

        return CreateBase(key, restOptions, socketOptions,
            RestClientFactory, SocketClientFactory);

        // Each factory wraps its options in an IOptions via Options.Create and reuses the base's
        // LoggerFactory. The REST one also takes the HttpClient it is called with.
        CryptoComRestClient RestClientFactory(HttpClient httpClient, CryptoComRestOptions opt) =>
            new(httpClient, LoggerFactory, Microsoft.Extensions.Options.Options.Create(opt));
        
        CryptoComSocketClient SocketClientFactory(CryptoComSocketOptions opt) =>
            new(Microsoft.Extensions.Options.Options.Create(opt), LoggerFactory);
    }

    public override CryptoComCredentials GenerateCredentials(ApiKeyConfigurationModel? apiKey)
    {
        // A null key gives parameterless credentials, so this method never returns null.
        if (apiKey is null)
        {
            return new CryptoComCredentials();
        }

        return new CryptoComCredentials(apiKey.Key, apiKey.Secret);
    }

    public override UpdateOptions<CryptoComCredentials> GenerateUpdateOptions(ProxyConfigurationModel? proxy)
    {
        // Without a proxy config, the default update options are returned. Otherwise only Proxy is
        // set, from ApiProxy.
        if (proxy is null)
        {
            return new UpdateOptions<CryptoComCredentials>();
        }

        var ret = new UpdateOptions<CryptoComCredentials>
        {
            Proxy = proxy.ApiProxy
        };
        return ret;
    }
}
