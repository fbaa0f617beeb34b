/*
 * Runs the application's startup sequence on a thread-pool task. It resolves services from the
 * dependency injection container and initializes them in a fixed order, raising
 * InitializationProgressed at four points. Before any service is touched, it hooks the
 * process-wide, WPF dispatcher and unobserved-task exception events once per manager instance, so
 * later faults are logged as critical. The first step that throws stops every remaining step, and
 * InitializeAsync logs the exception instead of rethrowing it. Four services start concurrently,
 * and trading is started early but awaited later.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.DependencyInjection;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Common;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Trading;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Watchlist;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Trading.Common;
using JalbeDex.DataAccessLayer.Services.CryptoServices.ExchangeInfo.Common;
using JalbeDex.DataAccessLayer.Services.ClusterServices;
using JalbeDex.ApplicationCore.Primitives.Enums.Initialization;
using JalbeDex.DataAccessLayer.Services.ConfigurationServices;
using JalbeDex.DataAccessLayer.Services.CryptoServices.OrderBook;
using JalbeDex.DataAccessLayer.SystemServices;
using InternetAvailabilityService = JalbeDex.DataAccessLayer.SystemServices.InternetAvailabilityService;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Indicators;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Trading.Analytics;
using JalbeDex.DataAccessLayer.SystemServices.ApplinkService;
using JalbeDex.DataAccessLayer.SystemServices.McpLocalHost.Hosting;
using JalbeDex.DataAccessLayer.Services.CryptoServices.JalbeDexServices.Screener;
using JalbeDex.ApplicationCore.Services;
using JalbeDex.ApplicationCore.Primitives.Interfaces.UserManager;

namespace JalbeDex.DataAccessLayer.Managers
{

    /// <summary>
    /// Manages asynchronous service initialization with progress reporting
    /// </summary>
    public class InitializationManager
    {
        /// <summary>
        /// Container that every step resolves from; several steps only resolve a service without
        /// calling anything on it, so constructing it is that step's whole effect.
        /// </summary>
        private readonly IServiceProvider _serviceProvider;
        private readonly ILogger _logger;
        /// <summary>
        /// Triggered each time the InitializationStep increments 
        /// </summary>
        public event InitializationProgressed? InitializationProgressed;
        /// <summary>
        /// Guarded by _lock and never reset, so repeated InitializeAsync calls on the same instance
        /// attach the exception handlers only once.
        /// </summary>
        private bool _exceptionHandlersRegistered;
        /// <summary>
        /// System.Threading.Lock, used here only through the C# lock statement.
        /// </summary>
        private readonly Lock _lock = new();

        public InitializationManager(
        IServiceProvider serviceProvider,
        ILogger<InitializationManager> logger)
        {
            _serviceProvider = serviceProvider;
            _logger = logger;
        }

        /// <summary>
        /// Initializes all registered services asynchronously
        /// </summary>
        public async Task InitializeAsync()
        {
            // Any exception from any step propagates here, so the steps after the failing one
            // never run.
            try
            {
                // Task.Run moves the whole sequence off the calling thread, so synchronous steps
                // such as ClusterPaths.CleanupAll do not block that thread; awaiting it unwraps
                // the inner task.
                await Task.Run(RunInitializationAsync);
            }
            catch (Exception ex)
            {
                // The exception is swallowed, so callers see normal completion and subscribers
                // never receive InitializationStep.Complete.
                _logger.LogError(ex, a.vk.걯겄());
            }
        }

        /// <summary>
        /// Manually initializes services in order
        /// </summary>
        private async Task InitializeServicesAsync()
        {
            // Registered first so faults raised by any later step, including fire-and-forget work,
            // reach the critical-level handlers.
            RegisterGlobalExceptionHandlers();

            _logger.LogInformation(a.vk.걯겋());
            await _serviceProvider.GetRequiredService<IPaywall>().Initialize();

            _logger.LogInformation(a.vk.걯것());
            ClusterPaths.CleanupAll();

            _logger.LogInformation(a.vk.걯갺());
            // Raised on whichever thread-pool thread is running the sequence, not the caller's
            // thread, so UI subscribers must marshal to their dispatcher themselves.
            InitializationProgressed?.Invoke(InitializationStep.BuildingCache);

            _logger.LogInformation(a.vk.걯겦());
            // Resolution only; no initialize method is called for this service.
            _serviceProvider.GetRequiredService<DeviceControlService>();

            _logger.LogInformation(a.vk.걯겢());

            _logger.LogInformation(a.vk.걯갹());
            await _serviceProvider.GetRequiredService<InternetAvailabilityService>().Initialize();

            _logger.LogInformation(a.vk.걯겸());

            _logger.LogInformation(a.vk.걯검());
            _serviceProvider.GetRequiredService<ExchangeTimeOffsetValidator>().Initialize();

            _logger.LogInformation(a.vk.걯걉());

            _logger.LogInformation(a.vk.걯걟());

            InitializationProgressed?.Invoke(InitializationStep.CheckingInternetAvailability);

            _logger.LogInformation(a.vk.걯겖());
            await _serviceProvider.GetRequiredService<RemoteEncryptionService>().Initialize();

            _logger.LogInformation(a.vk.걯걻());

            _logger.LogInformation(a.vk.걯걈());
            _serviceProvider.GetRequiredService<ExchangeOrderBookServiceInitializationHelper>();

            _logger.LogInformation(a.vk.걯겞());

            _logger.LogInformation(a.vk.걯겭());
            await _serviceProvider.GetRequiredService<ExchangeInfoService>()
                    .Initialize();

            _logger.LogInformation(a.vk.걯겮());

            _logger.LogInformation(a.vk.걯겅());
            await _serviceProvider.GetRequiredService<AppConfigurationManager>().Initialize();

            _logger.LogInformation(a.vk.걯걍());

            _logger.LogInformation(a.vk.걯걊());
            var connectivityService = _serviceProvider.GetRequiredService<ExchangeConnectivityService>();

            _logger.LogInformation(a.vk.걯걐());

            _logger.LogInformation(a.vk.걯걡());
            var watchlist = _serviceProvider.GetRequiredService<WatchlistManager>();

            _logger.LogInformation(a.vk.걯걱());

            _logger.LogInformation(a.vk.걯갿());
            var corrService = _serviceProvider.GetRequiredService<BinanceBTCUSDTCorrelationService>();

            _logger.LogInformation(a.vk.걯겚());

            _logger.LogInformation(a.vk.걯겵());
            var drawingDataService = _serviceProvider.GetRequiredService<DrawingDataService>();

            _logger.LogInformation(a.vk.걯걲());

            _logger.LogInformation(a.vk.걯걏());
            // All four initializations are started before any is awaited; if one faults, WhenAll
            // still waits for the others, and the await then rethrows the first exception.
            await Task.WhenAll(
                connectivityService.Initialize(),
                watchlist.Initialize(),
                corrService.Initialize(),
                drawingDataService.Initialize());

            _logger.LogInformation(a.vk.걯겳());

            _logger.LogInformation(a.vk.걯겣());
            // Resolved and started here, but its InitializeTask is awaited only after the
            // connections configuration and user profile steps, so those run before trading is
            // awaited.
            var tradeService = _serviceProvider.GetRequiredService<TradeService>();
            // The returned task is discarded; this step's outcome is observed only through
            // InitializeTask further down.
            _ = tradeService.Initialize();

            _logger.LogInformation(a.vk.걯걭());

            _logger.LogInformation(a.vk.걯갼());
            await _serviceProvider.GetRequiredService<ConnectionsConfigurationService>().Initialize();

            _logger.LogInformation(a.vk.걯겯());

            _logger.LogInformation(a.vk.걯걜());
            InitializationProgressed?.Invoke(InitializationStep.SettingUpTradingConfiguration);

            _logger.LogInformation(a.vk.걯거());
            await _serviceProvider.GetRequiredService<IUserProfileManager>().FetchAndUpdateCurrentUserProfile();

            _logger.LogInformation(a.vk.걯겧());

            _logger.LogInformation(a.vk.걯걼());
            // Any fault held by InitializeTask is rethrown here and aborts the screener, analytics
            // and local server steps that follow.
            await tradeService.InitializeTask;

            _logger.LogInformation(a.vk.걯겷());

            _logger.LogInformation(a.vk.걯걳());
            await _serviceProvider.GetRequiredService<ScreenerServiceAlertAdapter>().Initialize();

            _logger.LogInformation(a.vk.걯겶());

            _logger.LogInformation(a.vk.걯겱());
            await _serviceProvider.GetRequiredService<AnalyticsService>().Initialize();

            _logger.LogInformation(a.vk.걯겈());

            _logger.LogInformation(a.vk.걯걥());
            // Both local servers are only resolved, so whatever they do happens in their
            // construction.
            _serviceProvider.GetRequiredService<LocalIntegrationServer>();

            _logger.LogInformation(a.vk.걯걋());
            _serviceProvider.GetRequiredService<McpLocalServerHost>();

            _logger.LogInformation(a.vk.걯겙());
            // Reached only when every earlier step has completed without throwing.
            InitializationProgressed?.Invoke(InitializationStep.Complete);

            _logger.LogInformation(a.vk.걯겫());
        }

        /// <summary>
        /// The check-and-set happens inside the lock, so only the first caller goes on; the
        /// subscriptions themselves run outside it. This relies on
        /// System.Windows.Application.Current being set.
        /// </summary>
        private void RegisterGlobalExceptionHandlers()
        {
            lock (_lock)
            {
                if (_exceptionHandlersRegistered) return;
                _exceptionHandlersRegistered = true;
            }

            AppDomain.CurrentDomain.UnhandledException += OnUnhandledException;
            System.Windows.Application.Current.DispatcherUnhandledException += OnDispatcherUnhandledException;
            TaskScheduler.UnobservedTaskException += OnUnobservedTaskException;
        }

        /// <summary>
        /// Parameterless async wrapper handed to Task.Run.
        /// </summary>
        private async Task RunInitializationAsync()
        {
            await InitializeServicesAsync();
        }

        private void OnUnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // ExceptionObject is typed as object; if it is not an Exception, the as-cast yields
            // null and only the message is logged.
            _logger.LogCritical(e.ExceptionObject as Exception, a.vk.겒걛());
        }

        private void OnDispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            // e.Handled is left unchanged, so WPF's default handling of the exception still
            // follows the log entry.
            _logger.LogCritical(e.Exception, a.vk.겒겠());
        }

        private void OnUnobservedTaskException(object? sender, UnobservedTaskExceptionEventArgs e)
        {
            _logger.LogCritical(e.Exception, a.vk.겒겊());
            // Marking the exception observed keeps the runtime from escalating it where unobserved
            // task exceptions are configured to terminate the process.
            e.SetObserved();
        }
    }
}
