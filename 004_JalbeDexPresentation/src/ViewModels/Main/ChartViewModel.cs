using System.Windows.Input;
using Microsoft.Extensions.Logging;
using JalbeDex.ApplicationCore.Configurations;
using JalbeDex.ApplicationCore.Helpers;
using JalbeDex.ApplicationCore.Primitives.Interfaces;
using JalbeDex.ApplicationCore.Primitives.Interfaces.Notifications;
using JalbeDex.ApplicationCore.Primitives.Interfaces.Paywall;
using JalbeDex.ApplicationCore.Primitives.Interfaces.Screener;
using JalbeDex.ApplicationCore.Primitives.Interfaces.State;
using JalbeDex.ApplicationCore.Primitives.Interfaces.SystemServices;
using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using JalbeDex.ApplicationCore.Primitives.Models.Screener;
using JalbeDex.ApplicationCore.Services;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Chart;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Chart.Base;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Common;
using JalbeDex.DataAccessLayer.Services.CryptoServices.ExchangeInfo.Common;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Indicators;
using JalbeDex.DataAccessLayer.Services.CryptoServices.JalbeDexServices.Screener;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Trading;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Trading.Common;
using JalbeDex.DataAccessLayer.SystemServices;
using JalbeDex.Presentation.Commands;
using JalbeDex.Presentation.Controls.Chart.ChartBase;
using JalbeDex.Presentation.Controls.Chart.ChartPlot;
using JalbeDex.Presentation.Controls.Chart.ChartRender;
using JalbeDex.Presentation.SystemSpecific;
using JalbeDex.Presentation.ViewModels.Base;

namespace JalbeDex.Presentation.ViewModels.Main;

/// <summary>
/// View model of a chart document: it owns the chart adapter, feeds the plot with the candles of
/// the selected pair and interval from the exchange chart service, and keeps the screener levels of
/// the pair on the chart.
/// </summary>
public class ChartViewModel : InstrumentViewModelBase, ISavableViewModel, IScreenerChartRefreshService
{
    private readonly IExchangeChartServiceFactory _exchangeChartServiceFactory;
    private readonly ScreenerServiceChartAdapter _screenerServiceChartAdapter;
    private readonly AppConfiguration _appConfiguration;
    /// <summary>
    /// Allows one load at a time. Older loads are cancelled and return once they get the semaphore.
    /// </summary>
    private readonly SemaphoreSlim _loadSemaphore = new(1);
    /// <summary>
    /// Read through Parent on every use, never cached.
    /// </summary>
    private IFullScreenModeManager FullScreenModeManager => Parent.FullScreenModeManager;

    private ChartWpfPlot? _chartWpfPlot;
    private ExchangeChartService? _exchangeChartService;
    /// <summary>
    /// Belongs to the newest load; each new load cancels the one before it.
    /// </summary>
    private CancellationTokenSource? _loadCancellation;
    private Interval _selectedInterval = Interval.Default;
    private bool _isPlotInitializing;

