using JalbeDex.ApplicationCore.Primitives.Interfaces.Screen;
using JalbeDex.Presentation.Interfaces.State.Appearance;
using JalbeDex.Presentation.Interfaces.State.Behaviors;
using JalbeDex.Presentation.Interfaces.State.Managers;
using JalbeDex.Presentation.Services;
using JalbeDex.Presentation.State.Appearance.MultiTimeframes;
using JalbeDex.Presentation.State.Appearance.OrderBook;
using JalbeDex.Presentation.Utilities;
using JalbeDex.Presentation.State.Appearance.Setting.Appearance;
using JalbeDex.Presentation.State.Behaviors;
using JalbeDex.Presentation.State.Behaviors.Hotkey;
using JalbeDex.Presentation.State.Behaviors.Setting;
using JalbeDex.Presentation.State.Behaviors.Setting.Credential;
using JalbeDex.Presentation.State.Behaviors.Setting.Publisher;
using JalbeDex.Presentation.State.Behaviors.Window;
using JalbeDex.Presentation.State.Managers;
using JalbeDex.Presentation.State.Managers.Alerts;
using JalbeDex.Presentation.State.Managers.Trading;
using JalbeDex.Presentation.ViewModels;
using JalbeDex.Presentation.ViewModels.Windows;
using JalbeDex.Presentation.ViewModels.Windows.Alert;
using JalbeDex.Presentation.ViewModels.Windows.MultiTimeframes;
using JalbeDex.Presentation.ViewModels.Windows.OrderBook;
using JalbeDex.Presentation.ViewModels.Windows.Popup;
using JalbeDex.Presentation.ViewModels.Windows.Settings.Service;
using JalbeDex.Presentation.ViewModels.Windows.Settings.Service.Components.Credential;
using JalbeDex.Presentation.ViewModels.Windows.Settings.Service.Tabs;
using JalbeDex.Presentation.ViewModels.Windows.Settings.Service.Tabs.Alerts;
using JalbeDex.Presentation.ViewModels.Windows.Settings.Service.Tabs.Appearance;
using JalbeDex.Presentation.ViewModels.Windows.Settings.Service.Tabs.AutoActions;
using JalbeDex.Presentation.ViewModels.Windows.Settings.Service.Tabs.Data;
using JalbeDex.Presentation.ViewModels.Windows.Settings.Service.Tabs.Sounds;
using JalbeDex.Presentation.ViewModels.Windows.Settings.Service.Tabs.Exchange;
using JalbeDex.Presentation.ViewModels.Windows.Settings.Service.Tabs.Exchange.OrderBook.OrderBookDirectionFlowDetectorTab.Analyzers;
using JalbeDex.Presentation.ViewModels.Windows.Settings.Service.Tabs.Hotkey;
using JalbeDex.Presentation.ViewModels.Windows.Settings.Service.Tabs.Publisher;
using JalbeDex.Presentation.ViewModels.Windows.Settings.Service.Tabs.Publisher.BalancedBot.Exit;
using JalbeDex.Presentation.ViewModels.Windows.Settings.Service.Tabs.Publisher.Main.Flags;
using JalbeDex.Presentation.ViewModels.Windows.Settings.Service.Tabs.Publisher.Trading;
using JalbeDex.Presentation.ViewModels.Windows.Settings.Service.Tabs.Telegram;
using JalbeDex.Presentation.ViewModels.Windows.Settings.Service.Tabs.Utilities;
using JalbeDex.Presentation.ViewModels.Windows.Trading;
using JalbeDex.Presentation.ViewModels.Windows.Wallet;
using JalbeDex.Presentation.WindowManagement.WindowProviders.Constructors;
using JalbeDex.Presentation.WindowManagement.WindowProviders.Constructors.MiniWindows;
using JalbeDex.Presentation.WindowManagement.WindowProviders.Factories;
using JalbeDex.Presentation.WindowManagement.WindowProviders.Factories.Mini;
using JalbeDex.Presentation.WindowManagement.WindowProviders.Generics;
using JalbeDex.Presentation.WindowManagement.WindowProviders.Options;
using JalbeDex.Presentation.WindowManagement.WindowProviders.Singleton;
using JalbeDex.Presentation.WindowManagement.WindowProviders.Singleton.Trading.Orders;
using JalbeDex.Presentation.WindowManagement.WindowProviders.Templates.Add;
using JalbeDex.Presentation.WindowManagement.WindowProviders.Templates.Open;
using JalbeDex.Presentation.WindowManagement.WindowProviders.Templates.Save;
using JalbeDex.Presentation.WindowManagement.WindowProviders.Utilities;
using JalbeDex.Presentation.WindowManagement.WPF;
using Bitget.Net.Interfaces.Clients;
using Microsoft.Extensions.DependencyInjection;
using KlinesWithRateLimitFlowDetectorRangingTrendWithBalance =
    JalbeDex.Presentation.ViewModels.Windows.Settings.Service.Tabs.AutoActions.KlinesWithRateLimitFlowDetectorRangingTrendWithBalance;
