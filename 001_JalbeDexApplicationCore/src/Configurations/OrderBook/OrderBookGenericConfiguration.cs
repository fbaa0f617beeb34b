/*
 * Holds the global order book settings as bindable properties, clamps or normalizes each incoming
 * value in its setter, and converts the whole set to and from an OrderBookConfigurationDTO of
 * typed options. Volume thresholds live in one shared OrderBookVolumeSettings object. Per-market
 * overrides are handed to an OrderBookMarketDefaultsStore, which calls back into this class
 * through delegates. Changes leave through several events: ConfigurationAreaChanged for
 * persistence, PresetFieldChanged and GeneratedPresetFieldChanged for preset listeners, and the
 * global and per-market volume and quantity events. Load and Reset detach the persistence handlers
 * and raise a shared deserialization flag while they rewrite state, then reattach and broadcast
 * the reload events once at the end. InitConfigurationAreaChanged has to run before ordinary edits
 * reach ConfigurationAreaChanged.
 */
using JalbeDex.ApplicationCore.Primitives.DataTransferObjects;
using JalbeDex.ApplicationCore.Primitives.Enums;
using JalbeDex.ApplicationCore.Primitives.Enums.Configuration;
using JalbeDex.ApplicationCore.Primitives.Enums.OrderBook;
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using JalbeDex.ApplicationCore.Primitives.Interfaces;
using JalbeDex.ApplicationCore.Primitives.Interfaces.Save;
using JalbeDex.ApplicationCore.Primitives.Models.Configuration.OrderBook.Generic;
using JalbeDex.ApplicationCore.Primitives.Models.Configuration.OrderBook.Preset;
using JalbeDex.ApplicationCore.Primitives.Models.Configuration.OrderBook.Volume;
using JalbeDex.ApplicationCore.Primitives.Records;
using JalbeDex.ApplicationCore.Utilities;
using JalbeDex.ApplicationCore.Utilities.Mappings;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace JalbeDex.ApplicationCore.Configurations.OrderBook;

/// <summary>
/// Implements IOrderBookConfigurationSavable, so the area type, Load, Save and Reset form its
/// persistence surface. NotifyPropertyChangedBase is the source of the PropertyChanged event and of
/// the SetProperty, GetProperty and OnPropertyChanged calls used by the properties below.
/// </summary>
public class OrderBookGenericConfiguration : NotifyPropertyChangedBase, IOrderBookConfigurationSavable
{
    /// <summary>
    /// One instance for the object's whole lifetime. The constructor subscribes
    /// VolumeSettings_PropertyChanged to it, and Reset and LoadLegacyVolumeMultipliers reset it in
    /// place rather than replacing it, so anyone holding the VolumeSettings reference keeps seeing
    /// the current thresholds.
    /// </summary>
    private readonly OrderBookVolumeSettings _volumeSettings = new();

    /// <summary>
    /// These field initializers are the factory defaults. Reset reads them back by constructing a
    /// fresh instance rather than from a separate table, so changing an initializer changes what
    /// Reset restores.
    /// </summary>
    private bool _isThousandsReductionEnabled = true;
    private bool _isBlankTicksVisible = true;
    private bool _isTicksLineVisible = true;
    private bool _showTickOutline;
    private TradeTickRenderType _tradeTickRenderType = TradeTickRenderType.Rectangle;
    private TickClusterRenderType _tickClusterRenderType = TickClusterRenderType.OpacityWithFill;
    private OrderBookRulerStyle _rulerStyle;
    private OrderBookLevelThickness _levelThickness;
    private OrderBookPnlBarStyle _pnlBarStyle;
    private OrderBookPnlStyle _orderBookPnlStyle;
    private OrderBookTradePanelPosition _orderBookTradeQuantitiesPosition;
    private OrderBookTradePanelPosition _orderBookPnlPosition = OrderBookTradePanelPosition.Bottom;
    private bool _invertPriceStepChange;
    private MouseResponseType _mouseResponseType;
    private bool _copyTickerOnTabClick = true;
    private bool _useDollarMode = true;
    private bool _showRuler = true;
    private bool _useDynamicPrecision = true;
    /// <summary>
    /// Both setters pass input through ValidateLimitedZeroPercent, but these initial values are
    /// stored directly without going through it.
    /// </summary>
    private decimal _baseDynamicPrecision = 1.0m;
    private decimal _dynamicPrecisionChange = 0.1m;
    private bool _scaleVolumesWithStep;
    private bool _showGrid;
    private bool _eternalLevels;
    private bool _boldRulerFont = true;
    private bool _alwaysShowRulerQuantity;
    private bool _boldLargeVolumeFont;
    private bool _boldExtraLargeVolumeFont;
    /// <summary>
    /// Both font sizes start at 12; their setters never store anything below 8.
    /// </summary>
    private int _fontSize = 12;
    private int _ticksFontSize = 12;
    private int _tradeTickSpacingPercent = 25;
    private bool _zerosReductionEnabled;
    private int _zerosReductionFrom;
    private bool _cancelOrdersAfterPositionClose;
    private bool _allowReversingPositions;
    private bool _closeOrdersViaClosePositionButton;
    private bool _breakevenPositionEntryPrice;
    private int _maxTickHistoryPreload = 2;
    private bool _showClusterCandleBodyLine = true;
    private bool _showClusterInfoTotal = true;
    private bool _showClusterInfoDelta = true;
    private bool _showClusterInfoTimespan = true;
    private ClusterHighlightBorderStyle _clusterHighlightBorderStyle = ClusterHighlightBorderStyle.HighlightLargestVolume;
    private decimal _stopOrderRangePercent = 0.01m;
    private decimal _limitOrderRangePercent;
    private decimal _densityChangePlaceMarketOrderPercent = 80m;
    private decimal _densityChangeSignalPercent = 80m;
    private bool _useAutoSl;
    private bool _useAutoTp;
    private decimal _autoSlRangePercent = 0.5m;
    private decimal _autoTpRangePercent = 1.5m;
    private decimal _autoTpRangeChangeStep = 0.1m;
    private decimal _autoSlRangeChangeStep = 0.1m;
    private bool _useAutoDollarSl;
    private decimal _autoDollarSlAmount = 50m;
    private bool _stopOrderWithAnyKey;
    private decimal _trailingStopCallbackRatePercent = 1m;
    private decimal _trailingStopCallbackRateChangeStep = 0.1m;
    private int _fundingLevelShowWithinMinutes = 240;
    private decimal _fundingLevelMinPercent = 0.01m;
    private bool _showTradeCounter;
    private int _tradeCounterSeconds = 10;
    private bool _showRayTimeAgeLabel;
    private bool _showSlTpPnlBadge = true;
    private SlTpPnlBadgeDisplayMode _slTpPnlBadgeDisplayMode;
    private BreakEvenStopStyle _breakEvenStopStyle;
    private decimal _breakEvenStopOffsetPercent = 0.05m;
    private bool _useAutoCascadeOrders;
    /// <summary>
    /// The multiplier and its change step go through ValidateUnlimitedPercent in their setters. The
    /// base value step starts at 100000, and its setter replaces non-positive input with 1.
    /// </summary>
    private decimal _baseValueMultiplierPercent = 100m;
    private decimal _baseValueChangeStep = 100000m;
    private bool _useBaseValueChangeStepRounding = true;
    private decimal _baseValueMultiplierChangeStep = 10m;
    private bool _fillClusterByLargestVolume = true;
    private int _tickSumPeriod;
    private bool _useTickSumDelta;
    private int _clusterTimeIntervalMinutes = 5;
    private int _klinesLimit = 500;
    private bool _useDepthForCalculation;
    private bool _enableAutomaticCalculation = true;
    private GeneratedPresetMathType _generatedPresetMathType;

    /// <summary>
    /// Exposes the owned instance itself, not a copy. Any PropertyChanged it raises reaches
    /// VolumeSettings_PropertyChanged through the subscription made in the constructor.
    /// </summary>
    public OrderBookVolumeSettings VolumeSettings => _volumeSettings;

    /// <summary>
    /// Returns the store's live dictionary, so TryGetMarketDefaults and the per-key loop at the end
    /// of Load read the same entries the store mutates.
    /// </summary>
    public Dictionary<OrderBookMarketDefaultsKey, OrderBookMarketDefaultsConfigurationModel> MarketDefaults => _marketDefaultsStore.MarketDefaults;

    /// <summary>
    /// GlobalVolumeSettingsChanged fires from VolumeSettings_PropertyChanged outside
    /// deserialization, and once at the end of Load and Reset. GlobalTradeQuantitiesChanged fires
    /// on any fiat quantity model change while the savable handlers are attached, and once at the
    /// end of Load and Reset.
    /// </summary>
    public event Action GlobalVolumeSettingsChanged;
    public event Action GlobalTradeQuantitiesChanged;
    /// <summary>
    /// The store raises the per-market events through the lambdas built in the constructor. Load
    /// also raises both events for every key present after loading, while Reset raises only
    /// MarketDefaultsReloaded.
    /// </summary>
    public event Action<OrderBookMarketDefaultsKey> MarketVolumeSettingsChanged;
    public event Action<OrderBookMarketDefaultsKey> MarketTradeQuantitiesChanged;
    public event Action MarketDefaultsReloaded;

    public bool IsThousandsReductionEnabled
    {
        get => _isThousandsReductionEnabled;
        // Plain toggles like this one call SetProperty with no callback, so PropertyChanged is
        // their only outward signal. Once the savable handlers are attached,
        // OnSavableOptionChanged turns that signal into ConfigurationAreaChanged.
        set => SetProperty(ref _isThousandsReductionEnabled, value);
    }

    public bool IsBlankTicksVisible
    {
        get => _isBlankTicksVisible;
        set => SetProperty(ref _isBlankTicksVisible, value);
    }

    public bool IsTicksLineVisible
    {
        get => _isTicksLineVisible;
        set => SetProperty(ref _isTicksLineVisible, value);
    }

    public bool ShowTickOutline
    {
        get => _showTickOutline;
        set => SetProperty(ref _showTickOutline, value);
    }

    public TradeTickRenderType TradeTickRenderType
    {
        get => _tradeTickRenderType;
        set => SetProperty(ref _tradeTickRenderType, value);
    }

    public TickClusterRenderType TickClusterRenderType
    {
        get => _tickClusterRenderType;
        set => SetProperty(ref _tickClusterRenderType, value);
    }

    public OrderBookRulerStyle RulerStyle
    {
        get => _rulerStyle;
        set => SetProperty(ref _rulerStyle, value);
    }

    public OrderBookLevelThickness LevelThickness
    {
        get => _levelThickness;
        set => SetProperty(ref _levelThickness, value);
    }

    public OrderBookPnlBarStyle PnlBarStyle
    {
        get => _pnlBarStyle;
        set => SetProperty(ref _pnlBarStyle, value);
    }

    public OrderBookPnlStyle OrderBookPnlStyle
    {
        get => _orderBookPnlStyle;
        set => SetProperty(ref _orderBookPnlStyle, value);
    }

    public OrderBookTradePanelPosition OrderBookTradeQuantitiesPosition
    {
        get => _orderBookTradeQuantitiesPosition;
        set => SetProperty(ref _orderBookTradeQuantitiesPosition, value);
    }

    public OrderBookTradePanelPosition OrderBookPnlPosition
    {
        get => _orderBookPnlPosition;
        set => SetProperty(ref _orderBookPnlPosition, value);
    }

    public bool InvertPriceStepChange
    {
        get => _invertPriceStepChange;
        set => SetProperty(ref _invertPriceStepChange, value);
    }

    public MouseResponseType MouseResponseType
    {
        get => _mouseResponseType;
        set => SetProperty(ref _mouseResponseType, value);
    }

    public bool CopyTickerOnTabClick
    {
        get => _copyTickerOnTabClick;
        set => SetProperty(ref _copyTickerOnTabClick, value);
    }

    public bool UseDollarMode
    {
        get => _useDollarMode;
        // OnUseDollarModeChanged is passed to SetProperty as the callback. It raises
        // PresetFieldChanged with UseDollarMode, so preset listeners see this toggle on top of the
        // ordinary PropertyChanged.
        set => SetProperty(ref _useDollarMode, value, OnUseDollarModeChanged);
    }

    public bool ShowRuler
    {
        get => _showRuler;
        set => SetProperty(ref _showRuler, value);
    }

    public bool UseDynamicPrecision
    {
        get => _useDynamicPrecision;
        set => SetProperty(ref _useDynamicPrecision, value);
    }

