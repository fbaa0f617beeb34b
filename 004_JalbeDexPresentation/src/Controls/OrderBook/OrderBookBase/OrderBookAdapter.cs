/*
 * Holds the per-view state behind an order-book control and turns hotkey actions into calls on the
 * trade, analytics, drawing and funding services. That state includes the current currency pair,
 * the live SymbolOrderBook, the best bid and ask coordinates, price precision and cluster
 * settings. Reset is called when the pair changes and clears per-symbol state. Load and Save move
 * precision and cluster settings to and from an OrderBookStateSaveModel, and
 * ApplyOrderBookSnapshotSync applies a saved dynamic precision once the first snapshot after Reset
 * arrives. Most trading handlers check preconditions and capture prices on the calling thread,
 * then start the service call through Executor without awaiting it. MoveOrders calls are
 * serialised by a one-slot semaphore, and each adapter registers itself with a
 * SharedOrderBookAdapter so aggregated orders can reach every adapter that shows the same asset
 * pair.
 */
using CryptoExchange.Net.Interfaces;
using Microsoft.Extensions.Logging;
using JalbeDex.ApplicationCore.Configurations;
using JalbeDex.ApplicationCore.Configurations.Font;
using JalbeDex.ApplicationCore.Configurations.Hotkeys;
using JalbeDex.ApplicationCore.Configurations.OrderBook;
using JalbeDex.ApplicationCore.Configurations.TimeZone;
using JalbeDex.ApplicationCore.Helpers;
using JalbeDex.ApplicationCore.Localization.Enums;
using JalbeDex.ApplicationCore.Localization.Services;
using JalbeDex.ApplicationCore.Primitives.Enums.Analytics;
using JalbeDex.ApplicationCore.Primitives.Enums.Configuration;
using JalbeDex.ApplicationCore.Primitives.Enums.Notification;
using JalbeDex.ApplicationCore.Primitives.Enums.OrderBook;
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using JalbeDex.ApplicationCore.Primitives.Interfaces;
using JalbeDex.ApplicationCore.Primitives.Interfaces.Notifications;
using JalbeDex.ApplicationCore.Primitives.Interfaces.Themes;
using JalbeDex.ApplicationCore.Primitives.Models.Analytics;
using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using JalbeDex.ApplicationCore.Primitives.Models.Configuration.OrderBook.Generic;
using JalbeDex.ApplicationCore.Primitives.Models.Configuration.OrderBook.Preset;
using JalbeDex.ApplicationCore.Primitives.Models.Drawings;
using JalbeDex.ApplicationCore.Primitives.Models.Funding;
using JalbeDex.ApplicationCore.Primitives.Models.OrderBook;
using JalbeDex.ApplicationCore.Primitives.Models.Trading;
using JalbeDex.ApplicationCore.Primitives.Records;
using JalbeDex.ApplicationCore.Utilities;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Trading;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Trading.Analytics;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Trading.Common;
using JalbeDex.DataAccessLayer.SystemServices;
using JalbeDex.Presentation.Controls.CommonWpfPlot.Utilities;
using JalbeDex.Presentation.Controls.OrderBook.OrderBookPlot;
using JalbeDex.Presentation.Controls.OrderBook.Utilities;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;

namespace JalbeDex.Presentation.Controls.OrderBook.OrderBookBase;

/// <summary>
/// Property changes are raised through NotifyPropertyChangedBase for bound views. Dispose must be
/// called so the adapter leaves the shared registry and detaches from its preset's PropertyChanged
/// event.
/// </summary>
public class OrderBookAdapter : NotifyPropertyChangedBase, IDisposable
{
    /// <summary>
    /// Notification titles: the first is shown when a density is watched so a market order can be
    /// placed, the second when a density only raises a signal.
    /// </summary>
    private const string DensityMonitoringTitle = "Density monitoring";
    private const string DensitySignalTitle = "Density signal";

    /// <summary>
    /// One-slot gate that both MoveOrders overloads await, so a second drag cannot cancel and
    /// re-place orders while an earlier move is still running.
    /// </summary>
    private readonly SemaphoreSlim orderListSemaphore = new(1);
    private readonly ILogger logger;
    private readonly ConnectionsConfigurationService connectionsConfigurationService;
    private readonly TradeService tradeService;
    private readonly IFundingService fundingService;
    private readonly AnalyticsService analyticsService;
    private readonly DrawingDataService drawingDataService;
    private readonly IHandlingNotificationManager notificationManager;
    /// <summary>
    /// Saved view state for the current pair. Load sets it, and Reset drops it when the new pair's
    /// key differs. The preset setter, snapshot sync, ApplyDynamicPrecisionPercent and the
    /// ResetDynamicPrecision hotkey read or write it, so saved values take priority over preset
    /// defaults.
    /// </summary>
    private OrderBookStateSaveModel? currentSaveModel;
    /// <summary>
    /// True from Reset until the first ApplyOrderBookSnapshotSync call. That first call recomputes
    /// the dynamic precision; later calls only refresh its label.
    /// </summary>
    private bool currentOrderBookSnapshotSyncPending = true;
    /// <summary>
    /// Reused by TryGetDisplayedFundingLevel, so every caller receives the same instance, and the
    /// next call overwrites it.
    /// </summary>
    private DisplayedFundingLevel? displayedFundingLevelBuffer;
    /// <summary>
    /// Null until the first Reset. Most handlers return early while it is null, and
    /// PlaceAggregatedOrdersViaKeySafe reads this field directly on other adapters.
    /// </summary>
    private CurrencyPair? currentCurrencyPair;
    
    public ICursorNotificationManager CursorNotificationManager { get; }
    public IThemeOrderBook ToolsTheme { get; }
    public OrderBookPalette OrderBookPalette { get; }
    /// <summary>
    /// Shared across adapters built from the same configuration; the constructor registers this
    /// instance with it and Dispose unregisters it.
    /// </summary>
    public SharedOrderBookAdapter SharedOrderBookAdapter { get; }
    public HotKeysConfiguration HotKeysConfiguration { get; init; }
    public OrderBookGenericConfiguration GenericConfiguration { get; }
    public TimeConfiguration TimeConfiguration { get; }
    public FontFamilyConfiguration FontFamilyConfiguration { get; }
    
    /// <summary>
    /// Live book for the current pair. Reset sets it to null, and each handler that reads BestBid
    /// or BestAsk returns early until it is assigned again.
    /// </summary>
    public ISymbolOrderBook? SymbolOrderBook { get; set; }
    
    /// <summary>
    /// Plot coordinates of the best prices, where 0 means not known yet. A zero makes BestBidPrice
    /// or BestAskPrice null, which blocks the handlers that require both.
    /// </summary>
    public double BestBidCoordinate { get; set; } = 0;
    public double BestAskCoordinate { get; set; } = 0;
    /// <summary>
    /// Converts a coordinate back to a price at the current Precision. These nullable prices serve
    /// as "book ready" checks, while most handlers take the actual order prices from
    /// SymbolOrderBook.
    /// </summary>
    private decimal? BestBidPrice => BestBidCoordinate > 0 ? OrderBookUtilities.TranslateCoordinatesToPrice(BestBidCoordinate, Precision) : null;
    private decimal? BestAskPrice => BestAskCoordinate > 0 ? OrderBookUtilities.TranslateCoordinatesToPrice(BestAskCoordinate, Precision) : null;
    
    public long LatestTradeTime { get; set; } = 0;
    public bool IsLatestTimeUpdated = false;
    public bool HasFundingLevel { get; set; } = false;

    /// <summary>
    /// Caches configuration sections and services; all state that depends on the pair is filled in
    /// later by Reset, Load and the preset setters.
    /// </summary>
    public OrderBookAdapter(
        ILogger<OrderBookAdapter> logger,
        AppConfiguration appConfiguration,
        ConnectionsConfigurationService connectionsConfigurationService,
        TradeService tradeService,
        AnalyticsService analyticsService,
        DrawingDataService drawingDataService,
        IHandlingNotificationManager notificationManager,
        ICursorNotificationManager cursorNotificationManager,
        IFundingService fundingService)
    {
        this.notificationManager = notificationManager;
        CursorNotificationManager = cursorNotificationManager;
        this.logger = logger;
        this.connectionsConfigurationService = connectionsConfigurationService;
        this.fundingService = fundingService;
        // Joins the shared registry right away, so this adapter is visible to aggregated orders
        // even before Reset has given it a currency pair.
        SharedOrderBookAdapter = SharedOrderBookAdapter.Instance(appConfiguration);
        SharedOrderBookAdapter.Register(this);
        ToolsTheme = appConfiguration.ThemesConfiguration.ToolsTheme;
        this.tradeService = tradeService;
        this.analyticsService = analyticsService;
        this.drawingDataService = drawingDataService;
        HotKeysConfiguration = appConfiguration.HotKeysConfiguration;
        GenericConfiguration = appConfiguration.OrderBookGenericConfiguration;
        FontFamilyConfiguration = appConfiguration.FontFamilyConfiguration;
        TimeConfiguration = appConfiguration.TimeConfiguration;
        // The palette is taken from OrderBookPalette.Instance with the tools theme and the app
        // configuration rather than created here.
        OrderBookPalette = OrderBookPalette.Instance(appConfiguration.ThemesConfiguration.ToolsTheme, appConfiguration);
        // Starts the dynamic precision percent at the configured base; Load or the snapshot sync
        // may replace it with a saved value.
        dynamicPrecision = GenericConfiguration.BaseDynamicPrecision;
    }

    /// <summary>
    /// Builds the funding marker for futures pairs only. It returns null when there is no funding
    /// data, when either best price is unknown, when the next funding is further away than the
    /// configured window, or when the rate is below the minimum percent. The funding price is the
    /// bid/ask midpoint scaled by the rate.
    /// </summary>
    public DisplayedFundingLevel? TryGetDisplayedFundingLevel(bool writeTime)
    {
        if (currentCurrencyPair is null || currentCurrencyPair.MarketType != MarketType.Futures)
            return null;
        
        // The funding service may have no data for the pair yet; in that case no marker is shown.
        FundingData? fundingData = fundingService.GetFunding(currentCurrencyPair);
        if (fundingData is null)
            return null;

        // The marker price is built from both best prices, so both coordinates must be non-zero.
        if (!BestBidPrice.HasValue || !BestAskPrice.HasValue)
        {
            return null;
        }

        // Time left until the next funding. A value above FundingLevelShowWithinMinutes hides the
        // marker: with a 30-minute window, 45 minutes left returns null.
        TimeSpan time = fundingData.NextFundingTimeUtc - DateTime.UtcNow;
        if (time.TotalMinutes > GenericConfiguration.FundingLevelShowWithinMinutes)
        {
            return null;
        }

        // When the funding time has already passed, the service is asked to refresh and the
        // countdown is held at zero instead of going negative.
        if (time <= TimeSpan.Zero)
        {
            fundingService.RequestRefreshIfFundingPassed(currentCurrencyPair);
            time = TimeSpan.Zero;
        }

        // The rate is a fraction, so multiplying by 100 gives percent. For example, a rate of
        // 0.0001 is 0.01 %, and with a 0.02 % minimum the marker is skipped.
        if (Math.Abs(fundingData.Rate) * 100 < GenericConfiguration.FundingLevelMinPercent)
        {
            return null;
        }

        // Example: bid 99 and ask 101 give a midpoint of 100; a rate of 0.0005 puts the marker at
        // 100 × 1.0005 = 100.05.
        decimal fundingPrice = (BestBidPrice.Value + BestAskPrice.Value) / 2 * (1 + fundingData.Rate);
        double priceCoordinate = OrderBookUtilities.TranslatePriceToCoordinates(fundingPrice, Precision);

        // Created once and reused on later calls, so no new object is allocated each time.
        if (displayedFundingLevelBuffer is null)
        {
            displayedFundingLevelBuffer = new DisplayedFundingLevel();
        }

        displayedFundingLevelBuffer.PriceCoordinate = priceCoordinate;
        displayedFundingLevelBuffer.RatePercent = fundingData.Rate * 100;
        // When writeTime is false, the countdown keeps the value from the last call that wrote it.
        if (writeTime)
        {
            displayedFundingLevelBuffer.TimeToNextFunding = time;
        }

        return displayedFundingLevelBuffer;
    }
    
    /// <summary>
    /// Prepares the adapter for a new pair. It drops the book, clears best prices, trade time,
    /// funding and position flags, and sets the tick precision and contract value from the pair.
    /// The snapshot sync is armed so that the next ApplyOrderBookSnapshotSync recomputes the
    /// dynamic precision.
    /// </summary>
    public void Reset(CurrencyPair currencyPair)
    {
        SymbolOrderBook = null;
        // Re-arms the one-time recompute in ApplyOrderBookSnapshotSync for the new pair's first
        // snapshot.
        currentOrderBookSnapshotSyncPending = true;
        
        // Zero coordinates mark the best prices as unknown until the plot sets them again.
        BestBidCoordinate = 0;
        BestAskCoordinate = 0;
        LatestTradeTime = 0;
        IsLatestTimeUpdated = false;
        HasFundingLevel = false;

        // Goes through the property setter, so bound views see that the position is cleared.
        HasPosition = false;
        
        currentCurrencyPair = currencyPair;
        ContractValue = currencyPair.ContractMultiplier;
        // All precision math uses this tick value. Precision = tick × PrecisionStep, and the
        // Precision setter rejects anything below it.
        currentTickPrecision = TradeUtilities.ValidatePrecision(currencyPair.TickSize);

        // A saved state is kept only for the pair it was saved with; switching to another pair
        // discards it so its precision or cluster settings are not applied there.
        if (currentSaveModel is not null && currencyPair.ToCurrencyPairKey != currentSaveModel?.CurrencyPair)
        {
            currentSaveModel = null;
        }
    }

