/*
 * Registers the application's services on the host's container inside one ConfigureServices
 * callback, which runs when the host is built, not when AddServices is called. The registrations
 * cover a shared memory cache and HTTP factory, and a shared SocketsHttpHandler that backs a gRPC
 * channel to the current domain and the aggregate-trade feed client on it. They also cover
 * per-exchange trade, spot-position, subscription, info and open-interest services, plus one REST
 * and socket client pair per exchange library, configured through
 * RestClientExchangeSetEncapsulation. Some singletons are also exposed as Lazy<T>, so consumers
 * resolve the instance on first Value rather than at their own construction. Two delegate
 * registrations let callers build per-instance objects from runtime arguments plus container
 * singletons.
 */
using JalbeDex.ApplicationCore.Helpers;
using JalbeDex.ApplicationCore.Primitives.Interfaces;
using JalbeDex.ApplicationCore.Primitives.Interfaces.OrderBook;
using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using JalbeDex.ApplicationCore.Primitives.Models.Trading;
using JalbeDex.ApplicationCore.Services;
using JalbeDex.ApplicationCore.Utilities;
using JalbeDex.DataAccessLayer.Managers;
using JalbeDex.DataAccessLayer.Services.CryptoServices.OrderBook;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Trading;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Trading.Analytics;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Trading.SpotPositions;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Trading.SubServices.TigerX;
using JalbeDex.DataAccessLayer.Services.ServerQueryServices;
using JalbeDex.Presentation.SystemSpecific;
using System.Net.Http;
using Binance.Net.Clients;
using Binance.Net.Objects.Options;
using BingX.Net.Clients;
using BingX.Net.Objects.Options;
using Bitget.Net.Clients;
using Bitget.Net.Objects.Options;
using BitMart.Net.Clients;
using BitMart.Net.Objects.Options;
using BloFin.Net.Clients;
using BloFin.Net.Objects.Options;
using Bybit.Net.Clients;
using Bybit.Net.Objects.Options;
using Coinbase.Net.Clients;
using Coinbase.Net.Objects.Options;
using CryptoCom.Net.Clients;
using CryptoCom.Net.Objects.Options;
using CryptoExchange.Net.Interfaces;
using CryptoExchange.Net.Interfaces.Clients;
using CryptoExchange.Net.Objects;
using CryptoExchange.Net.Objects.Options;
using GateIo.Net.Clients;
using GateIo.Net.Objects.Options;
using Grpc.Net.Client;
using HTX.Net.Clients;
using HTX.Net.Objects.Options;
using HyperLiquid.Net.Clients;
using HyperLiquid.Net.Objects.Options;
using Kraken.Net.Clients;
using Kraken.Net.Objects.Options;
using Kucoin.Net.Clients;
using Kucoin.Net.Objects.Options;
using Mexc.Net.Clients;
using Mexc.Net.Objects.Options;
using JalbeDex.ApplicationCore.Configurations;
using JalbeDex.ApplicationCore.Primitives.Interfaces.LocalIntegrationServer;
using JalbeDex.ApplicationCore.Primitives.Interfaces.Notifications;
using JalbeDex.ApplicationCore.Primitives.Interfaces.Protection;
using JalbeDex.ApplicationCore.Primitives.Interfaces.Proxy;
using JalbeDex.ApplicationCore.Primitives.Interfaces.SystemServices;
using JalbeDex.ApplicationCore.Primitives.Interfaces.UserManager;
using JalbeDex.ApplicationCore.Primitives.Models.SessionState;
using JalbeDex.ApplicationCore.Primitives.Requests.AggTradeService;
using JalbeDex.DataAccessLayer.Factories;
using JalbeDex.DataAccessLayer.Services.ConfigurationServices;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Chart;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Chart.Base;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Common;
using JalbeDex.DataAccessLayer.Services.CryptoServices.ExchangeGateway;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Lighter;
using JalbeDex.DataAccessLayer.Services.CryptoServices.ExchangeInfo;
using JalbeDex.DataAccessLayer.Services.CryptoServices.ExchangeInfo.Common;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Funding;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Indicators;
using JalbeDex.DataAccessLayer.Services.CryptoServices.JalbeDexServices.AggTradeService;
using JalbeDex.DataAccessLayer.Services.CryptoServices.JalbeDexServices.Common;
using JalbeDex.DataAccessLayer.Services.CryptoServices.JalbeDexServices.Screener;
using JalbeDex.DataAccessLayer.Services.CryptoServices.JalbeDexServices.Watchlist;
using JalbeDex.DataAccessLayer.Services.CryptoServices.OpenInterest;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Phemex;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Provider;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Trading.Common;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Trading.SpotPositions.SubServices;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Trading.SubServices.AsterSub;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Trading.SubServices.BinanceSub;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Trading.SubServices.BitgetSub;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Trading.SubServices.BlofinSub;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Trading.SubServices.BybitSub;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Trading.SubServices.GateSub;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Trading.SubServices.HtxSub;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Trading.SubServices.HyperLiquidSub;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Trading.SubServices.KuCoinSub;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Trading.SubServices.LighterSub;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Trading.SubServices.MexcSub;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Trading.SubServices.OkxSub;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Watchlist;
using JalbeDex.DataAccessLayer.SystemServices;
using JalbeDex.DataAccessLayer.SystemServices.McpLocalHost.Hosting;
using JalbeDex.Presentation.SystemServices;
using JalbeDex.Presentation.SystemSpecific.StateServices;
using JalbeDex.Presentation.Windows.Helpers;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using OKX.Net.Clients;
using OKX.Net.Objects.Options;
using Polly;
using Polly.Timeout;
using Upbit.Net.Clients;
using Upbit.Net.Objects.Options;