    /// <summary>
    /// Only the chart's own parts are built here. No candles load until the chart control hands its
    /// plot to InitializePlot.
    /// </summary>
    public ChartViewModel(
        ILogger<ChartViewModel> logger,
        ILogger<DrawingPanelViewModel> drawingPanelLogger,
        ILogger<ChartAdapter> chartAdapterLogger,
        IWindowManager windowManager,
        ExchangeInfoService exchangeInfoService,
        BinanceBTCUSDTCorrelationService binanceBtcUsdtCorrelationService,
        OrderHistoryService orderHistoryService,
        PositionHistoryService positionHistoryService,
        InternalTabViewModel parent,
        IExchangeChartServiceFactory exchangeChartServiceFactory,
        DrawnFiguresSingleton drawnFiguresSingleton,
        AppConfiguration appConfiguration,
        SymbolSearchHelper symbolSearchHelper,
        LinkingService linkingService,
        IHandlingNotificationManager notificationManager,
        DrawingDataService drawingDataService,
        ScreenerServiceChartAdapter screenerServiceChartAdapter,
        TradeService tradeService,
        IPaywall paywall,
        CreatePaywallAccessCoordinator createPaywallAccessCoordinator,
        ICursorNotificationManager cursorNotificationManager,
        ExchangeAvailabilityService exchangeAvailabilityService,
        IFundingService fundingService,
        ConnectionsConfigurationService connectionsConfigurationService) : base(exchangeInfoService, linkingService,
        exchangeAvailabilityService, symbolSearchHelper, parent, drawingDataService)
    {
        _logger = logger;
        _exchangeChartServiceFactory = exchangeChartServiceFactory;
        _screenerServiceChartAdapter = screenerServiceChartAdapter;
        _appConfiguration = appConfiguration;

        // The adapter is built first because both panels take it, and the commands below are set
        // on it.
        ChartAdapter = new ChartAdapter(chartAdapterLogger, appConfiguration, drawnFiguresSingleton,
            new ChartPalette(appConfiguration.ThemesConfiguration.ToolsTheme, appConfiguration), drawingDataService,
            orderHistoryService, positionHistoryService, notificationManager, tradeService, parent.Guid,
            cursorNotificationManager, createPaywallAccessCoordinator, fundingService);
        DrawingPanelViewModel = new DrawingPanelViewModel(drawingPanelLogger, this, ChartAdapter);
        ChartTradingPanelViewModel = new ChartTradingPanelViewModel(this, tradeService, appConfiguration, connectionsConfigurationService);

        ConfigurationClickedCommand = new RelayCommand(_ => windowManager.ShowChartConfigurationWindow(this));

        ChartAdapter.ToggleFullScreenModeCommand = new RelayCommand(_ =>
        {
            FullScreenModeManager.ToggleFullScreenMode(Parent.Guid);
        });
        ChartAdapter.ToggleSymbolSearchCommand = new RelayCommand(_ =>
        {
            SymbolSearchHelper.IsSymbolSearchOpened = true;
        });
        ChartAdapter.ToggleTopPanelVisibilityCommand = new RelayCommand(_ =>
        {
            ChartAdapter.IsTopPanelVisible = !ChartAdapter.IsTopPanelVisible;
        });
        // The setting is shared, so the screener levels are shown or hidden on every chart.
        ChartAdapter.ChangeScreenerVisibilityCommand = new RelayCommand(_ =>
        {
            appConfiguration.ChartGenericConfiguration.ShowScreenerLevels = !appConfiguration.ChartGenericConfiguration.ShowScreenerLevels;
            // Only this chart's plot is redrawn here.
            _chartWpfPlot?.Refresh();
        });
        ChartAdapter.TriggerAutoLinkCommand = new RelayCommand(_ =>
        {
            ChangeAutoLinkedModel();
        });
        // true steps to the previous interval of the pair's exchange, false to the next one.
        ChartAdapter.ChangeIntervalCommand = new RelayCommand(previous =>
        {
            // Uses the intervals of the pair's exchange and market, or the common list when there
            // is no entry.
            var intervals = GetIntervals();
            var index = intervals.FindIndex(interval => interval.Value == SelectedInterval.Value);
            // When the current interval is not in the list, there is no neighbour to step to.
            if (index < 0)
                return;

            // For example, at index 2 of 5, true selects index 1 and false selects index 3. The
            // ends do not wrap.
            var next = previous is true ? index - 1 : index + 1;
            if (next >= 0 && next < intervals.Count)
                SelectedInterval = intervals[next];
        });
        ChartAdapter.SetOfAggregatedExchangesCommand = new RelayCommand(_ =>
        {
            // The pair is captured before Task.Run, so a pair change in the meantime does not
            // change which pair is used.
            var selectedCurrencyPair = SelectedCurrencyPair;
            _ = Task.Run(() =>
            {
                // CurrencyPairDefaults.Instance means no pair is selected, so there is nothing to
                // look up.
                if (selectedCurrencyPair == CurrencyPairDefaults.Instance)
                    return;

                var exchangesByPair = ExchangeInfoService.GetAllExchangesByCurrencyPair(selectedCurrencyPair);
                Parent.Parent.Parent.CreateSetOfAllExchangesByPair(selectedCurrencyPair.DisplaySymbol, exchangesByPair);
            });
        });
    }