    public decimal BaseDynamicPrecision
    {
        get => _baseDynamicPrecision;
        // The value is validated before it is compared and stored. The number read back can
        // therefore differ from the number assigned.
        set => SetProperty(ref _baseDynamicPrecision, OrderBookPresetsUtilities.ValidateLimitedZeroPercent(value));
    }

    public decimal DynamicPrecisionChange
    {
        get => _dynamicPrecisionChange;
        set => SetProperty(ref _dynamicPrecisionChange, OrderBookPresetsUtilities.ValidateLimitedZeroPercent(value));
    }

    public bool ScaleVolumesWithStep
    {
        get => _scaleVolumesWithStep;
        set => SetProperty(ref _scaleVolumesWithStep, value);
    }

    public bool ShowGrid
    {
        get => _showGrid;
        set => SetProperty(ref _showGrid, value);
    }

    public bool EternalLevels
    {
        get => _eternalLevels;
        set => SetProperty(ref _eternalLevels, value);
    }

    public bool BoldRulerFont
    {
        get => _boldRulerFont;
        set => SetProperty(ref _boldRulerFont, value);
    }

    public bool AlwaysShowRulerQuantity
    {
        get => _alwaysShowRulerQuantity;
        set => SetProperty(ref _alwaysShowRulerQuantity, value);
    }

    public bool BoldLargeVolumeFont
    {
        get => _boldLargeVolumeFont;
        set => SetProperty(ref _boldLargeVolumeFont, value);
    }

    public bool BoldExtraLargeVolumeFont
    {
        get => _boldExtraLargeVolumeFont;
        set => SetProperty(ref _boldExtraLargeVolumeFont, value);
    }

    public int FontSize
    {
        get => _fontSize;
        // Values under 8 are raised to 8 before storing: 6 becomes 8 and 14 stays 14.
        // OnFontSizeChanged, the callback handed to SetProperty, forwards to the FontSizeChanged
        // event declared just below.
        set => SetProperty(ref _fontSize, value >= 8 ? value : 8, OnFontSizeChanged);
    }

    /// <summary>
    /// A parameterless notification; listeners read the new value from FontSize.
    /// </summary>
    public event Action FontSizeChanged;

    public int TicksFontSize
    {
        get => _ticksFontSize;
        // Same floor of 8 as FontSize, kept separately for the ticks font and reported through its
        // own TicksFontSizeChanged event.
        set => SetProperty(ref _ticksFontSize, value >= 8 ? value : 8, OnTicksFontSizeChanged);
    }

    public event Action TicksFontSizeChanged;

    public int TradeTickSpacingPercent
    {
        get => _tradeTickSpacingPercent;
        // Clamped to 0..200, so -10 stores 0 and 250 stores 200.
        set => SetProperty(ref _tradeTickSpacingPercent, Math.Clamp(value, 0, 200));
    }

    public bool ZerosReductionEnabled
    {
        get => _zerosReductionEnabled;
        set => SetProperty(ref _zerosReductionEnabled, value);
    }

    public int ZerosReductionFrom
    {
        get => _zerosReductionFrom;
        // Normalized by ChartUtilities.ValidatePrecisionShortenBy. Load assigns this before
        // ZerosReductionEnabled, and Save writes the two in the same order.
        set => SetProperty(ref _zerosReductionFrom, ChartUtilities.ValidatePrecisionShortenBy(value));
    }

    public bool CancelOrdersAfterPositionClose
    {
        get => _cancelOrdersAfterPositionClose;
        set => SetProperty(ref _cancelOrdersAfterPositionClose, value);
    }

    public bool AllowReversingPositions
    {
        get => _allowReversingPositions;
        set => SetProperty(ref _allowReversingPositions, value);
    }

    public bool CloseOrdersViaClosePositionButton
    {
        get => _closeOrdersViaClosePositionButton;
        set => SetProperty(ref _closeOrdersViaClosePositionButton, value);
    }

    public bool BreakevenPositionEntryPrice
    {
        get => _breakevenPositionEntryPrice;
        set => SetProperty(ref _breakevenPositionEntryPrice, value);
    }

    public int MaxTickHistoryPreload
    {
        get => _maxTickHistoryPreload;
        // Stored after GetValidTickHistoryLimit, so the value read back may differ from the one
        // assigned.
        set => SetProperty(ref _maxTickHistoryPreload, OrderBookPresetsUtilities.GetValidTickHistoryLimit(value));
    }

    public bool ShowClusterCandleBodyLine
    {
        get => _showClusterCandleBodyLine;
        set => SetProperty(ref _showClusterCandleBodyLine, value);
    }

    public bool ShowClusterInfoTotal
    {
        get => _showClusterInfoTotal;
        set => SetProperty(ref _showClusterInfoTotal, value);
    }

    public bool ShowClusterInfoDelta
    {
        get => _showClusterInfoDelta;
        set => SetProperty(ref _showClusterInfoDelta, value);
    }

    public bool ShowClusterInfoTimespan
    {
        get => _showClusterInfoTimespan;
        set => SetProperty(ref _showClusterInfoTimespan, value);
    }

    public ClusterHighlightBorderStyle ClusterHighlightBorderStyle
    {
        get => _clusterHighlightBorderStyle;
        set => SetProperty(ref _clusterHighlightBorderStyle, value);
    }

    public decimal StopOrderRangePercent
    {
        get => _stopOrderRangePercent;
        // ValidateLimitedPercent is shared by the stop and limit order ranges, both density
        // percents, the auto SL and TP ranges, the trailing-stop callback rate and the break-even
        // offset. All of them therefore obey the same bounds.
        set => SetProperty(ref _stopOrderRangePercent, OrderBookPresetsUtilities.ValidateLimitedPercent(value));
    }

    public decimal LimitOrderRangePercent
    {
        get => _limitOrderRangePercent;
        set => SetProperty(ref _limitOrderRangePercent, OrderBookPresetsUtilities.ValidateLimitedPercent(value));
    }

    public decimal DensityChangePlaceMarketOrderPercent
    {
        get => _densityChangePlaceMarketOrderPercent;
        set => SetProperty(ref _densityChangePlaceMarketOrderPercent, OrderBookPresetsUtilities.ValidateLimitedPercent(value));
    }

    public decimal DensityChangeSignalPercent
    {
        get => _densityChangeSignalPercent;
        set => SetProperty(ref _densityChangeSignalPercent, OrderBookPresetsUtilities.ValidateLimitedPercent(value));
    }

    public bool UseAutoSl
    {
        get => _useAutoSl;
        set => SetProperty(ref _useAutoSl, value);
    }

    public bool UseAutoTp
    {
        get => _useAutoTp;
        set => SetProperty(ref _useAutoTp, value);
    }

    public decimal AutoSlRangePercent
    {
        get => _autoSlRangePercent;
        set => SetProperty(ref _autoSlRangePercent, OrderBookPresetsUtilities.ValidateLimitedPercent(value));
    }

    public decimal AutoTpRangePercent
    {
        get => _autoTpRangePercent;
        set => SetProperty(ref _autoTpRangePercent, OrderBookPresetsUtilities.ValidateLimitedPercent(value));
    }

    public decimal AutoTpRangeChangeStep
    {
        get => _autoTpRangeChangeStep;
        // Zero or negative steps fall back to 0.1 rather than to 0, so 0 and -0.5 both store 0.1
        // and the stored step is always positive.
        set => SetProperty(ref _autoTpRangeChangeStep, value > 0 ? value : 0.1m);
    }

    public decimal AutoSlRangeChangeStep
    {
        get => _autoSlRangeChangeStep;
        // Same positive-step rule as AutoTpRangeChangeStep, applied to the stop-loss range step.
        set => SetProperty(ref _autoSlRangeChangeStep, value > 0 ? value : 0.1m);
    }

    public bool UseAutoDollarSl
    {
        get => _useAutoDollarSl;
        set => SetProperty(ref _useAutoDollarSl, value);
    }

    public decimal AutoDollarSlAmount
    {
        get => _autoDollarSlAmount;
        // Non-positive amounts are stored as 0, so -20 becomes 0. Unlike the change steps, which
        // fall back to 0.1, zero is a reachable value here.
        set => SetProperty(ref _autoDollarSlAmount, value > 0 ? value : 0);
    }

    public bool StopOrderWithAnyKey
    {
        get => _stopOrderWithAnyKey;
        set => SetProperty(ref _stopOrderWithAnyKey, value);
    }

    public decimal TrailingStopCallbackRatePercent
    {
        get => _trailingStopCallbackRatePercent;
        set => SetProperty(ref _trailingStopCallbackRatePercent, OrderBookPresetsUtilities.ValidateLimitedPercent(value));
    }

    public decimal TrailingStopCallbackRateChangeStep
    {
        get => _trailingStopCallbackRateChangeStep;
        // The positive-step rule again: zero or negative input stores 0.1.
        set => SetProperty(ref _trailingStopCallbackRateChangeStep, value > 0 ? value : 0.1m);
    }

    public int FundingLevelShowWithinMinutes
    {
        get => _fundingLevelShowWithinMinutes;
        // Clamped to 0..600 minutes, so 720 stores 600; the initial value is 240.
        set => SetProperty(ref _fundingLevelShowWithinMinutes, Math.Clamp(value, 0, 600));
    }

    public decimal FundingLevelMinPercent
    {
        get => _fundingLevelMinPercent;
        // Negative thresholds become 0; zero itself is kept.
        set => SetProperty(ref _fundingLevelMinPercent, value >= 0 ? value : 0);
    }

    public bool ShowTradeCounter
    {
        get => _showTradeCounter;
        set => SetProperty(ref _showTradeCounter, value);
    }

    public int TradeCounterSeconds
    {
        get => _tradeCounterSeconds;
        // Clamped to 1..3600 seconds, so 0 becomes 1 and the stored window is never zero.
        set => SetProperty(ref _tradeCounterSeconds, Math.Clamp(value, 1, 3600));
    }

    public bool ShowRayTimeAgeLabel
    {
        get => _showRayTimeAgeLabel;
        set => SetProperty(ref _showRayTimeAgeLabel, value);
    }

    public bool ShowSlTpPnlBadge
    {
        get => _showSlTpPnlBadge;
        set => SetProperty(ref _showSlTpPnlBadge, value);
    }

    public SlTpPnlBadgeDisplayMode SlTpPnlBadgeDisplayMode
    {
        get => _slTpPnlBadgeDisplayMode;
        set => SetProperty(ref _slTpPnlBadgeDisplayMode, value);
    }

    public BreakEvenStopStyle BreakEvenStopStyle
    {
        get => _breakEvenStopStyle;
        set => SetProperty(ref _breakEvenStopStyle, value);
    }

    public decimal BreakEvenStopOffsetPercent
    {
        get => _breakEvenStopOffsetPercent;
        set => SetProperty(ref _breakEvenStopOffsetPercent, OrderBookPresetsUtilities.ValidateLimitedPercent(value));
    }

    public bool UseAutoCascadeOrders
    {
        get => _useAutoCascadeOrders;
        set => SetProperty(ref _useAutoCascadeOrders, value);
    }

    /// <summary>
    /// Carries the specific OrderBookPresetField whose value moved. The volume threshold setters
    /// raise it directly. UseDollarMode, BaseValueMultiplierPercent, TickSumPeriod,
    /// ClusterTimeIntervalMinutes and GeneratedPresetMathType raise it through their change
    /// callbacks.
    /// </summary>
    public event EventHandler<OrderBookPresetField> PresetFieldChanged;

    public decimal BaseValueMultiplierPercent
    {
        get => GetProperty(ref _baseValueMultiplierPercent);
        // Read through GetProperty and written after ValidateUnlimitedPercent.
        // OnBaseValueMultiplierChanged is the callback and raises PresetFieldChanged with
        // BaseValueMultiplier.
        set => SetProperty(ref _baseValueMultiplierPercent, OrderBookPresetsUtilities.ValidateUnlimitedPercent(value), OnBaseValueMultiplierChanged);
    }

    public decimal BaseValueChangeStep
    {
        get => GetProperty(ref _baseValueChangeStep);
        // Zero or negative steps become 1: 0 stores 1, while 250000 stays 250000.
        set => SetProperty(ref _baseValueChangeStep, value > decimal.Zero ? value : decimal.One);
    }

    public bool UseBaseValueChangeStepRounding
    {
        get => _useBaseValueChangeStepRounding;
        set => SetProperty(ref _useBaseValueChangeStepRounding, value);
    }

    public decimal BaseValueMultiplierChangeStep
    {
        get => GetProperty(ref _baseValueMultiplierChangeStep);
        set => SetProperty(ref _baseValueMultiplierChangeStep, OrderBookPresetsUtilities.ValidateUnlimitedPercent(value));
    }

