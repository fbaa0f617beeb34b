/*
 * Hosts the application-level settings screen and swaps its visible page to match the selected
 * configuration area. Each page view model is wrapped in a Lazy and built only the first time its
 * area is chosen in ChangeActiveViewModel. Areas that PaidFeaturesMapper marks as paid are shown
 * inside one shared PaidFeatureViewModel wrapper, and the others are shown directly. The
 * constructor assigns every Lazy, sets _isInitialized and then selects the initial area. Dispose
 * releases only the pages that were actually built.
 */
using Microsoft.Extensions.Logging;
using JalbeDex.ApplicationCore.Configurations;
using JalbeDex.ApplicationCore.Primitives.Enums.Configuration;
using JalbeDex.ApplicationCore.Primitives.Interfaces.Notifications;
using JalbeDex.ApplicationCore.Primitives.Interfaces.SystemServices;
using JalbeDex.ApplicationCore.Primitives.Interfaces.UserManager;
using JalbeDex.ApplicationCore.Primitives.Models.Configuration;
using JalbeDex.ApplicationCore.Services;
using JalbeDex.ApplicationCore.Utilities.Mappings;
using JalbeDex.DataAccessLayer.Managers;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Common;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Trading.Common;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Watchlist;
using JalbeDex.Presentation.SystemSpecific;
using JalbeDex.Presentation.ViewModels.Base;
using JalbeDex.Presentation.ViewModels.Configuration.Base;
using JalbeDex.Presentation.ViewModels.Paywall;

namespace JalbeDex.Presentation.ViewModels.Configuration.Application;

public sealed class ApplicationConfigurationViewModel : BaseConfigurationViewModel
{
    /// <summary>
    /// Read through on each access from the shared AppConfiguration, so it reflects that object's
    /// current value and is not captured at construction.
    /// </summary>
    public string ApplicationVersion => AppConfiguration.ApplicationVersion;
    /// <summary>
    /// Each Lazy holds one settings page, and its factory runs on the first read of Value. The
    /// fields stay null until the constructor body assigns them.
    /// </summary>
    private readonly Lazy<ProfileViewModel> _profileViewModel;
    private readonly Lazy<AppearanceApplicationViewModel> _appearanceApplicationViewModel;
    private readonly Lazy<AppearanceOrderBookViewModel> _appearanceOrderBookViewModel;
    private readonly Lazy<AppearanceChartViewModel> _appearanceChartViewModel;
    private readonly Lazy<AppearanceScreenerViewModel> _appearanceScreenerViewModel;
    private readonly Lazy<AppearanceWatchlistViewModel> _appearanceWatchlistViewModel;
    private readonly Lazy<ConnectionsConfigurationViewModel> _connectionsConfigurationViewModel;
    private readonly Lazy<ProxyConnectionsConfigurationViewModel> _proxyConnectionsConfigurationViewModel;
    private readonly Lazy<HotkeysConfigurationViewModel> _hotkeysConfigurationViewModel;
    private readonly Lazy<LanguageConfigurationViewModel> _languageConfigurationViewModel;
    private readonly Lazy<SoundsConfigurationViewModel> _soundsConfigurationViewModel;
    private readonly Lazy<OrderBookGenericConfigurationViewModel> _orderBookGenericConfigurationViewModel;
    private readonly Lazy<ChartGenericConfigurationViewModel> _chartGenericConfigurationViewModel;
    private readonly Lazy<TradingGenericConfigurationViewModel> _tradingGenericConfigurationViewModel;
    private readonly Lazy<WatchlistGenericConfigurationViewModel> _watchlistGenericConfigurationViewModel;
    private readonly Lazy<Screener.ScreenerGenericConfigurationViewModel> _screenerGenericConfigurationViewModel;
    private readonly Lazy<ExchangeAvailabilityConfigurationViewModel> _exchangeAvailabilityConfigurationViewModel;
    private readonly Lazy<CerberusConnectionsViewModel> _cerberusConnectionsViewModel;
    private readonly Lazy<ExternalIntegrationsViewModel> _externalIntegrationsViewModel;
    private readonly Lazy<TimeZoneConfigurationViewModel> _timeZoneConfigurationViewModel;
    private readonly Lazy<WorkspaceConfigurationViewModel> _workspaceConfigurationViewModel;
    /// <summary>
    /// Has no area of its own in the switch below, so it is built only through the time zone
    /// factory, which passes it in.
    /// </summary>
    private readonly Lazy<OverlayClocksConfigurationViewModel> _overlayClocksConfigurationViewModel;
    /// <summary>
    /// Single paywall wrapper reused for every paid area; only its inner ActiveViewModel changes
    /// between areas.
    /// </summary>
    private readonly Lazy<PaidFeatureViewModel> _restrictableViewModel;
    /// <summary>
    /// Guards ChangeActiveViewModel. Any call that arrives before the constructor body finishes
    /// would otherwise read Lazy fields that are still null; a virtual call made during base
    /// construction would be such a case.
    /// </summary>
    private bool _isInitialized = false;