    public ChartAdapter ChartAdapter { get; }

    public DrawingPanelViewModel DrawingPanelViewModel { get; }

    public ChartTradingPanelViewModel ChartTradingPanelViewModel { get; }

    public ICommand ConfigurationClickedCommand { get; }

    public bool IsPlotInitializing
    {
        get => _isPlotInitializing;
        private set => SetProperty(ref _isPlotInitializing, value);
    }

    /// <summary>
    /// Changing the interval reloads the candles of the shown pair.
    /// </summary>
    public Interval SelectedInterval
    {
        get => _selectedInterval;
        set
        {
            // Null and equal values are ignored, compared by Value, so rebinding the same interval
            // does not reload.
            if (value is null || Equals(_selectedInterval?.Value, value.Value))
                return;

            _selectedInterval = value;
            ChartAdapter.Interval = value;
            OnPropertyChanged();
            UpdateTitle();
            // Not awaited; the load catches and logs its own failures.
            _ = LoadCandlesAsync();
        }
    }

    /// <summary>
    /// The intervals the shown pair's exchange offers.
    /// </summary>
    public List<Interval> Intervals => GetIntervals();

    /// <summary>
    /// The heatmap's minimal volume for the shown pair; zero drops the pair's own value, so the
    /// chart setting applies again.
    /// </summary>
    public decimal HeatmapMinimalVolume
    {
        // Uses the chart-wide HeatmapMinimalVolume when the pair has no value of its own.
        get => _appConfiguration.ChartHeatmapPairFiltersConfiguration.GetMinimalVolumeOrDefault(
            SelectedCurrencyPair.ToCurrencyPairKey, _appConfiguration.ChartGenericConfiguration.HeatmapMinimalVolume);
        set
        {
            // With no pair selected there is no key to store under, so the value is dropped.
            if (SelectedCurrencyPair == CurrencyPairDefaults.Instance)
                return;

            _appConfiguration.ChartHeatmapPairFiltersConfiguration.SetMinimalVolume(SelectedCurrencyPair.ToCurrencyPairKey, value);
            OnPropertyChanged();
        }
    }

    public bool TryGetPlot(out ChartWpfPlot? chartWpfPlot)
    {
        chartWpfPlot = _chartWpfPlot;
        return chartWpfPlot is not null;
    }

    /// <summary>
    /// Called by the chart control once its plot exists; the candles are loaded into it at once.
    /// </summary>
    public Task InitializePlot(ChartWpfPlot chartWpfPlot, bool initializedFromProxyChange)
    {
        // Reattaching the same plot keeps one handler. A new plot takes the event over from the
        // old one, which then stops asking for history.
        if (!ReferenceEquals(_chartWpfPlot, chartWpfPlot))
        {
            if (_chartWpfPlot is not null)
                _chartWpfPlot.ProxyAxisLimitsChanged -= OnProxyAxisLimitsChanged;

            _chartWpfPlot = chartWpfPlot;
            ChartAdapter.SetupChartPlot(chartWpfPlot);
            _chartWpfPlot.ProxyAxisLimitsChanged += OnProxyAxisLimitsChanged;
        }

        // Candles reload on every call, even when the plot was already attached.
        return LoadCandlesAsync();
    }

    protected override bool CanChangeCurrencyPair(CurrencyPair currencyPair) => true;

    protected override void OnSelectedCurrencyPairSetAction(CurrencyPair currencyPair)
    {
        ChartAdapter.CurrentCurrencyPair = currencyPair;
        // The default pair keeps the previous locked market type.
        if (currencyPair != CurrencyPairDefaults.Instance)
            LockedMarketType = currencyPair.MarketType;

        UpdateTitle();
        // These properties depend on the pair, so bindings are told to read them again.
        OnPropertyChanged(nameof(SelectedCurrencyPairTitle));
        OnPropertyChanged(nameof(Intervals));
        OnPropertyChanged(nameof(HeatmapMinimalVolume));
        _ = LoadCandlesAsync();
    }

