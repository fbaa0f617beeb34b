/*
 * Registers the presentation layer's view models with the host's dependency injection container,
 * along with the factory delegates that create them on demand. AddViewModels adds plain transient
 * and singleton registrations first. It then adds singleton delegates whose bodies call the
 * private Create methods below, and finally one renavigator per authentication-flow view model.
 * Each Create method pulls its dependencies from the IServiceProvider only when its delegate is
 * invoked, so configuring the container builds no view model. Parent view models receive child
 * factories instead of children, forming a chain: workspace window, workspace tab, internal tab,
 * then chart, order book, watchlist and the other panels.
 */
using FluentValidation;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using JalbeDex.ApplicationCore.Configurations;
using JalbeDex.ApplicationCore.Helpers;
using JalbeDex.ApplicationCore.Primitives.Interfaces;
using JalbeDex.ApplicationCore.Primitives.Interfaces.Notifications;
using JalbeDex.ApplicationCore.Primitives.Interfaces.State;
using JalbeDex.ApplicationCore.Primitives.Interfaces.SystemServices;
using JalbeDex.ApplicationCore.Primitives.Models.SessionState;
using JalbeDex.ApplicationCore.Services;
using JalbeDex.DataAccessLayer.Factories;
using JalbeDex.DataAccessLayer.Managers;
using JalbeDex.DataAccessLayer.Services.ConfigurationServices;
using JalbeDex.DataAccessLayer.Services.CryptoServices;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Chart.Base;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Common;
using JalbeDex.DataAccessLayer.Services.CryptoServices.ExchangeInfo.Common;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Indicators;
using JalbeDex.DataAccessLayer.Services.CryptoServices.OrderBook;
using JalbeDex.DataAccessLayer.Services.CryptoServices.JalbeDexServices.Screener;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Trading;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Trading.Analytics;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Trading.Common;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Watchlist;
using JalbeDex.DataAccessLayer.SystemServices;
using JalbeDex.Presentation.Commands;
using JalbeDex.Presentation.Controls.Chart.ChartBase;
using JalbeDex.Presentation.Controls.Chart.ChartRender;
using JalbeDex.Presentation.Controls.OrderBook.OrderBookBase;
using JalbeDex.Presentation.Controls.Spreadsheet.SpreadsheetBase;
using JalbeDex.Presentation.State.Navigators;
using JalbeDex.Presentation.SystemSpecific;
using JalbeDex.Presentation.SystemSpecific.StateServices;
using JalbeDex.Presentation.TabUtils;
using JalbeDex.Presentation.ViewModels.Authentication;
using JalbeDex.Presentation.ViewModels.Base;
using JalbeDex.Presentation.ViewModels.Configuration.Application;
using JalbeDex.Presentation.ViewModels.Configuration.Chart;
using JalbeDex.Presentation.ViewModels.Configuration.OrderBook;
using JalbeDex.Presentation.ViewModels.Configuration.Screener;
using JalbeDex.Presentation.ViewModels.Initialization;
using JalbeDex.Presentation.ViewModels.Main;
using JalbeDex.Presentation.ViewModels.Main.Widgets;
using JalbeDex.Presentation.ViewModels.Main.WorkspaceSidePanel;
using JalbeDex.Presentation.ViewModels.OrderBook;
using JalbeDex.Presentation.ViewModels.Paywall;
using JalbeDex.Presentation.ViewModels.Screener;

namespace JalbeDex.Presentation.HostBuilders;