    protected override void ChangeActiveViewModel(ConfigurationAreaModel? area)
    {
        // Returning early leaves ActiveViewModel untouched, and the constructor makes up for it by
        // calling this method again at its end.
        if (!_isInitialized) return;

        // A null area, or a type with no arm here, yields null, so nothing is shown. Reading Value
        // builds the page on first use and returns the same instance afterwards.
        BaseConfigurationAreaViewModel? newViewModel = area?.Type switch
        {
            ConfigurationAreaType.Profile => _profileViewModel.Value,
            ConfigurationAreaType.AppearanceApplication => _appearanceApplicationViewModel.Value,
            ConfigurationAreaType.AppearanceOrderBook => _appearanceOrderBookViewModel.Value,
            ConfigurationAreaType.AppearanceChart => _appearanceChartViewModel.Value,
            ConfigurationAreaType.AppearanceScreener => _appearanceScreenerViewModel.Value,
            ConfigurationAreaType.AppearanceWatchlist => _appearanceWatchlistViewModel.Value,
            ConfigurationAreaType.Connections => _connectionsConfigurationViewModel.Value,
            ConfigurationAreaType.ProxyConnections => _proxyConnectionsConfigurationViewModel.Value,
            ConfigurationAreaType.HotkeysCharts or
            ConfigurationAreaType.HotkeysGeneral or
            ConfigurationAreaType.HotkeysOrderBook => _hotkeysConfigurationViewModel.Value,
            ConfigurationAreaType.Language => _languageConfigurationViewModel.Value,
            ConfigurationAreaType.Sounds => _soundsConfigurationViewModel.Value,
            ConfigurationAreaType.OrderBookGeneric => _orderBookGenericConfigurationViewModel.Value,
            ConfigurationAreaType.ChartGeneric => _chartGenericConfigurationViewModel.Value,
            ConfigurationAreaType.TradingGeneric => _tradingGenericConfigurationViewModel.Value,
            ConfigurationAreaType.WatchlistGeneric => _watchlistGenericConfigurationViewModel.Value,
            ConfigurationAreaType.ScreenerGeneric => _screenerGenericConfigurationViewModel.Value,
            ConfigurationAreaType.ExchangeAvailability => _exchangeAvailabilityConfigurationViewModel.Value,
            ConfigurationAreaType.CerberusConnections => _cerberusConnectionsViewModel.Value,
            ConfigurationAreaType.ExternalIntegrations => _externalIntegrationsViewModel.Value,
            ConfigurationAreaType.TimeZone => _timeZoneConfigurationViewModel.Value,
            ConfigurationAreaType.Workspace => _workspaceConfigurationViewModel.Value,
            _ => null
        };

        // Keeps the real page apart from ActiveViewModel, which may become the paywall wrapper
        // below.
        BaseConfigurationAreaViewModel? viewModelToShow = newViewModel;

        // The three hotkey areas share one HotkeysConfigurationViewModel instance. For example,
        // picking HotkeysOrderBook after HotkeysCharts reuses the same object and only switches
        // its category.
        if (area?.Type is ConfigurationAreaType.HotkeysCharts
            or ConfigurationAreaType.HotkeysGeneral
            or ConfigurationAreaType.HotkeysOrderBook)
        {
            if (newViewModel is HotkeysConfigurationViewModel hk)
                hk.SetActiveCategory(area.Type);
        }

        // For a paid area the wrapper is shown, and it carries the real page as its inner view
        // model.
        if (area is not null && PaidFeaturesMapper.IsPaidFeature(area.Type))
        {
            var restrictable = _restrictableViewModel.Value;
            restrictable.ActiveViewModel = viewModelToShow;
            ActiveViewModel = restrictable;
        }
        else
        {
            // Clears the wrapper's reference to the previous paid page without forcing the wrapper
            // to be built just to clear it.
            if (_restrictableViewModel.IsValueCreated)
                _restrictableViewModel.Value.ActiveViewModel = null;

            ActiveViewModel = viewModelToShow;
        }

        // OnOpened goes to the real page, not the wrapper, so paid pages are notified too. It is
        // skipped when no page matched.
        viewModelToShow?.OnOpened();
    }