    protected override void UpdateTitle()
    {
        Parent.UpdateTitle(this, SelectedInterval);
    }

    /// <summary>
    /// Replaces the chart service with one for the shown pair and interval, loads its candles into
    /// the plot with the pair's saved drawings, levels and selected indicators, and streams the
    /// newest candle into it.
    /// </summary>
    private async Task LoadCandlesAsync()
    {
        // The plot is captured once; a plot swapped in meanwhile gets its own load through
        // InitializePlot.
        var plot = _chartWpfPlot;
        if (plot is null)
            return;

        // The previous load is cancelled before this one queues. A waiting load then returns as
        // soon as it enters, and a running one stops at its next token check.
        _loadCancellation?.Cancel();
        var cancellation = _loadCancellation = new CancellationTokenSource();

        // This wait has no token, so cancelled loads still queue and then leave at the check
        // below.
        await _loadSemaphore.WaitAsync();
        try
        {
            if (cancellation.IsCancellationRequested)
                return;

            // The old stream stops before anything new starts, even when no pair is selected, so
            // the previous pair's candles and levels stop arriving.
            await StopCandlesAsync();

            var currencyPair = SelectedCurrencyPair;
            if (currencyPair == CurrencyPairDefaults.Instance)
                return;

            IsPlotInitializing = true;
            var service = await _exchangeChartServiceFactory.CreateAsync(currencyPair, SelectedInterval.Value, cancellation.Token);
            // A service created after cancellation was never stored in _exchangeChartService,
            // where StopCandlesAsync would find it, so it is disposed here.
            if (cancellation.IsCancellationRequested)
            {
                await service.DisposeAsync();
                return;
            }

            _exchangeChartService = service;
            var ohlcs = await service.GetVolumedOhlcAsync(DateTimeOffset.UtcNow, cancellationToken: cancellation.Token);
            // A new plot holds no drawings or indicators, so the pair's saved ones are put back.
            Executor.UseMainThread(() =>
            {
                // The saved plottables and indicators are put back only after ChartInitialize has
                // filled the plot with candles.
                plot.ChartInitialize(ohlcs);
                ChartAdapter.LoadSavedPlottables();
                ChartAdapter.SyncIndicators();
            });
            IsPlotInitializing = false;

            // Levels drawn on the chart are kept by DrawingDataService and come back through RefreshLevels.
            await DrawingDataService.SubscribeToUpdates(currencyPair, ChartAdapter);

            // Screener levels come back through RefreshUpdate, because this view model is passed
            // as the refresh service.
            await _screenerServiceChartAdapter.BeginUpdating(currencyPair, this);
            // Each streamed candle is appended, or updates the last one, on the UI thread.
            await service.BeginUpdatingAsync(ohlc => Executor.UseMainThread(() => plot.ChartAppendOrUpdate(ohlc)));
        }
        catch (OperationCanceledException)
        {
        }
        catch (Exception ex)
        {
            // The pair and interval are read when the failure happens, so they may already belong
            // to a newer selection.
            _logger.LogError(ex, "Location: ChartViewModel - candles of {pair} {interval} could not be loaded.",
                SelectedCurrencyPair.Symbol, SelectedInterval.Value);
            // Reset so the loading state does not stay on after a failure.
            IsPlotInitializing = false;
        }
        finally
        {
            // Released on every path, including the early returns, so the next load can enter.
            _loadSemaphore.Release();
        }
    }

    private async Task StopCandlesAsync()
    {
        var service = _exchangeChartService;
        // The field is cleared before the await, so the history handler no longer picks up a
        // service that is being disposed.
        _exchangeChartService = null;
        if (service is not null)
            await service.DisposeAsync();

        await DrawingDataService.UnsubscribeFromUpdates(ChartAdapter);
        await _screenerServiceChartAdapter.StopUpdating();
        // Runs after screener updates stop, so no levels of the old pair remain.
        Executor.UseMainThread(ChartAdapter.CleanScreenerLevels);
    }