/// <summary>
/// Static so that AddViewModels can be an extension method on IHostBuilder; the private Create
/// helpers hold the construction logic the registered delegates call.
/// </summary>
public static class AddViewModelsHostBuilderExtensions
{
    /// <summary>
    /// Queues the registrations through ConfigureServices and returns the same builder so calls can
    /// be chained; the lambda runs when the host is built, not when AddViewModels is called.
    /// </summary>
    public static IHostBuilder AddViewModels(this IHostBuilder host)
    {
        host.ConfigureServices(services =>
        {
            // Transient registrations produce a new instance on every resolve, so the
            // authentication, logging, configuration and paid-feature view models are fresh each
            // time a delegate below resolves them.
            services.AddTransient<AuthenticationViewModel>();
            services.AddTransient<LoggingViewModel>();
            services.AddTransient<ApplicationConfigurationViewModel>();
            services.AddTransient<SoundsConfigurationViewModel>();
            // MainViewModel and SessionStatusViewModel are singletons: every resolve returns the
            // same instance. Every WorkspaceWindowViewModel built below receives that one
            // SessionStatusViewModel, so its state is shared across windows.
            services.AddSingleton<MainViewModel>();
            services.AddSingleton<SessionStatusViewModel>();
            services.AddTransient<PaidFeatureViewModel>();
            services.AddSingleton<ILayoutExportImportService, LayoutExportImportService>();

            // The delegate object is a singleton, but each invocation runs its Create method
            // again. The lambda parameter named services here is the IServiceProvider, shadowing
            // the outer IServiceCollection. The delegate captures the provider that resolved it
            // and resolves dependencies from it at call time. Because
            // ApplicationConfigurationViewModel is transient, each call yields a new instance.
            services.AddSingleton<CreateViewModel<ApplicationConfigurationViewModel>>(services => () => CreateConfigurationViewModel(services));
            services.AddSingleton<CreateViewModel<LoginViewModel>>(services => () => CreateLoginViewModel(services));
            // Resolves the transient LoggingViewModel directly, so each call returns a new
            // instance whose constructor arguments the container supplies; the
            // PaidFeatureViewModel delegate follows the same pattern.
            services.AddSingleton<CreateViewModel<LoggingViewModel>>(services => () => services.GetRequiredService<LoggingViewModel>());
            services.AddSingleton<CreateViewModel<RegistrationViewModel>>(services => () => CreateRegistrationViewModel(services));
            services.AddSingleton<CreateViewModel<SendRestoreCodeViewModel>>(services => () => CreateChangePasswordEmailViewModel(services));
            services.AddSingleton<CreateViewModel<VerifyRestoreCodeViewModel>>(services => () => CreateChangePasswordVerificationCodeViewModel(services));
            services.AddSingleton<CreateViewModel<ChangePasswordViewModel>>(services => () => CreateChangePasswordViewModel(services));
            services.AddSingleton<CreateViewModel<VerifyUserViewModel>>(services => () => CreateVerifyUserViewModel(services));
            services.AddSingleton<CreateViewModel<InitializationViewModel>>(services => () => CreatePreloadViewModel(services));
            services.AddSingleton<CreateViewModel<ChartConfigurationViewModel>>(services => () => CreateChartConfigurationViewModel(services));
            services.AddSingleton<CreateViewModel<PaidFeatureViewModel>>(services => () => services.GetRequiredService<PaidFeatureViewModel>());
            // Savable factories take a Guid that is forwarded unchanged as the last constructor
            // argument. The caller chooses the value, so calling twice with the same Guid builds
            // two view models carrying the same identifier.
            services.AddSingleton<CreateSavableViewModel<WorkspaceWindowViewModel>>(services => guid => CreateWorkspaceWindowViewModel(services, guid));
            // Child factories also receive the parent view model. In the generic pair the child
            // type comes first and the parent second: a WorkspaceTabViewModel is built for a
            // WorkspaceManagerViewModel, and an InternalTabViewModel for a WorkspaceTabViewModel.
            services.AddSingleton<CreateSavableChildViewModel<WorkspaceTabViewModel, WorkspaceManagerViewModel>>(services => (parent, guid) => CreateWorkspaceTabItemViewModel(services, parent, guid));
            services.AddSingleton<CreateSavableChildViewModel<InternalTabViewModel, WorkspaceTabViewModel>>(services => (parent, guid) => CreateInternalTabViewModel(services, parent, guid));
            // Every panel factory from here on takes an InternalTabViewModel parent, except the
            // two configuration factories, whose parents are OrderBookViewModel and
            // ScreenerViewModel.
            services.AddSingleton<CreateChildViewModel<ChartViewModel, InternalTabViewModel>>(services => parent => CreateChartViewModel(services, parent));
            services.AddSingleton<CreateChildViewModel<OrderBookViewModel, InternalTabViewModel>>(services => parent => CreateOrderBookViewModel(services, parent));
            // A configuration child needs its already-built panel as an argument, so the order
            // book or screener view model must exist before its configuration view model can be
            // created.
            services.AddSingleton<CreateChildViewModel<OrderBookConfigurationViewModel, OrderBookViewModel>>(services => parent => CreateOrderBookConfigurationViewModel(services, parent));
            services.AddSingleton<CreateChildViewModel<ScreenerConfigurationViewModel, ScreenerViewModel>>(services => parent => CreateScreenerConfigurationViewModel(services, parent));
            services.AddSingleton<CreateChildViewModel<WatchlistViewModel, InternalTabViewModel>>(services => parent => CreateWatchlistViewModel(services, parent));
            services.AddSingleton<CreateChildViewModel<WalletViewModel, InternalTabViewModel>>(services => parent => CreateWalletViewModel(services, parent));
            services.AddSingleton<CreateChildViewModel<PositionsViewModel, InternalTabViewModel>>(services => parent => CreatePositionsViewModel(services, parent));
            services.AddSingleton<CreateChildViewModel<OrdersViewModel, InternalTabViewModel>>(services => parent => CreateOrdersViewModel(services, parent));
            services.AddSingleton<CreateChildViewModel<ScreenerViewModel, InternalTabViewModel>>(services => parent => CreateScreenerViewModel(services, parent));
            services.AddSingleton<CreateChildViewModel<AlertViewModel, InternalTabViewModel>>(services => parent => CreateAlertViewModel(services, parent));

            // One singleton renavigator per authentication-flow screen. Every renavigator the
            // Create methods request appears in this list; GetRequiredService throws
            // InvalidOperationException for any renavigator type left out, and it throws when the
            // delegate runs rather than at startup.
            services.AddSingleton<ViewModelDelegateRenavigator<LoginViewModel>>();
            services.AddSingleton<ViewModelDelegateRenavigator<LoggingViewModel>>();
            services.AddSingleton<ViewModelDelegateRenavigator<RegistrationViewModel>>();
            services.AddSingleton<ViewModelDelegateRenavigator<SendRestoreCodeViewModel>>();
            services.AddSingleton<ViewModelDelegateRenavigator<ChangePasswordViewModel>>();
            services.AddSingleton<ViewModelDelegateRenavigator<VerifyUserViewModel>>();
            services.AddSingleton<ViewModelDelegateRenavigator<VerifyRestoreCodeViewModel>>();
            services.AddSingleton<ViewModelDelegateRenavigator<InitializationViewModel>>();
        });
        return host;
    }


