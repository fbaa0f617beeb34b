/*
 * Connects Bybit.Net to the container base. Create turns an environment key into a Bybit REST and
 * socket client pair, and the two Generate overrides translate stored API key and proxy
 * configuration. Both option objects share the environment looked up by name, while only the REST
 * options receive a referer taken from the referral helper. Client construction itself happens in
 * CreateBase through the private factory overloads.
 */
using Bybit.Net;
using Bybit.Net.Clients;
using Bybit.Net.Objects.Options;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using CryptoExchange.Net.Objects.Options;
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using JalbeDex.ApplicationCore.Primitives.Models.Configuration.ApiKey;
using JalbeDex.ApplicationCore.Primitives.Models.Configuration.Proxy;
using JalbeDex.DataAccessLayer.Managers;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Provider.Base;
using System.Net.Http;

using static JalbeDex.DataAccessLayer.Services.CryptoServices.Provider.ExchangeClientContainerManager;

namespace JalbeDex.DataAccessLayer.Services.CryptoServices.Provider
{
    public sealed class BybitECC(ILoggerFactory loggerFactory) : ExchangeClientContainerBase<BybitRestClient, BybitSocketClient, BybitCredentials>(CommonExchangeType.Bybit, loggerFactory)
    {
        protected override ConcreteExchangeClientDuo<BybitRestClient, BybitSocketClient> Create(VariantEnvironmentKey key)
        {
            var environment = BybitEnvironment.GetEnvironmentByName(key.Environment);
            // The referer is requested for Bybit with MarketType.Spot on every call, so it does
            // not vary with the key.
            var restOptions = new BybitRestOptions {Environment = environment, Referer = ExchangeReferralHelper.Get(CommonExchangeType.Bybit, MarketType.Spot) };
            var socketOptions = new BybitSocketOptions{Environment = environment};
            return CreateBase(key, restOptions, socketOptions, Create, Create);
        }

        public override BybitCredentials GenerateCredentials(ApiKeyConfigurationModel? apiKey)
        {
            if (apiKey == null)
            {
                return new BybitCredentials();
            }

            return new BybitCredentials(apiKey.Key, apiKey.Secret);
        }

        /// <summary>
        /// With a proxy model, only its ApiProxy value is set on the update options; a null model
        /// returns options with no proxy assigned.
        /// </summary>
        public override UpdateOptions<BybitCredentials> GenerateUpdateOptions(ProxyConfigurationModel? proxy)
        {
            if (proxy == null)
            {
                return new UpdateOptions<BybitCredentials>();
            }

            return new UpdateOptions<BybitCredentials>{Proxy = proxy.ApiProxy};
        }

        private BybitRestClient Create(HttpClient httpClient, BybitRestOptions restOptions) => new (httpClient, LoggerFactory, Options.Create(restOptions));

        private BybitSocketClient Create(BybitSocketOptions socketOptions) => new (Options.Create(socketOptions), LoggerFactory);
    }
}