    /// <summary>
    /// The plot asks for older candles when it is scrolled past the first one it holds.
    /// </summary>
    private async void OnProxyAxisLimitsChanged(object? sender, EventArgs e)
    {
        // This is an async void event handler, so every failure is caught here. Plot and service
        // are captured once because a load may swap them during the await.
        var plot = _chartWpfPlot;
        var service = _exchangeChartService;
        // Older candles are requested only when the exchange serves history and the plot reports
        // it needs more.
        if (plot is null || service is null || !service.IsHistoricalKlinesSupported() || !plot.IsDataRequired())
            return;

        try
        {
            // Earliest is labelled as UTC by SpecifyKind; the clock value is not shifted.
            var older = await service.GetVolumedOhlcAsync(new DateTimeOffset(DateTime.SpecifyKind(plot.Earliest, DateTimeKind.Utc)));
            Executor.UseMainThread(() => plot.ChartPrepend(older));
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Location: ChartViewModel - older candles could not be loaded.");
            // On failure the plot still gets a ChartPrepend call, with null.
            Executor.UseMainThread(() => plot.ChartPrepend(null));
        }
    }

    public void RefreshUpdate((IEnumerable<ScreenerUpdate> ForceList, IEnumerable<ScreenerUpdate> NormalList) update)
    {
        // Forced and normal levels are merged into one list before the UI-thread call, so the
        // enumerables are read only once.
        var levels = update.ForceList.Concat(update.NormalList).ToList();
        Executor.UseMainThread(() => ChartAdapter.AddScreenerLevels(levels));
    }

    private List<Interval> GetIntervals()
    {
        var key = (SelectedCurrencyPair.ExchangeType, SelectedCurrencyPair.MarketType);
        return IntervalStorage.IntervalsByExchange.TryGetValue(key, out var intervals) ? intervals : IntervalStorage.Common;
    }

    public void Load()
    {
        var state = Parent.InternalTabSaveModel;

        // Fields are set directly, so restoring state starts no candle load and no title update.
        SetLockedExchangeField(state.LockedExchange);
        SymbolSearchHelper.LoadState(state.PairSearchState);

        // The field is set directly: the plot is loaded once the chart control attaches it.
        if (TryLoadCurrencyPair(state.CurrencyPair, out var currencyPair))
        {
            SetCurrencyPairField(currencyPair);
            ChartAdapter.CurrentCurrencyPair = currencyPair;
        }

        // The saved interval is a copy: the pair's entry of Intervals with its value is selected.
        if (state.Interval is not null)
        {
            // Falls back to the saved copy when the list has no interval with that value.
            _selectedInterval = Intervals.FirstOrDefault(i => i.Value == state.Interval.Value) ?? state.Interval;
            ChartAdapter.Interval = _selectedInterval;
        }
    }

    public void Save()
    {
        var state = Parent.InternalTabSaveModel;
        // With no pair selected, RequestedCurrencyPair is saved instead; with neither, null is
        // saved.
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
        state.Interval = SelectedInterval;
        state.PairSearchState = SymbolSearchHelper.GetState();
        // The adapter saves the drawings itself, apart from the tab's save model.
        ChartAdapter.SavePlottables();
    }

    public override void Dispose()
    {
        // Cancels any load in flight first, so a waiting load returns without starting a service.
        _loadCancellation?.Cancel();
        if (_chartWpfPlot is not null)
            _chartWpfPlot.ProxyAxisLimitsChanged -= OnProxyAxisLimitsChanged;

        // Not awaited, so the service and subscriptions stop while disposal carries on.
        _ = StopCandlesAsync();
        // The panels are disposed before the adapter they were built with, and the base class
        // last.
        ChartTradingPanelViewModel.Dispose();
        DrawingPanelViewModel.Dispose();
        ChartAdapter.Dispose();
        base.Dispose();
    }
}