    /// <summary>
    /// Chooses whether quantities are read from the lot or the fiat dictionary of the preset and is
    /// passed to each order placement.
    /// </summary>
    public TradingUnitType CurrentTradingUnitType = TradingUnitType.Usdt;

    /// <summary>
    /// Holds null until OrderBookPresetConfiguration is assigned; GetCascadeOrdersFromConfigList
    /// checks the public getter for null before using it.
    /// </summary>
    private OrderBookPresetConfigurationModel orderBookPresetConfigurationModel = null!;

    /// <summary>
    /// Starts as the shared default preset, so the first OrderBookPreset assignment has a real
    /// object to unsubscribe from.
    /// </summary>
    private OrderBookPreset orderBookPreset = OrderBookPresetDefaults.Instance;
    
    #region Ui
    
    private string displayedPrecisionStep = string.Empty;
    private string displayedDynamicPrecisionStep = string.Empty;
    private string displayedBaseValueMultiplier = string.Empty;
    private string displayTrailingStopCallbackRate = string.Empty;
    private string displayAutoTakeProfitRange = string.Empty;
    private string displayAutoStopLossRange = string.Empty;
    private string displayedClusterTimeInterval = string.Empty;
    /// <summary>
    /// Tick size for the current pair as set by Reset; it is the unit step for Precision and is
    /// used for price rounding and one-tick offsets.
    /// </summary>
    private decimal currentTickPrecision = TradeUtilities.MinPrecision;
    /// <summary>
    /// Number of decimal places in Precision, set whenever Precision changes and passed to
    /// CustomFloor when matching orders, levels and monitors to a row.
    /// </summary>
    private int fraction;
    /// <summary>
    /// The minutes value and the milliseconds value below are kept in step by the
    /// ClusterTimeIntervalMinutes setter: 5 minutes equals 300000 ms.
    /// </summary>
    private int clusterTimeIntervalMinutes = 5;
    private int clusterTimeInterval = 300000;
    /// <summary>
    /// Number of visible rows reported by the view; while it is null, dynamic precision is not
    /// computed.
    /// </summary>
    private int? rowsCount;
    private int precisionStep = 1;
    /// <summary>
    /// Current row price step. SetPrecision keeps it equal to currentTickPrecision × precisionStep.
    /// </summary>
    private decimal currentPrecision = TradeUtilities.MinPrecision;
    public bool IsEditingQuantity;
    
    public bool IsMouseOver;
    public bool IsNeededResize;
    public bool IsGridSplitterDragging;
    public bool HasTrailingRuler;
    /// <summary>
    /// Coordinate at which the trailing ruler was pinned, or null when the ruler is off.
    /// </summary>
    public double? TrailingRulerPriceCoordinate;
    
    /// <summary>
    /// Changing the visible row count changes how much of the price one screen covers, so the
    /// dynamic precision is recomputed.
    /// </summary>
    public int? RowsCount
    {
        get => rowsCount;
        set
        {
            if (value == rowsCount)
                return;

            // Values below 1 are stored as 1. Null is also stored as 1, unless the stored value is
            // already null, in which case the equality check returns first.
            rowsCount = value >= 1 ? value : 1;
            ChangeDynamicPrecision();
        }
    }
    
    /// <summary>
    /// The multiple of the tick that each row spans; setting it rebuilds Precision, its label and
    /// the dynamic-precision label.
    /// </summary>
    public int PrecisionStep
    {
        get => precisionStep;
        set
        {
            if (value == precisionStep) return;

            // Values below 1 are clamped to 1, so Precision never drops below one tick.
            precisionStep = value >= 1 ? value : 1;
            SetPrecision();
        }
    }

    /// <summary>
    /// The price step of one row, used to turn plot coordinates into prices and back.
    /// </summary>
    public decimal Precision
    {
        get => currentPrecision;
        set
        {
            // A value below the pair's tick size is ignored without any notice, so the previous
            // precision stays in effect.
            if (value < currentTickPrecision)
                return;
            
            // Fraction is updated before the change notification, so listeners that react to
            // Precision already see the matching decimal count.
            Fraction = TradeUtilities.GetPrecisionFraction(value);
            
            SetProperty(ref currentPrecision, value);
        }
    }

    /// <summary>
    /// Set from the pair's ContractMultiplier in Reset.
    /// </summary>
    public decimal ContractValue { get; set; } = 1;

    private OrderBookMode _orderBookMode;

    /// <summary>
    /// Toggled by ChangeMode; choosing the active mode again returns it to Default.
    /// </summary>
    public OrderBookMode OrderBookMode
    {
        get => _orderBookMode;
        set => SetProperty(ref _orderBookMode, value);
    }

    private double _clusterWidth = 12;

    /// <summary>
    /// The setter clamps every assigned value to the range 2 to 24, so the width buttons and Load
    /// cannot push it outside that range.
    /// </summary>
    public double ClusterWidth
    {
        get => _clusterWidth;
        set => SetProperty(ref _clusterWidth, clamp(value));
    }
    
    /// <summary>
    /// Recomputes Precision from the tick size and the step. Example: tick 0.01 and step 5 give
    /// 0.05 and the label "p5". Because the step is at least 1, the product is never below the
    /// tick, so the Precision setter accepts it.
    /// </summary>
    private void SetPrecision()
    {
        Precision = currentTickPrecision * precisionStep;
        DisplayPrecisionStep = "p" + precisionStep.ToString(CultureInfo.InvariantCulture);
        SyncDynamicPrecision();
    }

    /// <summary>
    /// Picks the PrecisionStep so that the rows on screen span a target percent of price. It
    /// returns early when dynamic precision is off, when RowsCount is unset, when there is no book
    /// or bid, or when the computed span is zero. useBasePrecision starts from the configured base,
    /// and changeModifier moves the target by ±DynamicPrecisionChange.
    /// </summary>
    public void ChangeDynamicPrecision(bool useBasePrecision = false, int? changeModifier = null)
    {
        // Dynamic precision needs the row count and a live book to measure the span.
        if (!UseDynamicPrecision || !rowsCount.HasValue || SymbolOrderBook is null)
            return;

        // The best bid serves as the reference price; a book without bids yields 0 and nothing is
        // changed.
        decimal bestPrice = SymbolOrderBook.BestBid.Price;
        if (bestPrice <= 0)
            return;
        
        // Half the rows is used as the span in ticks. Example: 40 rows and tick 0.01 give 20 ×
        // 0.01 = 0.2. With a single row the half is 0, so the method stops at the zero check.
        int stepCount = rowsCount.Value / 2;
        decimal step = currentTickPrecision * stepCount + bestPrice - bestPrice;

        // The span as a percent of price at step 1. Example: 0.2 / 100 × 100 = 0.2 %.
        decimal coefficient = Math.Abs(step / bestPrice * 100);
        if (coefficient <= 0)
            return;
        
        // The target percent is either the configured base (used by the reset hotkey) or the
        // current dynamicPrecision.
        decimal usedBasePrecision = useBasePrecision ? BaseDynamicPrecision : dynamicPrecision;
        
        // The modifier shifts the target by whole DynamicPrecisionChange units and never below 0.
        // Example: base 1, change 0.5, modifier +1 gives 1.5.
        if (changeModifier.HasValue)
        {
            decimal modifiedBasePrecision = usedBasePrecision + (DynamicPrecisionChange * changeModifier.Value);
            usedBasePrecision = modifiedBasePrecision >= 0 ? modifiedBasePrecision : 0;
        }
        
        // Rounds the needed multiple up. Example: 1.5 / 0.2 = 7.5, which becomes step 8. A target
        // of 0 gives 0, which the PrecisionStep setter raises to 1.
        int preciseMultiplier = (int)Math.Ceiling(usedBasePrecision / coefficient);

        // When the rounded step equals the current one, the modifier is applied directly, so each
        // key press still moves the step by one. Without a modifier nothing changes.
        if (preciseMultiplier == this.PrecisionStep)
        {
            this.PrecisionStep += changeModifier ?? 0;
        }
        else
        {
            this.PrecisionStep = preciseMultiplier;
        }

        // After a reset, the stored target goes back to the base. After a key press, it becomes
        // the percent actually reached: a coefficient of 0.2 with step 8 stores 1.6. Plain
        // recomputes keep the existing target.
        if (useBasePrecision)
        {
            dynamicPrecision = BaseDynamicPrecision;
        }
        else if (changeModifier.HasValue)
        {
            dynamicPrecision = Math.Abs(Math.Round(coefficient * precisionStep, 2));
        }
    }

    /// <summary>
    /// Refreshes only the percent label from the current step, using the same span formula as
    /// ChangeDynamicPrecision. Example: a coefficient of 0.2 with step 5 shows "1 %".
    /// </summary>
    public void SyncDynamicPrecision()
    {
        if (!UseDynamicPrecision || !rowsCount.HasValue || SymbolOrderBook is null)
            return;

        decimal bestPrice = SymbolOrderBook.BestBid.Price;
        if (bestPrice <= 0)
            return;
        
        int stepCount = rowsCount.Value / 2;
        decimal step = currentTickPrecision * stepCount + bestPrice - bestPrice;

        decimal coefficient = Math.Abs(step / bestPrice * 100);
        if (coefficient <= 0)
            return;
        
        // Rounded to two decimals for display; the step itself is not changed here.
        decimal preciseValue = Math.Abs(Math.Round(coefficient * precisionStep, 2));
        DisplayDynamicPrecisionStep = preciseValue.ToString(CultureInfo.InvariantCulture) + " %";
    }

    /// <summary>
    /// Sets the target percent from user input, after validation by OrderBookPresetsUtilities. The
    /// value is also written into the save model, so the next snapshot sync or Save keeps it. Then
    /// the step and the label are recomputed.
    /// </summary>
    public void ApplyDynamicPrecisionPercent(decimal percent)
    {
        if (!UseDynamicPrecision)
            return;

        decimal validated = OrderBookPresetsUtilities.ValidateLimitedZeroPercent(percent);

        // Without a loaded save model the value is kept only in memory, and
        // ApplyOrderBookSnapshotSync has no saved value to restore later.
        if (currentSaveModel != null)
            currentSaveModel.DynamicPrecisionStep = validated;

        dynamicPrecision = validated;
        // Both calls are needed: ChangeDynamicPrecision may leave the step unchanged, in which
        // case the PrecisionStep setter skips the label update.
        ChangeDynamicPrecision();
        SyncDynamicPrecision();
    }

    /// <summary>
    /// Call on each book snapshot. The first call after Reset restores the saved target percent and
    /// recomputes the step, because only then are BestBid and RowsCount usable. Later calls only
    /// refresh the label.
    /// </summary>
    public void ApplyOrderBookSnapshotSync()
    {
        if (currentOrderBookSnapshotSyncPending)
        {
            currentOrderBookSnapshotSyncPending = false;
            // A saved percent takes priority over whatever dynamicPrecision held from the previous
            // pair.
            if (currentSaveModel?.DynamicPrecisionStep is { } dynamicPrecisionStep)
            {
                this.dynamicPrecision = dynamicPrecisionStep;
            }
        
            ChangeDynamicPrecision();
            
            return;
        }
        
        // Every snapshot after the first only refreshes the label, since the price may have moved
        // the percent that the current step represents.
        SyncDynamicPrecision();
    }

    /// <summary>
    /// Target percent of price that the visible rows should span. Save persists it when dynamic
    /// precision is on, and key presses update it to the value actually reached.
    /// </summary>
    private decimal dynamicPrecision;

    private decimal BaseDynamicPrecision => GenericConfiguration.BaseDynamicPrecision;

    private decimal DynamicPrecisionChange => GenericConfiguration.DynamicPrecisionChange;
    /// <summary>
    /// When true, the precision-change hotkeys run in the opposite direction, for both fixed and
    /// dynamic steps.
    /// </summary>
    private bool InvertPriceStepChange => GenericConfiguration.InvertPriceStepChange;

    /// <summary>
    /// Builds limit orders from the cascade configuration around the highlighted row. Above the
    /// best bid the orders step upward (sign +1); at or below it they step downward (sign −1). It
    /// returns null when there is no highlight or no book.
    /// </summary>
    public List<OrderParams>? GetCascadeOrders()
    {
        if (HighlightedYCoordinate is null || SymbolOrderBook is null)
        {
            return null;
        }
        
        decimal price = OrderBookUtilities.TranslateCoordinatesToPrice((double)HighlightedYCoordinate, Precision);
        // The row price is compared with the book's best bid, so a row inside the spread counts as
        // above it and steps upward.
        int sign = price > SymbolOrderBook.BestBid.Price ? 1 : -1;
        
        return GetCascadeOrdersFromConfigList(
            GenericConfiguration.CascadeOrderConfigurationModels,
            CommonOrderType.Limit,
            price,
            sign);
    }

