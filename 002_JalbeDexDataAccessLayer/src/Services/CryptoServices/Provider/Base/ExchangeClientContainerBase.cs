/*
 * Keeps one REST and socket client pair per variant-and-environment key, together with the
 * settings recorded for that key, so a pair built later still picks up earlier settings. Get
 * builds a pair lazily through the subclass's Create. UpbitECC's Create routes through CreateBase,
 * which tunes both option sets, builds the clients and replays any stored UpdateOptions for the
 * key. SetNewSettings turns API key and proxy configuration into credentials and update options
 * through the abstract generators. It records them per key and pushes them into any pair already
 * cached.
 */
using CryptoExchange.Net.Objects.Options;
using Microsoft.Extensions.Logging;
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using JalbeDex.ApplicationCore.Primitives.Models.Configuration.ApiKey;
using JalbeDex.ApplicationCore.Primitives.Models.Configuration.Proxy;
using JalbeDex.ApplicationCore.Primitives.Models.ExchangeInfo;
using System.Collections.Concurrent;

using static JalbeDex.DataAccessLayer.Services.CryptoServices.Provider.ExchangeClientContainerManager;

namespace JalbeDex.DataAccessLayer.Services.CryptoServices.Provider.Base
{
    public abstract class ExchangeClientContainerBase<TRest, TSocket, TCredentials>(CommonExchangeType exchangeType, ILoggerFactory loggerFactory)
        where TRest : CryptoExchange.Net.Clients.BaseRestClient
        where TSocket : CryptoExchange.Net.Clients.BaseSocketClient
        where TCredentials : CryptoExchange.Net.Authentication.ApiCredentials
    {
        protected readonly CommonExchangeType ExchangeType = exchangeType;
        protected readonly ILoggerFactory LoggerFactory = loggerFactory;

        /// <summary>
        /// Cached client pairs, filled only by Get; ApplySettingsToEnvironments reads it to update
        /// pairs that already exist.
        /// </summary>
        private readonly ConcurrentDictionary<VariantEnvironmentKey, ConcreteExchangeClientDuo<TRest, TSocket>> _exchangeClientDuos = new();
        /// <summary>
        /// Settings recorded per key by ApplySettingsToEnvironments, even when no pair exists yet,
        /// so that CreateBase can apply them to pairs created afterwards.
        /// </summary>
        private readonly ConcurrentDictionary<VariantEnvironmentKey, UpdateOptions<TCredentials>> _exchangeOptions = new();

        protected abstract ConcreteExchangeClientDuo<TRest, TSocket> Create(VariantEnvironmentKey key);

        public abstract TCredentials? GenerateCredentials(ApiKeyConfigurationModel? apiKey);

        public abstract UpdateOptions<TCredentials> GenerateUpdateOptions(ProxyConfigurationModel? proxy);

        public ConcreteExchangeClientDuo<TRest, TSocket> Get(VariantEnvironmentKey key)
        {
            // With a value factory, ConcurrentDictionary.GetOrAdd may run Create more than once
            // for the same key under contention; only one resulting pair is stored and returned.
            return _exchangeClientDuos.GetOrAdd(key, Create);
        }

        /// <summary>
        /// Tunes both option objects for the key's variant before the factories run. It builds the
        /// HttpClient from the tuned REST options, creates both clients, then passes any stored
        /// UpdateOptions for the key to SetOptions on both.
        /// </summary>
        protected ConcreteExchangeClientDuo<TRest, TSocket> CreateBase<TRestOptions, TSocketOptions>(VariantEnvironmentKey key, TRestOptions restOptions, TSocketOptions socketOptions, Func<HttpClient, TRestOptions, TRest> createRest, Func<TSocketOptions, TSocket> createSocket)
            where TRestOptions : RestExchangeOptions
            where TSocketOptions : SocketExchangeOptions
        {
            ApplyVariant(key, restOptions);
            ApplyVariant(key, socketOptions);

            // The handler is created after ApplyVariant, so it sees the tuned REST options. The
            // timeout mirrors RequestTimeout: 60 seconds for the Rest variant and 10 seconds for
            // any other variant.
            var httpClient = new HttpClient(CryptoExchange.Net.LibraryHelpers.CreateHttpClientMessageHandler(restOptions))
            {
                Timeout = key.Variant == ExchangeClientVariant.Rest ? TimeSpan.FromSeconds(60) : TimeSpan.FromSeconds(10),
            };

            var duo = new ConcreteExchangeClientDuo<TRest, TSocket>(createRest(httpClient, restOptions), createSocket(socketOptions));

            if (_exchangeOptions.TryGetValue(key, out var updateOptions))
                UpdateExchangeClientsOptions(duo, updateOptions);

            return duo;
        }

        /// <summary>
        /// Copied into AutoTimestamp on both REST and socket options; a subclass overrides it to
        /// turn automatic timestamping off.
        /// </summary>
        protected virtual bool SupportsAutoTimestamp => true;

        private void ApplyVariant(VariantEnvironmentKey key, RestExchangeOptions restOptions)
        {
            restOptions.AutoTimestamp = SupportsAutoTimestamp;
            restOptions.TimestampRecalculationInterval = TimeSpan.FromMinutes(30);
            restOptions.HttpKeepAliveInterval = TimeSpan.FromSeconds(10);
            // For the Rest variant the REST client gets a 60-second timeout and HTTP/1.1; every
            // other variant gets 10 seconds and HTTP/2.0.
            restOptions.RequestTimeout = key.Variant == ExchangeClientVariant.Rest ? TimeSpan.FromSeconds(60) : TimeSpan.FromSeconds(10);
            restOptions.HttpVersion = key.Variant == ExchangeClientVariant.Rest ? new Version(1, 1) : new Version(2, 0);
        }

        private void ApplyVariant(VariantEnvironmentKey key, SocketExchangeOptions restOptions)
        {
            restOptions.AutoTimestamp = SupportsAutoTimestamp;
            restOptions.ReconnectPolicy = CryptoExchange.Net.Objects.ReconnectPolicy.ExponentialBackoff;
            restOptions.ReconnectInterval = TimeSpan.FromSeconds(2);
            restOptions.RequestTimeout = key.Variant == ExchangeClientVariant.Rest ? TimeSpan.FromSeconds(60) : TimeSpan.FromSeconds(10);
        }

        /// <summary>
        /// Enumerable.First throws if this exchange's environment list is empty.
        /// </summary>
        public ExchangeEnvironment DefaultEnvironment => ExchangeEnvironment.SupportedEnvironments[ExchangeType].First();

        /// <summary>
        /// Returns early when both apiKey and proxy are null. A non-null key applies the settings
        /// to that key alone, and variants then only decides whether the proxy is kept. A null key
        /// with non-null variants applies them to every client variant in every supported
        /// environment. When key and variants are both null, the values are generated but never
        /// stored.
        /// </summary>
        public void SetNewSettings(VariantEnvironmentKey? key, HashSet<ExchangeClientVariant>? variants, ApiKeyConfigurationModel? apiKey, ProxyConfigurationModel? proxy)
        {
            if (apiKey is null && proxy is null)
                return;

            bool hasApiKey = apiKey is not null;
            bool hasProxy = proxy is not null;
            // ApplySettingsToEnvironments writes credentials whenever hasApiKey is true, so a
            // generator that returns null stores null.
            TCredentials? credentials = null;
            UpdateOptions<TCredentials>? proxyOptions = null;

            if (hasApiKey)
                credentials = GenerateCredentials(apiKey);

            if (hasProxy)
                proxyOptions = GenerateUpdateOptions(proxy);

            if (key is not null)
            {
                ApplySettingsToEnvironments(key.Value, hasApiKey, credentials, hasProxy, proxyOptions, variants);
                return;
            }

            if (variants is not null)
            {
                var supportedEnvs = ExchangeEnvironment.SupportedEnvironments[ExchangeType];

                // The loop covers every variant regardless of the set; the set is passed down to
                // choose which keys keep the proxy.
                foreach (var variant in ECC.ClientVariants)
                {
                    foreach (var environment in supportedEnvs)
                    {
                        var environmentKey = new VariantEnvironmentKey(variant, environment);

                        ApplySettingsToEnvironments(environmentKey, hasApiKey, credentials, hasProxy, proxyOptions, variants);
                    }
                }
            }
        }

        /// <summary>
        /// The generic constraints only guarantee the base client types, so SetApiCredentials is
        /// resolved at run time through dynamic. A client type without a matching method throws a
        /// RuntimeBinderException.
        /// </summary>
        private void UpdateExchangeClientsOptions(ConcreteExchangeClientDuo<TRest, TSocket> clientDuo, TCredentials credentials)
        {
            ((dynamic)clientDuo.Rest).SetApiCredentials(credentials);
            ((dynamic)clientDuo.Socket).SetApiCredentials(credentials);
        }

        private void UpdateExchangeClientsOptions(ConcreteExchangeClientDuo<TRest, TSocket> clientDuo, UpdateOptions<TCredentials> proxyOptions)
        {
            ((dynamic)clientDuo.Rest).SetOptions(proxyOptions);
            ((dynamic)clientDuo.Socket).SetOptions(proxyOptions);
        }

        private void ApplySettingsToEnvironments(
            VariantEnvironmentKey environmentKey,
            bool hasApiKey, TCredentials? credentials,
            bool hasProxy, UpdateOptions<TCredentials>? proxyOptions,
            HashSet<ExchangeClientVariant>? variants)
        {
            // Keys for the TigerX environment are skipped entirely: nothing is recorded and no
            // cached client is touched.
            if (environmentKey.Environment.Equals(ExchangeEnvironment.TigerX))
                return;

            UpdateOptions<TCredentials> updateOptions = _exchangeOptions.GetOrAdd(environmentKey, _ => new());

            if (hasApiKey)
                updateOptions.ApiCredentials = credentials!;

            if (hasProxy)
            {
                // When a variant set is given, keys whose variant is outside it have their proxy
                // cleared. For example, with the set {Rest}, a Rest key gets the proxy and a key
                // for any other variant gets null.
                if (variants is not null)
                    updateOptions.Proxy = variants.Contains(environmentKey.Variant) ? proxyOptions!.Proxy : null;
                else
                    updateOptions.Proxy = proxyOptions!.Proxy;
            }

            // Only pairs that are already cached are updated here; pairs created later receive the
            // stored options in CreateBase.
            if (_exchangeClientDuos.TryGetValue(environmentKey, out var exchangeClientDuo))
            {
                var (_, _) = exchangeClientDuo;

                if (hasApiKey)
                    UpdateExchangeClientsOptions(exchangeClientDuo, updateOptions.ApiCredentials!);

                // When both an API key and a proxy are given, SetOptions receives the whole
                // record, including the credentials just applied.
                if (hasProxy)
                    UpdateExchangeClientsOptions(exchangeClientDuo, updateOptions);
            }
        }
    }
}