    public decimal FillLimitPercent
    {
        // Reads the FillLimit entry of VolumeSettings and falls back to OrderBookVolumeDefaults
        // when its Percent is null. An unset entry still reports a number, and the getter writes
        // nothing back.
        get => VolumeSettings.Get(OrderBookVolumeThresholdField.FillLimit).Percent
               ?? OrderBookVolumeDefaults.GetPercent(OrderBookVolumeThresholdField.FillLimit);
        set
        {
            // Normalized in two stages, ValidateUnlimitedPercent first and then the field-specific
            // NormalizePercentValue. The value compared and stored is whatever survives both.
            var normalizedValue = OrderBookVolumeThresholdValidation.NormalizePercentValue(
                OrderBookVolumeThresholdField.FillLimit,
                OrderBookPresetsUtilities.ValidateUnlimitedPercent(value));

            var setting = VolumeSettings.Get(OrderBookVolumeThresholdField.FillLimit);
            // Compares against the stored, possibly null Percent rather than the getter's
            // fallback. A null entry never equals a decimal, so the first assignment always
            // writes, even when it matches the default.
            if (setting.Percent == normalizedValue)
            {
                return;
            }

            // Writes into the shared VolumeSettings entry, then calls OnPropertyChanged and raises
            // PresetFieldChanged with FillLimit. The same sequence is repeated by each threshold
            // property below.
            setting.Percent = normalizedValue;
            OnPropertyChanged();
            PresetFieldChanged?.Invoke(this, OrderBookPresetField.FillLimit);
        }
    }

    public decimal LargeVolumeLimitPercent
    {
        // Same read-with-default as FillLimitPercent, keyed to the LargeVolumeLimit entry.
        get => VolumeSettings.Get(OrderBookVolumeThresholdField.LargeVolumeLimit).Percent
               ?? OrderBookVolumeDefaults.GetPercent(OrderBookVolumeThresholdField.LargeVolumeLimit);
        set
        {
            // Same two-stage normalization and same equality short-circuit as FillLimitPercent.
            // The preset event carries LargeVolumeLimit.
            var normalizedValue = OrderBookVolumeThresholdValidation.NormalizePercentValue(
                OrderBookVolumeThresholdField.LargeVolumeLimit,
                OrderBookPresetsUtilities.ValidateUnlimitedPercent(value));

            var setting = VolumeSettings.Get(OrderBookVolumeThresholdField.LargeVolumeLimit);
            if (setting.Percent == normalizedValue)
            {
                return;
            }

            setting.Percent = normalizedValue;
            OnPropertyChanged();
            PresetFieldChanged?.Invoke(this, OrderBookPresetField.LargeVolumeLimit);
        }
    }

    public decimal ExtraLargeVolumeLimitPercent
    {
        // Same read-with-default and write sequence as the other size thresholds, keyed to
        // ExtraLargeVolumeLimit.
        get => VolumeSettings.Get(OrderBookVolumeThresholdField.ExtraLargeVolumeLimit).Percent
               ?? OrderBookVolumeDefaults.GetPercent(OrderBookVolumeThresholdField.ExtraLargeVolumeLimit);
        set
        {
            var normalizedValue = OrderBookVolumeThresholdValidation.NormalizePercentValue(
                OrderBookVolumeThresholdField.ExtraLargeVolumeLimit,
                OrderBookPresetsUtilities.ValidateUnlimitedPercent(value));

            var setting = VolumeSettings.Get(OrderBookVolumeThresholdField.ExtraLargeVolumeLimit);
            if (setting.Percent == normalizedValue)
            {
                return;
            }

            setting.Percent = normalizedValue;
            OnPropertyChanged();
            PresetFieldChanged?.Invoke(this, OrderBookPresetField.ExtraLargeVolumeLimit);
        }
    }

    public bool FillClusterByLargestVolume
    {
        get => _fillClusterByLargestVolume;
        set => SetProperty(ref _fillClusterByLargestVolume, value);
    }

    public decimal ClusterFillLimitPercent
    {
        // The cluster fill threshold follows the FillLimitPercent pattern, keyed to its own
        // ClusterFillLimit entry and preset field.
        get => VolumeSettings.Get(OrderBookVolumeThresholdField.ClusterFillLimit).Percent
               ?? OrderBookVolumeDefaults.GetPercent(OrderBookVolumeThresholdField.ClusterFillLimit);
        set
        {
            var normalizedValue = OrderBookVolumeThresholdValidation.NormalizePercentValue(
                OrderBookVolumeThresholdField.ClusterFillLimit,
                OrderBookPresetsUtilities.ValidateUnlimitedPercent(value));

            var setting = VolumeSettings.Get(OrderBookVolumeThresholdField.ClusterFillLimit);
            if (setting.Percent == normalizedValue)
            {
                return;
            }

            setting.Percent = normalizedValue;
            OnPropertyChanged();
            PresetFieldChanged?.Invoke(this, OrderBookPresetField.ClusterFillLimit);
        }
    }

    public decimal VisibleTickVolumePercent
    {
        get => VolumeSettings.Get(OrderBookVolumeThresholdField.VisibleTickVolume).Percent
               ?? OrderBookVolumeDefaults.GetPercent(OrderBookVolumeThresholdField.VisibleTickVolume);
        set
        {
            // Unlike the fill and size limits, the tick thresholds skip ValidateUnlimitedPercent.
            // Negatives become 0, and other values are rounded to two decimals with Math.Round's
            // default to-even midpoint rule before NormalizePercentValue. For example, 12.345
            // becomes 12.34 and 12.355 becomes 12.36.
            var normalizedValue = OrderBookVolumeThresholdValidation.NormalizePercentValue(
                OrderBookVolumeThresholdField.VisibleTickVolume,
                value >= 0 ? Math.Round(value, 2) : 0m);

            var setting = VolumeSettings.Get(OrderBookVolumeThresholdField.VisibleTickVolume);
            if (setting.Percent == normalizedValue)
            {
                return;
            }

            setting.Percent = normalizedValue;
            OnPropertyChanged();
            PresetFieldChanged?.Invoke(this, OrderBookPresetField.VisibleTickVolume);
        }
    }

    public decimal FilteredTickVolumePercent
    {
        get => VolumeSettings.Get(OrderBookVolumeThresholdField.FilteredTickVolume).Percent
               ?? OrderBookVolumeDefaults.GetPercent(OrderBookVolumeThresholdField.FilteredTickVolume);
        set
        {
            // Same floor at 0 and two-decimal rounding as VisibleTickVolumePercent, applied to the
            // FilteredTickVolume entry.
            var normalizedValue = OrderBookVolumeThresholdValidation.NormalizePercentValue(
                OrderBookVolumeThresholdField.FilteredTickVolume,
                value >= 0 ? Math.Round(value, 2) : 0m);

            var setting = VolumeSettings.Get(OrderBookVolumeThresholdField.FilteredTickVolume);
            if (setting.Percent == normalizedValue)
            {
                return;
            }

            setting.Percent = normalizedValue;
            OnPropertyChanged();
            PresetFieldChanged?.Invoke(this, OrderBookPresetField.FilteredTickVolume);
        }
    }

    public decimal ClusterVisibleLimitPercent
    {
        get => VolumeSettings.Get(OrderBookVolumeThresholdField.ClusterVisibleLimit).Percent
               ?? OrderBookVolumeDefaults.GetPercent(OrderBookVolumeThresholdField.ClusterVisibleLimit);
        set
        {
            // Same rounding and floor at 0 as the tick thresholds, keyed to the
            // ClusterVisibleLimit entry in VolumeSettings.
            var normalizedValue = OrderBookVolumeThresholdValidation.NormalizePercentValue(
                OrderBookVolumeThresholdField.ClusterVisibleLimit,
                value >= 0 ? Math.Round(value, 2) : 0m);

            var setting = VolumeSettings.Get(OrderBookVolumeThresholdField.ClusterVisibleLimit);
            if (setting.Percent == normalizedValue)
            {
                return;
            }

            setting.Percent = normalizedValue;
            OnPropertyChanged();
            // Listeners receive this change as OrderBookPresetField.ClusterNotableLimit.
            PresetFieldChanged?.Invoke(this, OrderBookPresetField.ClusterNotableLimit);
        }
    }

    public int TickSumPeriod
    {
        get => _tickSumPeriod;
        // Negative periods become 0. OnTickSumPeriodChanged raises PresetFieldChanged with
        // TickSumPeriod.
        set => SetProperty(ref _tickSumPeriod, value >= 0 ? value : 0, OnTickSumPeriodChanged);
    }

    public bool UseTickSumDelta
    {
        get => _useTickSumDelta;
        set => SetProperty(ref _useTickSumDelta, value);
    }

    public int ClusterTimeIntervalMinutes
    {
        get => _clusterTimeIntervalMinutes;
        // Values below 5 collapse to 1 rather than to 5, so 3 and 0 both store 1. Values of 5 and
        // above go through GetValidInterval. The callback raises PresetFieldChanged with
        // ClusterTimeIntervalMinutes.
        set => SetProperty(ref _clusterTimeIntervalMinutes, value >= 5 ? OrderBookPresetsUtilities.GetValidInterval(value) : 1, OnClusterTimeIntervalChanged);
    }

    /// <summary>
    /// The first of five fixed Usdt quantity slots, with initial quantities 100 through 500. These
    /// instances are never replaced; Load and Reset overwrite only their Quantity, so handlers
    /// attached to them stay valid.
    /// </summary>
    private readonly OrderBookDefaultQuantityModel _defaultFiatQuantityModel1 = new(TradingUnitType.Usdt, TradingQuantityType.Quantity1)
    {
        Quantity = 100
    };

    public OrderBookDefaultQuantityModel DefaultFiatQuantityModel1 => _defaultFiatQuantityModel1;

    private readonly OrderBookDefaultQuantityModel _defaultFiatQuantityModel2 = new(TradingUnitType.Usdt, TradingQuantityType.Quantity2)
    {
        Quantity = 200
    };

    public OrderBookDefaultQuantityModel DefaultFiatQuantityModel2 => _defaultFiatQuantityModel2;

    private readonly OrderBookDefaultQuantityModel _defaultFiatQuantityModel3 = new(TradingUnitType.Usdt, TradingQuantityType.Quantity3)
    {
        Quantity = 300
    };

    public OrderBookDefaultQuantityModel DefaultFiatQuantityModel3 => _defaultFiatQuantityModel3;

    private readonly OrderBookDefaultQuantityModel _defaultFiatQuantityModel4 = new(TradingUnitType.Usdt, TradingQuantityType.Quantity4)
    {
        Quantity = 400
    };

    public OrderBookDefaultQuantityModel DefaultFiatQuantityModel4 => _defaultFiatQuantityModel4;

    private readonly OrderBookDefaultQuantityModel _defaultFiatQuantityModel5 = new(TradingUnitType.Usdt, TradingQuantityType.Quantity5)
    {
        Quantity = 500
    };

    public OrderBookDefaultQuantityModel DefaultFiatQuantityModel5 => _defaultFiatQuantityModel5;

    /// <summary>
    /// Raised only by OnKlinesLimitChanged, always with EventArgs.Empty.
    /// </summary>
    public event EventHandler<EventArgs> GeneratedPresetFieldChanged;

    public int KlinesLimit
    {
        get => _klinesLimit;
        // Stored after GetValidKlinesLimit. The callback raises GeneratedPresetFieldChanged rather
        // than PresetFieldChanged.
        set => SetProperty(ref _klinesLimit, OrderBookPresetsUtilities.GetValidKlinesLimit(value), OnKlinesLimitChanged);
    }

    public bool UseDepthForCalculation
    {
        get => _useDepthForCalculation;
        set => SetProperty(ref _useDepthForCalculation, value);
    }

    public bool EnableAutomaticCalculation
    {
        get => _enableAutomaticCalculation;
        set => SetProperty(ref _enableAutomaticCalculation, value);
    }

    public GeneratedPresetMathType GeneratedPresetMathType
    {
        get => _generatedPresetMathType;
        // The callback reports this change under OrderBookPresetField.BaseValue rather than under
        // a field of its own.
        set => SetProperty(ref _generatedPresetMathType, value, OnGeneratedPresetMathTypeChanged);
    }

    /// <summary>
    /// A get-only collection whose identity never changes. Load and Reset clear and refill it in
    /// place, so bindings and its CollectionChanged subscription survive.
    /// </summary>
    public EnhancedObservableCollection<CascadeOrderConfigurationModel> CascadeOrderConfigurationModels { get; } = new();