using KlinesWithRateLimitFlowDetectorRangingTrendWithPnl =
    JalbeDex.Presentation.ViewModels.Windows.Settings.Service.Tabs.AutoActions.KlinesWithRateLimitFlowDetectorRangingTrendWithPnl;
using DbContextOptionsUtility = JalbeDex.Presentation.Utilities.DbContextOptionsUtility;
using KlineFlowDetectorParametersTab = JalbeDex.Presentation.ViewModels.Windows.Settings.Service.Tabs.Breakout.KlinesAnalyzerFlowDetectorParametersTab;
using KlineFlowDetectorSettingsViewModel = JalbeDex.Presentation.ViewModels.Windows.Settings.Service.Tabs.Breakout.KlinesAnalyzerFlowDetectorSettingsViewModel;
using VolatilityPumpDumpDetectorViewModel = JalbeDex.Presentation.ViewModels.Windows.Settings.Service.Tabs.Utilities.VolatilityPumpDumpDetectorViewModel;
using SettingsTradingProvider = JalbeDex.Presentation.ViewModels.Windows.Settings.Service.Tabs.Trading.TradingProvider;

namespace JalbeDex.Presentation.HostBuilders;

/// <summary>
/// Registers window plumbing for each view model. A window is only built where its view model is
/// registered here.
/// </summary>
public static class WindowsHostBuilderExtensions
{
    /// <summary>
    /// The parent registrations also run ConfigureWindow, so a parent type also gets every child
    /// window service.
    /// </summary>
    public static IServiceCollection ConfigureAllWindows(this IServiceCollection services)
    {
        ConfigureWindow<AboutViewModel>(services);
        ConfigureWindow<AddTemplateViewModel>(services);
        ConfigureWindow<AlertsListViewModel>(services);
        ConfigureWindow<SettingsViewModel>(services);
        ConfigureWindow<ChartViewModel>(services);
        ConfigureWindow<CreateTemplateViewModel>(services);
        ConfigureWindow<HotkeysManagerViewModel>(services);
        ConfigureWindow<OpenTemplatesViewModel>(services);
        ConfigureWindow<SaveTemplateViewModel>(services);
        ConfigureWindow<TechnicalSettingsViewModel>(services);
        ConfigureWindow<ProxySettingsViewModel>(services);
        ConfigureWindow<TradingViewModel>(services);
        ConfigureWindow<ExchangesManagerPopupViewModel>(services);
        ConfigureWindow<BNBBurnStatusPopupViewModel>(services);
        ConfigureWindow<BalanceHistoriesViewModel>(services);
        ConfigureWindow<ProcessesViewModel>(services);
        ConfigureWindow<RecordersViewModel>(services);
        ConfigureWindow<StatisticsViewModel>(services);
        ConfigureWindow<PriceLevelListenersViewModel>(services);
        ConfigureWindow<HistoryViewModel>(services);
        ConfigureWindow<TelegramScriptDescriptionViewModel>(services);
        ConfigureWindow<TailingViewModel>(services);
        ConfigureWindow<TelegramViewModel>(services);
        ConfigureWindow<DatabaseViewModel>(services);
        ConfigureWindow<ExchangeOrderBookViewModel>(services);
        ConfigureWindow<LogsViewModel>(services);
        ConfigureWindow<TweetPresetViewModel>(services);
        ConfigureWindow<SpotLimitOrderViewModel>(services);
        ConfigureWindow<MiniGridBotViewModel>(services);
        ConfigureWindow<MiniDCABotViewModel>(services);
        ConfigureWindow<AccountsViewModel>(services);
        ConfigureWindow<ArchivedOrdersViewModel>(services);
        ConfigureWindow<AssetRemovalViewModel>(services);
        ConfigureWindow<PortfolioViewModel>(services);
        ConfigureWindow<PaywallViewModel>(services);
        ConfigureWindow<PortfolioCoinViewModel>(services);
        ConfigureWindow<MarketOverviewViewModel>(services);
        ConfigureWindow<MarketOverviewPopupViewModel>(services);
        ConfigureWindow<NowTradingsViewModel>(services);
        ConfigureWindow<PositionsHistoryViewModel>(services);
        ConfigureWindow<MultiTimeframesAnalysisViewModel>(services);
        ConfigureWindow<StrategyViewModel>(services);
        ConfigureWindow<EnvelopeLadderExecutionViewModel>(services);
        ConfigureWindow<TradeHistoryExportViewModel>(services);
        ConfigureWindow<TradeCapTrackerViewModel>(services);
        ConfigureWindow<BetaHogVolatilityViewModel>(services);
        ConfigureWindow<KlinesWithRateLimitFlowDetectorRangingTrendWithBalance>(services);
        ConfigureWindow<KlinesWithRateLimitFlowDetectorRangingTrendWithPnl>(services);

        ConfigureWindow<KlineFlowDetectorParametersTab>(services);
        ConfigureParentWindow<KlineFlowDetectorSettingsViewModel>(services);

        ConfigureWindow<OrderBookDirectionFlowDetectorParametersTab>(services);
        ConfigureParentWindow<OrderBookDirectionFlowDetectorSettingsViewModel>(services);

        ConfigureWindow<VolatilityPumpDumpDetectorViewModel>(services);
        ConfigureParentWindow<VolatilityPumpDumpDetectorSettingsViewModel>(services);

        ConfigureWindow<PublisherViewModel>(services);
        ConfigureWindow<ExchangeViewModel>(services);
        ConfigureWindow<TelegramControlViewModel>(services);

        ConfigureWindow<PublisherTradingViewModel>(services);
        ConfigureWindow<PublisherTraderExitViewModel>(services);
        ConfigureWindow<PublisherLimitsViewModel>(services);
        ConfigureWindow<PublisherSafetyViewModel>(services);
        ConfigureWindow<PublisherExitStrategiesViewModel>(services);
        ConfigureWindow<MainBotFlagsViewModel>(services);
        ConfigureWindow<PublisherVolatilityAwareTradingViewModel>(services);
        ConfigureWindow<AutomaticOrderRemovalViewModel>(services);
        ConfigureWindow<AlertsViewModel>(services);
        ConfigureWindow<HotkeysViewModel>(services);
        ConfigureWindow<WalletsViewModel>(services);
        ConfigureParentWindow<WalletsParentViewModel>(services);

        ConfigureWindow<BitgetAssetsViewModel>(services);
        ConfigureWindow<BinanceAssetsViewModel>(services);
        ConfigureWindow<BybitAssetsViewModel>(services);
        ConfigureWindow<OKXAssetsViewModel>(services);
        ConfigureWindow<KucoinAssetsViewModel>(services);
        ConfigureWindow<GateIoAssetsViewModel>(services);
        ConfigureWindow<MexcAssetsViewModel>(services);
        ConfigureWindow<HTXAssetsViewModel>(services);
        ConfigureWindow<HyperLiquidAssetsViewModel>(services);
        ConfigureWindow<UpbitAssetsViewModel>(services);
        ConfigureWindow<BingXAssetsViewModel>(services);
        ConfigureWindow<BitMartAssetsViewModel>(services);
        ConfigureWindow<BloFinAssetsViewModel>(services);
        ConfigureWindow<CryptoComAssetsViewModel>(services);
        ConfigureWindow<CoinbaseAssetsViewModel>(services);
        ConfigureWindow<KrakenAssetsViewModel>(services);

		ConfigureParentWindow<BitgetAssetsParentViewModel>(services);
		ConfigureParentWindow<BinanceAssetsParentViewModel>(services);
		ConfigureParentWindow<BybitAssetsParentViewModel>(services);
		ConfigureParentWindow<OKXAssetsParentViewModel>(services);
		ConfigureParentWindow<KucoinAssetsParentViewModel>(services);
		ConfigureParentWindow<GateIoAssetsParentViewModel>(services);
		ConfigureParentWindow<MexcAssetsParentViewModel>(services);
		ConfigureParentWindow<HTXAssetsParentViewModel>(services);
        ConfigureParentWindow<HyperLiquidAssetsParentViewModel>(services);
        ConfigureParentWindow<UpbitAssetsParentViewModel>(services);
        ConfigureParentWindow<BingXAssetsParentViewModel>(services);
        ConfigureParentWindow<BitMartAssetsParentViewModel>(services);
        ConfigureParentWindow<BloFinAssetsParentViewModel>(services);
        ConfigureParentWindow<CryptoComAssetsParentViewModel>(services);
        ConfigureParentWindow<CoinbaseAssetsParentViewModel>(services);
        ConfigureParentWindow<KrakenAssetsParentViewModel>(services);

		// There is one credential container per exchange REST client interface, and each is a
		// separate closed generic type with its own registrations.
		ConfigureParentWindow<CredentialContainerViewModel<Binance.Net.Interfaces.Clients.IBinanceRestClient>>(services);
        ConfigureParentWindow<CredentialContainerViewModel<IBitgetRestClient>>(services);
        ConfigureParentWindow<CredentialContainerViewModel<Bybit.Net.Interfaces.Clients.IBybitRestClient>>(services);
        ConfigureParentWindow<CredentialContainerViewModel<OKX.Net.Interfaces.Clients.IOKXRestClient>>(services);
        ConfigureParentWindow<CredentialContainerViewModel<Kucoin.Net.Interfaces.Clients.IKucoinRestClient>>(services);
        ConfigureParentWindow<CredentialContainerViewModel<GateIo.Net.Interfaces.Clients.IGateIoRestClient>>(services);
        ConfigureParentWindow<CredentialContainerViewModel<Mexc.Net.Interfaces.Clients.IMexcRestClient>>(services);
        ConfigureParentWindow<CredentialContainerViewModel<HTX.Net.Interfaces.Clients.IHTXRestClient>>(services);
        ConfigureParentWindow<CredentialContainerViewModel<HyperLiquid.Net.Interfaces.Clients.IHyperLiquidRestClient>>(services);
        ConfigureParentWindow<CredentialContainerViewModel<Upbit.Net.Interfaces.Clients.IUpbitRestClient>>(services);
        ConfigureParentWindow<CredentialContainerViewModel<BingX.Net.Interfaces.Clients.IBingXRestClient>>(services);
        ConfigureParentWindow<CredentialContainerViewModel<BitMart.Net.Interfaces.Clients.IBitMartRestClient>>(services);
        ConfigureParentWindow<CredentialContainerViewModel<BloFin.Net.Interfaces.Clients.IBloFinRestClient>>(services);
        ConfigureParentWindow<CredentialContainerViewModel<CryptoCom.Net.Interfaces.Clients.ICryptoComRestClient>>(services);
        ConfigureParentWindow<CredentialContainerViewModel<Coinbase.Net.Interfaces.Clients.ICoinbaseRestClient>>(services);
        ConfigureParentWindow<CredentialContainerViewModel<Kraken.Net.Interfaces.Clients.IKrakenRestClient>>(services);

        ConfigureWindow<BinanceTradeCredentialPrimaryMainViewModel>(services);
        ConfigureWindow<BitgetTradeCredentialPrimaryMainViewModel>(services);
        ConfigureWindow<BybitTradeCredentialPrimaryMainViewModel>(services);
        ConfigureWindow<OKXTradeCredentialPrimaryMainViewModel>(services);
        ConfigureWindow<KucoinTradeCredentialPrimaryMainViewModel>(services);
        ConfigureWindow<GateIoTradeCredentialPrimaryMainViewModel>(services);
        ConfigureWindow<MexcTradeCredentialPrimaryMainViewModel>(services);
        ConfigureWindow<HTXTradeCredentialPrimaryMainViewModel>(services);
        ConfigureWindow<HyperLiquidTradeCredentialPrimaryMainViewModel>(services);
        ConfigureWindow<UpbitTradeCredentialPrimaryMainViewModel>(services);
        ConfigureWindow<BingXTradeCredentialPrimaryMainViewModel>(services);
        ConfigureWindow<BitMartTradeCredentialPrimaryMainViewModel>(services);
        ConfigureWindow<BloFinTradeCredentialPrimaryMainViewModel>(services);
        ConfigureWindow<CryptoComTradeCredentialPrimaryMainViewModel>(services);
        ConfigureWindow<CoinbaseTradeCredentialPrimaryMainViewModel>(services);
        ConfigureWindow<KrakenTradeCredentialPrimaryMainViewModel>(services);

        ConfigureWindow<BinanceWebsiteTradeCredentialPrimaryViewModel>(services);
        ConfigureWindow<BitgetWebsiteTradeCredentialPrimaryViewModel>(services);
        ConfigureWindow<KucoinWebsiteTradeCredentialPrimaryViewModel>(services);
        ConfigureWindow<BybitWebsiteTradeCredentialPrimaryViewModel>(services);
        ConfigureWindow<GateIoWebsiteTradeCredentialPrimaryMainViewModel>(services);
        ConfigureWindow<MexcWebsiteTradeCredentialPrimaryMainViewModel>(services);
        ConfigureWindow<HTXWebsiteTradeCredentialPrimaryMainViewModel>(services);
        ConfigureWindow<HyperLiquidWebsiteTradeCredentialPrimaryMainViewModel>(services);
        ConfigureWindow<UpbitWebsiteTradeCredentialPrimaryMainViewModel>(services);
        ConfigureWindow<BingXWebsiteTradeCredentialPrimaryMainViewModel>(services);
        ConfigureWindow<BitMartWebsiteTradeCredentialPrimaryMainViewModel>(services);
        ConfigureWindow<BloFinWebsiteTradeCredentialPrimaryMainViewModel>(services);
        ConfigureWindow<CryptoComWebsiteTradeCredentialPrimaryMainViewModel>(services);
        ConfigureWindow<CoinbaseWebsiteTradeCredentialPrimaryMainViewModel>(services);
        ConfigureWindow<KrakenWebsiteTradeCredentialPrimaryMainViewModel>(services);

        ConfigureWindow<BinanceWebsocketTradeCredentialPrimaryMainViewModel>(services);
        ConfigureWindow<BitgetWebsocketTradeCredentialPrimaryMainViewModel>(services);
        ConfigureWindow<KucoinWebsocketTradeCredentialPrimaryMainViewModel>(services);
        ConfigureWindow<BybitWebsocketTradeCredentialPrimaryMainViewModel>(services);
        ConfigureWindow<GateIoWebsocketTradeCredentialPrimaryMainViewModel>(services);
        ConfigureWindow<MexcWebsocketTradeCredentialPrimaryMainViewModel>(services);
        ConfigureWindow<HTXWebsocketTradeCredentialPrimaryMainViewModel>(services);
        ConfigureWindow<HyperLiquidWebsocketTradeCredentialPrimaryMainViewModel>(services);
        ConfigureWindow<UpbitWebsocketTradeCredentialPrimaryMainViewModel>(services);
        ConfigureWindow<BingXWebsocketTradeCredentialPrimaryMainViewModel>(services);
        ConfigureWindow<BitMartWebsocketTradeCredentialPrimaryMainViewModel>(services);
        ConfigureWindow<BloFinWebsocketTradeCredentialPrimaryMainViewModel>(services);
        ConfigureWindow<CryptoComWebsocketTradeCredentialPrimaryMainViewModel>(services);
        ConfigureWindow<CoinbaseWebsocketTradeCredentialPrimaryMainViewModel>(services);
        ConfigureWindow<KrakenWebsocketTradeCredentialPrimaryMainViewModel>(services);

        ConfigureWindow<BinanceWebsiteTradeCredentialSecondaryMainViewModel>(services);
        ConfigureWindow<BitgetWebsiteTradeCredentialSecondaryMainViewModel>(services);
        ConfigureWindow<KucoinWebsiteTradeCredentialSecondaryMainViewModel>(services);
        ConfigureWindow<BybitWebsiteTradeCredentialSecondaryMainViewModel>(services);
        ConfigureWindow<GateIoWebsiteTradeCredentialSecondaryMainViewModel>(services);
        ConfigureWindow<MexcWebsiteTradeCredentialSecondaryMainViewModel>(services);
        ConfigureWindow<HTXWebsiteTradeCredentialSecondaryMainViewModel>(services);
        ConfigureWindow<HyperLiquidWebsiteTradeCredentialSecondaryMainViewModel>(services);
        ConfigureWindow<UpbitWebsiteTradeCredentialSecondaryMainViewModel>(services);
        ConfigureWindow<BingXWebsiteTradeCredentialSecondaryMainViewModel>(services);
        ConfigureWindow<BitMartWebsiteTradeCredentialSecondaryMainViewModel>(services);
        ConfigureWindow<BloFinWebsiteTradeCredentialSecondaryMainViewModel>(services);
        ConfigureWindow<CryptoComWebsiteTradeCredentialSecondaryMainViewModel>(services);
        ConfigureWindow<CoinbaseWebsiteTradeCredentialSecondaryMainViewModel>(services);
        ConfigureWindow<KrakenWebsiteTradeCredentialSecondaryMainViewModel>(services);

        ConfigureWindow<BinanceWebsiteTradeCredentialParentViewModel>(services);
        ConfigureWindow<BitgetWebsiteTradeCredentialParentViewModel>(services);
        ConfigureWindow<KucoinWebsiteTradeCredentialParentViewModel>(services);
        ConfigureWindow<BybitWebsiteTradeCredentialParentViewModel>(services);
        ConfigureWindow<GateIoWebsiteTradeCredentialParentViewModel>(services);
        ConfigureWindow<MexcWebsiteTradeCredentialParentViewModel>(services);
        ConfigureWindow<HTXWebsiteTradeCredentialParentViewModel>(services);
        ConfigureWindow<HyperLiquidWebsiteTradeCredentialParentViewModel>(services);
        ConfigureWindow<UpbitWebsiteTradeCredentialParentViewModel>(services);
        ConfigureWindow<BingXWebsiteTradeCredentialParentViewModel>(services);
        ConfigureWindow<BitMartWebsiteTradeCredentialParentViewModel>(services);
        ConfigureWindow<BloFinWebsiteTradeCredentialParentViewModel>(services);
        ConfigureWindow<CryptoComWebsiteTradeCredentialParentViewModel>(services);
        ConfigureWindow<CoinbaseWebsiteTradeCredentialParentViewModel>(services);
        ConfigureWindow<KrakenWebsiteTradeCredentialParentViewModel>(services);

        // Mini bots
        ConfigureWindow<MiniGridBotContainerViewModel>(services);
        ConfigureWindow<MiniGridBotDashboardViewModel>(services);
        ConfigureWindow<MiniGridBotRangeControlPaneViewModel>(services);
        ConfigureWindow<MiniDCABotContainerViewModel>(services);
        ConfigureWindow<MiniDCABotDashboardViewModel>(services);
        ConfigureWindow<MiniDCABotAmountMaxPricePaneViewModel>(services);

        // The singleton windows and storages are registered once, after all per-window types.
        RegisterSingletonWindows(services);

        return services;
    }