    /// <summary>
    /// Builds the login screen with named arguments, so their order does not have to match the
    /// constructor. The five renavigators lead to registration, sending a restore code, user
    /// verification, initialization and the logging screen. Each is the shared singleton instance,
    /// identical across calls.
    /// </summary>
    private static LoginViewModel CreateLoginViewModel(IServiceProvider services)
    {
        return new LoginViewModel(
            validator: services.GetRequiredService<IValidator<LoginViewModel>>(),
            globalNavigator: services.GetRequiredService<IGlobalNavigator>(),
            registerRenavigator: services.GetRequiredService<ViewModelDelegateRenavigator<RegistrationViewModel>>(),
            authenticator: services.GetRequiredService<IAuthenticator>(),
            changePasswordRenavigator: services.GetRequiredService<ViewModelDelegateRenavigator<SendRestoreCodeViewModel>>(),
            verifyRenavigator: services.GetRequiredService<ViewModelDelegateRenavigator<VerifyUserViewModel>>(),
            preloadRenavigator: services.GetRequiredService<ViewModelDelegateRenavigator<InitializationViewModel>>(),
            tryLoginRenavigator: services.GetRequiredService<ViewModelDelegateRenavigator<LoggingViewModel>>(),
            logger: services.GetRequiredService<ILogger<LoginViewModel>>(),
            LoginCommandLogger: services.GetRequiredService<ILogger<LoginCommand>>(),
            RenavigateCommandLogger: services.GetRequiredService<ILogger<RenavigateCommand>>()
            );
    }

    /// <summary>
    /// Registration hands off to VerifyUserViewModel, whose own factory routes back to
    /// LoginViewModel, so sign-up ends on the login screen.
    /// </summary>
    private static RegistrationViewModel CreateRegistrationViewModel(IServiceProvider services)
    {
        return new RegistrationViewModel(
            validator: services.GetRequiredService<IValidator<RegistrationViewModel>>(),
            authenticator: services.GetRequiredService<IAuthenticator>(),
            registrationRenavigator: services.GetRequiredService<ViewModelDelegateRenavigator<VerifyUserViewModel>>(),
            logger: services.GetRequiredService<ILogger<RegistrationViewModel>>(),
            registerCommandLogger: services.GetRequiredService<ILogger<RegisterCommand>>()
        );
    }