    /// <summary>
    /// Every dependency is captured by the factories below and handed on only to the pages that
    /// need it.
    /// </summary>
    public ApplicationConfigurationViewModel(
        AppConfiguration appConfiguration,
        AppConfigurationManager appConfigurationManager,
        ExchangeAvailabilityService exchangeAvailabilityService,
        ConnectionsConfigurationService connectionsConfigurationService,
        IPaywall paywall,
        SymbolSearchHelper symbolSearchHelper,
        WatchlistManager watchlistManager,
        IUserProfileManager userProfileManager,
        IAuthenticator authenticator,
        IHandlingNotificationManager notificationManager,
        ISoundManager soundManager,
        ICerberusService cerberusService,
        OverlayClockSpeechService overlayClockSpeechService,
        CreateViewModel<PaidFeatureViewModel> createRestrictableViewModel,
        ILayoutExportImportService layoutExportImportService,
        ILogger<ApplicationConfigurationViewModel> logger)
        : base(appConfiguration, ConfigurationAreasMapper.ApplicationConfigurationAreas)
    {

        _profileViewModel = new Lazy<ProfileViewModel>(() => new ProfileViewModel(
            appConfiguration,
            appConfigurationManager,
            userProfileManager,
            authenticator,
            notificationManager,
            layoutExportImportService));

        _appearanceApplicationViewModel = new Lazy<AppearanceApplicationViewModel>(() => new AppearanceApplicationViewModel(appConfiguration, notificationManager));
        _appearanceOrderBookViewModel = new Lazy<AppearanceOrderBookViewModel>(() => new AppearanceOrderBookViewModel(appConfiguration, notificationManager));
        _appearanceChartViewModel = new Lazy<AppearanceChartViewModel>(() => new AppearanceChartViewModel(appConfiguration, notificationManager));
        _appearanceScreenerViewModel = new Lazy<AppearanceScreenerViewModel>(() => new AppearanceScreenerViewModel(appConfiguration, notificationManager));
        _appearanceWatchlistViewModel = new Lazy<AppearanceWatchlistViewModel>(() => new AppearanceWatchlistViewModel(appConfiguration, notificationManager));
        _connectionsConfigurationViewModel = new Lazy<ConnectionsConfigurationViewModel>(() => new ConnectionsConfigurationViewModel(appConfiguration, connectionsConfigurationService, notificationManager));
        _proxyConnectionsConfigurationViewModel = new Lazy<ProxyConnectionsConfigurationViewModel>(() => new ProxyConnectionsConfigurationViewModel(appConfiguration, connectionsConfigurationService, notificationManager));
        _hotkeysConfigurationViewModel = new Lazy<HotkeysConfigurationViewModel>(() => new HotkeysConfigurationViewModel(appConfiguration, notificationManager));
        _languageConfigurationViewModel = new Lazy<LanguageConfigurationViewModel>(() => new LanguageConfigurationViewModel(appConfiguration, notificationManager));

        _soundsConfigurationViewModel = new Lazy<SoundsConfigurationViewModel>(() =>
            new SoundsConfigurationViewModel(appConfiguration, notificationManager, soundManager, overlayClockSpeechService));

        _orderBookGenericConfigurationViewModel = new Lazy<OrderBookGenericConfigurationViewModel>(() => new OrderBookGenericConfigurationViewModel(appConfiguration, notificationManager));
        _chartGenericConfigurationViewModel = new Lazy<ChartGenericConfigurationViewModel>(() => new ChartGenericConfigurationViewModel(appConfiguration, notificationManager, paywall));
        _tradingGenericConfigurationViewModel = new Lazy<TradingGenericConfigurationViewModel>(() => new TradingGenericConfigurationViewModel(appConfiguration, notificationManager));
        _watchlistGenericConfigurationViewModel = new Lazy<WatchlistGenericConfigurationViewModel>(() => new WatchlistGenericConfigurationViewModel(appConfiguration, notificationManager, watchlistManager));
        _screenerGenericConfigurationViewModel = new Lazy<Screener.ScreenerGenericConfigurationViewModel>(() => new Screener.ScreenerGenericConfigurationViewModel(appConfiguration, symbolSearchHelper, notificationManager, overlayClockSpeechService));
        _exchangeAvailabilityConfigurationViewModel = new Lazy<ExchangeAvailabilityConfigurationViewModel>(() => new ExchangeAvailabilityConfigurationViewModel(exchangeAvailabilityService, connectionsConfigurationService, appConfiguration, notificationManager));
        _cerberusConnectionsViewModel = new Lazy<CerberusConnectionsViewModel>(() => new CerberusConnectionsViewModel(cerberusService, appConfiguration, notificationManager));
        _externalIntegrationsViewModel = new Lazy<ExternalIntegrationsViewModel>(() => new ExternalIntegrationsViewModel(appConfiguration, notificationManager));

        // This factory reads _overlayClocksConfigurationViewModel, which is assigned a few lines
        // later. That works because the lambda runs only when Value is first read, after the
        // constructor has assigned all fields. The page it gets is the same instance the overlay
        // clocks Lazy keeps.
        _timeZoneConfigurationViewModel = new Lazy<TimeZoneConfigurationViewModel>(() =>
            new TimeZoneConfigurationViewModel(appConfiguration, notificationManager, logger,
                _overlayClocksConfigurationViewModel.Value));

        _workspaceConfigurationViewModel = new Lazy<WorkspaceConfigurationViewModel>(() => new WorkspaceConfigurationViewModel(appConfiguration, notificationManager));

        _overlayClocksConfigurationViewModel = new Lazy<OverlayClocksConfigurationViewModel>(() =>
            new OverlayClocksConfigurationViewModel(appConfiguration, notificationManager, overlayClockSpeechService));

        // The wrapper comes from an injected factory delegate rather than from new, unlike the
        // pages above.
        _restrictableViewModel = new Lazy<PaidFeatureViewModel>(() => createRestrictableViewModel());

        // Must be set after every Lazy is assigned and before the call below, or that call would
        // return early.
        _isInitialized = true;

        // Builds and shows the page for whichever area is selected at construction.
        ChangeActiveViewModel(SelectedConfigurationAreaModel);
    }