namespace JalbeDex.Presentation.HostBuilders;

public static class AddServicesHostBuilderExtensions
{
    /// <summary>
    /// Returns the same host it was given, so calls can be chained; nothing here is resolved until
    /// the host's provider is built and a service is requested.
    /// </summary>
    public static IHostBuilder AddServices(this IHostBuilder host)
    {
        host.ConfigureServices((_, services) =>
        {
            // Registers IMemoryCache as a singleton, so every consumer shares one cache.
            services.AddMemoryCache();
            // Registers IHttpClientFactory so consumers can create HttpClient instances that share
            // pooled handlers.
            services.AddHttpClient();


            // Sound and speech are taken lazily: both depend on the configuration, which is built
            // after the notification manager.
            services.AddSingleton(s => new HandlingNotificationManager(
                new Lazy<ISoundManager>(s.GetRequiredService<ISoundManager>),
                s.GetRequiredService<AppConfiguration>(),
                new Lazy<OverlayClockSpeechService>(s.GetRequiredService<OverlayClockSpeechService>)));
            // Forwards the interface to the concrete singleton above, so both resolve to one
            // object; mapping the interface to the type directly would construct a second,
            // separate manager.
            services.AddSingleton<IHandlingNotificationManager>(s => s.GetRequiredService<HandlingNotificationManager>());
            // One handler is shared by whatever resolves it, here the gRPC channel.
            // EnableMultipleHttp2Connections lets it open extra HTTP/2 connections when one
            // connection's concurrent-stream limit is reached. Pooled connections idle for more
            // than five minutes are closed.
            services.AddSingleton(_ => new SocketsHttpHandler
            {
                EnableMultipleHttp2Connections = true,
                PooledConnectionIdleTimeout = TimeSpan.FromMinutes(5)
            });

            services.AddSingleton<ExchangeTradeTicksServiceFactory>();

            // The address is read from DomainManager.GetCurrentDomain(true) once, on the first
            // resolve; as a singleton the channel keeps that address for the life of the provider,
            // even if the current domain changes later.
            services.AddSingleton(sp =>
            {
                var domainManager = sp.GetRequiredService<DomainManager>();
                var handler = sp.GetRequiredService<SocketsHttpHandler>();
                return GrpcChannel.ForAddress(
                    domainManager.GetCurrentDomain(true),
                    new GrpcChannelOptions { HttpHandler = handler });
            });

            // The feed client wraps the singleton channel, so all aggregate-trade calls share one
            // channel and one handler.
            services.AddSingleton(sp =>
            {
                var channel = sp.GetRequiredService<GrpcChannel>();
                return new Lorvinor.Aggtrades.AggTradeFeed.AggTradeFeedClient(channel);
            });

            // Built once with fresh, empty collections: orders, positions, assets, a concurrent
            // map from currency pair to that pair's order collection, and a cumulative asset.
            // Every consumer therefore reads and writes the same set of collections.
            services.AddSingleton<DataAccessLayer.Services.CryptoServices.Trading.TradingInformationContainer>(_ => new DataAccessLayer.Services.CryptoServices.Trading.TradingInformationContainer(new TradingCollection<Order>(),
                new TradingCollection<Position>(),
                new AssetCollection(),
                new System.Collections.Concurrent.ConcurrentDictionary<CurrencyPair, EnhancedObservableCollection<Order>>(),
                new CumulativeAsset()));

            // Keyed and transient, so each resolve with this key opens a new websocket object on
            // the private endpoint. The keys are the ones TigerXSubscriptionManager asks for.
            services.AddKeyedTransient<TigerXWebsocketApi>("ordinary", (provider, _) =>
                new TigerXWebsocketApi(new Uri(TigerXWsUrls.Mainnet.Private),
                    provider.GetRequiredService<ILogger<TigerXWebsocketApi>>()));
            // Keyed registrations are found only by keyed resolution such as
            // GetRequiredKeyedService with "ordinary" or "algo"; a plain request for
            // TigerXWebsocketApi matches neither of them.
            services.AddKeyedTransient<TigerXWebsocketApi>("algo", (provider, _) =>
                new TigerXWebsocketApi(new Uri(TigerXWsUrls.Mainnet.AlgoPrivate),
                    provider.GetRequiredService<ILogger<TigerXWebsocketApi>>()));

            // Per-exchange trade and spot-position sub-services that TradeService and
            // SpotPositionsService are built from.
            services.AddSingleton<BinanceTradeSubService>();
            services.AddSingleton<BybitTradeSubService>();
            services.AddSingleton<OkxTradeSubService>();
            services.AddSingleton<KucoinTradeSubService>();
            services.AddSingleton<GateTradeSubService>();
            services.AddSingleton<BitgetTradeSubService>();
            services.AddSingleton<MexcTradeSubService>();
            services.AddSingleton<AsterTradeSubService>();
            services.AddSingleton<HyperLiquidTradeSubService>();
            services.AddSingleton<LighterTradeSubService>();
            services.AddSingleton<BlofinTradeSubService>();
            services.AddSingleton<TigerXTradeSubService>();
            services.AddSingleton<HTXTradeSubService>();
            // Spot-position sub-services exist for eleven exchanges: the trade sub-service list
            // above minus TigerX and HTX.
            services.AddSingleton<BinanceSpotPositionsSubService>();
            services.AddSingleton<BybitSpotPositionsSubService>();
            services.AddSingleton<OkxSpotPositionsSubService>();
            services.AddSingleton<KucoinSpotPositionsSubService>();
            services.AddSingleton<GateSpotPositionsSubService>();
            services.AddSingleton<BitgetSpotPositionsSubService>();
            services.AddSingleton<MexcSpotPositionsSubService>();
            services.AddSingleton<AsterSpotPositionsSubService>();
            services.AddSingleton<HyperLiquidSpotPositionsSubService>();
            services.AddSingleton<LighterSpotPositionsSubService>();
            services.AddSingleton<BlofinSpotPositionsSubService>();
            // Each trade sub-service follows its exchange's private streams through its own
            // subscription manager.
            services.AddSingleton<BinanceSubscriptionManager>();
            services.AddSingleton<BybitSubscriptionManager>();
            services.AddSingleton<OkxSubscriptionManager>();
            services.AddSingleton<KucoinSubscriptionManager>();
            services.AddSingleton<GateSubscriptionManager>();
            services.AddSingleton<BitgetSubscriptionManager>();
            services.AddSingleton<MexcSubscriptionManager>();
            services.AddSingleton<AsterSubscriptionManager>();
            services.AddSingleton<HyperLiquidSubscriptionManager>();
            services.AddSingleton<LighterSubscriptionManager>();
            services.AddSingleton<BlofinSubscriptionManager>();
            services.AddSingleton<TigerXSubscriptionManager>();
            services.AddSingleton<HTXSubscriptionManager>();
            // A single TigerXApi instance is shared by everything that resolves it.
            services.AddSingleton<TigerXApi>();

            // Services the views, the initialization and the trading services resolve.
            services.AddSingleton<IWindowManager>(s => s.GetRequiredService<WindowManager>());
            services.AddSingleton<WindowManager>();
            services.AddSingleton<InitializationManager>();
            // Each interface line maps the interface to one concrete singleton. Code that asks for
            // the concrete type instead gets nothing from these lines.
            services.AddSingleton<IPaywall, Paywall>();
            services.AddSingleton<IProtectionService, ProtectionService>();
            services.AddSingleton<IServerAuthenticationService, ServerAuthenticationService>();
            services.AddSingleton<CentralLogService>();
            services.AddSingleton<IUserProfileManager, UserProfileManager>();
            services.AddSingleton<DeviceControlService>();
            services.AddSingleton<InternetAvailabilityService>();
            services.AddSingleton<ExchangeTimeOffsetValidator>();
            services.AddSingleton<ExchangeInfoService>();
            // ExchangeInfoService takes every exchange's info sub-service; each holds its own exchange's pairs.
            services.AddSingleton<IExchangeInfoService, BinanceInfoSubService>();
            services.AddSingleton<IExchangeInfoService, BybitInfoSubService>();
            services.AddSingleton<IExchangeInfoService, OKXInfoSubService>();
            services.AddSingleton<IExchangeInfoService, KucoinInfoSubService>();
            services.AddSingleton<IExchangeInfoService, GateInfoSubService>();
            services.AddSingleton<IExchangeInfoService, BitgetInfoSubService>();
            services.AddSingleton<IExchangeInfoService, MexcInfoSubService>();
            services.AddSingleton<IExchangeInfoService, AsterInfoSubService>();
            services.AddSingleton<IExchangeInfoService, HyperLiquidInfoSubService>();
            services.AddSingleton<IExchangeInfoService, LighterInfoSubService>();
            services.AddSingleton<IExchangeInfoService, BlofinInfoSubService>();
            services.AddSingleton<IExchangeInfoService, HTXInfoSubService>();
            services.AddSingleton<IExchangeInfoService, UpbitInfoSubService>();
            services.AddSingleton<IExchangeInfoService, BingXInfoSubService>();
            services.AddSingleton<IExchangeInfoService, BitmartInfoSubService>();
            services.AddSingleton<IExchangeInfoService, CryptoComInfoSubService>();
            services.AddSingleton<IExchangeInfoService, CoinbaseInfoSubService>();
            services.AddSingleton<IExchangeInfoService, KrakenInfoSubService>();
            services.AddSingleton<IExchangeInfoService, PhemexInfoSubService>();
            services.AddSingleton<ExchangeAvailabilityService>();
            services.AddSingleton<ExchangeConnectivityService>();
            services.AddSingleton<ConnectionsConfigurationService>();
            services.AddSingleton<PriceUpdater>();
            services.AddSingleton<ECC>();
            services.AddSingleton<PhemexMarketDataClient>();
            services.AddSingleton<AggTradeClient>();
            // Constructed by the container with its default state and shared, so any change one
            // consumer makes to it is seen by every other consumer.
            services.AddSingleton<AggTradeGrpcOptions>();
            services.AddSingleton<OrderBookFactory>();
            services.AddSingleton<ExchangeOrderBookServiceInitializationHelper>();
            services.AddSingleton<OrderBookGeneratedPresetService>();
            services.AddSingleton<OrderBookOneShotAnalyzer>();
            services.AddSingleton<OrderHistoryService>();
            services.AddSingleton<PositionHistoryService>();
            services.AddSingleton<IFundingService, FundingService>();
            services.AddSingleton<IOpenInterestService, OpenInterestService>();
            // OpenInterestService takes every exchange's gateway; each answers for its own exchange.
            services.AddSingleton<IExchangeOpenInterestGateway, BinanceOpenInterestGateway>();
            services.AddSingleton<IExchangeOpenInterestGateway, BybitOpenInterestGateway>();
            services.AddSingleton<IExchangeOpenInterestGateway, OkxOpenInterestGateway>();
            services.AddSingleton<IExchangeOpenInterestGateway, BitgetOpenInterestGateway>();
            services.AddSingleton<IExchangeOpenInterestGateway, BingXOpenInterestGateway>();
            services.AddSingleton<IHeatmapServiceFactory, HeatmapServiceFactory>();
            services.AddSingleton<IExchangeChartServiceFactory, ExchangeChartServiceFactory>();
            services.AddSingleton<ExchangeClientFactory>();
            services.AddSingleton<ExchangeApiKeyService>();
            services.AddSingleton<ExchangeProxyService>();
            services.AddSingleton<IAccountProxyUtility, AccountProxyUtility>();
            // The Lazy resolves the ExchangeConnectivityService singleton on the first Value
            // access. Lazy's default thread-safe mode runs that resolve once, even if the first
            // accesses race.
            services.AddSingleton(s => new Lazy<ExchangeConnectivityService>(s.GetRequiredService<ExchangeConnectivityService>));
            services.AddSingleton<ExchangeGatewayRegistry>();
            // Same forwarding pattern as the window manager: the interface and the concrete
            // registry are one instance.
            services.AddSingleton<IExchangeGatewayRegistry>(s => s.GetRequiredService<ExchangeGatewayRegistry>());
            services.AddSingleton<LighterMarketDataClient>();
            services.AddSingleton<IExchangeChartSubServiceBuilder, ExchangeChartSubServiceBuilder>();
            services.AddSingleton<LinkingService>();
            services.AddSingleton<WatchlistManager>();
            services.AddSingleton<WatchlistNotifier>();
            services.AddSingleton<JalbeDexSharedWebsocketContainer>();
            services.AddSingleton<WatchlistFiltersService>();
            services.AddSingleton<ScreenerService>();
            services.AddSingleton<ScreenerServiceAdapter>();
            // One per chart: it follows the pair of the chart it feeds.
            services.AddTransient<ScreenerServiceChartAdapter>();
            // Unlike the chart adapter above it, the alert adapter is a single shared instance.
            services.AddSingleton<ScreenerServiceAlertAdapter>();
            services.AddSingleton<AutoLevelsCalculator>();
            services.AddSingleton<AutoLevelsService>();
            services.AddSingleton<BinanceBTCUSDTCorrelationService>();
            services.AddSingleton<DrawingDataService>();
            services.AddSingleton<McpLocalServerHost>();
            services.AddSingleton<IIntegrationWorkspaceOpener, IntegrationWorkspaceOpener>();
            // The type is written fully qualified here rather than imported.
            services.AddSingleton<JalbeDex.DataAccessLayer.SystemServices.ApplinkService.LocalIntegrationServer>();
            // The save model is a singleton, so every service that resolves it reads and writes
            // the same state object.
            services.AddSingleton<ApplicationStateSaveModel>();
            services.AddSingleton<ApplicationStateService>();
            services.AddSingleton<WindowInteractionService>();
            services.AddSingleton<LevelTriggeredTabService>();
            services.AddSingleton<OverlayClocksManager>();
            services.AddSingleton<OverlayClockEventService>();
            services.AddSingleton<TradingSessionEventService>();
            services.AddSingleton<CursorNotificationManager>();
            services.AddSingleton<InstrumentUnderPointService>();

            services.AddSingleton<SpotPositionsService>();

            services.AddSingleton<TradeSubServiceOperationsHelper>();
            services.AddSingleton<ExchangeWarmUpService>();
            // Same Lazy pattern as for ExchangeConnectivityService: the helper is created on first
            // Value, not when the consumer is built.
            services.AddSingleton(s => new Lazy<TradeSubServiceOperationsHelper>(s.GetRequiredService<TradeSubServiceOperationsHelper>));
            // HandlingNotificationManager takes ISoundManager through a Lazy that is evaluated on
            // first use. Registering the sound manager later in this callback therefore changes
            // nothing: registration order never decides when singleton factories run.
            services.AddSoundManager();

            // The registered singleton is a delegate; each call builds a new
            // ExchangeOrderBookService for the given pair and refresh control. The lambda captures
            // the provider passed to the factory (named serviceCollection), so the shared
            // dependencies come from that provider at call time.
            services.AddSingleton<CreateExchangeOrderBookService>(serviceCollection =>
                new CreateExchangeOrderBookService(
                    (currencyPair, control) => CreateExchangeOrderBookService(serviceCollection, currencyPair, control)));

            services.AddSingleton<TradeService>();
            // Lazy access to TradeService; the order-book builder below does not use it and
            // resolves TradeService directly.
            services.AddSingleton(s => new Lazy<TradeService>(s.GetRequiredService<TradeService>));

            services.AddEdgeTtsService();
            services.AddDiscordRpc();

            // Analytics
            services.AddSingleton<DataAccessLayer.Services.CryptoServices.Trading.Analytics.AnalyticsService>();

            // The lambda runs after the shared defaults in SetOptions, so its 2-second
            // ReconnectInterval replaces the 5-second default. Transient SocketClientLifeTime
            // gives each resolve of the socket client a new instance instead of a shared one.
            // Environment pins the client to the live endpoints.
            RestClientExchangeSetEncapsulation.SetOptions<BinanceRestClient, BinanceSocketClient, BinanceOptions>(services, options =>
            {
                options.SocketClientLifeTime = ServiceLifetime.Transient;
                options.Socket.ReconnectPolicy = ReconnectPolicy.ExponentialBackoff;
                options.Socket.ReconnectInterval = TimeSpan.FromSeconds(2);
                options.Environment = Binance.Net.BinanceEnvironment.Live;
            });
            RestClientExchangeSetEncapsulation.SetOptions<BybitRestClient, BybitSocketClient, BybitOptions>(services, options =>
            {
                // Only the Spot value is read, and it is set on the shared REST options. Every
                // REST request from this client therefore carries the same referer, whatever its
                // market.
                options.Rest.Referer = ExchangeReferralHelper.Get(ApplicationCore.Primitives.Enums.Trade.CommonExchangeType.Bybit,
                    ApplicationCore.Primitives.Enums.Trade.MarketType.Spot);
                options.SocketClientLifeTime = ServiceLifetime.Transient;
                options.Socket.ReconnectPolicy = ReconnectPolicy.ExponentialBackoff;
                options.Socket.ReconnectInterval = TimeSpan.FromSeconds(2);
                // Each block below repeats the same socket settings: transient socket client,
                // exponential-backoff reconnect with a 2-second interval, and the live
                // environment.
                options.Environment = Bybit.Net.BybitEnvironment.Live;
            });
            RestClientExchangeSetEncapsulation.SetOptions<OKXRestClient, OKXSocketClient, OKXOptions>(services, options =>
            {
                options.SocketClientLifeTime = ServiceLifetime.Transient;
                options.Socket.ReconnectPolicy = ReconnectPolicy.ExponentialBackoff;
                options.Socket.ReconnectInterval = TimeSpan.FromSeconds(2);
                options.Environment = OKX.Net.OKXEnvironment.Live;
            });
            RestClientExchangeSetEncapsulation.SetOptions<KucoinRestClient, KucoinSocketClient, KucoinOptions>(services, options =>
            {
                options.SocketClientLifeTime = ServiceLifetime.Transient;
                options.Socket.ReconnectPolicy = ReconnectPolicy.ExponentialBackoff;
                options.Socket.ReconnectInterval = TimeSpan.FromSeconds(2);
                options.Environment = Kucoin.Net.KucoinEnvironment.Live;
            });
            RestClientExchangeSetEncapsulation.SetOptions<GateIoRestClient, GateIoSocketClient, GateIoOptions>(services, options =>
            {
                // Same approach as Bybit's referer: one Spot-keyed value, set as the REST BrokerId
                // for the whole Gate client.
                options.Rest.BrokerId = ExchangeReferralHelper.Get(ApplicationCore.Primitives.Enums.Trade.CommonExchangeType.Gate,
                    ApplicationCore.Primitives.Enums.Trade.MarketType.Spot);
                options.SocketClientLifeTime = ServiceLifetime.Transient;
                options.Socket.ReconnectPolicy = ReconnectPolicy.ExponentialBackoff;
                options.Socket.ReconnectInterval = TimeSpan.FromSeconds(2);
                options.Environment = GateIo.Net.GateIoEnvironment.Live;
            });
            RestClientExchangeSetEncapsulation.SetOptions<BitgetRestClient, BitgetSocketClient, BitgetOptions>(services, options =>
            {
                // Bitget takes the Spot-keyed value as its REST ChannelCode, again one value for
                // the whole client.
                options.Rest.ChannelCode = ExchangeReferralHelper.Get(ApplicationCore.Primitives.Enums.Trade.CommonExchangeType.Bitget,
                    ApplicationCore.Primitives.Enums.Trade.MarketType.Spot);
                options.SocketClientLifeTime = ServiceLifetime.Transient;
                options.Socket.ReconnectPolicy = ReconnectPolicy.ExponentialBackoff;
                options.Socket.ReconnectInterval = TimeSpan.FromSeconds(2);
                options.Environment = Bitget.Net.BitgetEnvironment.Live;
            });
            RestClientExchangeSetEncapsulation.SetOptions<MexcRestClient, MexcSocketClient, MexcOptions>(services, options =>
            {
                options.SocketClientLifeTime = ServiceLifetime.Transient;
                options.Socket.ReconnectPolicy = ReconnectPolicy.ExponentialBackoff;
                options.Socket.ReconnectInterval = TimeSpan.FromSeconds(2);
                options.Environment = Mexc.Net.MexcEnvironment.Live;
            });
            RestClientExchangeSetEncapsulation.SetOptions<HTXRestClient, HTXSocketClient, HTXOptions>(services, options =>
            {
                options.SocketClientLifeTime = ServiceLifetime.Transient;
                options.Socket.ReconnectPolicy = ReconnectPolicy.ExponentialBackoff;
                options.Socket.ReconnectInterval = TimeSpan.FromSeconds(2);
                options.Environment = HTX.Net.HTXEnvironment.Live;
            });
            RestClientExchangeSetEncapsulation.SetOptions<HyperLiquidRestClient, HyperLiquidSocketClient, HyperLiquidOptions>(services, options =>
            {
                options.SocketClientLifeTime = ServiceLifetime.Transient;
                options.Socket.ReconnectPolicy = ReconnectPolicy.ExponentialBackoff;
                options.Socket.ReconnectInterval = TimeSpan.FromSeconds(2);
                options.Environment = HyperLiquid.Net.HyperLiquidEnvironment.Live;
            });
            RestClientExchangeSetEncapsulation.SetOptions<UpbitRestClient, UpbitSocketClient, UpbitOptions>(services, options =>
            {
                options.SocketClientLifeTime = ServiceLifetime.Transient;
                options.Socket.ReconnectPolicy = ReconnectPolicy.ExponentialBackoff;
                options.Socket.ReconnectInterval = TimeSpan.FromSeconds(2);
                options.Environment = Upbit.Net.UpbitEnvironment.Live;
            });
            RestClientExchangeSetEncapsulation.SetOptions<BingXRestClient, BingXSocketClient, BingXOptions>(services, options =>
            {
                options.SocketClientLifeTime = ServiceLifetime.Transient;
                options.Socket.ReconnectPolicy = ReconnectPolicy.ExponentialBackoff;
                options.Socket.ReconnectInterval = TimeSpan.FromSeconds(2);
                options.Environment = BingX.Net.BingXEnvironment.Live;
            });
            RestClientExchangeSetEncapsulation.SetOptions<BitMartRestClient, BitMartSocketClient, BitMartOptions>(services, options =>
            {
                options.SocketClientLifeTime = ServiceLifetime.Transient;
                options.Socket.ReconnectPolicy = ReconnectPolicy.ExponentialBackoff;
                options.Socket.ReconnectInterval = TimeSpan.FromSeconds(2);
                options.Environment = BitMart.Net.BitMartEnvironment.Live;
            });
            RestClientExchangeSetEncapsulation.SetOptions<BloFinRestClient, BloFinSocketClient, BloFinOptions>(services, options =>
            {
                options.SocketClientLifeTime = ServiceLifetime.Transient;
                options.Socket.ReconnectPolicy = ReconnectPolicy.ExponentialBackoff;
                options.Socket.ReconnectInterval = TimeSpan.FromSeconds(2);
                options.Environment = BloFin.Net.BloFinEnvironment.Live;
            });
            RestClientExchangeSetEncapsulation.SetOptions<CryptoComRestClient, CryptoComSocketClient, CryptoComOptions>(services, options =>
            {
                options.SocketClientLifeTime = ServiceLifetime.Transient;
                options.Socket.ReconnectPolicy = ReconnectPolicy.ExponentialBackoff;
                options.Socket.ReconnectInterval = TimeSpan.FromSeconds(2);
                options.Environment = CryptoCom.Net.CryptoComEnvironment.Live;
            });
            RestClientExchangeSetEncapsulation.SetOptions<CoinbaseRestClient, CoinbaseSocketClient, CoinbaseOptions>(services, options =>
            {
                options.SocketClientLifeTime = ServiceLifetime.Transient;
                options.Socket.ReconnectPolicy = ReconnectPolicy.ExponentialBackoff;
                options.Socket.ReconnectInterval = TimeSpan.FromSeconds(2);
                options.Environment = Coinbase.Net.CoinbaseEnvironment.Live;
            });
            // Phemex, Lighter and TigerX have no client pair in this list; the classes registered
            // for them above are PhemexMarketDataClient, LighterMarketDataClient and TigerXApi.
            RestClientExchangeSetEncapsulation.SetOptions<KrakenRestClient, KrakenSocketClient, KrakenOptions>(services, options =>
            {
                options.SocketClientLifeTime = ServiceLifetime.Transient;
                options.Socket.ReconnectPolicy = ReconnectPolicy.ExponentialBackoff;
                options.Socket.ReconnectInterval = TimeSpan.FromSeconds(2);
                options.Environment = Kraken.Net.KrakenEnvironment.Live;
            });

            // The singleton is a delegate. Each call builds a new PaywallAccessCoordinator from
            // the shared IPaywall and the caller's paywall-aware object and semaphore. The gate
            // stays owned by the caller, so several coordinators can share one semaphore if they
            // are given the same instance.
            services.AddSingleton<CreatePaywallAccessCoordinator>(services =>
                (paywallAware, gate) => new PaywallAccessCoordinator(
                    services.GetRequiredService<IPaywall>(),
                    paywallAware,
                    gate));
        });

        return host;
    }

    /// <summary>
    /// Only the pair and the refresh service differ between books. TradeService, AnalyticsService,
    /// the initialization helper, both factories and the funding service are singletons, so every
    /// order book shares them. The first book built also triggers the construction of any of them
    /// not yet resolved.
    /// </summary>
    private static ExchangeOrderBookService CreateExchangeOrderBookService(IServiceProvider services, CurrencyPair currencyPair, IOrderBookRefreshService refreshService)
        => new ExchangeOrderBookService(
            currencyPair,
            refreshService,
            services.GetRequiredService<TradeService>(),
            services.GetRequiredService<DataAccessLayer.Services.CryptoServices.Trading.Analytics.AnalyticsService>(),
            services.GetRequiredService<ExchangeOrderBookServiceInitializationHelper>(),
            services.GetRequiredService<OrderBookFactory>(),
            services.GetRequiredService<ExchangeTradeTicksServiceFactory>(),
            services.GetRequiredService<IFundingService>());
}