    /// <summary>
    /// Builds a new default ladder on each call, one entry per quantity slot, at distances 0 to 0.8
    /// in steps of 0.2. Each model is given this instance's collection, so entries built by a
    /// different instance would reference that instance's collection instead.
    /// </summary>
    private List<CascadeOrderConfigurationModel> CreateDefaultCascadeOrders() => new List<CascadeOrderConfigurationModel>(5)
    {
        new(TradingQuantityType.Quantity1, CascadeOrderConfigurationModels)
        {
            Distance = 0m
        },
        new(TradingQuantityType.Quantity2, CascadeOrderConfigurationModels)
        {
            Distance = 0.2m
        },
        new(TradingQuantityType.Quantity3, CascadeOrderConfigurationModels)
        {
            Distance = 0.4m
        },
        new(TradingQuantityType.Quantity4, CascadeOrderConfigurationModels)
        {
            Distance = 0.6m
        },
        new(TradingQuantityType.Quantity5, CascadeOrderConfigurationModels)
        {
            Distance = 0.8m
        }
    };

    public EnhancedObservableCollection<AutoCascadeOrderConfigurationModel> AutoCascadeOrderConfigurationModels { get; } = new();

    /// <summary>
    /// Four entries of 25% each, totalling 100, at distances 0.5, 1.0, 1.5 and 2.0. Each entry is
    /// bound to AutoCascadeOrderConfigurationModels.
    /// </summary>
    private List<AutoCascadeOrderConfigurationModel> CreateDefaultAutoCascadeOrders() => new List<AutoCascadeOrderConfigurationModel>(4)
    {
        new(AutoCascadeOrderConfigurationModels)
        {
            QuantityPercent = 25,
            Distance = 0.5m
        },
        new(AutoCascadeOrderConfigurationModels)
        {
            QuantityPercent = 25,
            Distance = 1.0m
        },
        new(AutoCascadeOrderConfigurationModels)
        {
            QuantityPercent = 25,
            Distance = 1.5m
        },
        new(AutoCascadeOrderConfigurationModels)
        {
            QuantityPercent = 25,
            Distance = 2.0m
        }
    };

    /// <summary>
    /// A separate collection for stop-market cascades, with the same default ladder shape as the
    /// limit cascades but its own model instances.
    /// </summary>
    public EnhancedObservableCollection<CascadeOrderConfigurationModel> CascadeStopMarketOrderConfigurationModels { get; } = new();

    /// <summary>
    /// Same five slots and distances 0 to 0.8 as CreateDefaultCascadeOrders, but each model is
    /// bound to CascadeStopMarketOrderConfigurationModels.
    /// </summary>
    private List<CascadeOrderConfigurationModel> CreateDefaultCascadeStopMarketOrders() => new List<CascadeOrderConfigurationModel>(5)
    {
        new(TradingQuantityType.Quantity1, CascadeStopMarketOrderConfigurationModels)
        {
            Distance = 0m
        },
        new(TradingQuantityType.Quantity2, CascadeStopMarketOrderConfigurationModels)
        {
            Distance = 0.2m
        },
        new(TradingQuantityType.Quantity3, CascadeStopMarketOrderConfigurationModels)
        {
            Distance = 0.4m
        },
        new(TradingQuantityType.Quantity4, CascadeStopMarketOrderConfigurationModels)
        {
            Distance = 0.6m
        },
        new(TradingQuantityType.Quantity5, CascadeStopMarketOrderConfigurationModels)
        {
            Distance = 0.8m
        }
    };

    /// <summary>
    /// Assigned once in the constructor, after the cascade collections are filled. All
    /// market-default reads and writes in this class go through it.
    /// </summary>
    private readonly OrderBookMarketDefaultsStore _marketDefaultsStore;

    public OrderBookGenericConfiguration()
    {
        // Seeds the three collections with the Reset action. No CollectionChanged handler is
        // attached yet, so this seeding does not mark the configuration changed.
        CascadeOrderConfigurationModels.AddRange(CreateDefaultCascadeOrders(), NotifyCollectionChangedAction.Reset);
        AutoCascadeOrderConfigurationModels.AddRange(CreateDefaultAutoCascadeOrders(), NotifyCollectionChangedAction.Reset);
        CascadeStopMarketOrderConfigurationModels.AddRange(CreateDefaultCascadeStopMarketOrders(), NotifyCollectionChangedAction.Reset);

        // The store receives a reader for the deserialization flag, the persistence gate,
        // forwarders for the per-market and reload events, and a lookup for the global quantity
        // per slot. The lambdas read the events when invoked, so subscribers added later are still
        // reached.
        _marketDefaultsStore = new OrderBookMarketDefaultsStore(
            () => _isDeserializationInProgress,
            OnConfigurationAreaChanged,
            key => MarketVolumeSettingsChanged?.Invoke(key),
            key => MarketTradeQuantitiesChanged?.Invoke(key),
            () => MarketDefaultsReloaded?.Invoke(),
            type => GetGlobalTradeQuantity(type));
        // Subscribed once here and never removed by UnsubscribeSavableEvents, so volume changes
        // always reach the handler. The deserialization flag is what mutes its effects during Load
        // and Reset.
        VolumeSettings.PropertyChanged += VolumeSettings_PropertyChanged;
    }

    /// <summary>
    /// Fixed to OrderBookGeneric; it is the argument of every ConfigurationAreaChanged raise.
    /// </summary>
    private readonly SavableConfigurationType _configurationAreaType = SavableConfigurationType.OrderBookGeneric;

    public SavableConfigurationType ConfigurationAreaType => _configurationAreaType;

    public event EventHandler<SavableConfigurationType>? ConfigurationAreaChanged;

    /// <summary>
    /// Removes and then re-adds the savable handlers. Removing a delegate that is not attached is a
    /// no-op, so repeated calls leave exactly one subscription per source. Until this runs, edits
    /// to this object, the fiat models and the cascade collections reach no persistence handler.
    /// </summary>
    public void InitConfigurationAreaChanged()
    {
        UnsubscribeSavableEvents();
        SubscribeSavableEvents();
    }

    private void OnConfigurationAreaChanged()
    {
        // The single gate for persistence notifications. The property, model, collection and
        // volume handlers and the market defaults store all funnel through here, and nothing is
        // raised while Load or Reset has the flag set.
        if (_isDeserializationInProgress)
        {
            return;
        }

        ConfigurationAreaChanged?.Invoke(this, ConfigurationAreaType);
    }

    private void OnSavableOptionChanged(object? sender, PropertyChangedEventArgs e)
    {
        // Attached to this object's own PropertyChanged and to each fiat quantity model, so any
        // property change on them marks the area changed. The event arguments are ignored.
        OnConfigurationAreaChanged();
    }

    private void OnCollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
    {
        OnConfigurationAreaChanged();
    }

    private void SubscribeSavableEvents()
    {
        // Attaching to this object's own PropertyChanged makes every PropertyChanged it raises,
        // from SetProperty-based setters and from the threshold setters alike, count as a savable
        // edit.
        PropertyChanged += OnSavableOptionChanged;
        DefaultFiatQuantityModel1.PropertyChanged += OnSavableOptionChanged;
        DefaultFiatQuantityModel2.PropertyChanged += OnSavableOptionChanged;
        DefaultFiatQuantityModel3.PropertyChanged += OnSavableOptionChanged;
        DefaultFiatQuantityModel4.PropertyChanged += OnSavableOptionChanged;
        DefaultFiatQuantityModel5.PropertyChanged += OnSavableOptionChanged;

        // The fiat models get a second handler, so quantity edits also raise
        // GlobalTradeQuantitiesChanged. Both handlers are detached together in
        // UnsubscribeSavableEvents.
        DefaultFiatQuantityModel1.PropertyChanged += OnModelPropertyChanged;
        DefaultFiatQuantityModel2.PropertyChanged += OnModelPropertyChanged;
        DefaultFiatQuantityModel3.PropertyChanged += OnModelPropertyChanged;
        DefaultFiatQuantityModel4.PropertyChanged += OnModelPropertyChanged;
        DefaultFiatQuantityModel5.PropertyChanged += OnModelPropertyChanged;

        // Any CollectionChanged raised by the three cascade collections marks the area changed.
        CascadeOrderConfigurationModels.CollectionChanged += OnCollectionChanged;
        AutoCascadeOrderConfigurationModels.CollectionChanged += OnCollectionChanged;
        CascadeStopMarketOrderConfigurationModels.CollectionChanged += OnCollectionChanged;
    }

    private void UnsubscribeSavableEvents()
    {
        // Mirrors SubscribeSavableEvents handler for handler. Detaching OnModelPropertyChanged
        // matters during Load and Reset: unlike OnConfigurationAreaChanged it does not check the
        // deserialization flag, so each of the five quantity writes would otherwise raise
        // GlobalTradeQuantitiesChanged.
        PropertyChanged -= OnSavableOptionChanged;
        DefaultFiatQuantityModel1.PropertyChanged -= OnSavableOptionChanged;
        DefaultFiatQuantityModel2.PropertyChanged -= OnSavableOptionChanged;
        DefaultFiatQuantityModel3.PropertyChanged -= OnSavableOptionChanged;
        DefaultFiatQuantityModel4.PropertyChanged -= OnSavableOptionChanged;
        DefaultFiatQuantityModel5.PropertyChanged -= OnSavableOptionChanged;

        DefaultFiatQuantityModel1.PropertyChanged -= OnModelPropertyChanged;
        DefaultFiatQuantityModel2.PropertyChanged -= OnModelPropertyChanged;
        DefaultFiatQuantityModel3.PropertyChanged -= OnModelPropertyChanged;
        DefaultFiatQuantityModel4.PropertyChanged -= OnModelPropertyChanged;
        DefaultFiatQuantityModel5.PropertyChanged -= OnModelPropertyChanged;

        CascadeOrderConfigurationModels.CollectionChanged -= OnCollectionChanged;
        AutoCascadeOrderConfigurationModels.CollectionChanged -= OnCollectionChanged;
        CascadeStopMarketOrderConfigurationModels.CollectionChanged -= OnCollectionChanged;
    }