    /// <summary>
    /// Verification returns to LoginViewModel through the shared renavigator; separate loggers
    /// cover the verify command and the resend-registration-email command.
    /// </summary>
    private static VerifyUserViewModel CreateVerifyUserViewModel(IServiceProvider services)
    {
        return new VerifyUserViewModel(
            validator: services.GetRequiredService<IValidator<VerifyUserViewModel>>(),
            authenticator: services.GetRequiredService<IAuthenticator>(),
            verificationRenavigator: services.GetRequiredService<ViewModelDelegateRenavigator<LoginViewModel>>(),
            logger: services.GetRequiredService<ILogger<VerifyUserViewModel>>(),
            verifyCommandLogger: services.GetRequiredService<ILogger<VerifyUserCommand>>(),
            resendRegistrationCommandLogger: services.GetRequiredService<ILogger<ResendRegistrationEmailCommand>>()
        );
    }

    /// <summary>
    /// Backs CreateViewModel&lt;SendRestoreCodeViewModel&gt; and routes on to
    /// VerifyRestoreCodeViewModel. It is the first step of the chain SendRestoreCode,
    /// VerifyRestoreCode, ChangePassword and back to Login.
    /// </summary>
    private static SendRestoreCodeViewModel CreateChangePasswordEmailViewModel(IServiceProvider services)
    {
        return new SendRestoreCodeViewModel(
            validator: services.GetRequiredService<IValidator<SendRestoreCodeViewModel>>(),
            authenticator: services.GetRequiredService<IAuthenticator>(),
            changePasswordVerificationCodeRenavigator: services.GetRequiredService<ViewModelDelegateRenavigator<VerifyRestoreCodeViewModel>>(),
            logger: services.GetRequiredService<ILogger<SendRestoreCodeViewModel>>(),
            commandLogger: services.GetRequiredService<ILogger<SendRestoreCodeCommand>>());
    }

    /// <summary>
    /// Second step of the restore chain, routing to ChangePasswordViewModel; it gets one logger for
    /// the resend-code command and another for the verify-code command.
    /// </summary>
    private static VerifyRestoreCodeViewModel CreateChangePasswordVerificationCodeViewModel(IServiceProvider services)
    {
        return new VerifyRestoreCodeViewModel(
            validator: services.GetRequiredService<IValidator<VerifyRestoreCodeViewModel>>(),
            authenticator: services.GetRequiredService<IAuthenticator>(),
            changePasswordRenavigator: services.GetRequiredService<ViewModelDelegateRenavigator<ChangePasswordViewModel>>(),
            logger: services.GetRequiredService<ILogger<VerifyRestoreCodeViewModel>>(),
            sendCodeLogger: services.GetRequiredService<ILogger<ResendRestoreCodeCommand>>(),
            commandLogger: services.GetRequiredService<ILogger<VerifyRestoreCodeCommand>>()
           );
    }

    /// <summary>
    /// Final step of the restore chain; its renavigator returns to LoginViewModel, the same
    /// singleton VerifyUserViewModel uses.
    /// </summary>
    private static ChangePasswordViewModel CreateChangePasswordViewModel(IServiceProvider services)
    {
        return new ChangePasswordViewModel(
            validator: services.GetRequiredService<IValidator<ChangePasswordViewModel>>(),
            authenticator: services.GetRequiredService<IAuthenticator>(),
            renavigator: services.GetRequiredService<ViewModelDelegateRenavigator<LoginViewModel>>(),
            logger: services.GetRequiredService<ILogger<ChangePasswordViewModel>>(),
            commandLogger: services.GetRequiredService<ILogger<ChangePasswordCommand>>()
            );
    }

    /// <summary>
    /// Backs CreateViewModel&lt;InitializationViewModel&gt;. InitializationManager and
    /// WindowManager are resolved as concrete classes, so those exact types must be registered; an
    /// interface registration would not satisfy GetRequiredService here.
    /// </summary>
    private static InitializationViewModel CreatePreloadViewModel(IServiceProvider services)
    {
        return new InitializationViewModel(
            initializationManager: services.GetRequiredService<InitializationManager>(),
            windowManager: services.GetRequiredService<WindowManager>()
        );
    }

