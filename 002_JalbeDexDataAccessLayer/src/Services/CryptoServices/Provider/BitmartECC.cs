/*
 * Produces BitMart REST and socket clients for an environment key, plus BitMart credentials and
 * update options from configuration. Create finds the named BitMart environment, places it in both
 * option sets and calls CreateBase with the private factory overloads that construct each client.
 * Credentials take a key, secret and passphrase; a missing API key model or proxy yields
 * default-constructed objects.
 */
using BitMart.Net;
using BitMart.Net.Clients;
using BitMart.Net.Objects.Options;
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
    public class BitmartECC(ILoggerFactory loggerFactory) 
        : ExchangeClientContainerBase<BitMartRestClient, 
            BitMartSocketClient, 
            BitMartCredentials>(CommonExchangeType.Bitmart, loggerFactory)
    {
        protected override ConcreteExchangeClientDuo<BitMartRestClient, BitMartSocketClient> Create(VariantEnvironmentKey key)
        {
            var environment = BitMartEnvironment.GetEnvironmentByName(key.Environment);
            var restOptions = new BitMartRestOptions {Environment = environment};
            var socketOptions = new BitMartSocketOptions{Environment = environment};
            return CreateBase(key, restOptions, socketOptions, Create, Create);
        }

        public override BitMartCredentials GenerateCredentials(ApiKeyConfigurationModel? apiKey)
        {
            if (apiKey == null)
            {
                return new BitMartCredentials();
            }

            // Unlike the Bitget and BloFin containers, a null passphrase here falls back to
            // string.Empty rather than ApiKeyConfigurationModel.DefaultPassword.
            return new BitMartCredentials(apiKey.Key, apiKey.Secret, apiKey.PassPhase ?? string.Empty);
        }

        public override UpdateOptions<BitMartCredentials> GenerateUpdateOptions(ProxyConfigurationModel? proxy)
        {
            if (proxy == null)
            {
                return new UpdateOptions<BitMartCredentials>();
            }

            return new UpdateOptions<BitMartCredentials>{Proxy = proxy.ApiProxy};
        }

        /// <summary>
        /// Options.Create wraps the plain options object in IOptions, the form the client
        /// constructor takes alongside the caller's HttpClient and the logger factory.
        /// </summary>
        private BitMartRestClient Create(HttpClient httpClient, BitMartRestOptions restOptions) => new (httpClient, LoggerFactory, Options.Create(restOptions));

        private BitMartSocketClient Create(BitMartSocketOptions socketOptions) => new (Options.Create(socketOptions), LoggerFactory);
    }
}