    /// <summary>
    /// Builds stop-market cascades from the highlighted row: at or above the best ask they step
    /// upward, and at or below the best bid they step downward. A row strictly inside the spread
    /// returns null. The operationType argument does not affect the result.
    /// </summary>
    public List<OrderParams>? GetCascadeStopMarketOrders(TradingOperationType operationType)
    {
        if (HighlightedYCoordinate is null || SymbolOrderBook is null)
        {
            return null;
        }
        
        decimal price = OrderBookUtilities.TranslateCoordinatesToPrice((double)HighlightedYCoordinate, Precision);
        int sign;
        
        if (price >= SymbolOrderBook.BestAsk.Price)
        {
            sign = 1;
        }
        else if (price <= SymbolOrderBook.BestBid.Price)
        {
            sign = -1;
        }
        else
        {
            // Inside the spread the side cannot be inferred from position, so no orders are built.
            return null;
        }
        
        return GetCascadeOrdersFromConfigList(
            GenericConfiguration.CascadeStopMarketOrderConfigurationModels,
            CommonOrderType.StopMarket,
            price,
            sign);
    }

    /// <summary>
    /// Turns each configuration into an OrderParams offset from price by Distance percent in the
    /// sign direction, rounded to the tick's decimal places. If any entry has no quantity, the
    /// whole result is null, so a cascade is never placed partly.
    /// </summary>
    private List<OrderParams>? GetCascadeOrdersFromConfigList(
        IReadOnlyCollection<CascadeOrderConfigurationModel> configurations,
        CommonOrderType commonOrderType,
        decimal price,
        int sign)
    {
        // An empty configuration list returns null rather than an empty list, so callers treat
        // both cases as "nothing to place".
        if (SymbolOrderBook is null
            || OrderBookPresetConfiguration is null
            || currentCurrencyPair is null
            || configurations.Count == 0)
        {
            return null;
        }

        var orderParamsList = new List<OrderParams>();

        foreach (CascadeOrderConfigurationModel configuration in configurations)
        {
            decimal? orderQuantity = null;

            // A configuration carries either a fixed quantity or a quantity type that is resolved
            // against the preset's current quantity tables.
            if (configuration.HasCustomQuantity)
            {
                orderQuantity = configuration.Quantity;
            }
            else
            {
                if (configuration.TradingQuantityType.Type is TradingQuantityType queryQuantityType)
                {
                    // Lot units use the lot table and all other unit types use the fiat table,
                    // matching what CurrentTradingUnitType tells the trade service.
                    var quantityDictionary =
                        CurrentTradingUnitType == TradingUnitType.Lot
                            ? OrderBookPresetConfiguration.OrderBookTradeQuantities.LotQuantityModels
                            : OrderBookPresetConfiguration.OrderBookTradeQuantities.FiatQuantityModels;

                    if (quantityDictionary.TryGetValue(queryQuantityType, out QuantityModel? quantityModel))
                    {
                        orderQuantity = quantityModel.Quantity;
                    }
                }
            }

            // Stops at the first entry without a quantity and discards the orders built so far.
            if (orderQuantity is null)
            {
                return null;
            }

            // Example: price 100, Distance 0.5 and sign −1 give 100 − 0.5 = 99.5, rounded to the
            // number of decimals in the tick (tick 0.01 → two decimals).
            var orderParams = new OrderParams(
                Math.Round(
                    price + price * (configuration.Distance / 100m) * sign,
                    TradeUtilities.GetPrecisionFraction(currentTickPrecision)),
                orderQuantity.Value,
                commonOrderType);
            
            orderParamsList.Add(orderParams);
        }

        return orderParamsList;
    }
    
    /// <summary>
    /// Limits cluster widths to the range 2 to 24. Example: 30 becomes 24 and 1.5 becomes 2.
    /// </summary>
    private static double clamp(double a)
    {
        const double min = 2;
        const double max = 24;
        return a < min ? min : (a > max ? max : a);
    }
    
    /// <summary>
    /// Represents the exact price coordinate where AddXLines, ShowHighlightedLine, etc., start from.
    /// </summary>
    private double? _highlightedYCoordinate;

    /// <summary>
    /// Stored rounded to a whole coordinate, so each hover maps to one row. Math.Round on a double
    /// rounds halves to even: 120.5 gives 120 and 121.5 gives 122.
    /// </summary>
    public double? HighlightedYCoordinate
    {
        get => _highlightedYCoordinate;
        set
        {
            double? v = null;
            if (value is not null)
            {
                // Null is stored as is and means that nothing is highlighted; the order and level
                // handlers then return early.
                v = Math.Round((double)value);
            }

            SetProperty(ref _highlightedYCoordinate, v);
        }
    }

    /// <summary>
    /// This action passes −0.5, so it narrows ClusterWidth by 0.5 per call; the paired action below
    /// widens it. The clamp keeps both within 2 to 24.
    /// </summary>
    public Action IncreaseClusterWidthAction => () => ChangeClusterWidth(-0.5m);
    
    public Action DecreaseClusterWidthAction => () => ChangeClusterWidth(0.5m);
    
    /// <summary>
    /// These actions forward a direction of +1 or −1 to commands supplied from outside; when a
    /// command is unassigned, the null-conditional call does nothing.
    /// </summary>
    public Action IncreaseBaseValueModifier => () => ChangeBaseValueModifierCommand?.Execute(1);
    
    public Action DecreaseBaseValueModifier => () => ChangeBaseValueModifierCommand?.Execute(-1);
    
    public Action IncreaseBaseValue => () => ChangeBaseValueCommand?.Execute(1);
    
    public Action DecreaseBaseValue => () => ChangeBaseValueCommand?.Execute(-1);

    public Action IncreaseTrailingStopCallbackRate => () => ChangeTrailingStopCallbackRateCommand?.Execute(1);
    
    public Action DecreaseTrailingStopCallbackRate => () => ChangeTrailingStopCallbackRateCommand?.Execute(-1);
    
    public Action IncreaseAutoTakeProfitRange => () => ChangeAutoTakeProfitRangeCommand?.Execute(1);
    
    public Action DecreaseAutoTakeProfitRange => () => ChangeAutoTakeProfitRangeCommand?.Execute(-1);
    
    public Action IncreaseAutoStopLossRange => () => ChangeAutoStopLossRangeCommand?.Execute(1);
    
    public Action DecreaseAutoStopLossRange => () => ChangeAutoStopLossRangeCommand?.Execute(-1);

    private void ChangeClusterWidth(decimal change)
    {
        ClusterWidth += (double)change;
    }
    
    /// <summary>
    /// Moves to the next entry in TradeUtilities.PrecisionSteps, starting from the entry closest to
    /// the current step. The index is clamped to the list bounds, and InvertPriceStepChange
    /// reverses the direction.
    /// </summary>
    public void IncreasePrecision()
    {
        int index = TradeUtilities.FindClosestIndex(TradeUtilities.PrecisionSteps, PrecisionStep);
        // At either end of the list the index stays put, so repeated presses have no further
        // effect.
        index = GenericConfiguration.InvertPriceStepChange
            ? Math.Max(0, index - 1)
            : Math.Min(TradeUtilities.PrecisionSteps.Count - 1, index + 1);
        PrecisionStep = TradeUtilities.PrecisionSteps[index];
    }

    /// <summary>
    /// Mirror of IncreasePrecision, with the two index directions swapped.
    /// </summary>
    public void DecreasePrecision()
    {
        int index = TradeUtilities.FindClosestIndex(TradeUtilities.PrecisionSteps, PrecisionStep);
        index = GenericConfiguration.InvertPriceStepChange
            ? Math.Min(TradeUtilities.PrecisionSteps.Count - 1, index + 1) 
            : Math.Max(0, index - 1);
        PrecisionStep = TradeUtilities.PrecisionSteps[index];
    }

    /// <summary>
    /// The target percent moves by one DynamicPrecisionChange unit, and InvertPriceStepChange flips
    /// the sign. DecreaseDynamicPrecision below is the mirror.
    /// </summary>
    public void IncreaseDynamicPrecision()
    {
        if (!UseDynamicPrecision)
            return;
        
        ChangeDynamicPrecision(changeModifier: GenericConfiguration.InvertPriceStepChange ? -1 : 1);
    }

    public void DecreaseDynamicPrecision()
    {
        if (!UseDynamicPrecision)
            return;
        
        ChangeDynamicPrecision(changeModifier: GenericConfiguration.InvertPriceStepChange ? 1 : -1);
    }

    /// <summary>
    /// Steps through TradeUtilities.ClusterTimeIntervals from the closest entry to the current
    /// interval, clamped at the ends; there is no inversion here.
    /// </summary>
    public void IncreaseTimeInterval()
    {
        int index = TradeUtilities.FindClosestIndex(TradeUtilities.ClusterTimeIntervals, ClusterTimeIntervalMinutes);
        index = Math.Min(TradeUtilities.ClusterTimeIntervals.Count - 1, index + 1);
        ClusterTimeIntervalMinutes = TradeUtilities.ClusterTimeIntervals[index];
    }

    public void DecreaseTimeInterval()
    {
        int index = TradeUtilities.FindClosestIndex(TradeUtilities.ClusterTimeIntervals, ClusterTimeIntervalMinutes);
        index = Math.Max(0, index - 1);
        ClusterTimeIntervalMinutes = TradeUtilities.ClusterTimeIntervals[index];
    }

    /// <summary>
    /// Pins the ruler at the current highlight, or clears it when state is false.
    /// </summary>
    public void ToggleTrailingRuler(bool state)
    {
        HasTrailingRuler = state;
        TrailingRulerPriceCoordinate = state ? HighlightedYCoordinate : null;
        // Raises a change for HighlightedYCoordinate even though its value is unchanged, so bound
        // views redraw the ruler.
        OnPropertyChanged(nameof(HighlightedYCoordinate));
    }

    /// <summary>
    /// Both overloads log at Information level, including when an exception is passed.
    /// </summary>
    public void WriteToLog(Exception exception, string message)
    {
        logger.LogInformation(exception, message);
    }
    
    public void WriteToLog(string message)
    {
        logger.LogInformation(message);
    }
    
    /// <summary>
    /// Commands assigned by the hosting view. ApplyAction calls each of them with ?., so an
    /// unassigned command makes its hotkey do nothing.
    /// </summary>
    public ICommand ChangeTradeQuantityCommand { get; set; } = null!;
    public ICommand ToggleFullScreenModeCommand { get; set; } = null!;
    public ICommand ToggleSymbolSearchCommand { get; set; } = null!;
    public ICommand ToggleTradingUnitTypeCommand { get; set; } = null!;
    public ICommand? ChangeBaseValueModifierCommand { get; set; }
    public ICommand? ChangeBaseValueCommand { get; set; }
    public ICommand? ChangeTrailingStopCallbackRateCommand { get; set; }
    public ICommand? ChangeAutoTakeProfitRangeCommand { get; set; }
    public ICommand? ChangeAutoStopLossRangeCommand { get; set; }
    public ICommand? TriggerAutoLinkCommand { get; set; }
    public ICommand? SetOfAggregatedExchangesCommand { get; set; }

    /// <summary>
    /// Refreshes the label from the current configuration value; the caller must invoke it after
    /// that value changes.
    /// </summary>
    public void UpdateDisplayTrailingStopCallbackRate()
    {
        DisplayTrailingStopCallbackRate = $"{GenericConfiguration.TrailingStopCallbackRatePercent} %";
    }

    public void UpdateDisplayAutoTakeProfitRange()
    {
        // Each label is prefixed with the localized word for the side: Buy for take-profit and
        // Sell for stop-loss.
        DisplayAutoTakeProfitRange = $"{TradingOperationType.Buy.ToWord()} {GenericConfiguration.AutoTpRangePercent} %";
    }

    public void UpdateDisplayAutoStopLossRange()
    {
        DisplayAutoStopLossRange = $"{TradingOperationType.Sell.ToWord()} {GenericConfiguration.AutoSlRangePercent} %";
    }
    
    #endregion

    #region Current Configuration Properties

    /// <summary>
    /// Pass-through properties read the live configuration or preset on every access, so they
    /// always reflect the latest settings without needing their own change events.
    /// </summary>
    public bool IsThousandsReductionEnabled => GenericConfiguration.IsThousandsReductionEnabled;

    public bool UseDollarMode => OrderBookPreset.UseDollarMode;

    public bool IsBlankTicksVisible => GenericConfiguration.IsBlankTicksVisible;

    public bool IsTicksLineVisible => GenericConfiguration.IsTicksLineVisible;

    public bool IsTickOutlineVisible => GenericConfiguration.ShowTickOutline;
    
    public int TradeTickSpacingPercent => GenericConfiguration.TradeTickSpacingPercent;

    public bool UseTickSumDelta => GenericConfiguration.UseTickSumDelta;

    public bool ShowGrid => GenericConfiguration.ShowGrid;

    public bool BoldRulerFont => GenericConfiguration.BoldRulerFont;
    
    public bool BoldLargeVolumeFont => GenericConfiguration.BoldLargeVolumeFont;
    
    public bool BoldExtraLargeVolumeFont => GenericConfiguration.BoldExtraLargeVolumeFont;

    public int FontSize => GenericConfiguration.FontSize;
    