    /// <summary>
    /// Builds one workspace window for the given Guid. The services resolved here are shared
    /// wherever their lifetimes are singletons, and the Guid becomes the last constructor argument.
    /// </summary>
    private static WorkspaceWindowViewModel CreateWorkspaceWindowViewModel(IServiceProvider services, Guid guid)
    {
        var logger = services.GetRequiredService<ILogger<WorkspaceWindowViewModel>>();
        // Despite the variable name, this is the CreateSavableChildViewModel delegate for
        // WorkspaceTabViewModel. No tab exists until the window invokes it with a
        // WorkspaceManagerViewModel parent and a Guid.
        var workspaceManagerViewModel = services.GetRequiredService<CreateSavableChildViewModel<WorkspaceTabViewModel, WorkspaceManagerViewModel>>();
        var mainInterTabClient = services.GetRequiredService<MainInterTabClient>();
        var saveModel = services.GetRequiredService<ApplicationStateSaveModel>();
        var dockManager = services.GetRequiredService<IDockManagerService>();
        var config = services.GetRequiredService<AppConfiguration>();
        var sessionStatusWidget = services.GetRequiredService<SessionStatusViewModel>();
        var notificationManager = services.GetRequiredService<IHandlingNotificationManager>();
        var exchangeInfoService = services.GetRequiredService<ExchangeInfoService>();
        // Arguments are positional, so their order must follow the constructor signature, not the
        // order of the resolves above; here config comes third and guid last.
        return new WorkspaceWindowViewModel(logger, workspaceManagerViewModel, config, notificationManager, sessionStatusWidget, dockManager, exchangeInfoService, mainInterTabClient, saveModel, guid);
    }

    /// <summary>
    /// Delegates to the transient registration, so each call returns a new
    /// ApplicationConfigurationViewModel built by the container.
    /// </summary>
    private static ApplicationConfigurationViewModel CreateConfigurationViewModel(IServiceProvider services)
    {
        return services.GetRequiredService<ApplicationConfigurationViewModel>();
    }

    /// <summary>
    /// Same pattern one level down. The tab receives the InternalTabViewModel factory plus its own
    /// parent and Guid, so it creates its internal tabs lazily. LinkingService and
    /// ApplicationStateSaveModel are shared between tabs only if their registrations are
    /// singletons.
    /// </summary>
    private static WorkspaceTabViewModel CreateWorkspaceTabItemViewModel(IServiceProvider services, WorkspaceManagerViewModel parentViewModel, Guid guid)
    {
        var logger = services.GetRequiredService<ILogger<WorkspaceTabViewModel>>();
        var internalWorkspaceViewModel = services.GetRequiredService<CreateSavableChildViewModel<InternalTabViewModel, WorkspaceTabViewModel>>();
        var saveModel = services.GetRequiredService<ApplicationStateSaveModel>();
        var fullScreenManager = services.GetRequiredService<IFullScreenModeManager>();
        var linkingService = services.GetRequiredService<LinkingService>();
        return new WorkspaceTabViewModel(logger, internalWorkspaceViewModel, parentViewModel, saveModel, fullScreenManager, linkingService, guid);
    }

    /// <summary>
    /// Collects one child factory per panel type (chart, order book, watchlist, wallet, positions,
    /// orders, screener, alert) plus the paid-feature factory, and builds none of the panels
    /// itself. ILocalNavigator is resolved on every call, so its registered lifetime decides
    /// whether internal tabs share a navigator.
    /// </summary>
    private static InternalTabViewModel CreateInternalTabViewModel(IServiceProvider services, WorkspaceTabViewModel parent, Guid guid)
    {
        var localNavigator = services.GetRequiredService<ILocalNavigator>();
        var logger = services.GetRequiredService<ILogger<InternalTabViewModel>>();
        var chartTabItemViewModel = services.GetRequiredService<CreateChildViewModel<ChartViewModel, InternalTabViewModel>>();
        var orderBookViewModel = services.GetRequiredService<CreateChildViewModel<OrderBookViewModel, InternalTabViewModel>>();
        var watchlistViewModel = services.GetRequiredService<CreateChildViewModel<WatchlistViewModel, InternalTabViewModel>>();
        var walletViewModel = services.GetRequiredService<CreateChildViewModel<WalletViewModel, InternalTabViewModel>>();
        var positionsViewModel = services.GetRequiredService<CreateChildViewModel<PositionsViewModel, InternalTabViewModel>>();
        var ordersViewModel = services.GetRequiredService<CreateChildViewModel<OrdersViewModel, InternalTabViewModel>>();
        var screenerTabItemViewModel = services.GetRequiredService<CreateChildViewModel<ScreenerViewModel, InternalTabViewModel>>();
        var alertViewModel = services.GetRequiredService<CreateChildViewModel<AlertViewModel, InternalTabViewModel>>();
        var paidFeatureViewModel = services.GetRequiredService<CreateViewModel<PaidFeatureViewModel>>();
        var notificationManager = services.GetRequiredService<IHandlingNotificationManager>();
        var saveModel = services.GetRequiredService<ApplicationStateSaveModel>();
        var config = services.GetRequiredService<AppConfiguration>();
        // A positional call with sixteen arguments: the ten factories come after logger and
        // navigator, then the notifications, configuration, parent, saveModel and guid, in the
        // order the constructor expects.
        return new InternalTabViewModel(logger, localNavigator, chartTabItemViewModel, orderBookViewModel, watchlistViewModel, walletViewModel, positionsViewModel, ordersViewModel, screenerTabItemViewModel, alertViewModel, paidFeatureViewModel, notificationManager, config, parent, saveModel, guid);
    }

