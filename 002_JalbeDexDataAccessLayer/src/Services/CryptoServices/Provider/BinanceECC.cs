/*
 * Supplies Binance clients and settings to the shared container base, which is constructed with
 * CommonExchangeType.Binance and the logger factory. For a given key, Create looks up the named
 * Binance environment, copies it into REST and socket options and passes those to CreateBase along
 * with the two private factory methods that build each client. The two Generate methods convert
 * nullable API key and proxy models into Binance credentials and update options.
 */
using Binance.Net;
using Binance.Net.Clients;
using Binance.Net.Objects.Options;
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
    public sealed class BinanceECC(ILoggerFactory loggerFactory) 
        : ExchangeClientContainerBase<BinanceRestClient, 
            BinanceSocketClient, 
            BinanceCredentials>(CommonExchangeType.Binance, loggerFactory)
    {
        protected override ConcreteExchangeClientDuo<BinanceRestClient, BinanceSocketClient> Create(VariantEnvironmentKey key)
        {
            var environment = BinanceEnvironment.GetEnvironmentByName(key.Environment);
            var restOptions = new BinanceRestOptions {Environment = environment};
            var socketOptions = new BinanceSocketOptions{Environment = environment};
            return CreateBase(key, restOptions, socketOptions, Create, Create);
        }

        /// <summary>
        /// Only Key and Secret are used; a null model gives credentials from the parameterless
        /// constructor.
        /// </summary>
        public override BinanceCredentials GenerateCredentials(ApiKeyConfigurationModel? apiKey)
        {
            if (apiKey == null)
            {
                return new BinanceCredentials();
            }

            return new BinanceCredentials(apiKey.Key, apiKey.Secret);
        }

        /// <summary>
        /// A null proxy produces update options with Proxy left unset; otherwise ApiProxy is copied
        /// across as it is.
        /// </summary>
        public override UpdateOptions<BinanceCredentials> GenerateUpdateOptions(ProxyConfigurationModel? proxy)
        {
            if (proxy == null)
            {
                return new UpdateOptions<BinanceCredentials>();
            }

            return new UpdateOptions<BinanceCredentials>{Proxy = proxy.ApiProxy};
        }

        private BinanceRestClient Create(HttpClient httpClient, BinanceRestOptions restOptions) => new (httpClient, LoggerFactory, Options.Create(restOptions));

        private BinanceSocketClient Create(BinanceSocketOptions socketOptions) => new (Options.Create(socketOptions), LoggerFactory);
    }
}
