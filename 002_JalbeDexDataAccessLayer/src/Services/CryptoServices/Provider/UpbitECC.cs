/*
 * Builds Upbit REST and socket clients for the Upbit environment named by the key, handing
 * construction to CreateBase. Its proxy-only update options carry the proxy's ApiProxy. It never
 * produces credentials.
 */
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using JalbeDex.ApplicationCore.Primitives.Models.Configuration.ApiKey;
using JalbeDex.ApplicationCore.Primitives.Models.Configuration.Proxy;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Provider.Base;
using Upbit.Net;
using Upbit.Net.Clients;
using Upbit.Net.Objects.Options;

using static JalbeDex.DataAccessLayer.Services.CryptoServices.Provider.ExchangeClientContainerManager;

namespace JalbeDex.DataAccessLayer.Services.CryptoServices.Provider
{
    public sealed class UpbitECC(ILoggerFactory loggerFactory) : ExchangeClientContainerBase<UpbitRestClient, UpbitSocketClient, CryptoExchange.Net.Authentication.ApiCredentials>(CommonExchangeType.Upbit, loggerFactory)
    {
        protected override ConcreteExchangeClientDuo<UpbitRestClient, UpbitSocketClient> Create(VariantEnvironmentKey key)
        {
            // The key's environment is cast to string and looked up by name. The same environment
            // object goes into both option sets, so both clients use the same environment.
            var environment = UpbitEnvironment.GetEnvironmentByName((string)key.Environment)!;

            var restOptions = new UpbitRestOptions
            {
                Environment = environment
            };

            var socketOptions = new UpbitSocketOptions
            {
                Environment = environment
            };

            // The REST client is given the HttpClient that CreateBase built. Both option objects
            // are wrapped with Options.Create, after CreateBase has tuned them.
            return CreateBase(key, restOptions, socketOptions, (httpClient, options) => new UpbitRestClient(httpClient, LoggerFactory, Options.Create(options)), options => new UpbitSocketClient(Options.Create(options), LoggerFactory));
        }

        public override CryptoExchange.Net.Authentication.ApiCredentials? GenerateCredentials(ApiKeyConfigurationModel? apiKey)
        {
            // Always null, so SetNewSettings with an API key stores null credentials for Upbit and
            // passes null to both clients.
            return null;
        }

        public override CryptoExchange.Net.Objects.Options.UpdateOptions<CryptoExchange.Net.Authentication.ApiCredentials> GenerateUpdateOptions(ProxyConfigurationModel? proxy)
        {
            // SetNewSettings calls this only with a non-null proxy; a null proxy yields empty
            // options.
            if (proxy is null)
                return new CryptoExchange.Net.Objects.Options.UpdateOptions<CryptoExchange.Net.Authentication.ApiCredentials>();

            return new CryptoExchange.Net.Objects.Options.UpdateOptions<CryptoExchange.Net.Authentication.ApiCredentials>
            {
                Proxy = proxy.ApiProxy
            };
        }
    }
}
