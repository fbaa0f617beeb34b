/*
 * Registers the app's outgoing HTTP clients with the host's dependency-injection container. Most
 * go through AddDomainChangableAndResilientHttpClient, which returns an IHttpClientBuilder so
 * extra handlers and settings can be chained on. Of the clients made with that helper, all but two
 * get AuthHeaderHandler. Twenty exchange heatmap services, ten spot and ten futures, are each
 * registered as a typed client and then re-exposed as IHeatmapService, so consumers can take them
 * all as one collection. The registrations run lazily, when the host is built.
 */
using JalbeDex.ApplicationCore.Services;
using JalbeDex.DataAccessLayer.HttpUtilities;
using JalbeDex.DataAccessLayer.Services.CerberusService;
using JalbeDex.DataAccessLayer.Services.CryptoServices;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Common;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Chart.Heatmap.Aster;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Chart.Heatmap.Binance;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Chart.Heatmap.Bitget;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Chart.Heatmap.Bybit;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Chart.Heatmap.Gate;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Chart.Heatmap.HyperLiquid;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Chart.Heatmap.Kucoin;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Chart.Heatmap.Lighter;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Chart.Heatmap.Mexc;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Chart.Heatmap.Okx;
using JalbeDex.DataAccessLayer.Services.CryptoServices.JalbeDexServices.ProfileServices;
using JalbeDex.DataAccessLayer.Services.ServerQueryServices;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Polly;
using System;