    public static void RegisterSingletonWindows(IServiceCollection services)
    {
        services.AddSingleton<DataAccessLayer.Services.CryptoServices.Trading.CentralAlertsService>();
        services.AddSingleton<VolatilityPlotProcessor>();
        services.AddSingleton<OrderBookPlotProcessor>();

        // Built by hand so the initializer gets a constructor tied to its own concrete type.
        services.AddSingleton<IWindowSizeAndPositionInitializer, WindowSizeAndPositionInitializer>(s =>
        {
            var windowManager = s.GetRequiredService<IWindowManager>();
            var windowProviderConstructor = s.GetRequiredService<IWindowProviderConstructor<WindowSizeAndPositionInitializer>>();
            return new WindowSizeAndPositionInitializer(windowManager, windowProviderConstructor);
        });

        services.AddSingleton(s =>
        {
            var windowProviderManager = s.GetRequiredService<WindowProviderManager>();
            var provider = new ZipWindowCreationService();
            // Passes the manager's export-context method as a method group, so the context is read
            // when it is used and not at registration time.
            return provider.ZipWindowCreation(windowProviderManager.RetrieveSettingsExportContext);
        });

        // This registration comes after the one in AddServices, so this factory is the one a
        // single resolve of BalanceHistoryStorage returns.
        services.AddSingleton(s =>
        {
            var windowProviderManager = s.GetRequiredService<WindowProviderManager>();
            return new BalanceHistoryStorage(eventHandler =>
            {
                // The subscription runs when the storage asks for it, and reading
                // LazyTrading.Value then builds the trading window. Asking earlier forces that
                // window into existence.
                windowProviderManager.LazyTrading.Value.ViewModel.EventTransmitter.BalanceHistoryChangedEvent += eventHandler;
            });
        });

        services.AddSingleton(s =>
        {
            var windowProviderManager = s.GetRequiredService<WindowProviderManager>();
            return new BalanceStorage(eventHandler =>
            {
                windowProviderManager.LazyTrading.Value.ViewModel.EventTransmitter.BalanceChangedEvent += eventHandler;
            });
        });
    }