    private void OnModelPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        // Ignores which model or property changed and raises the global event without arguments.
        GlobalTradeQuantitiesChanged?.Invoke();
    }

    private void VolumeSettings_PropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        // First passes through the persistence gate. It then checks the flag on its own for the
        // global volume event, because that event is raised directly rather than through
        // OnConfigurationAreaChanged.
        OnConfigurationAreaChanged();

        if (!_isDeserializationInProgress)
        {
            GlobalVolumeSettingsChanged?.Invoke();
        }
    }

    #region Market defaults & Presets read access

    public OrderBookMarketDefaultsConfigurationModel? TryGetMarketDefaults(OrderBookMarketDefaultsKey key)
    {
        // Returns null when no entry exists; unlike GetOrCreateMarketDefaults it never adds one.
        return MarketDefaults.TryGetValue(key, out var defaults) ? defaults : null;
    }

    /// <summary>
    /// Creation is delegated to the store; TryGetMarketDefaults is the read-only counterpart.
    /// </summary>
    public OrderBookMarketDefaultsConfigurationModel GetOrCreateMarketDefaults(OrderBookMarketDefaultsKey key)
    {
        return _marketDefaultsStore.GetOrCreateMarketDefaults(key);
    }

    public OrderBookVolumeSettings? GetMarketVolumeSettingsOrNull(CurrencyPairKey pairKey)
    {
        return _marketDefaultsStore.GetMarketVolumeSettingsOrNull(pairKey);
    }

    /// <summary>
    /// Resolution happens in the store, which received GetGlobalTradeQuantity in the constructor
    /// for reading the global slot values.
    /// </summary>
    public decimal ResolveTradeQuantityDefault(CurrencyPairKey pairKey, TradingQuantityType type)
    {
        return _marketDefaultsStore.ResolveTradeQuantityDefault(pairKey, type);
    }

    private decimal GetGlobalTradeQuantity(TradingQuantityType type)
    {
        // Maps a slot to its global fiat quantity, so Quantity3 returns 300 until it is edited.
        // Any other value yields 0 rather than throwing.
        return type switch
        {
            TradingQuantityType.Quantity1 => DefaultFiatQuantityModel1.Quantity,
            TradingQuantityType.Quantity2 => DefaultFiatQuantityModel2.Quantity,
            TradingQuantityType.Quantity3 => DefaultFiatQuantityModel3.Quantity,
            TradingQuantityType.Quantity4 => DefaultFiatQuantityModel4.Quantity,
            TradingQuantityType.Quantity5 => DefaultFiatQuantityModel5.Quantity,
            _ => 0m
        };
    }

    /// <summary>
    /// Called only from Reset, inside its deserialization bracket, so store callbacks raised while
    /// clearing hit the muted gate.
    /// </summary>
    private void ClearAllMarketDefaults()
    {
        _marketDefaultsStore.ClearAllMarketDefaults();
    }

    #endregion

    #region Client settings serialization

    /// <summary>
    /// Runs inside Load's deserialization bracket, so neither VolumeSettings changes nor store
    /// callbacks raise ConfigurationAreaChanged from here.
    /// </summary>
    private void LoadVolumeSettings(Dictionary<OptionType, OptionDTO> options)
    {
        // Prefers the versioned OrderBookGlobalVolumeSettings option. The legacy per-multiplier
        // path runs only when that typed value is null or carries null VolumeSettings.
        var volumeDto = ConfigurationOptionsMapper.GetTypedValue<OrderBookGlobalVolumeSettingsOptionDTO>(OptionType.OrderBookGlobalVolumeSettings, options);

        if (volumeDto?.VolumeSettings != null)
        {
            OrderBookVolumeSettingsDtoMapping.Apply(VolumeSettings, volumeDto.VolumeSettings);
        }
        else
        {
            LoadLegacyVolumeMultipliers(options);
        }

        // Market defaults load on both paths, after the global thresholds. The store receives the
        // DTO even when it is null, with false as its second argument.
        var marketDefaultsDto = ConfigurationOptionsMapper.GetTypedValue<OrderBookMarketDefaultsOptionDTO>(OptionType.OrderBookMarketDefaults, options);
        LoadMarketDefaults(marketDefaultsDto);
    }

    private void LoadLegacyVolumeMultipliers(Dictionary<OptionType, OptionDTO> options)
    {
        // Starts from reset thresholds, so any legacy key absent from the options keeps its
        // default rather than a value from before the load.
        VolumeSettings.ResetAll();

        // Each legacy multiplier goes only through the field's NormalizePercentValue, without
        // ValidateUnlimitedPercent, unlike the public setters. It is written straight into the
        // entry, so no PresetFieldChanged is raised.
        if (options.TryGetValue(OptionType.OrderBookFillVolumeMultiplier, out var fillOption))
        {
            VolumeSettings.Get(OrderBookVolumeThresholdField.FillLimit).Percent =
                OrderBookVolumeThresholdValidation.NormalizePercentValue(
                    OrderBookVolumeThresholdField.FillLimit,
                    ConfigurationOptionsMapper.GetTypedValue<decimal>(OptionType.OrderBookFillVolumeMultiplier, options));
        }

        if (options.TryGetValue(OptionType.OrderBookLargeVolumeMultiplier, out var largeOption))
        {
            VolumeSettings.Get(OrderBookVolumeThresholdField.LargeVolumeLimit).Percent =
                OrderBookVolumeThresholdValidation.NormalizePercentValue(
                    OrderBookVolumeThresholdField.LargeVolumeLimit,
                    ConfigurationOptionsMapper.GetTypedValue<decimal>(OptionType.OrderBookLargeVolumeMultiplier, options));
        }

        if (options.TryGetValue(OptionType.OrderBookExtraLargeVolumeMultiplier, out var extraOption))
        {
            VolumeSettings.Get(OrderBookVolumeThresholdField.ExtraLargeVolumeLimit).Percent =
                OrderBookVolumeThresholdValidation.NormalizePercentValue(
                    OrderBookVolumeThresholdField.ExtraLargeVolumeLimit,
                    ConfigurationOptionsMapper.GetTypedValue<decimal>(OptionType.OrderBookExtraLargeVolumeMultiplier, options));
        }

        if (options.TryGetValue(OptionType.OrderBookClusterFillVolumeMultiplier, out var clusterFillOption))
        {
            VolumeSettings.Get(OrderBookVolumeThresholdField.ClusterFillLimit).Percent =
                OrderBookVolumeThresholdValidation.NormalizePercentValue(
                    OrderBookVolumeThresholdField.ClusterFillLimit,
                    ConfigurationOptionsMapper.GetTypedValue<decimal>(OptionType.OrderBookClusterFillVolumeMultiplier, options));
        }

        // The legacy cluster visible multiplier is written into the ClusterVisibleLimit entry, the
        // one ClusterVisibleLimitPercent reads.
        if (options.TryGetValue(OptionType.OrderBookClusterVisibleVolumeMultiplier, out var clusterVisOption))
        {
            VolumeSettings.Get(OrderBookVolumeThresholdField.ClusterVisibleLimit).Percent =
                OrderBookVolumeThresholdValidation.NormalizePercentValue(
                    OrderBookVolumeThresholdField.ClusterVisibleLimit,
                    ConfigurationOptionsMapper.GetTypedValue<decimal>(OptionType.OrderBookClusterVisibleVolumeMultiplier, options));
        }

        if (options.TryGetValue(OptionType.OrderBookVisibleTickVolumeMultiplier, out var visTickOption))
        {
            VolumeSettings.Get(OrderBookVolumeThresholdField.VisibleTickVolume).Percent =
                OrderBookVolumeThresholdValidation.NormalizePercentValue(
                    OrderBookVolumeThresholdField.VisibleTickVolume,
                    ConfigurationOptionsMapper.GetTypedValue<decimal>(OptionType.OrderBookVisibleTickVolumeMultiplier, options));
        }

        if (options.TryGetValue(OptionType.OrderBookFilteredTickVolumeMultiplier, out var filTickOption))
        {
            VolumeSettings.Get(OrderBookVolumeThresholdField.FilteredTickVolume).Percent =
                OrderBookVolumeThresholdValidation.NormalizePercentValue(
                    OrderBookVolumeThresholdField.FilteredTickVolume,
                    ConfigurationOptionsMapper.GetTypedValue<decimal>(OptionType.OrderBookFilteredTickVolumeMultiplier, options));
        }
    }

    private void LoadMarketDefaults(OrderBookMarketDefaultsOptionDTO? marketDefaultsDto)
    {
        _marketDefaultsStore.LoadMarketDefaultsFromDto(marketDefaultsDto, false);
    }

    private OrderBookMarketDefaultsOptionDTO BuildMarketDefaultsOptionDto()
    {
        return _marketDefaultsStore.BuildMarketDefaultsOptionDto();
    }

    public void Load(OrderBookConfigurationDTO? dto)
    {
        // A null DTO or null option list leaves every setting untouched and raises none of the
        // reload events.
        if (dto?.OrderBookOptions == null)
        {
            return;
        }

        // Options are flattened into a dictionary keyed by OptionType before any state or
        // subscription changes. A failure here happens before the handlers are detached.
        var options = ConfigurationOptionsMapper.OptionsToDictionary(dto.OrderBookOptions);
        // Detaching and then setting the flag keeps the assignments below from each raising
        // ConfigurationAreaChanged or GlobalTradeQuantitiesChanged. The finally block restores
        // both even if a mapping throws.
        UnsubscribeSavableEvents();
        _isDeserializationInProgress = true;

        try
        {
            // Each line hands the mapper the property's present value with its key and assigns the
            // result through the public setter, so loaded values get the same clamping and
            // normalization as edits. The handlers behind setter callbacks, such as
            // OnFontSizeChanged and OnUseDollarModeChanged, do not check the flag.
            IsThousandsReductionEnabled = ConfigurationOptionsMapper.GetTypedValue(IsThousandsReductionEnabled, OptionType.OrderBookThousandsReduction, options);
            IsBlankTicksVisible = ConfigurationOptionsMapper.GetTypedValue(IsBlankTicksVisible, OptionType.OrderBookShowBlankTicks, options);
            IsTicksLineVisible = ConfigurationOptionsMapper.GetTypedValue(IsTicksLineVisible, OptionType.OrderBookShowTicksGrid, options);
            ShowTickOutline = ConfigurationOptionsMapper.GetTypedValue(ShowTickOutline, OptionType.OrderBookShowTickOutline, options);
            TradeTickRenderType = ConfigurationOptionsMapper.GetTypedValue(TradeTickRenderType, OptionType.OrderBookTicksShape, options);
            TickClusterRenderType = ConfigurationOptionsMapper.GetTypedValue(TickClusterRenderType, OptionType.OrderBookClusterFillStyle, options);
            UseDollarMode = ConfigurationOptionsMapper.GetTypedValue(UseDollarMode, OptionType.OrderBookDollarMode, options);
            ShowRuler = ConfigurationOptionsMapper.GetTypedValue(ShowRuler, OptionType.OrderBookShowRuler, options);
            ShowGrid = ConfigurationOptionsMapper.GetTypedValue(ShowGrid, OptionType.OrderBookShowGrid, options);
            BoldRulerFont = ConfigurationOptionsMapper.GetTypedValue(BoldRulerFont, OptionType.OrderBookBoldRulerFont, options);
            AlwaysShowRulerQuantity = ConfigurationOptionsMapper.GetTypedValue(AlwaysShowRulerQuantity, OptionType.OrderBookAlwaysShowRulerQuantity, options);
            BoldLargeVolumeFont = ConfigurationOptionsMapper.GetTypedValue(BoldLargeVolumeFont, OptionType.OrderBookBoldLargeVolumeFont, options);
            BoldExtraLargeVolumeFont = ConfigurationOptionsMapper.GetTypedValue(BoldExtraLargeVolumeFont, OptionType.OrderBookBoldExtraLargeVolumeFont, options);
            FontSize = ConfigurationOptionsMapper.GetTypedValue(FontSize, OptionType.OrderBookFontSize, options);
            TicksFontSize = ConfigurationOptionsMapper.GetTypedValue(TicksFontSize, OptionType.OrderBookTicksFontSize, options);
            TradeTickSpacingPercent = ConfigurationOptionsMapper.GetTypedValue(TradeTickSpacingPercent, OptionType.OrderBookTradeTickSpacingPercent, options);
            UseDynamicPrecision = ConfigurationOptionsMapper.GetTypedValue(UseDynamicPrecision, OptionType.OrderBookUseDynamicStep, options);
            BaseDynamicPrecision = ConfigurationOptionsMapper.GetTypedValue(BaseDynamicPrecision, OptionType.OrderBookBaseDynamicStep, options);
            DynamicPrecisionChange = ConfigurationOptionsMapper.GetTypedValue(DynamicPrecisionChange, OptionType.OrderBookDynamicStepChange, options);
            InvertPriceStepChange = ConfigurationOptionsMapper.GetTypedValue(InvertPriceStepChange, OptionType.OrderBookInvertPriceStepChange, options);
            MaxTickHistoryPreload = ConfigurationOptionsMapper.GetTypedValue(MaxTickHistoryPreload, OptionType.OrderBookMaxTickHistoryPreload, options);
            OrderBookPnlStyle = ConfigurationOptionsMapper.GetTypedValue(OrderBookPnlStyle, OptionType.OrderBookPnlStyle, options);
            OrderBookTradeQuantitiesPosition = ConfigurationOptionsMapper.GetTypedValue(OrderBookTradeQuantitiesPosition, OptionType.OrderBookTradeQuantitiesPosition, options);
            OrderBookPnlPosition = ConfigurationOptionsMapper.GetTypedValue(OrderBookPnlPosition, OptionType.OrderBookPnlPosition, options);
            ShowClusterInfoTotal = ConfigurationOptionsMapper.GetTypedValue(ShowClusterInfoTotal, OptionType.OrderBookShowClusterInfoTotal, options);
            ShowClusterInfoDelta = ConfigurationOptionsMapper.GetTypedValue(ShowClusterInfoDelta, OptionType.OrderBookShowClusterInfoDelta, options);
            ShowClusterInfoTimespan = ConfigurationOptionsMapper.GetTypedValue(ShowClusterInfoTimespan, OptionType.OrderBookShowClusterInfoTimespan, options);
            ShowClusterCandleBodyLine = ConfigurationOptionsMapper.GetTypedValue(ShowClusterCandleBodyLine, OptionType.OrderBookShowClusterCandleBodyLine, options);
            ClusterHighlightBorderStyle = ConfigurationOptionsMapper.GetTypedValue(ClusterHighlightBorderStyle, OptionType.OrderBookClusterHighlightBorderStyle, options);
            ScaleVolumesWithStep = ConfigurationOptionsMapper.GetTypedValue(ScaleVolumesWithStep, OptionType.OrderBookScaleVolumesOnPrecision, options);
            EternalLevels = ConfigurationOptionsMapper.GetTypedValue(EternalLevels, OptionType.OrderBookEternalLevels, options);
            RulerStyle = ConfigurationOptionsMapper.GetTypedValue(RulerStyle, OptionType.OrderBookRulerStyle, options);
            LevelThickness = ConfigurationOptionsMapper.GetTypedValue(LevelThickness, OptionType.OrderBookLevelThickness, options);
            PnlBarStyle = ConfigurationOptionsMapper.GetTypedValue(PnlBarStyle, OptionType.OrderBookPnlBarStyle, options);
            ZerosReductionFrom = ConfigurationOptionsMapper.GetTypedValue(ZerosReductionFrom, OptionType.OrderBookZerosReductionFrom, options);
            ZerosReductionEnabled = ConfigurationOptionsMapper.GetTypedValue(ZerosReductionEnabled, OptionType.OrderBookZerosReductionEnabled, options);
            MouseResponseType = ConfigurationOptionsMapper.GetTypedValue(MouseResponseType, OptionType.OrderBookMouseResponseType, options);
            CopyTickerOnTabClick = ConfigurationOptionsMapper.GetTypedValue(CopyTickerOnTabClick, OptionType.OrderBookCopyTickerOnTabClick, options);
            CancelOrdersAfterPositionClose = ConfigurationOptionsMapper.GetTypedValue(CancelOrdersAfterPositionClose, OptionType.OrderBookCancelOrdersAfterPositionClose, options);
            AllowReversingPositions = ConfigurationOptionsMapper.GetTypedValue(AllowReversingPositions, OptionType.OrderBookAllowReversingPositions, options);
            CloseOrdersViaClosePositionButton = ConfigurationOptionsMapper.GetTypedValue(CloseOrdersViaClosePositionButton, OptionType.OrderBookCloseOrdersViaClosePositionButton, options);
            BreakevenPositionEntryPrice = ConfigurationOptionsMapper.GetTypedValue(BreakevenPositionEntryPrice, OptionType.OrderBookEntryPriceByBreakeven, options);
            StopOrderRangePercent = ConfigurationOptionsMapper.GetTypedValue(StopOrderRangePercent, OptionType.OrderBookStopLimitRange, options);
            LimitOrderRangePercent = ConfigurationOptionsMapper.GetTypedValue(LimitOrderRangePercent, OptionType.OrderBookLimitOrderRange, options);
            DensityChangePlaceMarketOrderPercent = ConfigurationOptionsMapper.GetTypedValue(DensityChangePlaceMarketOrderPercent, OptionType.OrderBookDensityChangePlaceMarketOrderPercent, options);
            DensityChangeSignalPercent = ConfigurationOptionsMapper.GetTypedValue(DensityChangeSignalPercent, OptionType.OrderBookDensityChangeSignalPercent, options);
            UseAutoSl = ConfigurationOptionsMapper.GetTypedValue(UseAutoSl, OptionType.OrderBookUseAutoSl, options);
            UseAutoTp = ConfigurationOptionsMapper.GetTypedValue(UseAutoTp, OptionType.OrderBookUseAutoTp, options);
            AutoSlRangePercent = ConfigurationOptionsMapper.GetTypedValue(AutoSlRangePercent, OptionType.OrderBookAutoSlRangePercent, options);
            AutoTpRangePercent = ConfigurationOptionsMapper.GetTypedValue(AutoTpRangePercent, OptionType.OrderBookAutoTpRangePercent, options);
            AutoTpRangeChangeStep = ConfigurationOptionsMapper.GetTypedValue(AutoTpRangeChangeStep, OptionType.OrderBookAutoTpRangeChangeStep, options);
            AutoSlRangeChangeStep = ConfigurationOptionsMapper.GetTypedValue(AutoSlRangeChangeStep, OptionType.OrderBookAutoSlRangeChangeStep, options);
            UseAutoDollarSl = ConfigurationOptionsMapper.GetTypedValue(UseAutoDollarSl, OptionType.OrderBookUseAutoDollarSl, options);
            AutoDollarSlAmount = ConfigurationOptionsMapper.GetTypedValue(AutoDollarSlAmount, OptionType.OrderBookAutoDollarSlAmount, options);
            StopOrderWithAnyKey = ConfigurationOptionsMapper.GetTypedValue(StopOrderWithAnyKey, OptionType.OrderBookStopOrderWithAnyKey, options);
            TrailingStopCallbackRatePercent = ConfigurationOptionsMapper.GetTypedValue(TrailingStopCallbackRatePercent, OptionType.OrderBookTrailingStopCallbackRatePercent, options);
            TrailingStopCallbackRateChangeStep = ConfigurationOptionsMapper.GetTypedValue(TrailingStopCallbackRateChangeStep, OptionType.OrderBookTrailingStopCallbackRateChangeStep, options);
            FundingLevelShowWithinMinutes = ConfigurationOptionsMapper.GetTypedValue(FundingLevelShowWithinMinutes, OptionType.OrderBookFundingLevelShowWithinMinutes, options);
            FundingLevelMinPercent = ConfigurationOptionsMapper.GetTypedValue(FundingLevelMinPercent, OptionType.OrderBookFundingLevelMinPercent, options);
            ShowTradeCounter = ConfigurationOptionsMapper.GetTypedValue(ShowTradeCounter, OptionType.OrderBookShowTradeCounter, options);
            TradeCounterSeconds = ConfigurationOptionsMapper.GetTypedValue(TradeCounterSeconds, OptionType.OrderBookTradeCounterSeconds, options);
            ShowRayTimeAgeLabel = ConfigurationOptionsMapper.GetTypedValue(ShowRayTimeAgeLabel, OptionType.OrderBookShowRayTimeAgeLabel, options);
            ShowSlTpPnlBadge = ConfigurationOptionsMapper.GetTypedValue(ShowSlTpPnlBadge, OptionType.OrderBookShowSlTpPnlBadge, options);
            SlTpPnlBadgeDisplayMode = ConfigurationOptionsMapper.GetTypedValue(SlTpPnlBadgeDisplayMode, OptionType.OrderBookSlTpPnlBadgeDisplayMode, options);
            BreakEvenStopStyle = ConfigurationOptionsMapper.GetTypedValue(BreakEvenStopStyle, OptionType.OrderBookBreakEvenStopStyle, options);
            BreakEvenStopOffsetPercent = ConfigurationOptionsMapper.GetTypedValue(BreakEvenStopOffsetPercent, OptionType.OrderBookBreakEvenStopOffsetPercent, options);
            // BaseValueMultiplierPercent is read before the volume thresholds, and the base value
            // steps after them. Save writes these keys in the same relative order.
            BaseValueMultiplierPercent = ConfigurationOptionsMapper.GetTypedValue(BaseValueMultiplierPercent, OptionType.OrderBookBaseValueMultiplier, options);

            // Thresholds are written into the VolumeSettings entries.
            // VolumeSettings_PropertyChanged still runs for any PropertyChanged they raise, but
            // the flag mutes both of its effects.
            LoadVolumeSettings(options);

            BaseValueChangeStep = ConfigurationOptionsMapper.GetTypedValue(BaseValueChangeStep, OptionType.OrderBookBaseValueChangeStep, options);
            UseBaseValueChangeStepRounding = ConfigurationOptionsMapper.GetTypedValue(UseBaseValueChangeStepRounding, OptionType.OrderBookUseBaseValueChangeStepRounding, options);
            BaseValueMultiplierChangeStep = ConfigurationOptionsMapper.GetTypedValue(BaseValueMultiplierChangeStep, OptionType.OrderBookBaseValueMultiplierChangeStep, options);
            FillClusterByLargestVolume = ConfigurationOptionsMapper.GetTypedValue(FillClusterByLargestVolume, OptionType.OrderBookFillClusterByLargestVolume, options);
            ClusterTimeIntervalMinutes = ConfigurationOptionsMapper.GetTypedValue(ClusterTimeIntervalMinutes, OptionType.OrderBookClusterTimeInterval, options);
            TickSumPeriod = ConfigurationOptionsMapper.GetTypedValue(TickSumPeriod, OptionType.OrderBookTickSummationPeriod, options);
            UseTickSumDelta = ConfigurationOptionsMapper.GetTypedValue(UseTickSumDelta, OptionType.OrderBookUseTickSumDelta, options);
            KlinesLimit = ConfigurationOptionsMapper.GetTypedValue(KlinesLimit, OptionType.OrderBookKlinesLimit, options);
            UseDepthForCalculation = ConfigurationOptionsMapper.GetTypedValue(UseDepthForCalculation, OptionType.OrderBookUseDepthForCalculation, options);
            EnableAutomaticCalculation = ConfigurationOptionsMapper.GetTypedValue(EnableAutomaticCalculation, OptionType.OrderBookEnableAutomaticCalculation, options);
            GeneratedPresetMathType = ConfigurationOptionsMapper.GetTypedValue(GeneratedPresetMathType, OptionType.OrderBookGeneratedPresetMathType, options);

            // The five slot quantities are replaced only when the typed value is non-null;
            // otherwise each slot keeps its current quantity.
            var quantitiesDto = ConfigurationOptionsMapper.GetTypedValue<TradeQuantitiesDTO>(OptionType.OrderBookUsdQuantities, options);

            if (quantitiesDto != null)
            {
                DefaultFiatQuantityModel1.Quantity = quantitiesDto.Quantity1;
                DefaultFiatQuantityModel2.Quantity = quantitiesDto.Quantity2;
                DefaultFiatQuantityModel3.Quantity = quantitiesDto.Quantity3;
                DefaultFiatQuantityModel4.Quantity = quantitiesDto.Quantity4;
                DefaultFiatQuantityModel5.Quantity = quantitiesDto.Quantity5;
            }

            // A non-null list replaces the whole collection, including its length, so a saved
            // ladder of three entries loads as three entries. A null list leaves the current
            // entries as they are.
            var cascadeDto = ConfigurationOptionsMapper.GetTypedValue<List<OrderBookCascadeOrderDTO>>(OptionType.OrderBookCascadeOrders, options);

            if (cascadeDto != null)
            {
                CascadeOrderConfigurationModels.Clear();
                // ToCascadeOrderModel binds each new model to this collection. The list is
                // materialized first, so AddRange receives a complete list along with the Reset
                // action.
                CascadeOrderConfigurationModels.AddRange(cascadeDto.Select(ToCascadeOrderModel).ToList(), NotifyCollectionChangedAction.Reset);
            }

            // The auto-cascade toggle is read next to its list rather than with the other flags,
            // matching its position in Save.
            UseAutoCascadeOrders = ConfigurationOptionsMapper.GetTypedValue(UseAutoCascadeOrders, OptionType.OrderBookUseAutoCascadeOrders, options);
            var autoCascadeDto = ConfigurationOptionsMapper.GetTypedValue<List<AutoCascadeOrderDTO>>(OptionType.OrderBookAutoCascadeOrders, options);

            if (autoCascadeDto != null)
            {
                AutoCascadeOrderConfigurationModels.Clear();
                AutoCascadeOrderConfigurationModels.AddRange(autoCascadeDto.Select(ToAutoCascadeOrderModel).ToList(), NotifyCollectionChangedAction.Reset);
            }

            var stopMarketCascadeDto = ConfigurationOptionsMapper.GetTypedValue<List<OrderBookCascadeOrderDTO>>(OptionType.OrderBookCascadeStopMarketOrders, options);

            if (stopMarketCascadeDto != null)
            {
                CascadeStopMarketOrderConfigurationModels.Clear();
                // Stop-market entries use ToStopMarketCascadeOrderModel, so they attach to
                // CascadeStopMarketOrderConfigurationModels rather than to the limit cascade
                // collection.
                CascadeStopMarketOrderConfigurationModels.AddRange(stopMarketCascadeDto.Select(ToStopMarketCascadeOrderModel).ToList(), NotifyCollectionChangedAction.Reset);
            }
        }
        finally
        {
            // The flag is cleared before resubscribing, and both happen in finally, so an
            // exception from any mapping still leaves the object listening.
            _isDeserializationInProgress = false;
            SubscribeSavableEvents();
        }

        // The summary events run only after a successful load, outside the try block. The reload
        // event comes first, then the global volume and quantity events, then both per-market
        // events for every key now in MarketDefaults.
        MarketDefaultsReloaded?.Invoke();
        GlobalVolumeSettingsChanged?.Invoke();
        GlobalTradeQuantitiesChanged?.Invoke();
        foreach (var key in MarketDefaults.Keys)
        {
            MarketVolumeSettingsChanged?.Invoke(key);
            MarketTradeQuantitiesChanged?.Invoke(key);
        }
    }

    public OrderBookConfigurationDTO Save()
    {
        var dto = new OrderBookConfigurationDTO();
        // Each entry pairs a current value with its OptionType key, mirroring the keys Load reads.
        // A setting round-trips only if Save, Load and Reset all handle its key.
        dto.OrderBookOptions = new List<OptionDTO>(85)
        {
            ConfigurationOptionsMapper.CreateOption(IsThousandsReductionEnabled, OptionType.OrderBookThousandsReduction),
            ConfigurationOptionsMapper.CreateOption(IsBlankTicksVisible, OptionType.OrderBookShowBlankTicks),
            ConfigurationOptionsMapper.CreateOption(IsTicksLineVisible, OptionType.OrderBookShowTicksGrid),
            ConfigurationOptionsMapper.CreateOption(ShowTickOutline, OptionType.OrderBookShowTickOutline),
            ConfigurationOptionsMapper.CreateOption(TradeTickRenderType, OptionType.OrderBookTicksShape),
            ConfigurationOptionsMapper.CreateOption(TickClusterRenderType, OptionType.OrderBookClusterFillStyle),
            ConfigurationOptionsMapper.CreateOption(UseDollarMode, OptionType.OrderBookDollarMode),
            ConfigurationOptionsMapper.CreateOption(ShowRuler, OptionType.OrderBookShowRuler),
            ConfigurationOptionsMapper.CreateOption(ShowGrid, OptionType.OrderBookShowGrid),
            ConfigurationOptionsMapper.CreateOption(BoldRulerFont, OptionType.OrderBookBoldRulerFont),
            ConfigurationOptionsMapper.CreateOption(AlwaysShowRulerQuantity, OptionType.OrderBookAlwaysShowRulerQuantity),
            ConfigurationOptionsMapper.CreateOption(BoldLargeVolumeFont, OptionType.OrderBookBoldLargeVolumeFont),
            ConfigurationOptionsMapper.CreateOption(BoldExtraLargeVolumeFont, OptionType.OrderBookBoldExtraLargeVolumeFont),
            ConfigurationOptionsMapper.CreateOption(FontSize, OptionType.OrderBookFontSize),
            ConfigurationOptionsMapper.CreateOption(TicksFontSize, OptionType.OrderBookTicksFontSize),
            ConfigurationOptionsMapper.CreateOption(TradeTickSpacingPercent, OptionType.OrderBookTradeTickSpacingPercent),
            ConfigurationOptionsMapper.CreateOption(UseDynamicPrecision, OptionType.OrderBookUseDynamicStep),
            ConfigurationOptionsMapper.CreateOption(BaseDynamicPrecision, OptionType.OrderBookBaseDynamicStep),
            ConfigurationOptionsMapper.CreateOption(DynamicPrecisionChange, OptionType.OrderBookDynamicStepChange),
            ConfigurationOptionsMapper.CreateOption(InvertPriceStepChange, OptionType.OrderBookInvertPriceStepChange),
            ConfigurationOptionsMapper.CreateOption(ScaleVolumesWithStep, OptionType.OrderBookScaleVolumesOnPrecision),
            ConfigurationOptionsMapper.CreateOption(EternalLevels, OptionType.OrderBookEternalLevels),
            ConfigurationOptionsMapper.CreateOption(RulerStyle, OptionType.OrderBookRulerStyle),
            ConfigurationOptionsMapper.CreateOption(LevelThickness, OptionType.OrderBookLevelThickness),
            ConfigurationOptionsMapper.CreateOption(PnlBarStyle, OptionType.OrderBookPnlBarStyle),
            ConfigurationOptionsMapper.CreateOption(ZerosReductionFrom, OptionType.OrderBookZerosReductionFrom),
            ConfigurationOptionsMapper.CreateOption(ZerosReductionEnabled, OptionType.OrderBookZerosReductionEnabled),
            ConfigurationOptionsMapper.CreateOption(MouseResponseType, OptionType.OrderBookMouseResponseType),
            ConfigurationOptionsMapper.CreateOption(CopyTickerOnTabClick, OptionType.OrderBookCopyTickerOnTabClick),
            ConfigurationOptionsMapper.CreateOption(MaxTickHistoryPreload, OptionType.OrderBookMaxTickHistoryPreload),
            ConfigurationOptionsMapper.CreateOption(OrderBookPnlStyle, OptionType.OrderBookPnlStyle),
            ConfigurationOptionsMapper.CreateOption(OrderBookTradeQuantitiesPosition, OptionType.OrderBookTradeQuantitiesPosition),
            ConfigurationOptionsMapper.CreateOption(OrderBookPnlPosition, OptionType.OrderBookPnlPosition),
            ConfigurationOptionsMapper.CreateOption(ShowClusterInfoDelta, OptionType.OrderBookShowClusterInfoDelta),
            ConfigurationOptionsMapper.CreateOption(ShowClusterInfoTotal, OptionType.OrderBookShowClusterInfoTotal),
            ConfigurationOptionsMapper.CreateOption(ShowClusterInfoTimespan, OptionType.OrderBookShowClusterInfoTimespan),
            ConfigurationOptionsMapper.CreateOption(ShowClusterCandleBodyLine, OptionType.OrderBookShowClusterCandleBodyLine),
            ConfigurationOptionsMapper.CreateOption(ClusterHighlightBorderStyle, OptionType.OrderBookClusterHighlightBorderStyle),
            ConfigurationOptionsMapper.CreateOption(CancelOrdersAfterPositionClose, OptionType.OrderBookCancelOrdersAfterPositionClose),
            ConfigurationOptionsMapper.CreateOption(AllowReversingPositions, OptionType.OrderBookAllowReversingPositions),
            ConfigurationOptionsMapper.CreateOption(CloseOrdersViaClosePositionButton, OptionType.OrderBookCloseOrdersViaClosePositionButton),
            ConfigurationOptionsMapper.CreateOption(BreakevenPositionEntryPrice, OptionType.OrderBookEntryPriceByBreakeven),
            ConfigurationOptionsMapper.CreateOption(StopOrderRangePercent, OptionType.OrderBookStopLimitRange),
            ConfigurationOptionsMapper.CreateOption(LimitOrderRangePercent, OptionType.OrderBookLimitOrderRange),
            ConfigurationOptionsMapper.CreateOption(DensityChangePlaceMarketOrderPercent, OptionType.OrderBookDensityChangePlaceMarketOrderPercent),
            ConfigurationOptionsMapper.CreateOption(DensityChangeSignalPercent, OptionType.OrderBookDensityChangeSignalPercent),
            ConfigurationOptionsMapper.CreateOption(UseAutoSl, OptionType.OrderBookUseAutoSl),
            ConfigurationOptionsMapper.CreateOption(UseAutoTp, OptionType.OrderBookUseAutoTp),
            ConfigurationOptionsMapper.CreateOption(AutoSlRangePercent, OptionType.OrderBookAutoSlRangePercent),
            ConfigurationOptionsMapper.CreateOption(AutoTpRangePercent, OptionType.OrderBookAutoTpRangePercent),
            ConfigurationOptionsMapper.CreateOption(AutoTpRangeChangeStep, OptionType.OrderBookAutoTpRangeChangeStep),
            ConfigurationOptionsMapper.CreateOption(AutoSlRangeChangeStep, OptionType.OrderBookAutoSlRangeChangeStep),
            ConfigurationOptionsMapper.CreateOption(UseAutoDollarSl, OptionType.OrderBookUseAutoDollarSl),
            ConfigurationOptionsMapper.CreateOption(AutoDollarSlAmount, OptionType.OrderBookAutoDollarSlAmount),
            ConfigurationOptionsMapper.CreateOption(StopOrderWithAnyKey, OptionType.OrderBookStopOrderWithAnyKey),
            ConfigurationOptionsMapper.CreateOption(TrailingStopCallbackRatePercent, OptionType.OrderBookTrailingStopCallbackRatePercent),
            ConfigurationOptionsMapper.CreateOption(TrailingStopCallbackRateChangeStep, OptionType.OrderBookTrailingStopCallbackRateChangeStep),
            ConfigurationOptionsMapper.CreateOption(FundingLevelShowWithinMinutes, OptionType.OrderBookFundingLevelShowWithinMinutes),
            ConfigurationOptionsMapper.CreateOption(FundingLevelMinPercent, OptionType.OrderBookFundingLevelMinPercent),
            ConfigurationOptionsMapper.CreateOption(ShowTradeCounter, OptionType.OrderBookShowTradeCounter),
            ConfigurationOptionsMapper.CreateOption(TradeCounterSeconds, OptionType.OrderBookTradeCounterSeconds),
            ConfigurationOptionsMapper.CreateOption(ShowRayTimeAgeLabel, OptionType.OrderBookShowRayTimeAgeLabel),
            ConfigurationOptionsMapper.CreateOption(ShowSlTpPnlBadge, OptionType.OrderBookShowSlTpPnlBadge),
            ConfigurationOptionsMapper.CreateOption(SlTpPnlBadgeDisplayMode, OptionType.OrderBookSlTpPnlBadgeDisplayMode),
            ConfigurationOptionsMapper.CreateOption(BreakEvenStopStyle, OptionType.OrderBookBreakEvenStopStyle),
            ConfigurationOptionsMapper.CreateOption(BreakEvenStopOffsetPercent, OptionType.OrderBookBreakEvenStopOffsetPercent),
            ConfigurationOptionsMapper.CreateOption(BaseValueMultiplierPercent, OptionType.OrderBookBaseValueMultiplier),
            ConfigurationOptionsMapper.CreateOption(new OrderBookGlobalVolumeSettingsOptionDTO
            {
                Version = 1,
                VolumeSettings = OrderBookVolumeSettingsDtoMapping.ToDto(VolumeSettings)
            }, OptionType.OrderBookGlobalVolumeSettings),
            ConfigurationOptionsMapper.CreateOption(BuildMarketDefaultsOptionDto(), OptionType.OrderBookMarketDefaults),
            ConfigurationOptionsMapper.CreateOption(BaseValueChangeStep, OptionType.OrderBookBaseValueChangeStep),
            ConfigurationOptionsMapper.CreateOption(UseBaseValueChangeStepRounding, OptionType.OrderBookUseBaseValueChangeStepRounding),
            ConfigurationOptionsMapper.CreateOption(BaseValueMultiplierChangeStep, OptionType.OrderBookBaseValueMultiplierChangeStep),
            ConfigurationOptionsMapper.CreateOption(FillClusterByLargestVolume, OptionType.OrderBookFillClusterByLargestVolume),
            ConfigurationOptionsMapper.CreateOption(ClusterTimeIntervalMinutes, OptionType.OrderBookClusterTimeInterval),
            ConfigurationOptionsMapper.CreateOption(TickSumPeriod, OptionType.OrderBookTickSummationPeriod),
            ConfigurationOptionsMapper.CreateOption(UseTickSumDelta, OptionType.OrderBookUseTickSumDelta),
            ConfigurationOptionsMapper.CreateOption(KlinesLimit, OptionType.OrderBookKlinesLimit),
            ConfigurationOptionsMapper.CreateOption(GeneratedPresetMathType, OptionType.OrderBookGeneratedPresetMathType),
            ConfigurationOptionsMapper.CreateOption(UseDepthForCalculation, OptionType.OrderBookUseDepthForCalculation),
            ConfigurationOptionsMapper.CreateOption(EnableAutomaticCalculation, OptionType.OrderBookEnableAutomaticCalculation),
            ConfigurationOptionsMapper.CreateOption(new TradeQuantitiesDTO
            {
                Quantity1 = DefaultFiatQuantityModel1.Quantity,
                Quantity2 = DefaultFiatQuantityModel2.Quantity,
                Quantity3 = DefaultFiatQuantityModel3.Quantity,
                Quantity4 = DefaultFiatQuantityModel4.Quantity,
                Quantity5 = DefaultFiatQuantityModel5.Quantity
            }, OptionType.OrderBookUsdQuantities),
            ConfigurationOptionsMapper.CreateOption(CascadeOrderConfigurationModels.Select(ToCascadeOrderDto).ToList(), OptionType.OrderBookCascadeOrders),
            ConfigurationOptionsMapper.CreateOption(UseAutoCascadeOrders, OptionType.OrderBookUseAutoCascadeOrders),
            ConfigurationOptionsMapper.CreateOption(AutoCascadeOrderConfigurationModels.Select(ToAutoCascadeOrderDto).ToList(), OptionType.OrderBookAutoCascadeOrders),
            ConfigurationOptionsMapper.CreateOption(CascadeStopMarketOrderConfigurationModels.Select(ToCascadeOrderDto).ToList(), OptionType.OrderBookCascadeStopMarketOrders)
        };

        return dto;
    }

    public void Reset()
    {
        // Uses the same detach-and-flag bracket as Load, so the mass reassignment raises no
        // ConfigurationAreaChanged and no per-model quantity events.
        UnsubscribeSavableEvents();
        _isDeserializationInProgress = true;

        try
        {
            // Market overrides are cleared and global thresholds reset first; neither is copied
            // from the default instance.
            ClearAllMarketDefaults();
            VolumeSettings.ResetAll();

            // A throwaway instance supplies the factory defaults from the field initializers.
            // InitConfigurationAreaChanged is never called on it, and none of its events reach
            // this object's subscribers.
            var defaultValues = new OrderBookGenericConfiguration();
            IsThousandsReductionEnabled = defaultValues.IsThousandsReductionEnabled;
            IsBlankTicksVisible = defaultValues.IsBlankTicksVisible;
            IsTicksLineVisible = defaultValues.IsTicksLineVisible;
            ShowTickOutline = defaultValues.ShowTickOutline;
            TradeTickRenderType = defaultValues.TradeTickRenderType;
            TickClusterRenderType = defaultValues.TickClusterRenderType;
            UseDollarMode = defaultValues.UseDollarMode;
            ShowRuler = defaultValues.ShowRuler;
            ShowGrid = defaultValues.ShowGrid;
            BoldRulerFont = defaultValues.BoldRulerFont;
            AlwaysShowRulerQuantity = defaultValues.AlwaysShowRulerQuantity;
            BoldLargeVolumeFont = defaultValues.BoldLargeVolumeFont;
            BoldExtraLargeVolumeFont = defaultValues.BoldExtraLargeVolumeFont;
            FontSize = defaultValues.FontSize;
            TicksFontSize = defaultValues.TicksFontSize;
            TradeTickSpacingPercent = defaultValues.TradeTickSpacingPercent;
            UseDynamicPrecision = defaultValues.UseDynamicPrecision;
            BaseDynamicPrecision = defaultValues.BaseDynamicPrecision;
            DynamicPrecisionChange = defaultValues.DynamicPrecisionChange;
            InvertPriceStepChange = defaultValues.InvertPriceStepChange;
            ScaleVolumesWithStep = defaultValues.ScaleVolumesWithStep;
            EternalLevels = defaultValues.EternalLevels;
            RulerStyle = defaultValues.RulerStyle;
            LevelThickness = defaultValues.LevelThickness;
            PnlBarStyle = defaultValues.PnlBarStyle;
            ZerosReductionFrom = defaultValues.ZerosReductionFrom;
            ZerosReductionEnabled = defaultValues.ZerosReductionEnabled;
            MouseResponseType = defaultValues.MouseResponseType;
            CopyTickerOnTabClick = defaultValues.CopyTickerOnTabClick;
            MaxTickHistoryPreload = defaultValues.MaxTickHistoryPreload;
            ShowClusterCandleBodyLine = defaultValues.ShowClusterCandleBodyLine;
            ClusterHighlightBorderStyle = defaultValues.ClusterHighlightBorderStyle;
            OrderBookPnlStyle = defaultValues.OrderBookPnlStyle;
            OrderBookTradeQuantitiesPosition = defaultValues.OrderBookTradeQuantitiesPosition;
            OrderBookPnlPosition = defaultValues.OrderBookPnlPosition;
            ShowClusterInfoDelta = defaultValues.ShowClusterInfoDelta;
            ShowClusterInfoTotal = defaultValues.ShowClusterInfoTotal;
            ShowClusterInfoTimespan = defaultValues.ShowClusterInfoTimespan;
            CancelOrdersAfterPositionClose = defaultValues.CancelOrdersAfterPositionClose;
            AllowReversingPositions = defaultValues.AllowReversingPositions;
            CloseOrdersViaClosePositionButton = defaultValues.CloseOrdersViaClosePositionButton;
            BreakevenPositionEntryPrice = defaultValues.BreakevenPositionEntryPrice;
            StopOrderRangePercent = defaultValues.StopOrderRangePercent;
            LimitOrderRangePercent = defaultValues.LimitOrderRangePercent;
            DensityChangePlaceMarketOrderPercent = defaultValues.DensityChangePlaceMarketOrderPercent;
            DensityChangeSignalPercent = defaultValues.DensityChangeSignalPercent;
            UseAutoSl = defaultValues.UseAutoSl;
            UseAutoTp = defaultValues.UseAutoTp;
            AutoSlRangePercent = defaultValues.AutoSlRangePercent;
            AutoTpRangePercent = defaultValues.AutoTpRangePercent;
            UseAutoDollarSl = defaultValues.UseAutoDollarSl;
            AutoDollarSlAmount = defaultValues.AutoDollarSlAmount;
            StopOrderWithAnyKey = defaultValues.StopOrderWithAnyKey;
            TrailingStopCallbackRatePercent = defaultValues.TrailingStopCallbackRatePercent;
            TrailingStopCallbackRateChangeStep = defaultValues.TrailingStopCallbackRateChangeStep;
            FundingLevelShowWithinMinutes = defaultValues.FundingLevelShowWithinMinutes;
            FundingLevelMinPercent = defaultValues.FundingLevelMinPercent;
            ShowTradeCounter = defaultValues.ShowTradeCounter;
            TradeCounterSeconds = defaultValues.TradeCounterSeconds;
            ShowRayTimeAgeLabel = defaultValues.ShowRayTimeAgeLabel;
            ShowSlTpPnlBadge = defaultValues.ShowSlTpPnlBadge;
            SlTpPnlBadgeDisplayMode = defaultValues.SlTpPnlBadgeDisplayMode;
            BreakEvenStopStyle = defaultValues.BreakEvenStopStyle;
            BreakEvenStopOffsetPercent = defaultValues.BreakEvenStopOffsetPercent;
            BaseValueMultiplierPercent = defaultValues.BaseValueMultiplierPercent;
            KlinesLimit = defaultValues.KlinesLimit;
            UseDepthForCalculation = defaultValues.UseDepthForCalculation;
            GeneratedPresetMathType = defaultValues.GeneratedPresetMathType;
            EnableAutomaticCalculation = defaultValues.EnableAutomaticCalculation;
            BaseValueChangeStep = defaultValues.BaseValueChangeStep;
            UseBaseValueChangeStepRounding = defaultValues.UseBaseValueChangeStepRounding;
            BaseValueMultiplierChangeStep = defaultValues.BaseValueMultiplierChangeStep;
            FillClusterByLargestVolume = defaultValues.FillClusterByLargestVolume;
            TickSumPeriod = defaultValues.TickSumPeriod;
            UseTickSumDelta = defaultValues.UseTickSumDelta;
            ClusterTimeIntervalMinutes = defaultValues.ClusterTimeIntervalMinutes;
            // Only Quantity is copied, keeping the existing model instances that
            // SubscribeSavableEvents reattaches to in the finally block.
            DefaultFiatQuantityModel1.Quantity = defaultValues.DefaultFiatQuantityModel1.Quantity;
            DefaultFiatQuantityModel2.Quantity = defaultValues.DefaultFiatQuantityModel2.Quantity;
            DefaultFiatQuantityModel3.Quantity = defaultValues.DefaultFiatQuantityModel3.Quantity;
            DefaultFiatQuantityModel4.Quantity = defaultValues.DefaultFiatQuantityModel4.Quantity;
            DefaultFiatQuantityModel5.Quantity = defaultValues.DefaultFiatQuantityModel5.Quantity;
            // The collections are rebuilt from this instance's factory methods, so the new entries
            // reference the live collections rather than those of defaultValues.
            CascadeOrderConfigurationModels.Clear();
            CascadeOrderConfigurationModels.AddRange(CreateDefaultCascadeOrders(), NotifyCollectionChangedAction.Reset);
            UseAutoCascadeOrders = defaultValues.UseAutoCascadeOrders;
            AutoCascadeOrderConfigurationModels.Clear();
            AutoCascadeOrderConfigurationModels.AddRange(CreateDefaultAutoCascadeOrders(), NotifyCollectionChangedAction.Reset);
            CascadeStopMarketOrderConfigurationModels.Clear();
            CascadeStopMarketOrderConfigurationModels.AddRange(CreateDefaultCascadeStopMarketOrders(), NotifyCollectionChangedAction.Reset);
        }
        finally
        {
            _isDeserializationInProgress = false;
            SubscribeSavableEvents();
        }
        // Unlike Load, no per-market events are raised here; the market defaults were cleared
        // above.
        MarketDefaultsReloaded?.Invoke();
        GlobalVolumeSettingsChanged?.Invoke();
        GlobalTradeQuantitiesChanged?.Invoke();
    }

    #endregion

    private void OnUseDollarModeChanged()
    {
        PresetFieldChanged?.Invoke(this, OrderBookPresetField.UseDollarMode);
    }

    private void OnFontSizeChanged()
    {
        FontSizeChanged?.Invoke();
    }

    private void OnTicksFontSizeChanged()
    {
        TicksFontSizeChanged?.Invoke();
    }

    private void OnBaseValueMultiplierChanged()
    {
        PresetFieldChanged?.Invoke(this, OrderBookPresetField.BaseValueMultiplier);
    }

    private void OnTickSumPeriodChanged()
    {
        PresetFieldChanged?.Invoke(this, OrderBookPresetField.TickSumPeriod);
    }

    private void OnClusterTimeIntervalChanged()
    {
        PresetFieldChanged?.Invoke(this, OrderBookPresetField.ClusterTimeIntervalMinutes);
    }

    private void OnKlinesLimitChanged()
    {
        // KlinesLimit changes go only through the generated-preset event, never through
        // PresetFieldChanged.
        GeneratedPresetFieldChanged?.Invoke(this, EventArgs.Empty);
    }

    private void OnGeneratedPresetMathTypeChanged()
    {
        PresetFieldChanged?.Invoke(this, OrderBookPresetField.BaseValue);
    }

    private CascadeOrderConfigurationModel ToCascadeOrderModel(OrderBookCascadeOrderDTO orderDto)
    {
        // A null quantity becomes 100, and the slot type, distance and custom-quantity flag are
        // taken as stored. The new model is bound to the limit cascade collection.
        return new CascadeOrderConfigurationModel(orderDto.TradingQuantityType, CascadeOrderConfigurationModels)
        {
            Distance = orderDto.Distance,
            HasCustomQuantity = orderDto.HasCustomQuantity,
            Quantity = orderDto.Quantity ?? 100
        };
    }

    private AutoCascadeOrderConfigurationModel ToAutoCascadeOrderModel(AutoCascadeOrderDTO orderDto)
    {
        // QuantityPercent and Distance are copied as stored, without renormalizing the percentages
        // across entries.
        return new AutoCascadeOrderConfigurationModel(AutoCascadeOrderConfigurationModels)
        {
            QuantityPercent = orderDto.QuantityPercent,
            Distance = orderDto.Distance
        };
    }

    private CascadeOrderConfigurationModel ToStopMarketCascadeOrderModel(OrderBookCascadeOrderDTO orderDto)
    {
        // Same mapping as ToCascadeOrderModel, including 100 for a null quantity, but the model is
        // bound to the stop-market collection.
        return new CascadeOrderConfigurationModel(orderDto.TradingQuantityType, CascadeStopMarketOrderConfigurationModels)
        {
            Distance = orderDto.Distance,
            HasCustomQuantity = orderDto.HasCustomQuantity,
            Quantity = orderDto.Quantity ?? 100
        };
    }

    /// <summary>
    /// Used for both cascade collections on save. The slot is written as
    /// model.TradingQuantityType.Type, which the loaders later pass back to the model constructor.
    /// </summary>
    private static OrderBookCascadeOrderDTO ToCascadeOrderDto(CascadeOrderConfigurationModel model)
    {
        return new OrderBookCascadeOrderDTO
        {
            Distance = model.Distance,
            HasCustomQuantity = model.HasCustomQuantity,
            Quantity = model.Quantity,
            TradingQuantityType = model.TradingQuantityType.Type
        };
    }

    /// <summary>
    /// Only the percent and the distance are persisted; ToAutoCascadeOrderModel rebinds each entry
    /// to its collection on load.
    /// </summary>
    private static AutoCascadeOrderDTO ToAutoCascadeOrderDto(AutoCascadeOrderConfigurationModel model)
    {
        return new AutoCascadeOrderDTO
        {
            QuantityPercent = model.QuantityPercent,
            Distance = model.Distance
        };
    }

    /// <summary>
    /// A shared flag read by OnConfigurationAreaChanged, by VolumeSettings_PropertyChanged and,
    /// through the constructor delegate, by the market defaults store. It is set to true only
    /// inside the try blocks of Load and Reset.
    /// </summary>
    private bool _isDeserializationInProgress;
}