    public bool ShowRuler => GenericConfiguration.ShowRuler;

    public bool AlwaysShowRulerQuantity => GenericConfiguration.AlwaysShowRulerQuantity;

    public bool ShowSlTpPnlBadge => GenericConfiguration.ShowSlTpPnlBadge;

    public SlTpPnlBadgeDisplayMode SlTpPnlBadgeDisplayMode => GenericConfiguration.SlTpPnlBadgeDisplayMode;

    public float ReservedRulerZoneWidth { get; set; }
    public float PnlLineReservedHeight { get; set; } = 0;
    public TradeTickRenderType TradeTickRenderType => GenericConfiguration.TradeTickRenderType;
    public TickClusterRenderType TickClusterRenderType => GenericConfiguration.TickClusterRenderType;
    public OrderBookRulerStyle RulerStyle => GenericConfiguration.RulerStyle;
    public MouseResponseType MouseResponseType => GenericConfiguration.MouseResponseType;
    public bool ZerosReductionEnabled => GenericConfiguration.ZerosReductionEnabled;
    public int ZerosReductionFrom => GenericConfiguration.ZerosReductionFrom;
    public bool UseDynamicPrecision => GenericConfiguration.UseDynamicPrecision;
    public decimal BaseValueMultiplierChangeStep => GenericConfiguration.BaseValueMultiplierChangeStep;
    
    public long UtcTimeZoneOffset => TimeConfiguration.UtcTimeZoneOffset;

    /// <summary>
    /// Assigning a configuration model also copies its Preset into OrderBookPreset when the
    /// callback runs, which moves the change subscription and recomputes precision.
    /// </summary>
    public OrderBookPresetConfigurationModel? OrderBookPresetConfiguration
    {
        get => orderBookPresetConfigurationModel;
        set
        {
            // The callback checks the stored field for null again, so a null assignment leaves
            // OrderBookPreset untouched.
            SetNotNullableProperty(ref orderBookPresetConfigurationModel, value, () =>
            {
                if (orderBookPresetConfigurationModel is null)
                    return;
                
                OrderBookPreset = orderBookPresetConfigurationModel.Preset;
            });
        }
    }
    
    /// <summary>
    /// Moves the PropertyChanged subscription to the new preset and reapplies the preset-driven
    /// settings: the base-value label, the step and the cluster interval.
    /// </summary>
    public OrderBookPreset OrderBookPreset
    {
        get => orderBookPreset;
        set
        {
            // The handler is detached from the outgoing preset before replacement, so changes to
            // that preset no longer reach this adapter.
            this.orderBookPreset.PropertyChanged -= OrderBookPreset_OnPropertyChanged;
            SetNotNullableProperty(ref orderBookPreset, value, () =>
            {
                // Subscribing inside the callback attaches the handler to the field value that was
                // just stored.
                this.orderBookPreset.PropertyChanged += OrderBookPreset_OnPropertyChanged;
                DisplayBaseValueMultiplier = $"{OrderBookPreset.BaseValueMultiplierPercent} %";
                
                // A saved step takes priority. Without one, the step goes back to 1, and the field
                // is written directly so the setter does not recompute twice before SetPrecision
                // runs.
                if (currentSaveModel?.PrecisionStep is null)
                {
                    this.precisionStep = 1;
                }
                // Likewise, the preset's cluster interval is applied only when no saved interval
                // exists.
                if (currentSaveModel?.ClusterTimeIntervalMinutes is null)
                {
                    ClusterTimeIntervalMinutes = value.ClusterTimeIntervalMinutes;
                }

                // Rebuilds Precision and the labels from the step that is now in effect.
                SetPrecision();
            });
        }
    }