    /// <summary>
    /// Assembles DrawnFiguresSingleton from the correlation stream, configuration, heatmap factory,
    /// drawing data, auto-levels, paywall, funding and open-interest services.
    /// </summary>
    private static DrawnFiguresSingleton CreateDrawnFiguresSingleton(IServiceProvider services)
    {
        var k8StreamingService = services.GetRequiredService<BinanceBTCUSDTCorrelationService>();
        var config = services.GetRequiredService<AppConfiguration>();
        var heatmapServiceFactory = services.GetRequiredService<IHeatmapServiceFactory>();
        var drawingDataService = services.GetRequiredService<DrawingDataService>();
        var autoLevelsService = services.GetRequiredService<AutoLevelsService>();
        var paywall = services.GetRequiredService<IPaywall>();
        var fundingRateService = services.GetRequiredService<IFundingService>();
        // GetService returns null when IOpenInterestService has no registration, so the
        // constructor can receive a missing open-interest service instead of the call throwing;
        // the other seven lookups use GetRequiredService and throw.
        var openInterestService = services.GetService<IOpenInterestService>();
        return new DrawnFiguresSingleton(k8StreamingService, config, heatmapServiceFactory, drawingDataService, autoLevelsService, paywall, fundingRateService, openInterestService);
    }

    /// <summary>
    /// Resolves twenty-three services per chart and passes them positionally with the parent in the
    /// ninth of twenty-four slots. The chart takes DrawnFiguresSingleton straight from the
    /// container, and it gets ScreenerServiceChartAdapter, not the ScreenerService the screener
    /// configuration uses.
    /// </summary>
    private static ChartViewModel CreateChartViewModel(IServiceProvider services, InternalTabViewModel parentViewModel)
    {
        var exchangeInfoService = services.GetRequiredService<ExchangeInfoService>();
        var logger = services.GetRequiredService<ILogger<ChartViewModel>>();
        var chartAdapterLogger = services.GetRequiredService<ILogger<ChartAdapter>>();
        var notificationManager = services.GetRequiredService<IHandlingNotificationManager>();
        var drawingPanelLogger = services.GetRequiredService<ILogger<DrawingPanelViewModel>>();
        var exchangeChartServiceFactory = services.GetRequiredService<IExchangeChartServiceFactory>();
        var drawnFiguresSingleton = services.GetRequiredService<DrawnFiguresSingleton>();
        var configuration = services.GetRequiredService<AppConfiguration>();
        var k8StreamingService = services.GetRequiredService<BinanceBTCUSDTCorrelationService>();
        var symbolSearchHelper = services.GetRequiredService<SymbolSearchHelper>();
        var linkingService = services.GetRequiredService<LinkingService>();
        var drawingDataService = services.GetRequiredService<DrawingDataService>();
        var tradeService = services.GetRequiredService<TradeService>();
        var orderHistoryService = services.GetRequiredService<OrderHistoryService>();
        var positionHistoryService = services.GetRequiredService<PositionHistoryService>();
        var screenerService = services.GetRequiredService<ScreenerServiceChartAdapter>();
        var cursorNotificationManager = services.GetRequiredService<CursorNotificationManager>();
        var paywall = services.GetRequiredService<IPaywall>();
        var paywallAccessCoordinator = services.GetRequiredService<CreatePaywallAccessCoordinator>();
        var fundingRateService = services.GetRequiredService<IFundingService>();
        var exchangeAvailabilityService = services.GetRequiredService<ExchangeAvailabilityService>();
        var connectionsConfigurationService = services.GetRequiredService<ConnectionsConfigurationService>();
        var windowManager = services.GetRequiredService<WindowManager>();
        return new ChartViewModel(logger, drawingPanelLogger, chartAdapterLogger, windowManager, exchangeInfoService, k8StreamingService, orderHistoryService, positionHistoryService, parentViewModel, exchangeChartServiceFactory, drawnFiguresSingleton, configuration, symbolSearchHelper, linkingService, notificationManager, drawingDataService, screenerService, tradeService, paywall, paywallAccessCoordinator, cursorNotificationManager, exchangeAvailabilityService, fundingRateService, connectionsConfigurationService);
    }

