/*
 * Builds Aster REST and socket client pairs for one environment key, and turns stored API key and
 * proxy settings into Aster credential and update objects. Create resolves the environment by
 * name, puts it into both option sets and hands them, with the two private factories, to the
 * shared CreateBase. GenerateCredentials and GenerateUpdateOptions each map a nullable
 * configuration model and return a default-constructed object when that model is null.
 */
using Aster.Net;
using Aster.Net.Clients;
using Aster.Net.Objects.Options;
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
    public class AsterECC(ILoggerFactory loggerFactory) 
        : ExchangeClientContainerBase<AsterRestClient, 
            AsterSocketClient, 
            AsterCredentials>(CommonExchangeType.Aster, loggerFactory)
    {
        protected override ConcreteExchangeClientDuo<AsterRestClient, AsterSocketClient> Create(VariantEnvironmentKey key)
        {
            var environment = AsterEnvironment.GetEnvironmentByName(key.Environment);
            // The REST and socket options get the same environment instance, so both clients of a
            // pair point at the same environment.
            var restOptions = new AsterRestOptions{Environment = environment};
            var socketOptions = new AsterSocketOptions{Environment = environment};
            // The two Create arguments bind to the private overloads at the bottom, picked by the
            // delegate signatures CreateBase expects, not to this override.
            return base.CreateBase(key, restOptions, socketOptions, Create, Create);
        }

        public override AsterCredentials GenerateCredentials(ApiKeyConfigurationModel? apiKey)
        {
            if (apiKey == null)
            {
                return new AsterCredentials();
            }

            return new AsterCredentials(apiKey.Key, apiKey.Secret);
        }

        public override UpdateOptions<AsterCredentials> GenerateUpdateOptions(ProxyConfigurationModel? proxy)
        {
            if (proxy == null)
            {
                return new UpdateOptions<AsterCredentials>();
            }
            return new UpdateOptions<AsterCredentials>{Proxy = proxy.ApiProxy};
        }

        /// <summary>
        /// Each REST client gets the HttpClient supplied by the caller plus the logger factory,
        /// with its options wrapped by Options.Create into the IOptions form the constructor takes.
        /// </summary>
        private AsterRestClient Create(HttpClient httpClient, AsterRestOptions restOptions) => new (httpClient, LoggerFactory, Options.Create(restOptions));
        private AsterSocketClient Create(AsterSocketOptions socketOptions) => new (Options.Create(socketOptions), LoggerFactory);
    }
}