    /// <summary>
    /// Relays preset changes. The cluster interval and the base-value label are updated here, and
    /// any other property name is raised again on the adapter under the same name.
    /// </summary>
    private void OrderBookPreset_OnPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        switch (e.PropertyName)
        {
            // The cluster interval setter is private and also updates the milliseconds value and
            // the label, so it is set here rather than relayed.
            case nameof(JalbeDex.ApplicationCore.Primitives.Models.Configuration.OrderBook.Preset.OrderBookPreset.ClusterTimeIntervalMinutes):
                ClusterTimeIntervalMinutes = OrderBookPreset.ClusterTimeIntervalMinutes;
                break;
            case nameof(JalbeDex.ApplicationCore.Primitives.Models.Configuration.OrderBook.Preset.OrderBookPreset.BaseValueMultiplierPercent):
                DisplayBaseValueMultiplier = $"{OrderBookPreset.BaseValueMultiplierPercent} %";
                break;
            // Views bound to the adapter refresh only when a property name raised here matches the
            // name they are bound to.
            default:
                if (e.PropertyName is not null)
                {
                    OnPropertyChanged(e.PropertyName);
                }
                
                break;
        }
    }

    /// <summary>
    /// Read-through values from the active preset; these are re-read on each access rather than
    /// cached.
    /// </summary>
    public decimal FillVolumeLimit => orderBookPreset.FillLimit;
    public decimal LargeVolumeLimit => orderBookPreset.LargeVolumeLimit;
    public decimal ExtraLargeVolumeLimit => OrderBookPreset.ExtraLargeVolumeLimit;
    public decimal ClusterFillLimit => OrderBookPreset.ClusterFillLimit;
    public decimal ClusterVisibleLimit => OrderBookPreset.ClusterVisibleLimit;
    public int TickTimeInterval => OrderBookPreset.TickSumPeriod;
    public decimal VisibleTickVolume => OrderBookPreset.VisibleTickVolume;
    public decimal FilteredTickVolume => OrderBookPreset.FilteredTickVolume;
    
    #endregion
    
    #region key properties to support customization
    
    /// <summary>
    /// Never null: before the first Reset it returns the shared default pair.
    /// </summary>
    public CurrencyPair CurrentCurrencyPair => currentCurrencyPair ?? CurrencyPairDefaults.Instance;

    /// <summary>
    /// The order quantity is taken from the selected quantity model; it is null when none is
    /// selected.
    /// </summary>
    private decimal? CurrentQuantity => CurrentQuantityModel?.Quantity;

    private QuantityModel? currentQuantityModel;
    /// <summary>
    /// Assigned from outside; TryGetTrueContractQuantity and TryGetAggregatedOrderParameters read
    /// its Quantity.
    /// </summary>
    public QuantityModel? CurrentQuantityModel
    {
        get => currentQuantityModel;
        set => currentQuantityModel = value;
    }

    private string? positionSide;
    private bool hasPosition;
    private decimal positionProfit;
    private decimal positionQuantity;
    private decimal positionChange;

    /// <summary>
    /// Position fields are set from outside and raise changes for bindings; Reset clears only
    /// HasPosition.
    /// </summary>
    public string? PositionSide
    {
        get => positionSide;
        set => SetProperty(ref positionSide, value);
    }
    
    public bool HasPosition
    {
        get => hasPosition;
        set => SetProperty(ref hasPosition, value);
    }
    
    public decimal PositionProfit
    {
        get => positionProfit;
        set => SetProperty(ref positionProfit, value);
    }
    
    public decimal PositionQuantity
    {
        get => positionQuantity;
        set => SetProperty(ref positionQuantity, value);
    }
    
    public decimal PositionChange
    {
        get => positionChange;
        set => SetProperty(ref positionChange, value);
    }
    
    /// <summary>
    /// Gates every trading hotkey in ApplyAction and decides whether this adapter joins aggregated
    /// orders.
    /// </summary>
    public bool IsTradeEnabled { get; set; }
    
    public string DisplayPrecisionStep
    {
        get => displayedPrecisionStep;
        private set => SetProperty(ref displayedPrecisionStep, value);
    }

    public string DisplayDynamicPrecisionStep
    {
        get => displayedDynamicPrecisionStep;
        private set => SetProperty(ref displayedDynamicPrecisionStep, value);
    }

    public string DisplayBaseValueMultiplier
    {
        get => displayedBaseValueMultiplier;
        private set => SetProperty(ref displayedBaseValueMultiplier, value);
    }

    public string DisplayTrailingStopCallbackRate
    {
        get => displayTrailingStopCallbackRate;
        private set => SetProperty(ref displayTrailingStopCallbackRate, value);
    }

    public string DisplayAutoTakeProfitRange
    {
        get => displayAutoTakeProfitRange;
        private set => SetProperty(ref displayAutoTakeProfitRange, value);
    }
    
    public string DisplayAutoStopLossRange
    {
        get => displayAutoStopLossRange;
        private set => SetProperty(ref displayAutoStopLossRange, value);
    }

    public string DisplayClusterTimeInterval
    {
        get => displayedClusterTimeInterval;
        private set => SetProperty(ref displayedClusterTimeInterval, value);
    }

    /// <summary>
    /// The Precision setter keeps this in step with Precision; it is the decimal count passed to
    /// CustomFloor.
    /// </summary>
    public int Fraction
    {
        get => fraction;
        set => fraction = value;
    }

    /// <summary>
    /// Scale relative to a 12-point font. Example: FontSize 24 gives 0.5 and FontSize 6 gives 2.
    /// </summary>
    public float FontSizeMult => 12f / FontSize;

    /// <summary>
    /// Changing the minutes also updates the milliseconds value and the label. Example: 15 gives
    /// 900000 ms and "15m".
    /// </summary>
    public int ClusterTimeIntervalMinutes
    {
        get => clusterTimeIntervalMinutes;
        private set
        {
            clusterTimeIntervalMinutes = value;
            // Minutes to milliseconds: value × 60 × 1000.
            ClusterTimeInterval = value * 60 * 1000;
            DisplayClusterTimeInterval = value + "m";
        }
    }
    
    public int ClusterTimeInterval
    {
        get => clusterTimeInterval;
        private set => SetProperty(ref clusterTimeInterval, value);
    }
    
    #endregion

    #region Methods

    /// <summary>
    /// Restores saved view settings and keeps the model so later preset, sync and reset code can
    /// consult it. Only values that were saved are applied, and the dynamic percent is set before
    /// the step so that any recompute triggered by the step uses it.
    /// </summary>
    public void Load(OrderBookStateSaveModel saveModel)
    {
        currentSaveModel = saveModel;

        if (saveModel.DynamicPrecisionStep is { } savedDynamicPrecisionStep)
        {
            dynamicPrecision = savedDynamicPrecisionStep;
        }

        // Goes through the PrecisionStep setter, so Precision and the labels are rebuilt with the
        // current tick precision.
        if (saveModel.PrecisionStep is { } savedPrecisionStep)
        {
            PrecisionStep = savedPrecisionStep;
        }

        if (saveModel.ClusterColumnWidth is { } savedClusterColumnWidth)
        {
            ClusterWidth = savedClusterColumnWidth;
        }

        if (saveModel.ClusterTimeIntervalMinutes is { } savedClusterTimeIntervalMinutes)
        {
            ClusterTimeIntervalMinutes = savedClusterTimeIntervalMinutes;
        }
    }

    /// <summary>
    /// Persists the settings of the active precision mode: the percent when dynamic precision is
    /// on, otherwise the fixed step. The other value is written as null so Load restores only one
    /// of them.
    /// </summary>
    public void Save(OrderBookStateSaveModel saveModel)
    {
        saveModel.DynamicPrecisionStep = UseDynamicPrecision ? dynamicPrecision : null;
        saveModel.PrecisionStep = !UseDynamicPrecision ? PrecisionStep : null;
        saveModel.ClusterColumnWidth = ClusterWidth;
        saveModel.ClusterTimeIntervalMinutes = ClusterTimeIntervalMinutes;
    }

    /// <summary>
    /// Leaves the shared registry and detaches from the current preset, so neither keeps a
    /// reference to this adapter.
    /// </summary>
    public void Dispose()
    {
        SharedOrderBookAdapter.Unregister(this);
        orderBookPreset.PropertyChanged -= OrderBookPreset_OnPropertyChanged;
    }

    /// <summary>
    /// Acts as a toggle: choosing the active mode again switches back to Default.
    /// </summary>
    public void ChangeMode(OrderBookMode mode)
    {
        OrderBookMode = OrderBookMode == mode ? OrderBookMode.Default : mode;
    }

    /// <summary>
    /// Dispatches a hotkey. Trading actions return at once when IsTradeEnabled is false. Levels,
    /// density signals, view toggles, quantity choices and precision reset run regardless. Unknown
    /// actions are ignored.
    /// </summary>
    public void ApplyAction(HotkeyAction action)
    {
        switch (action)
        {
            case HotkeyAction.None:
                return;

            // Every order, cancel and position case checks IsTradeEnabled first, so an adapter
            // with trading off can still be used for drawing and signals.
            case HotkeyAction.Buy:
                if (!IsTradeEnabled) return;
                PlaceLimitOrderViaKeySafe(TradingOperationType.Buy);
                break;

            case HotkeyAction.Sell:
                if (!IsTradeEnabled) return;
                PlaceLimitOrderViaKeySafe(TradingOperationType.Sell);
                break;

            case HotkeyAction.PlaceDeferredBuyOrder:
                if (!IsTradeEnabled) return;
                PlaceLimitOrderViaKeySafe(TradingOperationType.Buy, true);
                break;

            case HotkeyAction.PlaceDeferredSellOrder:
                if (!IsTradeEnabled) return;
                PlaceLimitOrderViaKeySafe(TradingOperationType.Sell, true);
                break;

            case HotkeyAction.PlaceLimitOrderBestPriceBuy:
                if (!IsTradeEnabled) return;
                PlaceBestPriceOrderViaKeySafe(TradingOperationType.Buy);
                break;

            case HotkeyAction.PlaceLimitOrderBestPriceSell:
                if (!IsTradeEnabled) return;
                PlaceBestPriceOrderViaKeySafe(TradingOperationType.Sell);
                break;

            case HotkeyAction.BuyMarketOrder:
                if (!IsTradeEnabled) return;
                PlaceMarketOrderViaKeySafe(TradingOperationType.Buy);
                break;

            case HotkeyAction.SellMarketOrder:
                if (!IsTradeEnabled) return;
                PlaceMarketOrderViaKeySafe(TradingOperationType.Sell);
                break;

            case HotkeyAction.DensityStopMarketBuy:
                if (!IsTradeEnabled) return;
                BeginMarketOrderOnDensityChangeViaKeySafe(TradingOperationType.Buy);
                break;

            case HotkeyAction.DensityStopMarketSell:
                if (!IsTradeEnabled) return;
                BeginMarketOrderOnDensityChangeViaKeySafe(TradingOperationType.Sell);
                break;

            case HotkeyAction.BuyMarketOrderAllExchanges:
                if (!IsTradeEnabled) return;
                PlaceAggregatedOrdersViaKeySafe(TradingOperationType.Buy);
                break;

            case HotkeyAction.SellMarketOrderAllExchanges:
                if (!IsTradeEnabled) return;
                PlaceAggregatedOrdersViaKeySafe(TradingOperationType.Sell);
                break;

            case HotkeyAction.PlaceBuyStopLimitOrder:
                if (!IsTradeEnabled) return;
                PlaceStopOrderViaKeySafe(TradingOperationType.Buy, true);
                break;

            case HotkeyAction.PlaceBuyStopMarketOrder:
                if (!IsTradeEnabled) return;
                PlaceStopOrderViaKeySafe(TradingOperationType.Buy, false);
                break;

            case HotkeyAction.PlaceSellStopLimitOrder:
                if (!IsTradeEnabled) return;
                PlaceStopOrderViaKeySafe(TradingOperationType.Sell, true);
                break;

            case HotkeyAction.PlaceSellStopMarketOrder:
                if (!IsTradeEnabled) return;
                PlaceStopOrderViaKeySafe(TradingOperationType.Sell, false);
                break;

            case HotkeyAction.SetStopLossTakeProfit:
                if (!IsTradeEnabled) return;
                PlaceStopLossTakeProfitViaKeySafe();
                break;

            case HotkeyAction.PlaceBreakEvenStopOrder:
                if (!IsTradeEnabled) return;
                PlaceBreakEvenStopOrderViaKeySafe();
                break;

            case HotkeyAction.PlaceTrailingStopOrder:
                if (!IsTradeEnabled) return;
                // The trailing stop activates at the highlighted row's price when there is a
                // highlight; otherwise null is passed, as in the "at current price" case below.
                decimal? activationPrice = HighlightedYCoordinate.HasValue
                    ? OrderBookUtilities.TranslateCoordinatesToPrice(HighlightedYCoordinate.Value, Precision)
                    : null;
                PlaceTrailingStopOrderViaKeySafe(activationPrice);
                break;

            case HotkeyAction.PlaceTrailingStopOrderAtCurrentPrice:
                if (!IsTradeEnabled) return;
                PlaceTrailingStopOrderViaKeySafe();
                break;

            case HotkeyAction.BuyByPositionQuantity:
                if (!IsTradeEnabled) return;
                ClosePositionByLimitViaKeySafe(TradingOperationType.Buy);
                break;

            case HotkeyAction.SellByPositionQuantity:
                if (!IsTradeEnabled) return;
                ClosePositionByLimitViaKeySafe(TradingOperationType.Sell);
                break;

            case HotkeyAction.RemoveHoveredLimit:
                if (!IsTradeEnabled) return;
                CancelOrdersViaKeySafe();
                break;

            case HotkeyAction.RemoveAllLimitsLocal:
                if (!IsTradeEnabled) return;
                CancelAllOrders();
                break;

            case HotkeyAction.RemoveAllLimitsLocalWithoutStops:
                if (!IsTradeEnabled) return;
                // Asks the trade service to cancel only limit orders; unlike RemoveAllLimitsLocal,
                // density market-order monitors are left running.
                tradeService.CancelLimitOrders(currentCurrencyPair!);
                break;

            case HotkeyAction.RemoveAllPositionsLocal:
                if (!IsTradeEnabled) return;
                ClosePosition();
                break;

            case HotkeyAction.ReversePosition:
                if (!IsTradeEnabled) return;
                tradeService.ReversePosition(currentCurrencyPair!);
                break;

            // Level and signal actions are not gated by IsTradeEnabled.
            case HotkeyAction.SetSignalLevel:
                PlaceGenericLevelViaKeySafe(GenericLevelType.Signal);
                break;

            case HotkeyAction.SetHorizontalRay:
                PlaceGenericLevelViaKeySafe(GenericLevelType.Ray);
                break;

            case HotkeyAction.SetLevel:
                PlaceGenericLevelViaKeySafe(GenericLevelType.Level);
                break;

            case HotkeyAction.RemoveAllLevels:
                RemoveAllLevelsSafe();
                break;

            // Toggles a density signal at the highlighted row on a background task.
            case HotkeyAction.DensitySignal:
                TriggerDensitySignal();
                break;

            case HotkeyAction.CascadeOrders:
                if (!IsTradeEnabled) return;
                PlaceCascadeOrdersViaKeySafe();
                break;

            case HotkeyAction.CascadeBuyStopMarketOrders:
                if (!IsTradeEnabled) return;
                PlaceCascadeStopMarketOrdersViaKeySafe(TradingOperationType.Buy);
                break;

            case HotkeyAction.CascadeSellStopMarketOrders:
                if (!IsTradeEnabled) return;
                PlaceCascadeStopMarketOrdersViaKeySafe(TradingOperationType.Sell);
                break;

            case HotkeyAction.ToggleFullScreenMode:
                ToggleFullScreenModeCommand?.Execute(null);
                break;

            case HotkeyAction.ToggleSymbolSearch:
                ToggleSymbolSearchCommand?.Execute(null);
                break;

            // The five quantity hotkeys pass zero-based indexes 0 to 4 to the quantity command.
            case HotkeyAction.TradingQuantity1:
                ChangeTradeQuantityCommand?.Execute(0);
                break;

            case HotkeyAction.TradingQuantity2:
                ChangeTradeQuantityCommand?.Execute(1);
                break;

            case HotkeyAction.TradingQuantity3:
                ChangeTradeQuantityCommand?.Execute(2);
                break;

            case HotkeyAction.TradingQuantity4:
                ChangeTradeQuantityCommand?.Execute(3);
                break;

            case HotkeyAction.TradingQuantity5:
                ChangeTradeQuantityCommand?.Execute(4);
                break;

            case HotkeyAction.ToggleTradingUnit:
                ToggleTradingUnitTypeCommand?.Execute(null);
                break;

            case HotkeyAction.ResetDynamicPrecision:
                // The saved percent is cleared first, so a later snapshot sync or Save does not
                // restore the old value; then the step is recomputed from the base target.
                if (currentSaveModel is not null && currentSaveModel.DynamicPrecisionStep is not null)
                {
                    currentSaveModel.DynamicPrecisionStep = null;
                }
                ChangeDynamicPrecision(true);
                break;

            case HotkeyAction.ToggleAutoCascadeOrders:
                SwitchUseAutoCascadeOrders();
                break;

            case HotkeyAction.ToggleAutoTakeProfit:
                SwitchUseAutoTp();
                break;

            case HotkeyAction.ToggleAutoStopLoss:
                SwitchUseAutoSl();
                break;

            case HotkeyAction.SetOfAggregatedExchanges:
                SetOfAggregatedExchangesCommand?.Execute(null);
                break;
            
            default:
                break;
        }
    }

    /// <summary>
    /// Flips the configuration flag and shows the localized enabled or disabled message at the
    /// cursor. The two methods that follow do the same for auto take-profit and auto stop-loss.
    /// </summary>
    private void SwitchUseAutoCascadeOrders()
    {
        GenericConfiguration.UseAutoCascadeOrders = !GenericConfiguration.UseAutoCascadeOrders;
        TranslationKey translationKey = GenericConfiguration.UseAutoCascadeOrders ? TranslationKey.AutoCascadeOrdersEnabledNotification : TranslationKey.AutoCascadeOrdersDisabledNotification;
        CursorNotificationManager.ShowTransientMessage(L.Instance[translationKey]);
    }

    private void SwitchUseAutoTp()
    {
        GenericConfiguration.UseAutoTp = !GenericConfiguration.UseAutoTp;
        TranslationKey translationKey = GenericConfiguration.UseAutoTp ? TranslationKey.AutoTakeProfitEnabledNotification : TranslationKey.AutoTakeProfitDisabledNotification;
        CursorNotificationManager.ShowTransientMessage(L.Instance[translationKey]);
    }

    private void SwitchUseAutoSl()
    {
        GenericConfiguration.UseAutoSl = !GenericConfiguration.UseAutoSl;
        TranslationKey translationKey = GenericConfiguration.UseAutoSl ? TranslationKey.AutoStopLossEnabledNotification : TranslationKey.AutoStopLossDisabledNotification;
        CursorNotificationManager.ShowTransientMessage(L.Instance[translationKey]);
    }

    /// <summary>
    /// Requires a pair and a highlight, then does the work on the thread pool without awaiting it.
    /// </summary>
    private void TriggerDensitySignal()
    {
        if (currentCurrencyPair is null || !HighlightedYCoordinate.HasValue)
        {
            return;
        }

        _ = Task.Run(ToggleDensitySignal);
    }

    /// <summary>
    /// If a signal monitor already exists at the highlighted row, it is stopped. Otherwise the
    /// largest density at that row is found and signal monitoring starts, followed by a
    /// notification.
    /// </summary>
    private void ToggleDensitySignal()
    {
        // Only monitors of the signal type at the highlighted row are stopped; market-order
        // monitors at the same row are left alone.
        if (analyticsService.OrderBookMonitoredObjects.TryGetValue(currentCurrencyPair!, out var monitoredObjects)
            && monitoredObjects.Any())
        {
            List<OrderBookMonitoredObject> selectedObjects = monitoredObjects.Where(IsSignalMonitorAtHighlightedPrice).ToList();
            if (selectedObjects.Count != 0)
            {
                analyticsService.StopMonitoring(currentCurrencyPair!, selectedObjects);
                return;
            }
        }

        // When nothing is found, TryGetHighlightedDensity has already shown its own notification.
        if (!TryGetHighlightedDensity(out decimal densityPrice, out decimal densityQuantity))
        {
            return;
        }

        // The last argument tells the service whether the density is on the ask side. If the ask
        // coordinate is unknown, the nullable comparison is false.
        analyticsService.BeginMonitoringDensityChangeToSignal(
            currentCurrencyPair!,
            densityPrice,
            densityQuantity,
            densityPrice >= BestAskPrice);

        notificationManager.ShowNotification(
            DensitySignalTitle,
            GetDensityMonitoringMessage(densityPrice, densityQuantity),
            currentCurrencyPair!,
            NotificationType.Information);
    }

    /// <summary>
    /// Floors the monitor's target price to the current row grid, compares it with the highlighted
    /// row price, and accepts only signal-type monitors.
    /// </summary>
    private bool IsSignalMonitorAtHighlightedPrice(OrderBookMonitoredObject monitoredObject)
    {
        return OrderBookUtilities.CustomFloor(monitoredObject.TargetPrice, Precision, Fraction)
               == OrderBookUtilities.TranslateCoordinatesToPrice(HighlightedYCoordinate!.Value, Precision)
               && monitoredObject.Type == MonitoredObjectType.OnDensityChangeSignal;
    }

    /// <summary>
    /// Fills the localized template with symbol, exchange, market, price, quantity and notional
    /// (quantity × price). The price is printed in invariant culture with trailing zeros dropped.
    /// </summary>
    private string GetDensityMonitoringMessage(decimal densityPrice, decimal densityQuantity)
    {
        return string.Format(
            L.Instance[TranslationKey.MonitoringHasStartedMarketPlacementMessage],
            currentCurrencyPair!.DisplaySymbol,
            currentCurrencyPair.ExchangeType.ToString(),
            currentCurrencyPair.MarketType.ToString(),
            densityPrice.ToString("0.############################", CultureInfo.InvariantCulture),
            PlotUtilities.GetQuantityText(densityQuantity, IsThousandsReductionEnabled, 4),
            PlotUtilities.GetQuantityText(densityQuantity * densityPrice, IsThousandsReductionEnabled, 4));
    }
    
    /// <summary>
    /// Checks quantity and an active API key on the calling thread, so any error is shown at once.
    /// The density lookup and monitoring then run on the thread pool.
    /// </summary>
    private void BeginMarketOrderOnDensityChangeViaKeySafe(TradingOperationType operationType)
    {
        if (currentCurrencyPair is null || !TryGetTrueContractQuantity(out decimal trueContractQuantity))
        {
            return;
        }

        // Without an active API key the monitor could not place its market order, so the user is
        // told and nothing is started.
        if (connectionsConfigurationService.GetActiveApiKeyByExchangeType(currentCurrencyPair.ExchangeType) is null)
        {
            notificationManager.ShowNotification(
                DensityMonitoringTitle,
                $"No active API key for {currentCurrencyPair.DisplaySymbol} on {currentCurrencyPair.ExchangeType} {currentCurrencyPair.MarketType}. Add an API key for {currentCurrencyPair.ExchangeType}.",
                currentCurrencyPair,
                NotificationType.Information);
            return;
        }

        // The quantity is captured now, so later changes to the selected quantity do not affect
        // this monitor.
        _ = Task.Run(() => BeginMarketOrderOnDensityChange(operationType, trueContractQuantity));
    }

    /// <summary>
    /// Finds the density at the highlighted row and starts a monitor that places a market order of
    /// the given side and quantity when that density changes.
    /// </summary>
    private void BeginMarketOrderOnDensityChange(TradingOperationType operationType, decimal trueContractQuantity)
    {
        if (!TryGetHighlightedDensity(out decimal densityPrice, out decimal densityQuantity))
        {
            return;
        }

        analyticsService.BeginMonitoringDensityChangeToPlaceMarket(
            currentCurrencyPair!, 
            densityPrice,
            densityQuantity,
            CurrentTradingUnitType,
            operationType,
            trueContractQuantity,
            densityPrice >= BestAskPrice);
        
        notificationManager.ShowNotification(
            DensityMonitoringTitle,
            GetDensityMonitoringMessage(densityPrice, densityQuantity),
            currentCurrencyPair!,
            NotificationType.Information);
    }

    /// <summary>
    /// Picks the largest book entry whose price falls in the highlighted row. It shows a
    /// notification and returns false when nothing is there.
    /// </summary>
    private bool TryGetHighlightedDensity(out decimal densityPrice, out decimal densityQuantity)
    {
        densityPrice = default;
        densityQuantity = default;

        if (!HighlightedYCoordinate.HasValue || currentCurrencyPair is null || SymbolOrderBook is null)
        {
            return false;
        }

        decimal highlightedPrice = OrderBookUtilities.TranslateCoordinatesToPrice(HighlightedYCoordinate.Value, Precision);
        // The highlighted price is floored to the row grid, so the search window is centred on the
        // row price.
        decimal flooredPrice = OrderBookUtilities.CustomFloor(highlightedPrice, Precision, Fraction);

        // Rows at or above the best ask search the asks; everything below searches the bids.
        IEnumerable<ISymbolOrderBookEntry> entries = highlightedPrice >= SymbolOrderBook.BestAsk.Price
            ? SymbolOrderBook.Asks
            : SymbolOrderBook.Bids;

        // The window is (row − P/2, row + P/2]. Example: Precision 0.5 and row 100 take entries in
        // (99.75, 100.25], and the largest quantity wins.
        ISymbolOrderBookEntry? densityEntry = entries
            .Where(entry => entry.Price > flooredPrice - Precision / 2 && entry.Price <= flooredPrice + Precision / 2)
            .OrderByDescending(entry => entry.Quantity)
            .FirstOrDefault();

        // The user is told when the row holds no entries, so the key press does not fail without
        // any message.
        if (densityEntry is null)
        {
            notificationManager.ShowNotification("Density", "No density found at the selected price.", NotificationType.Information);
            return false;
        }

        densityPrice = densityEntry.Price;
        densityQuantity = densityEntry.Quantity;
        return true;
    }

    /// <summary>
    /// Moves orders to a new row by cancelling them all and then re-placing each one according to
    /// its type at the target coordinate. Only orders in the Default local state move. The body
    /// runs through Executor.AvoidMainThread, and the semaphore keeps moves from overlapping.
    /// </summary>
    public async Task MoveOrders(IEnumerable<Order> orders, double highlightedPriceCoordinate)
    {
        await Executor.AvoidMainThread(async () =>
        {
            // Acquired inside the delegate and released in finally, so a failed cancel or
            // placement cannot leave later moves blocked.
            await orderListSemaphore.WaitAsync();

            try
            {
                // Orders in any state other than Default are left where they are.
                List<Order> ordersForMoving = orders.Where(i => i.State == LocalOrderState.Default).ToList();
                // All cancels finish before the re-placements start, so an order and its
                // replacement never exist at the same time.
                await tradeService.CancelOrders(currentCurrencyPair!, ordersForMoving);
                
                foreach (Order order in ordersForMoving)
                {
                    switch (order.Type)
                    {
                        case CommonOrderType.Limit:
                            MoveLimitOrder(order, highlightedPriceCoordinate);
                            break;
    
                        // TP/SL and plain stop orders are not moved one by one; a new
                        // stop-loss/take-profit is set at the target instead, and it uses the
                        // current best prices.
                        case CommonOrderType.TpSlOrder:
                        case CommonOrderType.Stop:
                            PlaceStopLossTakeProfitViaKeySafe(highlightedPriceCoordinate);
                            break;
    
                        case CommonOrderType.Conditional:
                            MoveStopOrder(order, highlightedPriceCoordinate, true);
                            break;
    
                        case CommonOrderType.StopMarket:
                            MoveStopOrder(order, highlightedPriceCoordinate, false);
                            break;
    
                        case CommonOrderType.TrailingStopLimit:
                        case CommonOrderType.TrailingStopMarket:
                            PlaceTrailingStopOrderViaKeySafe(OrderBookUtilities.TranslateCoordinatesToPrice(highlightedPriceCoordinate, Precision));
                            break;
                    }
                }
            }
            finally
            {
                orderListSemaphore.Release();
            }
        });
    }

    /// <summary>
    /// Batch move with one target per group. Each group's Default-state orders are cancelled
    /// together and re-placed at that group's coordinate. TP/SL and plain stop orders are not
    /// cancelled; a new stop-loss/take-profit is set at the target instead.
    /// </summary>
    public async Task MoveOrders(List<(IEnumerable<Order> Orders, double HighlightedPriceCoordinate)> ordersToMove)
    {
        await Executor.AvoidMainThread(async () =>
        {
            await orderListSemaphore.WaitAsync();

            try
            {
                var ordersForMoving = new List<Order>();
                var ordersForMovingWithTargets = new List<(IEnumerable<Order> ActiveOrders, double HighlightedPriceCoordinate)>();

                foreach (var item in ordersToMove)
                {
                    // Empty groups are dropped, so only groups with something to move get a
                    // target.
                    var activeOrders = item.Orders.Where(i => i.State == LocalOrderState.Default).ToList();
                    ordersForMoving.AddRange(activeOrders);

                    if (activeOrders.Count > 0)
                    {
                        ordersForMovingWithTargets.Add((activeOrders, item.HighlightedPriceCoordinate));
                    }
                }

                // The return inside try still runs finally, so the semaphore is released when
                // there is nothing to move.
                if (ordersForMoving.Count == 0)
                {
                    return;
                }

                // TP/SL and plain stop orders are excluded from cancellation, because setting a
                // new stop-loss/take-profit takes their place.
                await tradeService.CancelOrders(
                    currentCurrencyPair!,
                    ordersForMoving.Where(order => order.Type != CommonOrderType.TpSlOrder && order.Type != CommonOrderType.Stop).ToList());

                // For the exchange type tested below, TP/SL and stop-loss targets are collected
                // during the loop and placed once afterwards. When several groups carry the same
                // kind, the last target wins.
                double? tpSlRedirectionPrice = null;
                double? slRedirectionPrice = null;

                foreach ((IEnumerable<Order> activeOrders, double highlightedPriceCoordinate) in ordersForMovingWithTargets)
                {
                    foreach (Order order in activeOrders)
                    {
                        switch (order.Type)
                        {
                            case CommonOrderType.Limit:
                                MoveLimitOrder(order, highlightedPriceCoordinate);
                                break;

                            case CommonOrderType.TpSlOrder:
                            case CommonOrderType.Stop:
                                // For other exchanges, each TP/SL or stop order sets its
                                // stop-loss/take-profit immediately at its own target.
                                if (currentCurrencyPair?.ExchangeType == CommonExchangeType.Phemex)
                                {
                                    if (order.Type == CommonOrderType.TpSlOrder)
                                    {
                                        tpSlRedirectionPrice = highlightedPriceCoordinate;
                                    }
                                    else
                                    {
                                        slRedirectionPrice = highlightedPriceCoordinate;
                                    }
                                }
                                else
                                {
                                    PlaceStopLossTakeProfitViaKeySafe(highlightedPriceCoordinate);
                                }
                                break;

                            case CommonOrderType.Conditional:
                                MoveStopOrder(order, highlightedPriceCoordinate, true);
                                break;

                            case CommonOrderType.StopMarket:
                                MoveStopOrder(order, highlightedPriceCoordinate, false);
                                break;

                            case CommonOrderType.TrailingStopLimit:
                            case CommonOrderType.TrailingStopMarket:
                                PlaceTrailingStopOrderViaKeySafe(OrderBookUtilities.TranslateCoordinatesToPrice(highlightedPriceCoordinate, Precision));
                                break;
                        }
                    }
                }

                // When both targets were collected, a single combined call places them; otherwise
                // whichever single target exists is placed.
                if (currentCurrencyPair?.ExchangeType == CommonExchangeType.Phemex)
                {
                    if (slRedirectionPrice is not null && tpSlRedirectionPrice is not null)
                    {
                        PlaceStopLossAndTakeProfit(tpSlRedirectionPrice.Value, slRedirectionPrice.Value);
                    }
                    else if (tpSlRedirectionPrice is not null)
                    {
                        PlaceStopLossTakeProfitViaKeySafe(tpSlRedirectionPrice);
                    }
                    else if (slRedirectionPrice is not null)
                    {
                        PlaceStopLossTakeProfitViaKeySafe(slRedirectionPrice);
                    }
                }
            }
            finally
            {
                orderListSemaphore.Release();
            }
        });
    }

    /// <summary>
    /// Places a take-profit/stop-loss pair in one service call. It needs a highlight, a pair, a
    /// book and both best prices, which are captured before the call starts.
    /// </summary>
    private void PlaceStopLossAndTakeProfit(double tpSlCoordinate, double slCoordinate)
    {
        if (!HighlightedYCoordinate.HasValue
            || currentCurrencyPair is null
            || SymbolOrderBook is null
            || !BestBidPrice.HasValue
            || !BestAskPrice.HasValue)
        {
            return;
        }

        // The best prices are read on the calling thread, so the order reflects the book as it was
        // when the move was made.
        decimal bestBidPrice = SymbolOrderBook.BestBid.Price;
        decimal bestAskPrice = SymbolOrderBook.BestAsk.Price;
        decimal tpSlPrice = OrderBookUtilities.TranslateCoordinatesToPrice(tpSlCoordinate, Precision);
        decimal slPrice = OrderBookUtilities.TranslateCoordinatesToPrice(slCoordinate, Precision);

        _ = Executor.AvoidMainThread(async () =>
            await tradeService.PlaceStopLossAndTakeProfit(currentCurrencyPair!, tpSlPrice, slPrice, bestBidPrice, bestAskPrice));
    }

    /// <summary>
    /// Passes the given best price to the drawing service so it can check the pair's levels against
    /// it; nothing happens before the first Reset.
    /// </summary>
    public void ValidateExistingLevels(decimal bestPrice)
    {
        if (currentCurrencyPair is null)
            return;
        
        drawingDataService.ValidateLevels(currentCurrencyPair, bestPrice);
    }

    /// <summary>
    /// Toggles a level of the given type at the highlighted row. Levels of that type at the row are
    /// removed; if there are none, a new level is added.
    /// </summary>
    private void PlaceGenericLevelViaKeySafe(GenericLevelType type)
    {
        if (!HighlightedYCoordinate.HasValue || currentCurrencyPair is null)
        {
            return; 
        }

        // Only levels of the requested type are considered, so a signal level and a ray can sit on
        // the same row.
        List<GenericLevel> genericLevels = drawingDataService.GetLevels(currentCurrencyPair).Where(i => i.Type == type).ToList();
        
        if (genericLevels.Count == 0)
        {
            AddGenericLevel(HighlightedYCoordinate.Value, currentCurrencyPair, type);
            return;
        }
        
        decimal priceLevel = OrderBookUtilities.TranslateCoordinatesToPrice(HighlightedYCoordinate.Value, Precision);
        List<GenericLevel> selectedGenericLevels = new List<GenericLevel>();
        // Stored level prices are floored to the current row grid, so after a precision change a
        // level matches whichever row now contains it.
        selectedGenericLevels.AddRange(genericLevels.Where(i => OrderBookUtilities.CustomFloor(i.Price, Precision, Fraction) == priceLevel));
        
        if (selectedGenericLevels.Count == 0)
        {
            AddGenericLevel(HighlightedYCoordinate.Value, currentCurrencyPair, type);
            return;
        }

        // Every matching level is removed in one call, including several on the same row.
        drawingDataService.RemoveLevels(currentCurrencyPair, selectedGenericLevels);
    }

    /// <summary>
    /// Adds a level at the coordinate's price, stamped with the current UTC time.
    /// </summary>
    private void AddGenericLevel(double highlightedPriceCoordinate, 
        CurrencyPair currencyPair, 
        GenericLevelType type)
    {
        // A level at or below the best bid coordinate is marked Sell, and anything higher is
        // marked Buy.
        TradingOperationType targetSide = highlightedPriceCoordinate <= BestBidCoordinate ? TradingOperationType.Sell : TradingOperationType.Buy;
        DateTime now = DateTime.UtcNow;
        
        drawingDataService.AddLevel(
            currencyPair,
            OrderBookUtilities.TranslateCoordinatesToPrice(
                highlightedPriceCoordinate,
                Precision),
            targetSide,
            type,
            now);
    }

    /// <summary>
    /// Places a passive limit order at the top of its own side: buys at the best bid, sells at the
    /// best ask. The same price is passed both as the order price and as the reference best price.
    /// </summary>
    private void PlaceBestPriceOrderViaKeySafe(TradingOperationType operationType)
    {
        if (!BestBidPrice.HasValue
            || !BestAskPrice.HasValue
            || currentCurrencyPair is null
            || SymbolOrderBook is null
            || !TryGetTrueContractQuantity(out decimal trueContractQuantity))
        {
            return;
        }

        decimal price;

        // Only Buy and Sell are handled; any other value shows a localized invalid-value error and
        // places nothing.
        switch (operationType)
        {
            case TradingOperationType.Buy:
                price = SymbolOrderBook.BestBid.Price;
                break;

            case TradingOperationType.Sell:
                price = SymbolOrderBook.BestAsk.Price;
                break;

            default:
                notificationManager.ShowNotification(L.Instance[TranslationKey.ErrorNotificationTypes], L.Instance[TranslationKey.InvalidValue], NotificationType.Error);
                return;
        }

        _ = Executor.AvoidMainThread(async () =>
            await tradeService.PlaceOrder(currentCurrencyPair!, CurrentTradingUnitType, operationType, trueContractQuantity, price, price, null, false));
    }

    /// <summary>
    /// Places a limit order priced to cross the book. With a zero range it goes one tick inside its
    /// own side; otherwise it goes by LimitOrderRangePercent, rounded, and then clamped by at least
    /// one tick.
    /// </summary>
    private void PlaceMarketOrderViaKeySafe(TradingOperationType operationType)
    {
        if (!BestBidPrice.HasValue
            || !BestAskPrice.HasValue
            || currentCurrencyPair is null
            || SymbolOrderBook is null
            || !TryGetTrueContractQuantity(out decimal trueContractQuantity))
        {
            return;
        }

        decimal bestBidPrice = SymbolOrderBook.BestBid.Price;
        decimal bestAskPrice = SymbolOrderBook.BestAsk.Price;
        decimal rangePercent = GenericConfiguration.LimitOrderRangePercent;
        decimal price;

        // Zero range example: bid 99, ask 100, tick 0.01 gives a buy at 99.01 and a sell at 99.99.
        if (rangePercent == 0)
        {
            switch (operationType)
            {
                case TradingOperationType.Buy:
                    price = bestBidPrice + currentTickPrecision;
                    break;

                case TradingOperationType.Sell:
                    price = bestAskPrice - currentTickPrecision;
                    break;

                default:
                    notificationManager.ShowNotification(L.Instance[TranslationKey.ErrorNotificationTypes], L.Instance[TranslationKey.InvalidValue], NotificationType.Error);
                    return;
            }
        }
        else
        {
            // The range is a percent of the opposite best price. Example: ask 100 and 0.5 % give
            // 0.5, so a buy limit goes at 100.5 before the clamp.
            decimal range = (operationType == TradingOperationType.Buy ? bestAskPrice : bestBidPrice) * Math.Abs(rangePercent) / 100;

            // A positive range goes past the opposite best price. Example: bid 99 and 0.5 % gives
            // 0.495, so a sell goes at 98.505 before rounding.
            if (rangePercent > 0)
            {
                price = operationType == TradingOperationType.Buy ? bestAskPrice + range : bestBidPrice - range;
            }
            else
            {
                // A negative range pulls the price back from the opposite best price. Example: ask
                // 100 and −0.5 % gives a buy at 99.5, which stays above the bid.
                price = operationType == TradingOperationType.Buy ? bestAskPrice - range : bestBidPrice + range;
            }

            // Rounded to the decimal places that TradeUtilities.GetPrecisionFraction derives from
            // the best bid, not from the tick.
            price = Math.Round(price, TradeUtilities.GetPrecisionFraction(bestBidPrice));

            // For a positive range the price must be at least one tick beyond the opposite best
            // price. For a negative range it must be at least one tick inside its own side.
            // Example: with bid 99, ask 100, tick 0.01 and a negative range, a buy that landed at
            // 98.9 becomes 99.01.
            if (rangePercent > 0)
            {
                if (operationType == TradingOperationType.Buy && price < bestAskPrice + currentTickPrecision)
                    price = bestAskPrice + currentTickPrecision;
                else if (operationType == TradingOperationType.Sell && price > bestBidPrice - currentTickPrecision)
                    price = bestBidPrice - currentTickPrecision;
            }
            else if (operationType == TradingOperationType.Buy && price < bestBidPrice + currentTickPrecision)
            {
                price = bestBidPrice + currentTickPrecision;
            }
            else if (operationType == TradingOperationType.Sell && price > bestAskPrice - currentTickPrecision)
            {
                price = bestAskPrice - currentTickPrecision;
            }
        }

        _ = Executor.AvoidMainThread(async () =>
            await tradeService.PlaceOrder(currentCurrencyPair!, CurrentTradingUnitType, operationType, trueContractQuantity, price, price, null, false));
    }

    /// <summary>
    /// Cancels this pair's orders at the highlighted row and stops density market-order monitors
    /// there. The row price is computed before the work is handed to the executor.
    /// </summary>
    private void CancelOrdersViaKeySafe()
    {
        if (!HighlightedYCoordinate.HasValue || currentCurrencyPair is null)
        {
            return;
        }

        // Computed up front, so a highlight change during the background work does not change
        // which row is cancelled.
        decimal highlightedPrice = OrderBookUtilities.TranslateCoordinatesToPrice(HighlightedYCoordinate.Value, Precision);

        _ = Executor.AvoidMainThread(async () =>
        {
            var orders = tradeService.Orders.GetItems(currentCurrencyPair!);
            if (orders.Any())
            {
                // Order prices are floored to the current row grid, so every order that falls in
                // the highlighted row is cancelled.
                List<Order> selectedOrders = orders
                    .Where(order => OrderBookUtilities.CustomFloor(order.Price, Precision, Fraction) == highlightedPrice)
                    .ToList();

                if (selectedOrders.Count != 0)
                {
                    await tradeService.CancelOrders(currentCurrencyPair!, selectedOrders);
                }
            }

            // Only monitors that would place a market order are stopped here; signal monitors are
            // removed by the density-signal toggle or by RemoveAllLevels.
            if (analyticsService.OrderBookMonitoredObjects.TryGetValue(currentCurrencyPair!, out var monitoredObjects)
                && monitoredObjects.Any())
            {
                List<OrderBookMonitoredObject> selectedObjects = monitoredObjects
                    .Where(monitoredObject => OrderBookUtilities.CustomFloor(monitoredObject.TargetPrice, Precision, Fraction) == highlightedPrice
                                              && monitoredObject.Type == MonitoredObjectType.OnDensityChangePlaceMarketOrder)
                    .ToList();

                if (selectedObjects.Count != 0)
                {
                    analyticsService.StopMonitoring(currentCurrencyPair!, selectedObjects);
                }
            }
        });
    }

    /// <summary>
    /// Sets a stop-loss or take-profit at the highlighted row, or at the given coordinate when
    /// moving orders. A highlight is required even when an override is passed.
    /// </summary>
    private void PlaceStopLossTakeProfitViaKeySafe(double? highlightedPriceCoordinateOverride = null)
    {
        // Both best prices must be known, and the service receives them alongside the target
        // price.
        if (!HighlightedYCoordinate.HasValue
            || currentCurrencyPair is null
            || SymbolOrderBook is null
            || !BestBidPrice.HasValue
            || !BestAskPrice.HasValue)
        {
            return;
        }

        decimal bestBidPrice = SymbolOrderBook.BestBid.Price;
        decimal bestAskPrice = SymbolOrderBook.BestAsk.Price;
        decimal price = OrderBookUtilities.TranslateCoordinatesToPrice(
            highlightedPriceCoordinateOverride ?? HighlightedYCoordinate.Value,
            Precision);

        _ = Executor.AvoidMainThread(async () =>
            await tradeService.PlaceStopLossTakeProfit(currentCurrencyPair!, price, bestBidPrice, bestAskPrice, true));
    }

    /// <summary>
    /// Asks the service for a break-even stop using the best prices captured now; no highlight is
    /// needed.
    /// </summary>
    private void PlaceBreakEvenStopOrderViaKeySafe()
    {
        if (currentCurrencyPair is null
            || SymbolOrderBook is null
            || !BestBidPrice.HasValue
            || !BestAskPrice.HasValue)
        {
            return;
        }

        decimal bestBidPrice = SymbolOrderBook.BestBid.Price;
        decimal bestAskPrice = SymbolOrderBook.BestAsk.Price;

        _ = Executor.AvoidMainThread(async () =>
            await tradeService.PlaceBreakEvenStopOrder(currentCurrencyPair!, bestBidPrice, bestAskPrice));
    }

    /// <summary>
    /// Places a trailing stop with the configured callback rate. A null activation price is passed
    /// through unchanged.
    /// </summary>
    private void PlaceTrailingStopOrderViaKeySafe(decimal? activationPrice = null)
    {
        if (currentCurrencyPair is null
            || SymbolOrderBook is null
            || !BestBidPrice.HasValue
            || !BestAskPrice.HasValue)
        {
            return;
        }

        decimal bestBidPrice = SymbolOrderBook.BestBid.Price;
        decimal bestAskPrice = SymbolOrderBook.BestAsk.Price;
        // The rate is read now, so a change made while the call is in flight does not affect this
        // order.
        decimal callbackRatePercent = GenericConfiguration.TrailingStopCallbackRatePercent;

        _ = Executor.AvoidMainThread(async () =>
            await tradeService.PlaceTrailingStopOrder(currentCurrencyPair!, callbackRatePercent, bestBidPrice, bestAskPrice, activationPrice));
    }

    /// <summary>
    /// Places a limit order at the highlighted row for the full position size, in lots, passing
    /// true in the slot that the cascade code fills with its reduce-only flag.
    /// </summary>
    private void ClosePositionByLimitViaKeySafe(TradingOperationType operationType)
    {
        if (!HighlightedYCoordinate.HasValue
            || currentCurrencyPair is null
            || SymbolOrderBook is null
            || !BestBidPrice.HasValue
            || !BestAskPrice.HasValue)
        {
            return;
        }

        decimal price = OrderBookUtilities.TranslateCoordinatesToPrice(HighlightedYCoordinate.Value, Precision);
        decimal bestPrice = operationType == TradingOperationType.Buy ? SymbolOrderBook.BestBid.Price : SymbolOrderBook.BestAsk.Price;

        _ = Executor.AvoidMainThread(async () =>
        {
            // The position is looked up on the executor's thread; if there is none, a localized
            // notice is shown and no order is sent.
            Position? position = tradeService.Positions.GetFirst(currentCurrencyPair!);

            if (position is null)
            {
                notificationManager.ShowNotification(L.Instance[TranslationKey.ErrorNotificationTypes], L.Instance[TranslationKey.NoPositionsFound], NotificationType.Information);
                return;
            }

            // Math.Abs is applied because the position quantity can be negative; the order side
            // comes from the hotkey, not from the position.
            await tradeService.PlaceOrder(
                currentCurrencyPair!,
                TradingUnitType.Lot,
                operationType,
                Math.Abs(position.Quantity),
                price,
                bestPrice,
                true,
                false);
        });
    }

    /// <summary>
    /// Places a limit order at the highlighted row with the selected quantity. The deferred hotkeys
    /// set postOnly, which is passed as the last argument.
    /// </summary>
    private void PlaceLimitOrderViaKeySafe(TradingOperationType operationType, bool postOnly = false)
    {
        if (!HighlightedYCoordinate.HasValue 
            || currentCurrencyPair is null 
            || SymbolOrderBook is null
            || !TryGetTrueContractQuantity(out decimal trueContractQuantity) 
            || !BestBidPrice.HasValue
            || !BestAskPrice.HasValue)
        {
            return;
        }

        decimal price = OrderBookUtilities.TranslateCoordinatesToPrice(HighlightedYCoordinate.Value, Precision);
        decimal bestPrice = operationType == TradingOperationType.Buy ? SymbolOrderBook.BestBid.Price : SymbolOrderBook.BestAsk.Price;

        _ = Executor.AvoidMainThread(async () =>
            await tradeService.PlaceOrder(currentCurrencyPair!, CurrentTradingUnitType, operationType, trueContractQuantity, price, bestPrice, null, postOnly));
    }

    /// <summary>
    /// Gives this adapter's quantity and a passive price (bid for buys, ask for sells) for
    /// aggregated orders. It fails without a notification, so adapters that are not ready are
    /// skipped silently.
    /// </summary>
    private bool TryGetAggregatedOrderParameters(TradingOperationType operationType, out decimal quantity, out decimal price)
    {
        quantity = default;
        price = default;

        if (currentCurrencyPair is null || SymbolOrderBook is null)
        {
            return false;
        }

        // A missing quantity model or a quantity of zero or less excludes this adapter.
        if (CurrentQuantity is not { } currentQuantity || currentQuantity <= 0)
        {
            return false;
        }

        decimal bestBidPrice = SymbolOrderBook.BestBid.Price;
        decimal bestAskPrice = SymbolOrderBook.BestAsk.Price;

        if (bestBidPrice <= 0 || bestAskPrice <= 0)
        {
            return false;
        }

        quantity = currentQuantity;
        price = operationType == TradingOperationType.Buy ? bestBidPrice : bestAskPrice;
        return true;
    }

    /// <summary>
    /// Places one order on every trade-enabled adapter that shows the same base asset, quote asset
    /// and market type on an active exchange. Each adapter uses its own quantity, unit and best
    /// price, and the orders are sent together.
    /// </summary>
    private void PlaceAggregatedOrdersViaKeySafe(TradingOperationType operationType)
    {
        if (currentCurrencyPair is null)
        {
            return;
        }

        (string BaseAsset, string QuoteAsset, MarketType MarketType) key =
            (currentCurrencyPair.BaseAsset, currentCurrencyPair.QuoteAsset, currentCurrencyPair.MarketType);

        // Works on a snapshot of the registered adapters, so the list can be walked while other
        // adapters register or leave.
        List<OrderBookAdapter> adapters = SharedOrderBookAdapter.SnapshotAdapters();
        var orders = new List<(CurrencyPair CurrencyPair, TradingUnitType TradingUnitType, decimal Quantity, decimal Price)>();

        foreach (OrderBookAdapter adapter in adapters)
        {
            if (!adapter.IsTradeEnabled)
            {
                continue;
            }

            // The private field is read on the other adapter directly, so an adapter without a
            // pair is skipped by the null check.
            CurrencyPair? adapterCurrencyPair = adapter.currentCurrencyPair;

            // The exchange type is not part of the key, which is what lets one key press reach the
            // same pair on several exchanges.
            if (adapterCurrencyPair is not null
                && adapterCurrencyPair.BaseAsset == key.BaseAsset
                && adapterCurrencyPair.QuoteAsset == key.QuoteAsset
                && adapterCurrencyPair.MarketType == key.MarketType
                && connectionsConfigurationService.IsActive(adapterCurrencyPair.ExchangeType)
                && adapter.TryGetAggregatedOrderParameters(operationType, out decimal quantity, out decimal price))
            {
                orders.Add((adapterCurrencyPair, adapter.CurrentTradingUnitType, quantity, price));
            }
        }

        if (orders.Count == 0)
        {
            notificationManager.ShowNotification(L.Instance[TranslationKey.ErrorNotificationTypes], L.Instance[TranslationKey.SharedOrderBookAdaptersInactiveMessage], NotificationType.Information);
            return;
        }

        // All placements start before any is awaited, and Task.WhenAll waits until every one has
        // finished.
        _ = Executor.AvoidMainThread(async () =>
        {
            var tasks = new List<Task>(orders.Count);

            foreach (var order in orders)
            {
                // The last argument is true, the slot that carries postOnly in
                // PlaceLimitOrderViaKeySafe.
                tasks.Add(tradeService.PlaceOrder(order.CurrencyPair, order.TradingUnitType, operationType, order.Quantity, order.Price, order.Price, null, true));
            }

            await Task.WhenAll(tasks);
        });
    }

    /// <summary>
    /// Re-places a cancelled limit order at a new coordinate with its remaining quantity in lots
    /// and its original side.
    /// </summary>
    private void MoveLimitOrder(Order orderReference, double highlightedPriceCoordinate)
    {
        if (!HighlightedYCoordinate.HasValue
            || currentCurrencyPair is null
            || SymbolOrderBook is null
            || !BestBidPrice.HasValue
            || !BestAskPrice.HasValue)
        {
            return;
        }

        decimal price = OrderBookUtilities.TranslateCoordinatesToPrice(highlightedPriceCoordinate, Precision);
        decimal bestPrice = orderReference.Side == TradingOperationType.Buy ? SymbolOrderBook.BestBid.Price : SymbolOrderBook.BestAsk.Price;

        // Lot units are used because RemainingQuantity is already a contract amount, not a fiat
        // value.
        _ = Executor.AvoidMainThread(async () =>
            await tradeService.PlaceOrder(currentCurrencyPair!, TradingUnitType.Lot, orderReference.Side, orderReference.RemainingQuantity, price, bestPrice, null, false));
    }

    /// <summary>
    /// Places a stop order triggered at the highlighted row. isConditional chooses stop-limit over
    /// stop-market, and the configured StopOrderRangePercent is passed along.
    /// </summary>
    private void PlaceStopOrderViaKeySafe(TradingOperationType operationType, bool isConditional)
    {
        if (!HighlightedYCoordinate.HasValue 
            || currentCurrencyPair is null
            || SymbolOrderBook is null 
            || !TryGetTrueContractQuantity(out decimal trueContractQuantity)
            || !BestBidPrice.HasValue
            || !BestAskPrice.HasValue)
        {
            return;
        }

        decimal triggerPrice = OrderBookUtilities.TranslateCoordinatesToPrice(HighlightedYCoordinate.Value, Precision);
        // The reference price follows the requested side: the bid for buys and the ask for sells.
        decimal bestPrice = operationType == TradingOperationType.Buy ? SymbolOrderBook.BestBid.Price : SymbolOrderBook.BestAsk.Price;

        // With StopOrderWithAnyKey the side comes from the trigger: above the reference price it
        // is Buy, otherwise Sell. The reference price stays the one picked for the original side.
        if (GenericConfiguration.StopOrderWithAnyKey)
        {
            operationType = triggerPrice > bestPrice ? TradingOperationType.Buy : TradingOperationType.Sell;
        }

        _ = Executor.AvoidMainThread(async () =>
            await tradeService.PlaceStopOrder(
                currentCurrencyPair!,
                CurrentTradingUnitType,
                operationType,
                trueContractQuantity,
                bestPrice,
                triggerPrice,
                isConditional,
                GenericConfiguration.StopOrderRangePercent));
    }

    /// <summary>
    /// Re-places a cancelled stop order at a new trigger with its remaining quantity in lots.
    /// </summary>
    private void MoveStopOrder(Order orderReference, double highlightedPriceCoordinate, bool isConditional)
    {
        if (currentCurrencyPair is null
            || SymbolOrderBook is null
            || !BestBidPrice.HasValue
            || !BestAskPrice.HasValue)
        {
            return;
        }
        
        decimal triggerPrice = OrderBookUtilities.TranslateCoordinatesToPrice(highlightedPriceCoordinate, Precision);
        decimal bestPrice = orderReference.Side == TradingOperationType.Buy ? SymbolOrderBook.BestBid.Price : SymbolOrderBook.BestAsk.Price;
        
        if (GenericConfiguration.StopOrderWithAnyKey)
        {
            // With StopOrderWithAnyKey, the Side of the passed Order object itself is changed
            // here, before it is used for placement.
            orderReference.Side = triggerPrice > bestPrice ? TradingOperationType.Buy : TradingOperationType.Sell;
        }
        
        _ = Executor.AvoidMainThread(async () =>
            await tradeService.PlaceStopOrder(
                currentCurrencyPair!,
                TradingUnitType.Lot,
                orderReference.Side,
                orderReference.RemainingQuantity,
                bestPrice,
                triggerPrice,
                isConditional,
                GenericConfiguration.StopOrderRangePercent));
    }

    /// <summary>
    /// Places the configured cascade of limit orders around the highlighted row. The quantity check
    /// acts only as a gate that shows its notice; each order's quantity comes from the cascade
    /// configuration.
    /// </summary>
    private void PlaceCascadeOrdersViaKeySafe()
    {
        if (!BestBidPrice.HasValue
            || !BestAskPrice.HasValue
            || currentCurrencyPair is null
            || SymbolOrderBook is null 
            || !TryGetTrueContractQuantity(out _))
        {
            return;
        }

        List<OrderParams>? orderParametersList = GetCascadeOrders();
        if (orderParametersList is null)
        {
            return;
        }

        // The position is looked up once on the executor's thread, and every cascade order is sent
        // from there without being awaited.
        Executor.AvoidMainThreadAndForget(() =>
        {
            Position? position = tradeService.Positions.GetFirst(currentCurrencyPair!);

            foreach (OrderParams orderParameters in orderParametersList)
            {
                TradingOperationType? operationType = null;

                // BestBidPrice is read again here. If the bid coordinate has meanwhile been reset
                // to 0, both comparisons are false and the order is skipped.
                if (orderParameters.PriceLevel > BestBidPrice)
                {
                    operationType = TradingOperationType.Sell;
                }
                else if (orderParameters.PriceLevel <= BestBidPrice)
                {
                    operationType = TradingOperationType.Buy;
                }

                if (operationType is null)
                {
                    continue;
                }

                decimal bestPrice = operationType == TradingOperationType.Buy
                    ? SymbolOrderBook!.BestBid.Price
                    : SymbolOrderBook!.BestAsk.Price;

                // An order against the open position is marked reduce-only: a sell while long, or
                // a buy while short.
                bool reduceOnly =
                    (position is not null && position.RealPositionSide == RealPositionSide.Long && operationType == TradingOperationType.Sell)
                    || (position is not null && position.RealPositionSide == RealPositionSide.Short && operationType == TradingOperationType.Buy);

                // Placements are started one after another and not awaited, so one failure does
                // not stop the rest.
                _ = tradeService.PlaceOrder(
                    currentCurrencyPair!,
                    CurrentTradingUnitType,
                    operationType.Value,
                    orderParameters.Quantity,
                    orderParameters.PriceLevel,
                    bestPrice,
                    reduceOnly,
                    false);
            }
        });
    }

    /// <summary>
    /// Places the configured stop-market cascade, all on the requested side, with triggers from
    /// GetCascadeStopMarketOrders.
    /// </summary>
    private void PlaceCascadeStopMarketOrdersViaKeySafe(TradingOperationType operationType)
    {
        if (!BestBidPrice.HasValue
            || !BestAskPrice.HasValue
            || currentCurrencyPair is null
            || SymbolOrderBook is null 
            || !TryGetTrueContractQuantity(out _))
        {
            return;
        }

        List<OrderParams>? orderParametersList = GetCascadeStopMarketOrders(operationType);
        if (orderParametersList is null)
        {
            return;
        }

        // One reference price is captured for all orders: the bid for buys and the ask for sells.
        decimal basePrice = operationType == TradingOperationType.Buy ? 
            SymbolOrderBook.BestBid.Price : SymbolOrderBook.BestAsk.Price;

        Executor.AvoidMainThreadAndForget(() =>
        {
            foreach (OrderParams orderParameters in orderParametersList)
            {
                _ = tradeService.PlaceStopOrder(
                    currentCurrencyPair!,
                    CurrentTradingUnitType,
                    operationType,
                    orderParameters.Quantity,
                    basePrice,
                    orderParameters.PriceLevel,
                    false,
                    GenericConfiguration.StopOrderRangePercent);
            }
        });
    }

    /// <summary>
    /// Clears all drawn levels for the pair and stops its density signal monitors, leaving
    /// market-order monitors running.
    /// </summary>
    private void RemoveAllLevelsSafe()
    {
        drawingDataService.RemoveAllLevels(currentCurrencyPair!);
        analyticsService.StopMonitoringAllOrderBookMonitors(currentCurrencyPair!, MonitoredObjectType.OnDensityChangeSignal);
    }

    /// <summary>
    /// Cancels every order for the pair and stops its density market-order monitors.
    /// </summary>
    private void CancelAllOrders()
    {
        tradeService.CancelOrders(currentCurrencyPair!);
        analyticsService.StopMonitoringAllOrderBookMonitors(currentCurrencyPair!, MonitoredObjectType.OnDensityChangePlaceMarketOrder);
    }

    /// <summary>
    /// Closes the position. When CloseOrdersViaClosePositionButton is set, all orders and market
    /// monitors are cancelled first, and without a position the method stops there.
    /// </summary>
    private void ClosePosition()
    {
        if (GenericConfiguration.CloseOrdersViaClosePositionButton)
        {
            CancelAllOrders();

            if (!HasPosition)
            {
                return;
            }
        }

        tradeService.ClosePosition(currentCurrencyPair!);
    }

    /// <summary>
    /// Reads the selected quantity and shows a localized notice when it is missing or not positive.
    /// Callers use the false result to skip the order.
    /// </summary>
    internal bool TryGetTrueContractQuantity(out decimal trueContractQuantity)
    {
        if (CurrentQuantity is not { } quantity || quantity <= 0)
        {
            trueContractQuantity = default;
            notificationManager.ShowNotification(L.Instance[TranslationKey.ErrorNotificationTypes], L.Instance[TranslationKey.NoQuantityHasBeenChosen], NotificationType.Information);
            return false;
        }
        
        trueContractQuantity = quantity;
        return true;
    }
    
    #endregion
}
