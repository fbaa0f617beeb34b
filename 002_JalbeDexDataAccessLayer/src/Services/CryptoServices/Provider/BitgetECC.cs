/*
 * Creates Bitget REST and socket clients through the container base, adding a referral channel
 * code to the REST options. Create resolves the environment from the key, sets it on both option
 * objects, and leaves client construction to CreateBase through the private factory overloads.
 * GenerateCredentials needs a passphrase as well as key and secret, and substitutes the model's
 * default password when none is stored; GenerateUpdateOptions carries the API proxy over when one
 * is given.
 */
using Bitget.Net;
using Bitget.Net.Clients;
using Bitget.Net.Objects.Options;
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
    public sealed class BitgetECC(ILoggerFactory loggerFactory) 
        : ExchangeClientContainerBase<BitgetRestClient, 
            BitgetSocketClient, 
            BitgetCredentials>(CommonExchangeType.Bitget, loggerFactory)
    {
        protected override ConcreteExchangeClientDuo<BitgetRestClient, BitgetSocketClient> Create(VariantEnvironmentKey key)
        {
            var environment = BitgetEnvironment.GetEnvironmentByName(key.Environment);
            // The channel code is always fetched for the Spot market type, whatever the key, and
            // only the REST options carry it; the socket options get just the environment.
            var restOptions = new BitgetRestOptions {Environment = environment, ChannelCode = ExchangeReferralHelper.Get(CommonExchangeType.Bitget, MarketType.Spot)};
            var socketOptions = new BitgetSocketOptions{Environment = environment};
            return CreateBase(key, restOptions, socketOptions, Create, Create);
        }

        public override BitgetCredentials GenerateCredentials(ApiKeyConfigurationModel? apiKey)
        {
            if (apiKey == null)
            {
                return new BitgetCredentials();
            }

            // Example: a model with Key and Secret but a null PassPhase produces credentials whose
            // passphrase is ApiKeyConfigurationModel.DefaultPassword.
            return new BitgetCredentials(apiKey.Key, apiKey.Secret, apiKey.PassPhase ?? ApiKeyConfigurationModel.DefaultPassword);
        }

        public override UpdateOptions<BitgetCredentials> GenerateUpdateOptions(ProxyConfigurationModel? proxy)
        {
            if (proxy == null)
            {
                return new UpdateOptions<BitgetCredentials>();
            }
            return new UpdateOptions<BitgetCredentials>{Proxy = proxy.ApiProxy};
        }

        private BitgetRestClient Create(HttpClient httpClient, BitgetRestOptions restOptions) =>
            new(httpClient, LoggerFactory, Options.Create(restOptions));

        private BitgetSocketClient Create(BitgetSocketOptions socketOptions) =>
            new(Options.Create(socketOptions), LoggerFactory);
    }
}