namespace JalbeDex.Presentation.HostBuilders
{
    public static class AddHttpUtilitiesHostBuilderExtensions
    {
        /// <summary>
        /// Returns the same builder it was given so calls can be chained. Nothing is registered
        /// until the host runs its ConfigureServices callbacks during Build.
        /// </summary>
        public static IHostBuilder AddHttpUtilities(this IHostBuilder host)
        {
            host.ConfigureServices((context, services) =>
            {
                // As singletons, DomainManager and GeoLocationService each have one instance
                // shared by every client pipeline and service that depends on them, so any state
                // they hold is process-wide.
                services.AddSingleton<DomainManager>();
                // Handlers named in AddHttpMessageHandler are resolved from the container when the
                // factory builds a handler chain, so they must be registered here. Transient gives
                // each chain its own instance. Without these registrations, creating a client
                // fails at runtime.
                services.AddTransient<AuthHeaderHandler>();
                services.AddTransient<DomainSwitchHandler>();
                services.AddSingleton<GeoLocationService>();

                // This is an interface-to-implementation typed client: resolving IServerHttpClient
                // yields ServerHttpClient with a factory-made HttpClient. Unlike the next clients,
                // no AuthHeaderHandler is added to its pipeline.
                services.AddDomainChangableAndResilientHttpClient<IServerHttpClient, ServerHttpClient>("as");
                services.AddDomainChangableAndResilientHttpClient<IProfileService, ProfileService>("ps")
                    .AddHttpMessageHandler<AuthHeaderHandler>();
                services.AddDomainChangableAndResilientHttpClient<ICerberusService, CerberusService>("lcs")
                    .AddHttpMessageHandler<AuthHeaderHandler>();
                services.AddDomainChangableAndResilientHttpClient<RemoteEncryptionService>("kcs")
                    .AddHttpMessageHandler<AuthHeaderHandler>();
                // This is a named client rather than a typed one. Consumers obtain it by passing
                // this exact name to IHttpClientFactory.CreateClient, so renaming it here breaks
                // them.
                services.AddDomainChangableAndResilientHttpClient("AppConfigurationManager", "cs")
                    .AddHttpMessageHandler<AuthHeaderHandler>();
                
                #region Spot Heatmap Services

                // Each heatmap service follows the same two-step pattern: register the concrete
                // class as a typed client, then forward IHeatmapService to it.
                services.AddDomainChangableAndResilientHttpClient<BinanceSpotHeatmapService>("bshs")
                    .AddHttpMessageHandler<AuthHeaderHandler>();
                // The lambda resolves the concrete typed client, so the IHeatmapService entry
                // receives the factory-configured HttpClient. GetRequiredService throws if the
                // preceding call did not make the concrete type resolvable. Because twenty
                // IHeatmapService entries are added, IEnumerable<IHeatmapService> yields all of
                // them in registration order, while a single IHeatmapService resolves to the last
                // one, the Mexc futures service.
                services.AddTransient<IHeatmapService>(sp => sp.GetRequiredService<BinanceSpotHeatmapService>());

                services.AddDomainChangableAndResilientHttpClient<BybitSpotHeatmapService>("bybitshs")
                    .AddHttpMessageHandler<AuthHeaderHandler>();
                services.AddTransient<IHeatmapService>(sp => sp.GetRequiredService<BybitSpotHeatmapService>());

                services.AddDomainChangableAndResilientHttpClient<BitgetSpotHeatmapService>("bitgetshs")
                    .AddHttpMessageHandler<AuthHeaderHandler>();
                services.AddTransient<IHeatmapService>(sp => sp.GetRequiredService<BitgetSpotHeatmapService>());

                services.AddDomainChangableAndResilientHttpClient<OkxSpotHeatmapService>("okxshs")
                    .AddHttpMessageHandler<AuthHeaderHandler>();
                services.AddTransient<IHeatmapService>(sp => sp.GetRequiredService<OkxSpotHeatmapService>());

                services.AddDomainChangableAndResilientHttpClient<GateSpotHeatmapService>("gateshs")
                    .AddHttpMessageHandler<AuthHeaderHandler>();
                services.AddTransient<IHeatmapService>(sp => sp.GetRequiredService<GateSpotHeatmapService>());

                services.AddDomainChangableAndResilientHttpClient<HyperLiquidSpotHeatmapService>("hyperliquidshs")
                    .AddHttpMessageHandler<AuthHeaderHandler>();
                services.AddTransient<IHeatmapService>(sp => sp.GetRequiredService<HyperLiquidSpotHeatmapService>());

                services.AddDomainChangableAndResilientHttpClient<AsterSpotHeatmapService>("astershs")
                    .AddHttpMessageHandler<AuthHeaderHandler>();
                services.AddTransient<IHeatmapService>(sp => sp.GetRequiredService<AsterSpotHeatmapService>());

                services.AddDomainChangableAndResilientHttpClient<LighterSpotHeatmapService>("lightershs")
                    .AddHttpMessageHandler<AuthHeaderHandler>();
                services.AddTransient<IHeatmapService>(sp => sp.GetRequiredService<LighterSpotHeatmapService>());

                services.AddDomainChangableAndResilientHttpClient<KucoinSpotHeatmapService>("kucoinshs")
                    .AddHttpMessageHandler<AuthHeaderHandler>();
                services.AddTransient<IHeatmapService>(sp => sp.GetRequiredService<KucoinSpotHeatmapService>());

                services.AddDomainChangableAndResilientHttpClient<MexcSpotHeatmapService>("mexcshs")
                    .AddHttpMessageHandler<AuthHeaderHandler>();
                services.AddTransient<IHeatmapService>(sp => sp.GetRequiredService<MexcSpotHeatmapService>());
                #endregion

                #region Futures Heatmap Services
                // Same pattern as the spot block, adding ten more entries to the IHeatmapService
                // collection.
                services.AddDomainChangableAndResilientHttpClient<BinanceFuturesHeatmapService>("bfhs")
                    .AddHttpMessageHandler<AuthHeaderHandler>();
                services.AddTransient<IHeatmapService>(sp => sp.GetRequiredService<BinanceFuturesHeatmapService>());

                services.AddDomainChangableAndResilientHttpClient<BybitFuturesHeatmapService>("bybitfhs")
                    .AddHttpMessageHandler<AuthHeaderHandler>();
                services.AddTransient<IHeatmapService>(sp => sp.GetRequiredService<BybitFuturesHeatmapService>());

                services.AddDomainChangableAndResilientHttpClient<BitgetFuturesHeatmapService>("bitgetfhs")
                    .AddHttpMessageHandler<AuthHeaderHandler>();
                services.AddTransient<IHeatmapService>(sp => sp.GetRequiredService<BitgetFuturesHeatmapService>());

                services.AddDomainChangableAndResilientHttpClient<OkxFuturesHeatmapService>("okxfhs")
                    .AddHttpMessageHandler<AuthHeaderHandler>();
                services.AddTransient<IHeatmapService>(sp => sp.GetRequiredService<OkxFuturesHeatmapService>());

                services.AddDomainChangableAndResilientHttpClient<GateFuturesHeatmapService>("gatefhs")
                    .AddHttpMessageHandler<AuthHeaderHandler>();
                services.AddTransient<IHeatmapService>(sp => sp.GetRequiredService<GateFuturesHeatmapService>());

                services.AddDomainChangableAndResilientHttpClient<HyperLiquidFuturesHeatmapService>("hyperliquidfhs")
                    .AddHttpMessageHandler<AuthHeaderHandler>();
                services.AddTransient<IHeatmapService>(sp => sp.GetRequiredService<HyperLiquidFuturesHeatmapService>());

                services.AddDomainChangableAndResilientHttpClient<AsterFuturesHeatmapService>("asterfhs")
                    .AddHttpMessageHandler<AuthHeaderHandler>();
                services.AddTransient<IHeatmapService>(sp => sp.GetRequiredService<AsterFuturesHeatmapService>());

                services.AddDomainChangableAndResilientHttpClient<LighterFuturesHeatmapService>("lighterfhs")
                    .AddHttpMessageHandler<AuthHeaderHandler>();
                services.AddTransient<IHeatmapService>(sp => sp.GetRequiredService<LighterFuturesHeatmapService>());

                services.AddDomainChangableAndResilientHttpClient<KucoinFuturesHeatmapService>("kucoinfhs")
                    .AddHttpMessageHandler<AuthHeaderHandler>();
                services.AddTransient<IHeatmapService>(sp => sp.GetRequiredService<KucoinFuturesHeatmapService>());

                services.AddDomainChangableAndResilientHttpClient<MexcFuturesHeatmapService>("mexcfhs")
                    .AddHttpMessageHandler<AuthHeaderHandler>();
                services.AddTransient<IHeatmapService>(sp => sp.GetRequiredService<MexcFuturesHeatmapService>());
                #endregion

                #region FundingPremium Services
                // This is a plain named client outside the helper. It gets only a fixed base
                // address and a 10-second timeout, with no AuthHeaderHandler and none of the
                // helper's configuration.
                services.AddHttpClient("GateFunding", client =>
                {
                    client.BaseAddress = new Uri("https://api.gateio.ws");
                    client.Timeout = TimeSpan.FromSeconds(10);
                });
                #endregion

                #region InternetAvailabilityService Services
                // The helper is also used for the connectivity client, whose timeout and primary
                // handler are then tuned below.
                services.AddDomainChangableAndResilientHttpClient("InternetAvailabilityService", "")
                .ConfigureHttpClient((provider, client) =>
                {
                    // ConfigureHttpClient actions run in registration order, so this 5-second
                    // timeout is applied after, and overrides, any timeout the helper sets.
                    client.Timeout = TimeSpan.FromSeconds(5);
                })
                .ConfigurePrimaryHttpMessageHandler(() =>
                {
                    // Replaces the primary handler. Pooled connections are recycled after 2
                    // minutes even when busy and dropped after 30 idle seconds. HTTP/2 keep-alive
                    // pings go out every 30 seconds, even with no requests in flight, and a
                    // connection whose ping gets no reply within 5 seconds is closed.
                    return new System.Net.Http.SocketsHttpHandler
                    {
                        PooledConnectionLifetime = TimeSpan.FromMinutes(2),
                        PooledConnectionIdleTimeout = TimeSpan.FromSeconds(30),
                        KeepAlivePingDelay = TimeSpan.FromSeconds(30),
                        KeepAlivePingTimeout = TimeSpan.FromSeconds(5),
                        KeepAlivePingPolicy = System.Net.Http.HttpKeepAlivePingPolicy.Always
                    };
                })
                ;
                #endregion
            });

            return host;
        }

    }
}