    /// <summary>
    /// DisposeIfCreated is used throughout so that disposing never forces creation of a page that
    /// was never opened.
    /// </summary>
    public override void Dispose()
    {
        DisposeIfCreated(_profileViewModel);
        DisposeIfCreated(_appearanceApplicationViewModel);
        DisposeIfCreated(_appearanceOrderBookViewModel);
        DisposeIfCreated(_appearanceChartViewModel);

        DisposeIfCreated(_appearanceScreenerViewModel);
        DisposeIfCreated(_appearanceWatchlistViewModel);
        DisposeIfCreated(_connectionsConfigurationViewModel);
        DisposeIfCreated(_proxyConnectionsConfigurationViewModel);

        DisposeIfCreated(_hotkeysConfigurationViewModel);
        DisposeIfCreated(_languageConfigurationViewModel);
        DisposeIfCreated(_soundsConfigurationViewModel);
        DisposeIfCreated(_orderBookGenericConfigurationViewModel);
        DisposeIfCreated(_chartGenericConfigurationViewModel);

        DisposeIfCreated(_watchlistGenericConfigurationViewModel);
        DisposeIfCreated(_screenerGenericConfigurationViewModel);
        DisposeIfCreated(_workspaceConfigurationViewModel);
        DisposeIfCreated(_overlayClocksConfigurationViewModel);
        // The pages are released first and the base last, after this class's own pages.
        base.Dispose();
    }

    /// <summary>
    /// The IDisposable constraint lets Value be disposed directly. IsValueCreated is checked first
    /// because reading Value would otherwise run the factory and build the object only to dispose
    /// it.
    /// </summary>
    private static void DisposeIfCreated<T>(Lazy<T> lazy) where T : IDisposable
    {
        if (lazy.IsValueCreated)
            lazy.Value.Dispose();
    }
}