    /// <summary>
    /// Twenty-two services plus the parent are passed positionally, with parent nineteenth and
    /// saveModel last. Unlike the chart, the order book takes AutoLevelsService, AnalyticsService
    /// and ApplicationStateSaveModel directly.
    /// </summary>
    private static OrderBookViewModel CreateOrderBookViewModel(IServiceProvider services, InternalTabViewModel parent)
    {
        var exchangeInfoService = services.GetRequiredService<ExchangeInfoService>();
        var exchangeConnectivityService = services.GetRequiredService<ExchangeConnectivityService>();
        var createExchangeOrderBookService = services.GetRequiredService<CreateExchangeOrderBookService>();
        var orderBookGeneratedPresetService = services.GetRequiredService<OrderBookGeneratedPresetService>();
        var drawingDataService = services.GetRequiredService<DrawingDataService>();
        var autoLevelsService = services.GetRequiredService<AutoLevelsService>();
        var logger = services.GetRequiredService<ILogger<OrderBookViewModel>>();
        var orderBookAdapterLogger = services.GetRequiredService<ILogger<OrderBookAdapter>>();
        var windowManager = services.GetRequiredService<WindowManager>();
        var orderBookFactory = services.GetRequiredService<OrderBookFactory>();
        var config = services.GetRequiredService<AppConfiguration>();
        var tradeService = services.GetRequiredService<TradeService>();
        var analyticsService = services.GetRequiredService<AnalyticsService>();
        var notificationManager = services.GetRequiredService<IHandlingNotificationManager>();
        var cursorNotificationManager = services.GetRequiredService<CursorNotificationManager>();
        var symbolSearchHelper = services.GetRequiredService<SymbolSearchHelper>();
        var linkingService = services.GetRequiredService<LinkingService>();
        var saveModel = services.GetRequiredService<ApplicationStateSaveModel>();
        var paywallAccessCoordinator = services.GetRequiredService<CreatePaywallAccessCoordinator>();
        var exchangeAvailabilityService = services.GetRequiredService<ExchangeAvailabilityService>();
        var connectionsConfigurationService = services.GetRequiredService<ConnectionsConfigurationService>();
        var fundingRateService = services.GetRequiredService<IFundingService>();
        return new OrderBookViewModel(logger, orderBookAdapterLogger, windowManager, config, createExchangeOrderBookService, paywallAccessCoordinator, orderBookGeneratedPresetService, drawingDataService, autoLevelsService, connectionsConfigurationService, tradeService, fundingRateService, orderBookFactory, analyticsService, exchangeInfoService, exchangeConnectivityService, notificationManager, cursorNotificationManager, parent, symbolSearchHelper, linkingService, exchangeAvailabilityService, saveModel);
    }

    /// <summary>
    /// Built for an existing OrderBookViewModel; only the logger, configuration and notifications
    /// come from the container, and parent is the third argument.
    /// </summary>
    private static OrderBookConfigurationViewModel CreateOrderBookConfigurationViewModel(IServiceProvider services, OrderBookViewModel parent)
    {
        var logger = services.GetRequiredService<ILogger<OrderBookConfigurationViewModel>>();
        var config = services.GetRequiredService<AppConfiguration>();
        var notificationManager = services.GetRequiredService<IHandlingNotificationManager>();
        return new OrderBookConfigurationViewModel(logger, config, parent, notificationManager);
    }

    /// <summary>
    /// Uses the plain ScreenerService, whereas ScreenerViewModel gets ScreenerServiceAdapter and
    /// the chart gets ScreenerServiceChartAdapter. It also takes OverlayClockSpeechService, with
    /// parent fifth of seven arguments.
    /// </summary>
    private static ScreenerConfigurationViewModel CreateScreenerConfigurationViewModel(IServiceProvider services, ScreenerViewModel parent)
    {
        var logger = services.GetRequiredService<ILogger<ScreenerConfigurationViewModel>>();
        var config = services.GetRequiredService<AppConfiguration>();
        var symbolSearchHelper = services.GetRequiredService<SymbolSearchHelper>();
        var screenerService = services.GetRequiredService<ScreenerService>();
        var notificationManager = services.GetRequiredService<IHandlingNotificationManager>();
        var overlayClockSpeechService = services.GetRequiredService<OverlayClockSpeechService>();
        return new ScreenerConfigurationViewModel(logger, config, symbolSearchHelper, screenerService, parent, notificationManager, overlayClockSpeechService);
    }

