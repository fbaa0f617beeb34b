/*
 * Wires BingX.Net clients into the container base so it can build one REST and one socket client
 * per environment key. Create maps the key's environment name onto a BingX environment for both
 * option objects and leaves construction to CreateBase, giving it the private factories as
 * callbacks. Credentials and proxy updates come from configuration models, falling back to
 * default-constructed objects when those models are null.
 */
using BingX.Net;
using BingX.Net.Clients;
using BingX.Net.Objects.Options;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using CryptoExchange.Net.Objects.Options;
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using JalbeDex.ApplicationCore.Primitives.Models.Configuration.ApiKey;
using JalbeDex.ApplicationCore.Primitives.Models.Configuration.Proxy;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Provider.Base;
using System.Net.Http;

using static JalbeDex.DataAccessLayer.Services.CryptoServices.Provider.ExchangeClientContainerManager;

namespace JalbeDex.DataAccessLayer.Services.CryptoServices.Provider
{
    public sealed class BingXECC(ILoggerFactory loggerFactory) 
        : ExchangeClientContainerBase<BingXRestClient, 
            BingXSocketClient,  
            BingXCredentials>(CommonExchangeType.BingX, loggerFactory)
    {
        protected override ConcreteExchangeClientDuo<BingXRestClient, BingXSocketClient> Create(VariantEnvironmentKey key)
        {
            var environment = BingXEnvironment.GetEnvironmentByName(key.Environment);
            var restOptions = new BingXRestOptions {Environment = environment};
            var socketOptions = new BingXSocketOptions{Environment = environment};
            return base.CreateBase(key, restOptions, socketOptions, Create, Create);
        }

        public override BingXCredentials GenerateCredentials(ApiKeyConfigurationModel? apiKey)
        {
            if (apiKey == null)
            {
                return new BingXCredentials();
            }

            // The model's Key and Secret feed the two-argument constructor; any passphrase on the
            // model is ignored here.
            return new BingXCredentials(apiKey.Key, apiKey.Secret);
        }

        public override UpdateOptions<BingXCredentials> GenerateUpdateOptions(ProxyConfigurationModel? proxy)
        {
            if (proxy == null)
            {
                return new UpdateOptions<BingXCredentials>();
            }
            return new UpdateOptions<BingXCredentials>{Proxy = proxy.ApiProxy};
        }

        private BingXRestClient Create(HttpClient httpClient, BingXRestOptions restOptions) => new (httpClient, LoggerFactory, Options.Create(restOptions));
        /// <summary>
        /// The socket client takes no HttpClient; it receives only its wrapped options and the
        /// logger factory.
        /// </summary>
        private BingXSocketClient Create(BingXSocketOptions socketOptions) => new (Options.Create(socketOptions), LoggerFactory);
    }
}