    /// <summary>
    /// Every helper is transient, and each one also gets a Lazy wrapper so that consumers can put
    /// off building it.
    /// </summary>
    private static void ConfigureWindow<TWindowViewModel>(IServiceCollection services)
        where TWindowViewModel : ViewModelBase
    {
        services.AddTransient<IWindowOptionsProvider<TWindowViewModel>, WindowOptionsProvider<TWindowViewModel>>();
        services.AddTransient<ICustomWindowBuilder<TWindowViewModel>, CustomWindowBuilder<TWindowViewModel>>();

        services.AddTransient<ChildWindowCreationService<TWindowViewModel>>();
        // The Lazy resolves through the provider that built it, so each Value is a new transient.
        services.AddTransient(s => new Lazy<ChildWindowCreationService<TWindowViewModel>>(s.GetRequiredService<ChildWindowCreationService<TWindowViewModel>>));
        services.AddTransient<SingletonWindowFactory<TWindowViewModel>>();
        services.AddTransient(s => new Lazy<SingletonWindowFactory<TWindowViewModel>>(s.GetRequiredService<SingletonWindowFactory<TWindowViewModel>>));
        services.AddTransient<WindowFactoryCalculationHelper<TWindowViewModel>>();
        services.AddTransient(s => new Lazy<WindowFactoryCalculationHelper<TWindowViewModel>>(s.GetRequiredService<WindowFactoryCalculationHelper<TWindowViewModel>>));
        services.AddTransient<ChildMiniWindowCreationService<TWindowViewModel>>();
        services.AddTransient(s => new Lazy<ChildMiniWindowCreationService<TWindowViewModel>>(s.GetRequiredService<ChildMiniWindowCreationService<TWindowViewModel>>));

        services.AddTransient<WindowsDifferenceMeasurer<TWindowViewModel>>();
        services.AddTransient(s => new Lazy<WindowsDifferenceMeasurer<TWindowViewModel>>(s.GetRequiredService<WindowsDifferenceMeasurer<TWindowViewModel>>));

        // The Lazy wrapper is registered before its target, which is fine because both are
        // resolved only when used.
        services.AddTransient(s => new Lazy<WindowManagerWriter<TWindowViewModel>>(s.GetRequiredService<WindowManagerWriter<TWindowViewModel>>));
        services.AddTransient<WindowManagerWriter<TWindowViewModel>>();

        // The setter is keyed by WindowKind, and each view model gets its own closed type.
        services.AddTransient<IWindowSetter<WindowKind, TWindowViewModel>, WindowSetter<WindowKind, TWindowViewModel>>();
    }

    /// <summary>
    /// A parent window gets everything a plain window has, plus a parent creation service.
    /// </summary>
    private static void ConfigureParentWindow<TWindowViewModel>(IServiceCollection services)
        where TWindowViewModel : ViewModelBase
    {
        ConfigureWindow<TWindowViewModel>(services);

        // This second registration of the same interface is the last one, so a single resolve
        // returns it, and enumerating the interface yields both.
        services.AddTransient<IWindowOptionsProvider<TWindowViewModel>, WindowOptionsProvider<TWindowViewModel>>();

        services.AddTransient<ParentWindowCreationService<TWindowViewModel>>();
        services.AddTransient(s => new Lazy<ParentWindowCreationService<TWindowViewModel>>(s.GetRequiredService<ParentWindowCreationService<TWindowViewModel>>));
    }
}
