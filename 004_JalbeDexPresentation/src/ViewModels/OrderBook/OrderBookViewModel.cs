/*
 * Drives one order-book tab: it holds the selected currency pair, that pair's preset
 * configuration, leverage and trade permission, and connects the order-book control to a live
 * exchange feed. Selecting a pair resets the adapter and trade counter and loads a generated
 * preset. InitializePlot then tears down the previous feed, drawing and auto-level subscriptions
 * and connectivity measurement, and starts new ones for the pair. A one-slot SemaphoreSlim keeps
 * that work from interleaving with API-key changes. Leverage is edited locally, sent to the trade
 * service on CommitLeverage, and resynced from the cached pair and a 25-second refresh timer.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Microsoft.Extensions.Logging;
using JalbeDex.ApplicationCore.Configurations;
using JalbeDex.ApplicationCore.Helpers;
using JalbeDex.ApplicationCore.Primitives.Enums.Application;
using JalbeDex.ApplicationCore.Primitives.Enums.Configuration;
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using JalbeDex.ApplicationCore.Primitives.Interfaces;
using JalbeDex.ApplicationCore.Primitives.Interfaces.Notifications;
using JalbeDex.ApplicationCore.Primitives.Interfaces.OrderBook;
using JalbeDex.ApplicationCore.Primitives.Interfaces.Paywall;
using JalbeDex.ApplicationCore.Primitives.Interfaces.State;
using JalbeDex.ApplicationCore.Primitives.Interfaces.SystemServices;
using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using JalbeDex.ApplicationCore.Primitives.Models.Configuration.OrderBook.Preset;
using JalbeDex.ApplicationCore.Primitives.Models.Connectivity;
using JalbeDex.ApplicationCore.Primitives.Models.OrderBook;
using JalbeDex.ApplicationCore.Primitives.Models.SessionState;
using JalbeDex.ApplicationCore.Utilities;
using JalbeDex.DataAccessLayer.Services.ConfigurationServices;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Common;
using JalbeDex.DataAccessLayer.Services.CryptoServices.OrderBook;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Trading;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Trading.Analytics;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Trading.Common;
using JalbeDex.DataAccessLayer.Services.CryptoServices.ExchangeInfo.Common;
using JalbeDex.DataAccessLayer.SystemServices;
using JalbeDex.Presentation.Commands;
using JalbeDex.Presentation.Controls.OrderBook.OrderBookBase;
using JalbeDex.Presentation.SystemSpecific;
using JalbeDex.Presentation.ViewModels.Base;
using JalbeDex.Presentation.ViewModels.Main;

namespace JalbeDex.Presentation.ViewModels.OrderBook;

/// <summary>
/// Implements ISavableViewModel through Load and Save. Implements IPaywallAware with a
/// SetAccessAsync that does nothing; the paywall coordinator is created from this instance and the
/// same semaphore that guards InitializePlot.
/// </summary>
public class OrderBookViewModel : InstrumentViewModelBase, ISavableViewModel, IPaywallAware
{
    private readonly ILogger _logger;
    private readonly AppConfiguration _appConfiguration;
    private readonly ExchangeConnectivityService _exchangeConnectivityService;
    private readonly OrderBookFactory _orderBookFactory;
    private readonly CreateExchangeOrderBookService _createExchangeOrderBookService;
    private readonly DrawingDataService _drawingDataService;
    private readonly AutoLevelsService _autoLevelsService;
    private readonly ConnectionsConfigurationService _connectionsConfigurationService;
    private readonly PaywallAccessCoordinator _accessCoordinator;
    private IFullScreenModeManager FullScreenModeManager => Parent.FullScreenModeManager;
    private readonly TradeService _tradeService;
    /// <summary>
    /// _leverage is the value shown and edited in the UI. _committedLeverage is the last value sent
    /// to the exchange or seeded from the pair; CommitLeverage compares the two to skip repeat
    /// calls. Both start at 1, the lowest value the Leverage setter allows.
    /// </summary>
    private int _leverage = 1;
    private int _committedLeverage = 1;
    /// <summary>
    /// The running exchange feed for the current pair. InitializePlot clears and disposes the
    /// previous one before it creates the next.
    /// </summary>
    private ExchangeOrderBookService _currentExchangeOrderBookService;
    /// <summary>
    /// Both connectivity fields start as the shared ConnectivityEntity.Instance placeholder and are
    /// set back to it whenever InitializePlot runs with no pair selected.
    /// </summary>
    private ConnectivityEntity _connectivityEntity = ConnectivityEntity.Instance;
    private ConnectivityEntity _outgoingConnectivityEntity = ConnectivityEntity.Instance;

    public OrderBookViewModel(
        ILogger<OrderBookViewModel> logger,
        ILogger<OrderBookAdapter> adapterLogger,
        IWindowManager windowManager,
        AppConfiguration appConfiguration,
        CreateExchangeOrderBookService createExchangeOrderBookService,
        CreatePaywallAccessCoordinator createPaywallAccessCoordinator,
        OrderBookGeneratedPresetService orderBookGeneratedPresetService,
        DrawingDataService drawingDataService,
        AutoLevelsService autoLevelsService,
        ConnectionsConfigurationService connectionsConfigurationService,
        TradeService tradeService,
        IFundingService fundingService,
        OrderBookFactory orderBookFactory,
        AnalyticsService analyticsService,
        ExchangeInfoService exchangeInfoService,
        ExchangeConnectivityService exchangeConnectivityService,
        IHandlingNotificationManager notificationManager,
        CursorNotificationManager cursorNotificationManager,
        InternalTabViewModel parent,
        SymbolSearchHelper symbolSearchHelper,
        LinkingService linkingService,
        ExchangeAvailabilityService exchangeAvailabilityService,
        ApplicationStateSaveModel applicationStateSaveModel) : base(exchangeInfoService, linkingService,
        exchangeAvailabilityService, symbolSearchHelper, parent, drawingDataService)
    {
        _logger = logger;
        _appConfiguration = appConfiguration;
        _tradeService = tradeService;
        ApplicationStateSaveModel = applicationStateSaveModel;
        CursorNotificationManager = cursorNotificationManager;
        // The adapter must exist before the profit and quantity-picker view models, because both
        // take it in their constructors and work on it.
        OrderBookAdapter = new OrderBookAdapter(adapterLogger, appConfiguration,
            connectionsConfigurationService, tradeService, analyticsService, drawingDataService,
            notificationManager, cursorNotificationManager, fundingService);
        OrderBookProfitViewModel = new OrderBookProfitViewModel(OrderBookAdapter);
        OrderBookQuantityPickerViewModel = new OrderBookQuantityPickerViewModel(OrderBookAdapter);

        _createExchangeOrderBookService = createExchangeOrderBookService;
        _orderBookGeneratedPresetService = orderBookGeneratedPresetService;
        _drawingDataService = drawingDataService;
        _autoLevelsService = autoLevelsService;
        _connectionsConfigurationService = connectionsConfigurationService;
        _orderBookFactory = orderBookFactory;
        _exchangeConnectivityService = exchangeConnectivityService;
        // Both window commands stay disabled while the selection is the
        // CurrencyPairDefaults.Instance placeholder, that is, while no real pair is chosen.
        ConfigurationClickedCommand = new RelayCommand(_ => windowManager.ShowOrderBookConfigurationWindow(this),
            _ => !Equals(SelectedCurrencyPair, CurrencyPairDefaults.Instance));
        OpenChartClickedCommand = new RelayCommand(_ => windowManager.ShowOrderBookChartWindow(this),
            _ => !Equals(SelectedCurrencyPair, CurrencyPairDefaults.Instance));

        #region OrderBookAdapter

        // Full-screen state is keyed by the parent tab's Guid; Dispose removes the same key from
        // the manager.
        OrderBookAdapter.ToggleFullScreenModeCommand = new RelayCommand(eventObject =>
        {
            FullScreenModeManager.ToggleFullScreenMode(Parent.Guid);
        });
        OrderBookAdapter.ToggleSymbolSearchCommand = new RelayCommand(eventObject =>
        {
            SymbolSearchHelper.IsSymbolSearchOpened = true;
        });
        OrderBookAdapter.TriggerAutoLinkCommand = new RelayCommand(_ =>
        {
            ChangeAutoLinkedModel();
        });
        OrderBookAdapter.SetOfAggregatedExchangesCommand = new RelayCommand(_ =>
        {
            // The pair is captured before Task.Run so that the background lookup uses the pair
            // selected at click time, even if the selection changes before the task runs.
            var selectedCurrencyPair = SelectedCurrencyPair;
            _ = Task.Run(() =>
            {
                if (selectedCurrencyPair == CurrencyPairDefaults.Instance)
                {
                    return;
                }

                var exchangesByPair = ExchangeInfoService.GetAllExchangesByCurrencyPair(selectedCurrencyPair);
                // The exchange lookup runs off the UI thread, and its result goes three parents
                // up, where a set of every exchange listing the pair is created under the pair's
                // display symbol.
                Parent.Parent.Parent.CreateSetOfAllExchangesByPair(selectedCurrencyPair.DisplaySymbol, exchangesByPair);
            });
        });
        // Same flow as the aggregated-exchanges command, but the pair comes from the command
        // parameter; any parameter that is not a CurrencyPair is ignored.
        SymbolSearchHelper.OpenSetForPairCommand = new RelayCommand(obj =>
        {
            if (obj is not CurrencyPair selectedCurrencyPair)
            {
                return;
            }

            _ = Task.Run(() =>
            {
                if (selectedCurrencyPair == CurrencyPairDefaults.Instance)
                {
                    return;
                }

                var exchangesByPair = ExchangeInfoService.GetAllExchangesByCurrencyPair(selectedCurrencyPair);
                Parent.Parent.Parent.CreateSetOfAllExchangesByPair(selectedCurrencyPair.DisplaySymbol, exchangesByPair);
            });
        });

        OrderBookAdapter.ChangeBaseValueModifierCommand = new RelayCommand(eventObject =>
        {
            if (eventObject is not int increasableStepCount || PresetConfiguration == null)
            {
                return;
            }

            // The step count times the configured step gives the change. A positive change that
            // exceeds the current multiplier replaces it instead of being added. Example: step 5
            // and count 2 give 10; a multiplier of 3 becomes 10, not 13, and a multiplier of 20
            // becomes 30. Zero or negative changes are always added.
            var totalDelta = 
                increasableStepCount * _appConfiguration.OrderBookGenericConfiguration.BaseValueMultiplierChangeStep;

            if (totalDelta > 0 && PresetConfiguration.BaseValueMultiplierPercent < totalDelta)
            {
                PresetConfiguration.BaseValueMultiplierPercent = totalDelta;
            }
            else
            {
                PresetConfiguration.BaseValueMultiplierPercent += totalDelta;
            }

        });
        OrderBookAdapter.ChangeBaseValueCommand = new RelayCommand(eventObject =>
        {
            if (eventObject is not int increasableStepCount || PresetConfiguration == null)
            {
                return;
            }

            // Same rule as the multiplier command, applied to BaseValue. Example: step 100 and
            // count 1 give 100; a base value of 40 jumps to 100, and a base value of 250 becomes
            // 350.
            var totalDelta = increasableStepCount * _appConfiguration.OrderBookGenericConfiguration.BaseValueChangeStep;

            if (totalDelta > 0 && PresetConfiguration.BaseValue < totalDelta)
            {
                PresetConfiguration.BaseValue = totalDelta;
            }
            else
            {
                PresetConfiguration.BaseValue += totalDelta;
            }
        });
        OrderBookAdapter.ChangeTrailingStopCallbackRateCommand = new RelayCommand(eventObject =>
        {
            if (eventObject is not int increasableStepCount)
            {
                return;
            }

            // This and the two commands below write to the app-wide OrderBookGenericConfiguration,
            // not to this pair's preset.
            var orderBookGenericConfiguration = _appConfiguration.OrderBookGenericConfiguration;
            var totalDelta =
                increasableStepCount * orderBookGenericConfiguration.TrailingStopCallbackRateChangeStep;

            var newValue = orderBookGenericConfiguration.TrailingStopCallbackRatePercent + totalDelta;
            // The callback rate is kept between 0.1 and 10 percent. Example: a rate of 9.8 with a
            // step of 0.5 and a count of 1 gives 10.3, which is stored as 10.
            newValue = Math.Clamp(newValue, 0.1m, 10m);

            orderBookGenericConfiguration.TrailingStopCallbackRatePercent = newValue;
        });
        OrderBookAdapter.ChangeAutoTakeProfitRangeCommand = new RelayCommand(eventObject =>
        {
            if (eventObject is not int increasableStepCount)
            {
                return;
            }

            var orderBookGenericConfiguration = _appConfiguration.OrderBookGenericConfiguration;
            var totalDelta =
                increasableStepCount * orderBookGenericConfiguration.AutoTpRangeChangeStep;

            var newValue = orderBookGenericConfiguration.AutoTpRangePercent + totalDelta;
            // The take-profit range is clamped to 0–100 percent. Example: 98 plus 2 × 2 gives 102,
            // which is stored as 100.
            newValue = Math.Clamp(newValue, 0m, 100m);

            orderBookGenericConfiguration.AutoTpRangePercent = newValue;
        });
        OrderBookAdapter.ChangeAutoStopLossRangeCommand = new RelayCommand(eventObject =>
        {
            if (eventObject is not int increasableStepCount)
            {
                return;
            }

            var orderBookGenericConfiguration = _appConfiguration.OrderBookGenericConfiguration;
            var totalDelta =
                increasableStepCount * orderBookGenericConfiguration.AutoSlRangeChangeStep;

            var newValue = orderBookGenericConfiguration.AutoSlRangePercent + totalDelta;
            // The stop-loss range uses the same 0–100 percent clamp as the take-profit range.
            newValue = Math.Clamp(newValue, 0m, 100m);

            orderBookGenericConfiguration.AutoSlRangePercent = newValue;
        });

        #endregion

        // Both subscriptions are removed again in Dispose.
        _orderBookFactory.OrderBookShouldReinitialize += OnOrderBookShouldReinitialize;
        _connectionsConfigurationService.ActiveApiKeyChanged += OnActiveApiKeyChanged;
        _accessCoordinator = createPaywallAccessCoordinator(this, _initSemaphoreSlim);
        
        // Leverage refresh timer
        _leverageRefreshTimer = new Timer(OnLeverageRefreshTimerTick, null, LeverageRefreshInterval, LeverageRefreshInterval); 
    }

    public ICommand ConfigurationClickedCommand { get; }
    public ICommand OpenChartClickedCommand { get; }
    /// <summary>
    /// Opens a detached chart tab for the current pair through the grandparent tab container.
    /// </summary>
    public InternalTabViewModel CreateDetachedChartTab()
    {
        return Parent.Parent.CreateDetachedTab(InternalTabContentType.Chart, SelectedCurrencyPair);
    }

    public OrderBookAdapter OrderBookAdapter { get; init; }
    
    public OrderBookProfitViewModel OrderBookProfitViewModel { get; private set; }
    
    public OrderBookQuantityPickerViewModel OrderBookQuantityPickerViewModel { get; private set; }
    public ICursorNotificationManager CursorNotificationManager { get; init; }

    public bool IsOrderBookVisible
    {
        get => GetProperty(ref _isOrderBookVisible);
        set => SetProperty(ref _isOrderBookVisible, value);
    }

    public bool IsPlotInitializing
    {
        get => GetProperty(ref _isPlotInitializing);
        set => SetProperty(ref _isPlotInitializing, value);
    }

    public OrderBookPresetConfigurationModel PresetConfiguration
    {
        get => _presetConfiguration;
        set
        {
            // The old preset's WasRemoved handler is detached before the new one is assigned, so a
            // preset that has been replaced can no longer trigger a reload.
            if (_presetConfiguration != null)
            {
                _presetConfiguration.WasRemoved -= PresetConfigurationOnWasRemoved;
            }

            // A null preset, used when no pair is selected, updates only the field. A real preset
            // is pushed into the adapter and quantity picker and gets its WasRemoved hooked.
            SetNotNullableProperty(ref _presetConfiguration, value, () =>
            {
                if (value == null)
                {
                    return;
                }

                OrderBookAdapter.OrderBookPresetConfiguration = value;
                OrderBookQuantityPickerViewModel.OrderBookTradeQuantities = value.OrderBookTradeQuantities;
                value.WasRemoved += PresetConfigurationOnWasRemoved;
            });
        }
    }

    #region Leverage

    public int Leverage
    {
        get => _leverage;
        set
        {
            // The input is clamped to the range 1 to LeverageMaximum. Example: with a maximum of
            // 50, 80 becomes 50 and 0 becomes 1. The setter does not call the exchange;
            // CommitLeverage does that.
            var clamped = Math.Clamp(value, 1, LeverageMaximum);
            if (_leverage == clamped)
            {
                return;
            }

            _leverage = clamped;
            OnPropertyChanged(nameof(Leverage));
            OnPropertyChanged(nameof(LeverageDisplay));
            // The pair's cached Leverage is written only for futures pairs. If the pair raises
            // PropertyChanged for this, OnLeverageSubscribedPairPropertyChanged sees it already
            // equals _leverage and returns.
            if (IsLeverageAvailable && SelectedCurrencyPair.Leverage != clamped)
            {
                SelectedCurrencyPair.Leverage = clamped;
            }
        }
    }

    public string LeverageDisplay => $"x{_leverage}";

    /// <summary>
    /// With no pair selected the ceiling is 125. Otherwise it is the pair's MaxLeverage, floored at
    /// 1, so a pair that reports 0 still allows x1.
    /// </summary>
    public int LeverageMaximum => SelectedCurrencyPair == CurrencyPairDefaults.Instance
        ? 125
        : Math.Max(1, SelectedCurrencyPair.MaxLeverage);

    public bool IsLeverageAvailable => SelectedCurrencyPair != CurrencyPairDefaults.Instance
                                       && SelectedCurrencyPair.MarketType == MarketType.Futures;

    /// <summary>
    /// Sends the edited leverage only when it differs from the last committed value and the pair is
    /// a futures pair. _committedLeverage is updated before the asynchronous call, so a second
    /// commit of the same value is skipped even while the first is still pending. Example:
    /// committed 10 and edited 20 calls ApplyLeverage(20); a repeat commit at 20 returns at once.
    /// </summary>
    public void CommitLeverage()
    {
        if (_committedLeverage == _leverage)
        {
            return;
        }

        if (!IsLeverageAvailable)
        {
            return;
        }

        _committedLeverage = _leverage;
        ApplyLeverage(_leverage);
    }

    private void ApplyLeverage(int leverage)
    {
        // The pair is captured and checked again here. The exchange call runs off the main thread,
        // and CommitLeverage returns without waiting for it.
        var pair = SelectedCurrencyPair;
        if (pair == CurrencyPairDefaults.Instance || pair.MarketType != MarketType.Futures)
        {
            return;
        }

        Executor.AvoidMainThread(async () => { await _tradeService.ChangeLeverage(pair, leverage); });
    }

    /// <summary>
    /// Detaches from the previous pair before attaching to the current one, so at most one pair
    /// feeds leverage changes into this view model. The placeholder pair is never subscribed.
    /// </summary>
    private void ResubscribeToPairLeverage()
    {
        if (_leverageSubscribedPair != null)
        {
            _leverageSubscribedPair.PropertyChanged -= OnLeverageSubscribedPairPropertyChanged;
        }

        var pair = SelectedCurrencyPair;
        _leverageSubscribedPair = pair == CurrencyPairDefaults.Instance ? null : pair;
        if (_leverageSubscribedPair != null)
        {
            _leverageSubscribedPair.PropertyChanged += OnLeverageSubscribedPairPropertyChanged;
        }
    }

    private void OnLeverageSubscribedPairPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        // A Leverage change on the pair reseeds the local value unless the two already match. A
        // MaxLeverage change only refreshes the LeverageMaximum binding.
        if (e.PropertyName == nameof(CurrencyPair.Leverage))
        {
            if (sender is CurrencyPair pair && pair.Leverage == _leverage)
            {
                return;
            }

            SeedLeverageFromPair();
        }
        else if (e.PropertyName == nameof(CurrencyPair.MaxLeverage))
        {
            OnPropertyChanged(nameof(LeverageMaximum));
        }
    }

    /// <summary>
    /// Repopulates <see cref="Leverage"/> and <see cref="_committedLeverage"/> from the
    /// locally cached <see cref="CurrencyPair"/> without hitting the exchange.
    /// </summary>
    private void SeedLeverageFromPair()
    {
        var pair = SelectedCurrencyPair;
        // A cached leverage of 0 or less becomes 1. Example: a pair with Leverage 0 seeds x1.
        var seed = pair == CurrencyPairDefaults.Instance
            ? 1
            : Math.Max(pair.Leverage, 1);
        if (_leverage != seed)
        {
            _leverage = seed;
            OnPropertyChanged(nameof(Leverage));
            OnPropertyChanged(nameof(LeverageDisplay));
        }

        // The committed value is set to the seed as well, so a CommitLeverage call with no edit in
        // between does nothing.
        _committedLeverage = seed;

        // These two properties depend on the selected pair rather than on _leverage, so they are
        // raised even when the value did not change.
        OnPropertyChanged(nameof(IsLeverageAvailable));
        OnPropertyChanged(nameof(LeverageMaximum));
    }

    // Re-queries the exchange for a fresh leverage reading
    private void TryRefreshLeverageFromExchange()
    {
        var pair = SelectedCurrencyPair;
        if (pair == CurrencyPairDefaults.Instance || pair.MarketType != MarketType.Futures)
        {
            return;
        }

        // Only futures pairs are refreshed, and this method returns without waiting for the task
        // from RefreshLeverageAsync.
        _tradeService.RefreshLeverageAsync(pair);
    }

    /// <summary>
    /// Runs on a thread-pool thread every 25 seconds, starting from construction. Ticks that arrive
    /// while no futures pair is selected do nothing.
    /// </summary>
    private void OnLeverageRefreshTimerTick(object? state)
    {
        TryRefreshLeverageFromExchange();
    }

    #endregion

    #region Other

    public ConnectivityEntity ConnectivityEntity
    {
        get => GetProperty(ref _connectivityEntity)!;
        set => SetProperty(ref _connectivityEntity, value);
    }

    public ConnectivityEntity OutgoingConnectivityEntity
    {
        get => GetProperty(ref _outgoingConnectivityEntity)!;
        set => SetProperty(ref _outgoingConnectivityEntity, value);
    }

    /// <summary>
    /// The lock guards the batch queue and the running sum. The last-publish tick and the trailing
    /// flag use Interlocked because PublishTradeCounter runs outside the lock, from both stream and
    /// timer threads.
    /// </summary>
    private readonly Lock _tradeCounterLock = new();
    private readonly Queue<(long Tick, int Count)> _tradeCounterBatches = new();
    /// <summary>
    /// At 66 ms between publishes, the UI sees at most about 15 counter updates per second.
    /// </summary>
    private const int TradeCounterMinPublishIntervalMs = 66;
    private int _tradeCounterSum;
    private Timer? _tradeCounterTimer;
    private long _tradeCounterLastPublishTickMs;
    /// <summary>
    /// Holds 0 or 1. CompareExchange on it lets only one caller at a time schedule the delayed
    /// trailing publish.
    /// </summary>
    private int _tradeCounterTrailingPublishScheduled;
    private int _tradeCounterValue;

    public int TradeCounterValue
    {
        get => _tradeCounterValue;
        private set => SetProperty(ref _tradeCounterValue, value);
    }

    // Fires on every trade batch the stream delivers
    private void OnTradeBatchReceived(object? sender, int count)
    {
        // Each batch is stored with its arrival tick, and the sum and eviction are updated under
        // the lock. Publishing happens after the lock is released.
        var nowMs = Environment.TickCount64;
        lock (_tradeCounterLock)
        {
            _tradeCounterBatches.Enqueue((nowMs, count));
            _tradeCounterSum += count;
            EvictExpiredTradeBatches(nowMs);
        }

        PublishTradeCounter();
    }

    // Fires once per second to wake the IDLE case
    private void OnTradeCounterTimerTick(object? state)
    {
        // When trades stop arriving, nothing else evicts old batches; this once-a-second tick lets
        // the shown count fall back toward zero.
        var nowMs = Environment.TickCount64;
        lock (_tradeCounterLock)
        {
            EvictExpiredTradeBatches(nowMs);
        }

        PublishTradeCounter();
    }

    private void EvictExpiredTradeBatches(long nowMs)
    {
        // The window is TradeCounterSeconds, floored at one second. Example: 3 seconds at now =
        // 100000 ms gives a cutoff of 97000. Batches stamped before 97000 are removed and their
        // counts subtracted. The queue is in arrival order, so eviction stops at the first batch
        // inside the window.
        var windowMs = Math.Max(1, OrderBookAdapter.GenericConfiguration.TradeCounterSeconds) * 1000L;
        var cutoffMs = nowMs - windowMs;
        while (_tradeCounterBatches.Count > 0 && _tradeCounterBatches.Peek().Tick < cutoffMs)
        {
            var evicted =  _tradeCounterBatches.Dequeue();
            _tradeCounterSum -= evicted.Count;
        }

        // The sum is floored at zero.
        if (_tradeCounterSum < 0)
        {
            _tradeCounterSum = 0;
        }
    }

    private void PublishTradeCounter()
    {
        var nowMs = Environment.TickCount64;
        // Environment.TickCount64 gives monotonic milliseconds, so elapsed time is not affected by
        // wall-clock changes.
        var elapsedMs = nowMs - Interlocked.Read(ref _tradeCounterLastPublishTickMs);

        // If 66 ms have passed since the last publish, the counter is published at once. Otherwise
        // a single trailing publish is scheduled for the remaining time, so the last value of a
        // burst still reaches the UI.
        if (elapsedMs >= TradeCounterMinPublishIntervalMs)
        {
            Interlocked.Exchange(ref _tradeCounterLastPublishTickMs, nowMs);
            DispatchTradeCounter();
            return;
        }

        if (Interlocked.CompareExchange(ref _tradeCounterTrailingPublishScheduled, 1, 0) != 0)
        {
            return;
        }

        // Example: last publish at 1000 and now 1040 give 40 ms elapsed, so a trailing publish
        // runs about 26 ms later. Calls in between return at the flag check. The trailing publish
        // reads the sum when it runs, so it includes batches that arrived during the delay.
        var delay = (int)(TradeCounterMinPublishIntervalMs - elapsedMs);
        _ = Task.Delay(delay).ContinueWith(_ =>
        {
            Interlocked.Exchange(ref _tradeCounterLastPublishTickMs, Environment.TickCount64);
            Interlocked.Exchange(ref _tradeCounterTrailingPublishScheduled, 0);
            DispatchTradeCounter();
        });
    }

    private void DispatchTradeCounter()
    {
        int sum;
        lock (_tradeCounterLock)
        {
            // The sum is copied under the lock and then assigned on the main thread, because
            // TradeCounterValue raises a change notification.
            sum = _tradeCounterSum;
        }

        Executor.UseMainThread(() => TradeCounterValue = sum);
    }

    /// <summary>
    /// Called on every pair change so that counts from the previous pair do not carry over. The
    /// following publish brings the display to 0, subject to the same throttle.
    /// </summary>
    private void ResetTradeCounter()
    {
        lock (_tradeCounterLock)
        {
            _tradeCounterBatches.Clear();
            _tradeCounterSum = 0;
        }

        PublishTradeCounter();
    }

    #endregion

    /// <summary>
    /// When the preset in use is removed, the generated preset for the current pair replaces it.
    /// With no pair selected, the removed preset stays assigned.
    /// </summary>
    private void PresetConfigurationOnWasRemoved()
    {
        if (SelectedCurrencyPair != CurrencyPairDefaults.Instance)
        {
            PresetConfiguration = _orderBookGeneratedPresetService.GetPresetModel(SelectedCurrencyPair);
        }
    }

    /// <summary>
    /// Pair changes are never refused by this view model.
    /// </summary>
    protected override bool CanChangeCurrencyPair(CurrencyPair currencyPair)
    {
        return true;
    }

    protected override void OnSelectedCurrencyPairSetAction(CurrencyPair currencyPair)
    {
        // The counter and adapter are reset, and the new preset is assigned, before InitializePlot
        // is started for the new pair.
        ResetTradeCounter();
        OrderBookAdapter.Reset(currencyPair);
        if (currencyPair != CurrencyPairDefaults.Instance)
        {
            var presetConfigurationModel = _orderBookGeneratedPresetService.GetPresetModel(currencyPair);
            PresetConfiguration = presetConfigurationModel;
            // LockedMarketType is updated only for real pairs, so selecting the placeholder keeps
            // the previous market type.
            LockedMarketType = currencyPair.MarketType;
        }
        else
        {
            PresetConfiguration = null;
        }

        UpdateTitle();
        // Here we re-initialize order book on symbol change.
        InitializePlot();
        // InitializePlot's task is not awaited, so the title and the leverage steps below run
        // while the feed may still be starting.
        OnPropertyChanged(nameof(SelectedCurrencyPairTitle));
        ResubscribeToPairLeverage();
        // The cached leverage is shown right away, and a fresh reading is then requested from the
        // exchange in the background.
        SeedLeverageFromPair();
        TryRefreshLeverageFromExchange();
    }

    protected override void UpdateTitle()
    {
        Parent.UpdateTitle(this);
    }

    public void Load()
    {
        // Restore order: locked exchange, symbol search state, then the pair. If the pair loads,
        // it is set through SetCurrencyPairField, the adapter is reset, and the preset is looked
        // up together with the saved ContentRelatedGuid so a custom preset saved by Save comes
        // back.
        var state = Parent.InternalTabSaveModel;

        SetLockedExchangeField(state.LockedExchange);

        SymbolSearchHelper.LoadState(state.PairSearchState);

        var requestedPair = state.CurrencyPair;
        var loaded = TryLoadCurrencyPair(state.CurrencyPair, out var currencyPair);
        if (loaded)
        {
            SetCurrencyPairField(currencyPair);

            OrderBookAdapter.Reset(currencyPair);

            PresetConfiguration =
                _orderBookGeneratedPresetService.GetPresetModel(SelectedCurrencyPair, state.ContentRelatedGuid);
        }

        // The book state is found by the tab's Guid in the shared save model, or created empty.
        // Its pair points at the loaded pair, or at the requested pair when loading failed, so the
        // saved state keeps naming the pair that was asked for.
        var orderBookStateSaveModel =
            ApplicationStateSaveModel.OrderBookStateSaveModels.Find(model => model.Guid == state.Guid) ??
            new OrderBookStateSaveModel(state.Guid);
        if (loaded)
        {
            orderBookStateSaveModel.CurrencyPair = currencyPair.ToCurrencyPairKey;
        }
        else if (requestedPair != null)
        {
            orderBookStateSaveModel.CurrencyPair = requestedPair.ToCurrencyPairKey;
        }

        // Held until InitializePlot attaches a control, which then receives this state through
        // Load. If no control ever attaches, Save writes this same object back.
        _orderBookStateSaveModel = orderBookStateSaveModel;
        // Re-seating SelectedCurrencyPair may have subscribed to a new
        // cached instance. Also pull a fresh leverage reading in the background:
        // the cached value is just a placeholder until the GET returns
        ResubscribeToPairLeverage();
        SeedLeverageFromPair();
        TryRefreshLeverageFromExchange();
    }

    public void Save()
    {
        var state = Parent.InternalTabSaveModel;
        // With a pair selected, its display symbol, exchange and market are saved. Otherwise a
        // pending RequestedCurrencyPair is saved instead, so the next Load tries it again. With
        // neither, null is stored.
        state.CurrencyPair = SelectedCurrencyPair != CurrencyPairDefaults.Instance
            ? new CurrencyPairBase
            {
                Symbol = SelectedCurrencyPair.DisplaySymbol,
                ExchangeType = SelectedCurrencyPair.ExchangeType,
                MarketType = SelectedCurrencyPair.MarketType
            }
            : RequestedCurrencyPair.HasValue
                ? new CurrencyPairBase
                {
                    Symbol = RequestedCurrencyPair.Value.Symbol,
                    ExchangeType = RequestedCurrencyPair.Value.ExchangeType,
                    MarketType = RequestedCurrencyPair.Value.MarketType
                }
                : null;
        state.PairSearchState = SymbolSearchHelper.GetState();
        // Only a custom preset's Guid is saved; generated presets are looked up again from the
        // pair on Load.
        state.ContentRelatedGuid = PresetConfiguration?.Type == OrderBookPresetType.Custom
            ? PresetConfiguration.Guid
            : null;

        OrderBookStateSaveModel orderBookStateSaveModel;
        // An attached control writes its current state into a new model. Without one, the state
        // read in Load is passed back unchanged, so a tab whose control never attached keeps its
        // saved book state.
        if (_orderBookControl != null)
        {
            orderBookStateSaveModel = new OrderBookStateSaveModel(state.Guid);
            _orderBookControl.Save(orderBookStateSaveModel);
            ApplicationStateSaveModel.OrderBookStateSaveModels.Add(orderBookStateSaveModel);
        }
        else if (_orderBookStateSaveModel != null)
        {
            ApplicationStateSaveModel.OrderBookStateSaveModels.Add(_orderBookStateSaveModel);
        }
    }

    private IOrderBookControl _orderBookControl;
    private bool _isOrderBookVisible;
    private bool _isPlotInitializing;
    private readonly OrderBookGeneratedPresetService _orderBookGeneratedPresetService;
    private OrderBookPresetConfigurationModel _presetConfiguration;
    private Timer? _leverageRefreshTimer;
    private CurrencyPair _leverageSubscribedPair;
    private static readonly TimeSpan LeverageRefreshInterval = TimeSpan.FromSeconds(25);
    /// <summary>
    /// The initial count of 1 makes this a mutex shared by InitializePlot, OnActiveApiKeyChanged
    /// and the paywall coordinator.
    /// </summary>
    private readonly SemaphoreSlim _initSemaphoreSlim = new(1);
    private OrderBookStateSaveModel _orderBookStateSaveModel;
    /// <summary>
    /// The pair whose connectivity measurement is currently held. While it is non-null, a
    /// ReturnConnectivityAndStopMeasuring call is still owed; InitializePlot or Dispose makes it
    /// for this pair's exchange and market, not for the current selection.
    /// </summary>
    private CurrencyPair _measuredConnectivityPair;

    private void SetTradePermission(bool isTradeEnabled, CurrencyPair currencyPair)
    {
        // Enabling requires a real pair, an exchange in TradeSupportedExchanges, an allowed market
        // and an active API key for that exchange. Exchanges missing from
        // PartialTradeSupportedExchanges allow every market. Example: an exchange mapped there to
        // spot only, with a futures pair, yields false.
        if (isTradeEnabled)
        {
            if (currencyPair == CurrencyPairDefaults.Instance)
            {
                OrderBookAdapter.IsTradeEnabled = false;
                return;
            }

            var exchangeIsSupported = ExchangeUtils.TradeSupportedExchanges.Contains(currencyPair.ExchangeType);
            var marketIsSupported =
                !ExchangeUtils.PartialTradeSupportedExchanges.TryGetValue(currencyPair.ExchangeType,
                    out var supportedMarkets) || supportedMarkets.Contains(currencyPair.MarketType);
            var hasActiveApiKey =
                _connectionsConfigurationService.GetActiveApiKeyByExchangeType(currencyPair.ExchangeType) != null;
            var result = exchangeIsSupported && marketIsSupported && hasActiveApiKey;
            OrderBookAdapter.IsTradeEnabled = result;
            OrderBookQuantityPickerViewModel.IsQuantityPickerVisible = result;
        }
        else
        {
            OrderBookAdapter.IsTradeEnabled = false;
        }
    }

    private async Task OnActiveApiKeyChanged(ActiveApiKeyChangedParams arg)
    {
        try
        {
            // Waiting on the shared semaphore keeps this from interleaving with InitializePlot.
            // Permission is recomputed only when the changed key belongs to the selected pair's
            // exchange.
            await _initSemaphoreSlim.WaitAsync();
            if (arg.ExchangeType == SelectedCurrencyPair.ExchangeType &&
                SelectedCurrencyPair != CurrencyPairDefaults.Instance)
            {
                SetTradePermission(true, SelectedCurrencyPair);
            }
        }
        finally
        {
            _initSemaphoreSlim.Release();
        }
    }

    public Task InitializePlot(IOrderBookControl orderBookControl = null, bool initializedFromProxyChange = false)
    {
        // Runs off the main thread under the semaphore. Trading is switched off and
        // IsPlotInitializing is cleared before any teardown, so nothing trades against a
        // half-built feed.
        return Executor.AvoidMainThread(async () =>
        {
            try
            {
                await _initSemaphoreSlim.WaitAsync();
                IsPlotInitializing = false;
                SetTradePermission(false, SelectedCurrencyPair);

                // A passed control is stored and wired to snapshot and trade-batch events. The
                // one-second counter timer is created only once. Saved book state is applied to
                // the control. Calls without a control reuse the one already attached; if none is
                // attached yet, the method returns.
                if (orderBookControl != null)
                {
                    _orderBookControl = orderBookControl;
                    _orderBookControl.OrderBookRefreshService.SnapshotAdded += OnSnapshotAdded;
                    _orderBookControl.OrderBookRefreshService.TradeBatchReceived += OnTradeBatchReceived;
                    _tradeCounterTimer ??= new Timer(OnTradeCounterTimerTick, null,
                        TimeSpan.FromSeconds(1), TimeSpan.FromSeconds(1));
                    if (_orderBookStateSaveModel != null)
                    {
                        _orderBookControl.Load(_orderBookStateSaveModel);
                    }
                }

                if (_orderBookControl == null)
                {
                    return;
                }

                // Drawing and auto-level subscriptions for the old pair are removed before
                // anything is set up for the new pair.
                await _drawingDataService.UnsubscribeFromUpdates(_orderBookControl.OrderBookRefreshService);
                await _autoLevelsService.UnsubscribeFromUpdates(_orderBookControl.OrderBookRefreshService);

                if (_currentExchangeOrderBookService != null)
                {
                    // The field is cleared before DisposeAsync is called, and that call is not
                    // awaited. The proxy-change flag is passed through to it.
                    var tmp = _currentExchangeOrderBookService;
                    _currentExchangeOrderBookService = null;
                    tmp.DisposeAsync(initializedFromProxyChange);
                }

                if (_measuredConnectivityPair != null)
                {
                    // The measurement is returned for the pair it was started with, which may
                    // differ from the current selection.
                    var measuredPair = _measuredConnectivityPair;
                    _measuredConnectivityPair = null;
                    _exchangeConnectivityService.ReturnConnectivityAndStopMeasuring(
                        measuredPair.ExchangeType, measuredPair.MarketType);
                }

                // With no pair selected, the book is hidden, trading stays off, and connectivity
                // returns to the placeholder entities.
                if (SelectedCurrencyPair == CurrencyPairDefaults.Instance)
                {
                    IsOrderBookVisible = false;
                    SetTradePermission(false, SelectedCurrencyPair);
                    ConnectivityEntity = ConnectivityEntity.Instance;
                    OutgoingConnectivityEntity = ConnectivityEntity.Instance;
                    return;
                }

                // IsPlotInitializing stays true until OnSnapshotAdded clears it when the first
                // snapshot arrives.
                IsPlotInitializing = true;
                IsOrderBookVisible = true;

                _orderBookControl.Initialize();

                var pairToMeasure = SelectedCurrencyPair;
                // The pair is recorded before the await, so the measurement is returned later by
                // the next InitializePlot or by Dispose.
                _measuredConnectivityPair = pairToMeasure;
                var connectivityEntity = await _exchangeConnectivityService.GetConnectivityAndStartMeasuring(
                    pairToMeasure.ExchangeType, pairToMeasure.MarketType);
                ConnectivityEntity = connectivityEntity;
                OutgoingConnectivityEntity = _exchangeConnectivityService.GetOutgoingConnectivity(SelectedCurrencyPair);

                // Setup order: reset the control to the pair, create the feed on the control's
                // refresh service, start it, and subscribe drawings and auto levels. Trading is
                // enabled last.
                _orderBookControl.Reset(SelectedCurrencyPair);

                _currentExchangeOrderBookService = _createExchangeOrderBookService(SelectedCurrencyPair, 
                    _orderBookControl.OrderBookRefreshService);
                _currentExchangeOrderBookService.BeginUpdating();

                await _drawingDataService.SubscribeToUpdates(SelectedCurrencyPair,
                    _orderBookControl.OrderBookRefreshService);
                await _autoLevelsService.SubscribeToUpdates(SelectedCurrencyPair, _orderBookControl.OrderBookRefreshService);
                SetTradePermission(true, SelectedCurrencyPair);
            }
            finally
            {
                _initSemaphoreSlim.Release();
            }
        });
    }

    /// <summary>
    /// Reinitializes only when the event names the selected pair's exchange. The task is discarded,
    /// and the proxy-change flag reaches the old feed's DisposeAsync.
    /// </summary>
    private Task OnOrderBookShouldReinitialize(CommonExchangeType exchangeType)
    {
        if (SelectedCurrencyPair.ExchangeType == exchangeType && SelectedCurrencyPair != CurrencyPairDefaults.Instance)
        {
            _ = InitializePlot(initializedFromProxyChange: true);
        }

        return Task.CompletedTask;
    }

    /// <summary>
    /// Any snapshot clears the flag; after the first one, later snapshots leave it false.
    /// </summary>
    private void OnSnapshotAdded(object sender, EventArgs args)
    {
        IsPlotInitializing = false;
    }

    /// <summary>
    /// Paywall access changes need no action in this view model.
    /// </summary>
    public Task SetAccessAsync(bool currentAccess, bool previousAccess) => Task.CompletedTask;

    public override void Dispose()
    {
        // Both timers are disposed with any exception ignored, then set to null.
        _accessCoordinator.Dispose();
        try
        {
            _tradeCounterTimer?.Dispose();
        }
        catch
        {
        }

        _tradeCounterTimer = null;

        try
        {
            _leverageRefreshTimer?.Dispose();
        }
        catch
        {
        }

        _leverageRefreshTimer = null;
        // Unhooks the leverage pair, the trade-batch stream, the factory reinitialize event and
        // the API-key event that were hooked elsewhere in this class.
        if (_leverageSubscribedPair != null)
        {
            _leverageSubscribedPair.PropertyChanged -= OnLeverageSubscribedPairPropertyChanged;
            _leverageSubscribedPair = null;
        }

        var refreshService = _orderBookControl?.OrderBookRefreshService;
        if (refreshService != null)
        {
            refreshService.TradeBatchReceived -= OnTradeBatchReceived;
        }

        _orderBookFactory.OrderBookShouldReinitialize -= OnOrderBookShouldReinitialize;
        _connectionsConfigurationService.ActiveApiKeyChanged -= OnActiveApiKeyChanged;

        // Hands back the connectivity measurement started in InitializePlot for the exchange and
        // market it was started with.
        if (_measuredConnectivityPair != null)
        {
            _exchangeConnectivityService.ReturnConnectivityAndStopMeasuring(
                _measuredConnectivityPair.ExchangeType, _measuredConnectivityPair.MarketType);
            _measuredConnectivityPair = null;
        }
        // Full-screen registration is removed under the same parent Guid used by
        // ToggleFullScreenModeCommand.
        FullScreenModeManager.RemoveFullscrennable(Parent.Guid);
        _orderBookControl?.Dispose();
        OrderBookQuantityPickerViewModel.Dispose();
        OrderBookProfitViewModel.Dispose();
        OrderBookAdapter.Dispose();
        refreshService = _orderBookControl?.OrderBookRefreshService;
        if (refreshService != null)
        {
            _drawingDataService?.UnsubscribeFromUpdates(refreshService);
            _autoLevelsService?.UnsubscribeFromUpdates(refreshService);
        }

        // The live exchange feed, if any, is disposed synchronously here, unlike the DisposeAsync
        // used in InitializePlot.
        _currentExchangeOrderBookService?.Dispose();

        // Detaching WasRemoved stops a later preset removal from calling back into this disposed
        // view model.
        if (_presetConfiguration != null)
        {
            _presetConfiguration.WasRemoved -= PresetConfigurationOnWasRemoved;
        }

        base.Dispose();
        _logger.LogInformation("OrderBookViewModel has been disposed.");
    }
}
