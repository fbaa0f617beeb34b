/*
 * Builds BloFin REST and socket clients for an environment key, stamping a broker ID onto the REST
 * options. The broker ID lives in a mutable field that starts at the BloFin broker constant and
 * can be replaced through SetBrokerId. Create reads that field each time it builds options, so a
 * change affects only client pairs created afterwards. Otherwise Create resolves the environment,
 * fills both option sets and passes them with the private factories to CreateBase.
 */
using BloFin.Net;
using BloFin.Net.Clients;
using BloFin.Net.Objects.Options;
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
    public class BlofinECC : ExchangeClientContainerBase<BloFinRestClient, 
                            BloFinSocketClient, 
                            BloFinCredentials>
    {
        /// <summary>
        /// Starts at the broker constant and is read by every later Create call on this instance.
        /// </summary>
        private string _brokerId = CryptoExchangeConsts.BLOFIN_BROKER_CODE;

        public BlofinECC(ILoggerFactory loggerFactory) : base(CommonExchangeType.Blofin, loggerFactory) { }

        /// <summary>
        /// Overrides the base class's auto-timestamp flag to false for this exchange; the base
        /// class decides what that flag changes.
        /// </summary>
        protected override bool SupportsAutoTimestamp => false;

        public void SetBrokerId(string? brokerId)
        {
            // Null or empty input restores the default constant instead of clearing the broker ID.
            _brokerId = string.IsNullOrEmpty(brokerId) ? CryptoExchangeConsts.BLOFIN_BROKER_CODE : brokerId;
        }

        protected override ConcreteExchangeClientDuo<BloFinRestClient, BloFinSocketClient> Create(VariantEnvironmentKey key)
        {
            var environment = BloFinEnvironment.GetEnvironmentByName(key.Environment);
            var restOptions = new BloFinRestOptions { Environment = environment, BrokerId = _brokerId };
            var socketOptions = new BloFinSocketOptions { Environment = environment };
            return CreateBase(key, restOptions, socketOptions, Create, Create);
        }

        public override BloFinCredentials GenerateCredentials(ApiKeyConfigurationModel? apiKey)
        {
            if (apiKey == null) return new BloFinCredentials();

            return new BloFinCredentials(apiKey.Key, apiKey.Secret, apiKey.PassPhase ?? ApiKeyConfigurationModel.DefaultPassword);
        }

        public override UpdateOptions<BloFinCredentials> GenerateUpdateOptions(ProxyConfigurationModel? proxy)
        {
            if (proxy == null) return new UpdateOptions<BloFinCredentials>();
            return new UpdateOptions<BloFinCredentials> { Proxy = proxy.ApiProxy };
        }

        private BloFinRestClient Create(HttpClient httpClient, BloFinRestOptions restOptions) => new(httpClient, LoggerFactory, Options.Create(restOptions));

        private BloFinSocketClient Create(BloFinSocketOptions socketOptions) => new(Options.Create(socketOptions), LoggerFactory);
    }
}