    /// <summary>
    /// Takes no parent because it backs a plain CreateViewModel delegate. Of the configuration view
    /// models constructed explicitly here, it is the only one that receives IPaywall.
    /// </summary>
    private static ChartConfigurationViewModel CreateChartConfigurationViewModel(IServiceProvider services)
    {
        var logger = services.GetRequiredService<ILogger<ChartConfigurationViewModel>>();
        var config = services.GetRequiredService<AppConfiguration>();
        var notificationManager = services.GetRequiredService<IHandlingNotificationManager>();
        var paywall = services.GetRequiredService<IPaywall>();
        return new ChartConfigurationViewModel(logger, config, notificationManager, paywall);
    }

    /// <summary>
    /// Passes a SpreadsheetAdapter logger, not an ILogger&lt;WatchlistViewModel&gt;, first, and the
    /// parent last among eleven positional arguments.
    /// </summary>
    private static WatchlistViewModel CreateWatchlistViewModel(IServiceProvider services, InternalTabViewModel parent)
    {
        var watchListManager = services.GetRequiredService<WatchlistManager>();
        var textSearchHelper = services.GetRequiredService<TextSearchHelper>();
        var spreadSheetLogger = services.GetRequiredService<ILogger<SpreadsheetAdapter>>();
        var config = services.GetRequiredService<AppConfiguration>();
        var notificationManager = services.GetRequiredService<IHandlingNotificationManager>();
        var cursorNotificationManager = services.GetRequiredService<CursorNotificationManager>();
        var exchangeInfoService = services.GetRequiredService<ExchangeInfoService>();
        var fundingRateService = services.GetRequiredService<IFundingService>();
        var linkingService = services.GetRequiredService<LinkingService>();
        var paywall = services.GetRequiredService<IPaywall>();
        return new WatchlistViewModel(spreadSheetLogger, config, watchListManager, linkingService, exchangeInfoService, paywall, textSearchHelper, notificationManager, cursorNotificationManager, fundingRateService, parent);
    }

    /// <summary>
    /// Wallet, positions and orders share one constructor shape, parent then TradeService, so all
    /// three panels read from the same TradeService registration.
    /// </summary>
    private static WalletViewModel CreateWalletViewModel(IServiceProvider services, InternalTabViewModel parent)
    {
        var tradeService = services.GetRequiredService<TradeService>();
        return new WalletViewModel(parent, tradeService);
    }

    private static PositionsViewModel CreatePositionsViewModel(IServiceProvider services, InternalTabViewModel parent)
    {
        var tradeService = services.GetRequiredService<TradeService>();
        var exchangeInfoService = services.GetRequiredService<ExchangeInfoService>();
        return new PositionsViewModel(parent, tradeService);
    }

    /// <summary>
    /// Alert panel: logger, configuration and notifications from the container, with the parent
    /// last.
    /// </summary>
    private static AlertViewModel CreateAlertViewModel(IServiceProvider services, InternalTabViewModel parent)
    {
        var logger = services.GetRequiredService<ILogger<AlertViewModel>>();
        var config = services.GetRequiredService<AppConfiguration>();
        var notificationManager = services.GetRequiredService<IHandlingNotificationManager>();
        return new AlertViewModel(logger, config, notificationManager, parent);
    }

    private static OrdersViewModel CreateOrdersViewModel(IServiceProvider services, InternalTabViewModel parent)
    {
        var tradeService = services.GetRequiredService<TradeService>();
        return new OrdersViewModel(parent, tradeService);
    }

    /// <summary>
    /// Screener panel with ScreenerServiceAdapter and the same WindowManager registration the chart
    /// and order book receive, plus the parent as the final argument.
    /// </summary>
    private static ScreenerViewModel CreateScreenerViewModel(IServiceProvider services, InternalTabViewModel parent)
    {
        var logger = services.GetRequiredService<ILogger<ScreenerViewModel>>();
        var windowManager = services.GetRequiredService<WindowManager>();
        var config = services.GetRequiredService<AppConfiguration>();
        var screenerService = services.GetRequiredService<ScreenerServiceAdapter>();
        var notificationManager = services.GetRequiredService<IHandlingNotificationManager>();
        return new ScreenerViewModel(logger, windowManager, config, screenerService, notificationManager, parent);
    }

}
