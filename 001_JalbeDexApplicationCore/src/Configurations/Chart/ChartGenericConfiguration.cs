/*
 * Holds the user-adjustable chart settings as change-notifying properties and converts them to and
 * from a flat list of typed options for persistence. Most setters coerce the incoming value into a
 * range before handing it to the inherited SetProperty. Several groups also raise a dedicated
 * event (drawn line thickness, crosshair, font size, NATR board, horizontal volumes), so a
 * consumer can redraw one part without watching every property. The object listens to its own
 * PropertyChanged and reports each notification outward as ConfigurationAreaChanged tagged
 * ChartGeneric; Load and Reset detach that listener while they assign many properties and reattach
 * it at the end. Load, Save and Reset must name the same properties with the same option keys, or
 * a setting will not be written or read back.
 */
using JalbeDex.ApplicationCore.Constants.Chart;
using JalbeDex.ApplicationCore.Primitives.DataTransferObjects;
using JalbeDex.ApplicationCore.Primitives.Enums.Chart;
using JalbeDex.ApplicationCore.Primitives.Enums.Configuration;
using JalbeDex.ApplicationCore.Primitives.Interfaces.Save;
using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using JalbeDex.ApplicationCore.Primitives.Models.Configuration.Chart;
using JalbeDex.ApplicationCore.Utilities;
using JalbeDex.ApplicationCore.Utilities.Mappings;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using ScreenerCfg = JalbeDex.ApplicationCore.Utilities.ScreenerConfigurationUtilities;
using System;

namespace JalbeDex.ApplicationCore.Configurations.Chart;

/// <summary>
/// Gets change notification from NotifyPropertyChangedBase and is persisted through Load and Save
/// and restored through Reset. The field initializers below are the factory defaults. They write
/// the backing fields directly, so no setter clamp or validator runs on them and no notification
/// fires at construction. Reset rebuilds these defaults by constructing a fresh instance and
/// copying its properties across through the setters.
/// </summary>
public class ChartGenericConfiguration
    : Utilities.NotifyPropertyChangedBase, IChartConfigurationSavable
{
    #region fields

    /// <summary>
    /// Toggles with no initializer, such as this one and showGrid, start false because that is the
    /// default for bool fields; Reset copies that false back from a fresh instance.
    /// </summary>
    private bool showCandleBorder;
    private bool disableCandleAntialiasing;
    private bool showGrid;
    /// <summary>
    /// The status-line toggles default to on. Each one is saved and loaded under its own
    /// ChartShowStatus option key.
    /// </summary>
    private bool showStatusText = true;
    private bool showStatusOhlc = true;
    private bool showStatusChange = true;
    private bool showStatusVol = true;
    private bool showStatusAvgVol = true;
    /// <summary>
    /// Starting thickness of 1 lies inside the 0.1 to 5 range that the DrawnLinesThickness setter
    /// enforces, so a fresh instance and a reset instance hold the same value.
    /// </summary>
    private float drawnLinesThickness = 1;
    private bool isPriceLevelEnabledForDrawings = true;
    private bool showBackgroundSymbolText;
    private bool showScreenerLevels = true;
    private bool showPositions = true;
    private bool showOrders = true;
    private bool showOrdersHorizontalLine = true;
    private bool allowOrderDrag = true;
    private bool showFilledOrders = true;
    private bool showPositionsShortenedLabel;
    private bool showOrdersShortenedLabel;
    /// <summary>
    /// Option models wrap an enum value. Save stores only their Type, and Load builds a new model
    /// from the stored Type, so only that Type reaches the option list.
    /// </summary>
    private PositionIndicatorSideConfigurationModel positionIndicatorSideConfigurationModel = new(PositionIndicatorSide.Right);
    private bool showStatusMarkPrice = true;
    private bool showStatusIndexPrice = true;
    private bool statusVolumesAsDollars = true;
    private bool rulerVolumeAsDollars = true;
    private bool syncCrosshairs = true;
    private CrosshairLineStyleConfigurationModel crosshairLineStyleConfigurationModel
        = new(CrosshairLineStyle.Solid);
    /// <summary>
    /// Starts at 1, inside the 0.1 to 5 clamp that the CrosshairLineThickness setter applies.
    /// </summary>
    private float crosshairLineThickness = 1f;
    private bool showCrosshairTimeRemaining = true;
    private bool autoScroll = true;
    private bool copyTickerOnTabClick = true;
    private ChartZoomModeConfigurationModel mouseWheelZoomModeConfigurationModel
        = new(ChartZoomMode.BothAxes);
    /// <summary>
    /// Default size 12 is above the floor of 8 that the FontSize setter enforces.
    /// </summary>
    private int fontSize = 12;
    /// <summary>
    /// No initializer, so it holds the enum's zero value until Load or a setter assigns it. By
    /// contrast, rsiMaType below is set to Sma explicitly.
    /// </summary>
    private NatrAverageType natrAvgType;
    private NatrBoardPositionConfigurationModel natrBoardPositionConfigurationModel
        = new(NatrBoardPosition.LeftBottom);
    /// <summary>
    /// These NATR defaults are written straight to the fields. The ChartUtilities validators run
    /// only when the matching setters are used, for example from Load or Reset.
    /// </summary>
    private int natrLength = 14;
    private int natrAvgVolLength = 30;
    /// <summary>
    /// Stored as int, so a day-volume threshold cannot exceed int.MaxValue (about 2.1 billion); the
    /// default of 100 million fits with room to spare.
    /// </summary>
    private int natrThresholdDayVol = 100_000_000;
    private int natrThresholdAvgVol = 3_000_000;
    private double natrThresholdNatr = 1.0;
    private int natrCorrPeriod = 20;
    private bool natrShowTitles = true;
    private bool natrShowDayVol = true;
    private bool natrShowAvgVol = true;
    private bool natrShowNatr = true;
    private bool natrShowCorr = true;
    private bool natrShowFund = true;
    private bool natrShowMarkPrice = true;
    private bool natrShowIndexPrice = true;
    private bool natrShowPrice = true;

    /// <summary>
    /// The volume profile defaults are the ones HorizontalVolumesChanged subscribers see before any
    /// Load. A lookback of 0 is the starting value, and its setter passes later values through
    /// ValidateVolumeProfileLookback.
    /// </summary>
    private int volumeProfileIntervals = 100;
    private double volumeProfileMaxWidthRatio = 20.0;
    private int volumeProfileLookback;
    private bool volumeProfileShowProfileLine = true;
    private double volumeProfileLineThickness = 1.0;
    private VolumeAggregationModesConfigurationModel volumeAggregationModesConfigurationModel
        = new(VolumeAggregationMode.Sum);

    /// <summary>
    /// Defaults to false. The companion PrecisionShortenFrom keeps its value in its own backing
    /// store, which starts at 0.
    /// </summary>
    private bool precisionShortenFromEnabled;
    private bool showScreenerDensityPriceLevel = true;
    private bool showScreenerDensityVolume = true;
    private bool showScreenerDensityDelta = true;
    private bool showScreenerDensityErosionTime = true;
    private bool showScreenerDensityVolatility = true;
    /// <summary>
    /// Decimal percentage starting at 0. The setter only floors negatives, so there is no upper
    /// cap.
    /// </summary>
    private decimal screenerDensityCombineWithinPercent;
    private ScreenerTextPositionConfigurationModel screenerTextPositionConfigurationModel
        = new(ScreenerTextPosition.Left);
    /// <summary>
    /// Starts at 2, which is also the fallback the setter uses for zero or negative input.
    /// </summary>
    private int autoLevelsMinTouches = 2;
    private bool autoLevelsSyncWithOrderbook = true;
    private bool autoLevelsShowPriceText = true;
    private bool autoLevelsShowTouchesText = true;
    private bool autoLevelsShowVolumeText = true;
    private bool autoLevelsDistanceFilterEnabled;
    private double autoLevelsDistanceFilterPercent = 2.0;
    /// <summary>
    /// Starts at 3, but the setter's fallback for values below 2 is 2. An invalid value therefore
    /// yields 2 rather than restoring this default.
    /// </summary>
    private int autoTrendsMinTouches = 3;
    private bool autoTrendsDistanceFilterEnabled;
    private double autoTrendsDistanceFilterPercent = 3.0;
    private double autoTrendsTouchToleranceAtr = 0.35;

    /// <summary>
    /// Decimal minimum volume for the heatmap; the setter replaces negatives with 0.
    /// </summary>
    private decimal heatmapMinimalVolume = 200000m;
    private bool isHeatmapVolumeMedian = true;
    private int heatmapVolumeLiveTime = 300;
    /// <summary>
    /// 288 is stored as is here; later assignments go through ScreenerCfg.GetValidKlinesLimit
    /// instead.
    /// </summary>
    private int heatmapBaseVolumeCandleCount = 288;
    /// <summary>
    /// Written as 1.00m, so the decimal carries two fractional digits, matching the rounding to two
    /// places in the setter.
    /// </summary>
    private decimal heatmapBaseVolumeMultiplier = 1.00m;
    private decimal heatmapMediumQuantityThreshold = 3.0m;
    private decimal heatmapLargeQuantityThreshold = 5.0m;

    private int rsiPeriod = 14;
    private double rsiOverbought = 70.0;
    private double rsiOversold = 30.0;
    private int rsiPaneHeight = 140;
    private bool rsiMaEnabled;
    private int rsiMaPeriod = 9;
    /// <summary>
    /// Reuses the NatrAverageType enum for the RSI moving average and is set to Sma explicitly, so
    /// its default differs from natrAvgType.
    /// </summary>
    private NatrAverageType rsiMaType = NatrAverageType.Sma;

    /// <summary>
    /// Both open-interest pane heights start at 140, inside the 30 to 600 clamp their setters
    /// apply.
    /// </summary>
    private int openInterestPaneHeight = 140;
    private int openInterestHistogramPaneHeight = 140;

    private int stochasticKPeriod = 14;
    private int stochasticDPeriod = 3;
    private int stochasticSmoothing = 3;
    private double stochasticOverbought = 80.0;
    private double stochasticOversold = 20.0;
    private int stochasticPaneHeight = 140;

    /// <summary>
    /// The spread copies the static defaults into a new List for each instance. Adding to or
    /// removing from one configuration's list therefore leaves DefaultFavoriteIntervals and other
    /// instances untouched.
    /// </summary>
    private List<string> favoriteIntervals = [.. DefaultFavoriteIntervals];
    /// <summary>
    /// Shared set of eight interval identifiers, from one minute to one week. Static initialization
    /// finishes before any instance initializer reads it. The IReadOnlyList type offers callers no
    /// mutating members.
    /// </summary>
    public static IReadOnlyList<string> DefaultFavoriteIntervals { get; } =
    [
        Intervals.Min1,
        Intervals.Min5,
        Intervals.Min15,
        Intervals.Min30,
        Intervals.Hour1,
        Intervals.Hour4,
        Intervals.Day1,
        Intervals.Week1,
    ];

    #endregion

    #region properties

    /// <summary>
    /// Plain toggles share one pattern: the getter returns the field, and the setter passes the new
    /// value to the inherited SetProperty with no coercion and no extra callback.
    /// </summary>
    public bool ShowCandleBorder
    {
        get => showCandleBorder;
        set => SetProperty(ref showCandleBorder, value);
    }

    public bool DisableCandleAntialiasing
    {
        get => disableCandleAntialiasing;
        set => SetProperty(ref disableCandleAntialiasing, value);
    }

    public bool ShowGrid
    {
        get => showGrid;
        set => SetProperty(ref showGrid, value);
    }

    public bool ShowStatusText
    {
        get => showStatusText;
        set => SetProperty(ref showStatusText, value);
    }

    public bool ShowStatusOhlc
    {
        get => showStatusOhlc;
        set => SetProperty(ref showStatusOhlc, value);
    }

    public bool ShowStatusChange
    {
        get => showStatusChange;
        set => SetProperty(ref showStatusChange, value);
    }

    public bool ShowStatusVol
    {
        get => showStatusVol;
        set => SetProperty(ref showStatusVol, value);
    }

    public bool ShowStatusAvgVol
    {
        get => showStatusAvgVol;
        set => SetProperty(ref showStatusAvgVol, value);
    }

    /// <summary>
    /// Clamped to 0.1 through 5 before storing. For example, 7.5 is stored as 5 and 0 as 0.1. Load
    /// assigns through this setter too, so a stored 0 comes back as 0.1.
    /// </summary>
    public float DrawnLinesThickness
    {
        get => drawnLinesThickness;
        set
        {
            var clampedValue = Math.Clamp(value, 0.1f, 5f);
            // The event is passed as the delegate it holds at this moment rather than wrapped in a
            // lambda, so the argument is null when nothing is subscribed.
            SetProperty(ref drawnLinesThickness,
                clampedValue, DrawnLinesThicknessChanged);
        }
    }

    /// <summary>
    /// Handed to SetProperty as the callback of DrawnLinesThickness and raised nowhere else in this
    /// class. It carries no arguments, so subscribers read DrawnLinesThickness themselves.
    /// </summary>
    public event Action? DrawnLinesThicknessChanged;
    public bool IsPriceLevelEnabledForDrawings
    {
        get => isPriceLevelEnabledForDrawings;
        set => SetProperty(ref isPriceLevelEnabledForDrawings, value);
    }

    public bool ShowBackgroundSymbolText
    {
        get => showBackgroundSymbolText;
        set => SetProperty(ref showBackgroundSymbolText, value);
    }

    public bool ShowScreenerLevels
    {
        get => showScreenerLevels;
        set => SetProperty(ref showScreenerLevels, value);
    }

    public bool ShowPositions
    {
        get => showPositions;
        set => SetProperty(ref showPositions, value);
    }

    public bool ShowOrders
    {
        get => showOrders;
        set => SetProperty(ref showOrders, value);
    }

    public bool ShowOrdersHorizontalLine
    {
        get => showOrdersHorizontalLine;
        set => SetProperty(ref showOrdersHorizontalLine, value);
    }

    public bool AllowOrderDrag
    {
        get => allowOrderDrag;
        set => SetProperty(ref allowOrderDrag, value);
    }

    public bool ShowFilledOrders
    {
        get => showFilledOrders;
        set => SetProperty(ref showFilledOrders, value);
    }

    public bool ShowPositionsShortenedLabel
    {
        get => showPositionsShortenedLabel;
        set => SetProperty(ref showPositionsShortenedLabel, value);
    }

    public bool ShowOrdersShortenedLabel
    {
        get => showOrdersShortenedLabel;
        set => SetProperty(ref showOrdersShortenedLabel, value);
    }

    /// <summary>
    /// The setter stores whatever instance it is given. Load always passes a freshly built model,
    /// while Reset passes the instance owned by the throwaway defaults object.
    /// </summary>
    public PositionIndicatorSideConfigurationModel PositionIndicatorSideConfigurationModel
    {
        get => positionIndicatorSideConfigurationModel;
        set => SetProperty(ref positionIndicatorSideConfigurationModel, value);
    }

    public bool ShowStatusMarkPrice
    {
        get => showStatusMarkPrice;
        set => SetProperty(ref showStatusMarkPrice, value);
    }

    public bool ShowStatusIndexPrice
    {
        get => showStatusIndexPrice;
        set => SetProperty(ref showStatusIndexPrice, value);
    }

    public bool StatusVolumesAsDollars
    {
        get => statusVolumesAsDollars;
        set => SetProperty(ref statusVolumesAsDollars, value);
    }

    public bool RulerVolumeAsDollars
    {
        get => rulerVolumeAsDollars;
        set => SetProperty(ref rulerVolumeAsDollars, value);
    }

    public bool SyncCrosshairs
    {
        get => syncCrosshairs;
        set => SetProperty(ref syncCrosshairs, value);
    }

    /// <summary>
    /// One of three properties that share CrosshairSettingsChanged, together with
    /// CrosshairLineThickness and ShowCrosshairTimeRemaining.
    /// </summary>
    public CrosshairLineStyleConfigurationModel CrosshairLineStyleConfigurationModel
    {
        get => crosshairLineStyleConfigurationModel;
        set => SetProperty(ref crosshairLineStyleConfigurationModel, value, CrosshairSettingsChanged);
    }

    /// <summary>
    /// Same 0.1 to 5 clamp as drawn lines; for example, 0.05 becomes 0.1 and 12 becomes 5 before
    /// SetProperty sees it.
    /// </summary>
    public float CrosshairLineThickness
    {
        get => crosshairLineThickness;
        set
        {
            var clampedValue = Math.Clamp(value, 0.1f, 5f);
            SetProperty(ref crosshairLineThickness, clampedValue, CrosshairSettingsChanged);
        }
    }

    public bool ShowCrosshairTimeRemaining
    {
        get => showCrosshairTimeRemaining;
        set => SetProperty(ref showCrosshairTimeRemaining, value, CrosshairSettingsChanged);
    }

    /// <summary>
    /// A single event covers style, thickness and the time-remaining flag. Subscribers are not told
    /// which one changed and must reread all three.
    /// </summary>
    public event Action? CrosshairSettingsChanged;

    public bool AutoScroll
    {
        get => autoScroll;
        set => SetProperty(ref autoScroll, value);
    }

    /// <summary>
    /// Uses the contextual field keyword for its backing store. The store has no initializer, so it
    /// starts false, and Reset copies that false from the fresh instance.
    /// </summary>
    public bool AutoScaleY { get; set => SetProperty(ref field, value); }

    public bool CopyTickerOnTabClick
    {
        get => copyTickerOnTabClick;
        set => SetProperty(ref copyTickerOnTabClick, value);
    }

    public ChartZoomModeConfigurationModel MouseWheelZoomModeConfigurationModel
    {
        get => mouseWheelZoomModeConfigurationModel;
        set => SetProperty(ref mouseWheelZoomModeConfigurationModel, value);
    }

    /// <summary>
    /// Floor only: values below 8 become 8 (6 gives 8), and anything from 8 up is kept, with no
    /// upper limit. The lambda reads FontSizeChanged when the callback runs, so a null event is
    /// skipped.
    /// </summary>
    public int FontSize
    {
        get => fontSize;
        set => SetProperty(ref fontSize, value >= 8 ? value : 8,
            () => FontSizeChanged?.Invoke());
    }

    /// <summary>
    /// Raised only from the FontSize setter's callback. Load and Reset set FontSize early, so
    /// subscribers can run before the rest of the settings are loaded.
    /// </summary>
    public event Action? FontSizeChanged;

    public bool PrecisionShortenFromEnabled
    {
        get => precisionShortenFromEnabled;
        set => SetProperty(ref precisionShortenFromEnabled, value);
    }

    /// <summary>
    /// Every assignment goes through ChartUtilities.ValidatePrecisionShortenBy, but the initial 0
    /// in the backing store does not. Load and Reset assign this value before
    /// PrecisionShortenFromEnabled.
    /// </summary>
    public int PrecisionShortenFrom
    {
        get;
        set => SetProperty(ref field,
            ChartUtilities.ValidatePrecisionShortenBy(value));
    }

    /// <summary>
    /// Each NATR board setting notifies through a lambda that reads NatrChanged at callback time,
    /// so the setter works with or without subscribers.
    /// </summary>
    public NatrAverageType NatrAvgType
    {
        get => natrAvgType;
        set => SetProperty(ref natrAvgType, value, () => NatrChanged?.Invoke());
    }

    public NatrBoardPositionConfigurationModel NatrBoardPositionConfigurationModel
    {
        get => natrBoardPositionConfigurationModel;
        set => SetProperty(ref natrBoardPositionConfigurationModel, value, () => NatrChanged?.Invoke());
    }

    /// <summary>
    /// Lengths and thresholds are passed through the ChartUtilities validators before storing, so
    /// the range rules for each NATR number are kept there rather than in this class.
    /// </summary>
    public int NatrLength
    {
        get => natrLength;
        set => SetProperty(ref natrLength, ChartUtilities.ValidateNatrLength(value),
            () => NatrChanged?.Invoke());
    }

    public int NatrAvgVolLength
    {
        get => natrAvgVolLength;
        set => SetProperty(ref natrAvgVolLength,
            ChartUtilities.ValidateNatrAvgVolLength(value),
            () => NatrChanged?.Invoke());
    }

    /// <summary>
    /// Both volume thresholds are int values validated by ChartUtilities; the day-volume default is
    /// 100 million.
    /// </summary>
    public int NatrThresholdDayVol
    {
        get => natrThresholdDayVol;
        set => SetProperty(ref natrThresholdDayVol,
            ChartUtilities.ValidateNatrThresholdDayVol(value),
            () => NatrChanged?.Invoke());
    }

    public int NatrThresholdAvgVol
    {
        get => natrThresholdAvgVol;
        set => SetProperty(ref natrThresholdAvgVol,
            ChartUtilities.ValidateNatrThresholdAvgVol(value),
            () => NatrChanged?.Invoke());
    }

    public double NatrThresholdNatr
    {
        get => natrThresholdNatr;
        set => SetProperty(ref natrThresholdNatr,
            ChartUtilities.ValidateNatrThresholdNatr(value),
            () => NatrChanged?.Invoke());
    }

    public int NatrCorrPeriod
    {
        get => natrCorrPeriod;
        set => SetProperty(ref natrCorrPeriod,
            ChartUtilities.ValidateNatrCorrPeriod(value),
            () => NatrChanged?.Invoke());
    }

    public bool NatrShowTitles
    {
        get => natrShowTitles;
        set => SetProperty(ref natrShowTitles, value, () => NatrChanged?.Invoke());
    }

    public bool NatrShowDayVol
    {
        get => natrShowDayVol;
        set => SetProperty(ref natrShowDayVol, value, () => NatrChanged?.Invoke());
    }

    public bool NatrShowAvgVol
    {
        get => natrShowAvgVol;
        set => SetProperty(ref natrShowAvgVol, value, () => NatrChanged?.Invoke());
    }

    public bool NatrShowNatr
    {
        get => natrShowNatr;
        set => SetProperty(ref natrShowNatr, value, () => NatrChanged?.Invoke());
    }

    public bool NatrShowCorr
    {
        get => natrShowCorr;
        set => SetProperty(ref natrShowCorr, value, () => NatrChanged?.Invoke());
    }

    public bool NatrShowFund
    {
        get => natrShowFund;
        set => SetProperty(ref natrShowFund, value, () => NatrChanged?.Invoke());
    }

    public bool NatrShowMarkPrice
    {
        get => natrShowMarkPrice;
        set => SetProperty(ref natrShowMarkPrice, value, () => NatrChanged?.Invoke());
    }

    public bool NatrShowIndexPrice
    {
        get => natrShowIndexPrice;
        set => SetProperty(ref natrShowIndexPrice, value, () => NatrChanged?.Invoke());
    }

    public bool NatrShowPrice
    {
        get => natrShowPrice;
        set => SetProperty(ref natrShowPrice, value, () => NatrChanged?.Invoke());
    }

    /// <summary>
    /// Uses the field keyword, so it starts false. Nothing here stops it and
    /// NatrShowPriceAs24hChange from both being true; each is stored independently.
    /// </summary>
    public bool NatrShowPriceAsDelta
    {
        get;
        set => SetProperty(ref field, value, () => NatrChanged?.Invoke());
    }

    /// <summary>
    /// Shared by every NATR property in this class. Load and Reset assign each of them in turn, so
    /// a subscriber may be called repeatedly during one load or reset.
    /// </summary>
    public event Action? NatrChanged;

    public bool NatrShowPriceAs24hChange
    {
        get;
        set => SetProperty(ref field, value, () => NatrChanged?.Invoke());
    }

    /// <summary>
    /// Volume profile numbers pass through ChartUtilities validators, and each assignment reports
    /// through HorizontalVolumesChanged as well as through the base notification.
    /// </summary>
    public int VolumeProfileIntervals
    {
        get => volumeProfileIntervals;
        set => SetProperty(ref volumeProfileIntervals,
            ChartUtilities.ValidateVolumeProfileIntervals(value),
            () => HorizontalVolumesChanged?.Invoke());
    }

    public double VolumeProfileMaxWidthRatio
    {
        get => volumeProfileMaxWidthRatio;
        set => SetProperty(ref volumeProfileMaxWidthRatio,
            ChartUtilities.ValidateVolumeProfileMaxWidthRatio(value),
            () => HorizontalVolumesChanged?.Invoke());
    }

    public int VolumeProfileLookback
    {
        get => volumeProfileLookback;
        set => SetProperty(ref volumeProfileLookback,
            ChartUtilities.ValidateVolumeProfileLookback(value),
            () => HorizontalVolumesChanged?.Invoke());
    }

    public bool VolumeProfileShowProfileLine
    {
        get => volumeProfileShowProfileLine;
        set => SetProperty(ref volumeProfileShowProfileLine, value,
            () => HorizontalVolumesChanged?.Invoke());
    }

    public double VolumeProfileLineThickness
    {
        get => volumeProfileLineThickness;
        set => SetProperty(ref volumeProfileLineThickness,
            ChartUtilities.ValidateProfileLineThickness(value),
            () => HorizontalVolumesChanged?.Invoke());
    }

    /// <summary>
    /// Rebuilt from its stored Type on Load. Like the other volume profile settings, it notifies
    /// HorizontalVolumesChanged.
    /// </summary>
    public VolumeAggregationModesConfigurationModel VolumeAggregationModesConfigurationModel
    {
        get => volumeAggregationModesConfigurationModel;
        set => SetProperty(ref volumeAggregationModesConfigurationModel, value,
            () => HorizontalVolumesChanged?.Invoke());
    }

    /// <summary>
    /// Covers exactly the six volume profile properties above: intervals, max width ratio,
    /// lookback, line visibility, line thickness and aggregation mode.
    /// </summary>
    public event Action? HorizontalVolumesChanged;

    /// <summary>
    /// The screener density toggles carry no group event, so a consumer that needs them must watch
    /// PropertyChanged or ConfigurationAreaChanged.
    /// </summary>
    public bool ShowScreenerDensityPriceLevel
    {
        get => showScreenerDensityPriceLevel;
        set => SetProperty(ref showScreenerDensityPriceLevel, value);
    }

    public bool ShowScreenerDensityVolume
    {
        get => showScreenerDensityVolume;
        set => SetProperty(ref showScreenerDensityVolume, value);
    }

    public bool ShowScreenerDensityDelta
    {
        get => showScreenerDensityDelta;
        set => SetProperty(ref showScreenerDensityDelta, value);
    }

    public bool ShowScreenerDensityErosionTime
    {
        get => showScreenerDensityErosionTime;
        set => SetProperty(ref showScreenerDensityErosionTime, value);
    }

    public bool ShowScreenerDensityVolatility
    {
        get => showScreenerDensityVolatility;
        set => SetProperty(ref showScreenerDensityVolatility, value);
    }

    /// <summary>
    /// Negatives become 0 (for example, -1.5 gives 0). Positive values of any size are kept.
    /// </summary>
    public decimal ScreenerDensityCombineWithinPercent
    {
        get => screenerDensityCombineWithinPercent;
        set => SetProperty(ref screenerDensityCombineWithinPercent, value < 0 ? 0 : value);
    }

    /// <summary>
    /// Saved and loaded under the option key ChartShowScreenerTextLeft even though it holds a
    /// position Type. Save and Load must keep using that same key for stored settings to
    /// round-trip.
    /// </summary>
    public ScreenerTextPositionConfigurationModel ScreenerTextPositionConfigurationModel
    {
        get => screenerTextPositionConfigurationModel;
        set => SetProperty(ref screenerTextPositionConfigurationModel, value);
    }

    /// <summary>
    /// Accepts any positive count, including 1. Zero or negative input becomes 2, not 1; for
    /// example, 0 gives 2 and -3 gives 2.
    /// </summary>
    public int AutoLevelsMinTouches
    {
        get => autoLevelsMinTouches;
        set => SetProperty(
            ref autoLevelsMinTouches,
            value > 0 ? value : 2);
    }

    public bool AutoLevelsSyncWithOrderbook
    {
        get => autoLevelsSyncWithOrderbook;
        set => SetProperty(ref autoLevelsSyncWithOrderbook, value);
    }

    public bool AutoLevelsShowPriceText
    {
        get => autoLevelsShowPriceText;
        set => SetProperty(ref autoLevelsShowPriceText, value);
    }

    public bool AutoLevelsShowTouchesText
    {
        get => autoLevelsShowTouchesText;
        set => SetProperty(ref autoLevelsShowTouchesText, value);
    }

    public bool AutoLevelsShowVolumeText
    {
        get => autoLevelsShowVolumeText;
        set => SetProperty(ref autoLevelsShowVolumeText, value);
    }

    public bool AutoLevelsDistanceFilterEnabled
    {
        get => autoLevelsDistanceFilterEnabled;
        set => SetProperty(ref autoLevelsDistanceFilterEnabled, value);
    }

    /// <summary>
    /// Clamped to 0.01 through 100; for example, 0 gives 0.01 and 150 gives 100. The enabled flag
    /// is a separate property, so the percent keeps its value while the filter is off.
    /// </summary>
    public double AutoLevelsDistanceFilterPercent
    {
        get => autoLevelsDistanceFilterPercent;
        set => SetProperty(
            ref autoLevelsDistanceFilterPercent,
            Math.Clamp(value, 0.01, 100.0));
    }

    /// <summary>
    /// Requires at least 2 touches: 1, 0 and negatives all become 2, while 2 and above are kept.
    /// Because the field default is 3, an invalid value lowers the setting below its default.
    /// </summary>
    public int AutoTrendsMinTouches
    {
        get => autoTrendsMinTouches;
        set => SetProperty(
            ref autoTrendsMinTouches,
            value > 1 ? value : 2);
    }

    public bool AutoTrendsDistanceFilterEnabled
    {
        get => autoTrendsDistanceFilterEnabled;
        set => SetProperty(
            ref autoTrendsDistanceFilterEnabled,
            value);
    }

    /// <summary>
    /// Same 0.01 to 100 clamp as the auto-levels distance filter.
    /// </summary>
    public double AutoTrendsDistanceFilterPercent
    {
        get => autoTrendsDistanceFilterPercent;
        set => SetProperty(
            ref autoTrendsDistanceFilterPercent,
            Math.Clamp(value, 0.01, 100.0));
    }

    /// <summary>
    /// Clamped to 0.05 through 3.0; for example, 0.01 gives 0.05 and 5 gives 3.0.
    /// </summary>
    public double AutoTrendsTouchToleranceAtr
    {
        get => autoTrendsTouchToleranceAtr;
        set => SetProperty(
            ref autoTrendsTouchToleranceAtr,
            Math.Clamp(value, 0.05, 3.0));
    }

    /// <summary>
    /// Non-positive input becomes 0, so zero and negatives both store 0, and any positive decimal
    /// is kept.
    /// </summary>
    public decimal HeatmapMinimalVolume
    {
        get => heatmapMinimalVolume;
        set => SetProperty(ref heatmapMinimalVolume, value > 0 ? value : 0);
    }

    public bool IsHeatmapVolumeMedian
    {
        get => isHeatmapVolumeMedian;
        set => SetProperty(ref isHeatmapVolumeMedian, value);
    }

    /// <summary>
    /// Same rule as the minimal volume: anything not above 0 is stored as 0.
    /// </summary>
    public int HeatmapVolumeLiveTime
    {
        get => heatmapVolumeLiveTime;
        set => SetProperty(ref heatmapVolumeLiveTime, value > 0 ? value : 0);
    }

    /// <summary>
    /// Delegates the allowed range to ScreenerCfg.GetValidKlinesLimit, so the candle count obeys
    /// the same rule as the screener's kline limit.
    /// </summary>
    public int HeatmapBaseVolumeCandleCount
    {
        get => heatmapBaseVolumeCandleCount;
        set => SetProperty(ref heatmapBaseVolumeCandleCount, ScreenerCfg.GetValidKlinesLimit(value));
    }

    /// <summary>
    /// A floor of 0.05 is applied first, then the result is rounded to two decimals with midpoints
    /// going away from zero. For example, 0.01 gives 0.05, 0.125 gives 0.13 and 1.005 gives 1.01.
    /// </summary>
    public decimal HeatmapBaseVolumeMultiplier
    {
        get => heatmapBaseVolumeMultiplier;
        set => SetProperty(ref heatmapBaseVolumeMultiplier,
            Math.Round(value < 0.05m ? 0.05m : value, 2, MidpointRounding.AwayFromZero));
    }

    /// <summary>
    /// The medium and large thresholds each replace non-positive input with 1. Each is checked on
    /// its own, not against the other.
    /// </summary>
    public decimal HeatmapMediumQuantityThreshold
    {
        get => heatmapMediumQuantityThreshold;
        set => SetProperty(ref heatmapMediumQuantityThreshold, value > 0 ? value : 1);
    }

    public decimal HeatmapLargeQuantityThreshold
    {
        get => heatmapLargeQuantityThreshold;
        set => SetProperty(ref heatmapLargeQuantityThreshold, value > 0 ? value : 1);
    }

    /// <summary>
    /// RSI period is clamped to 2 through 200; for example, 1 gives 2 and 500 gives 200.
    /// </summary>
    public int RsiPeriod
    {
        get => rsiPeriod;
        set => SetProperty(ref rsiPeriod, Math.Clamp(value, 2, 200));
    }

    /// <summary>
    /// Overbought is clamped to 50 through 99 and oversold to 1 through 50. The ranges meet at 50,
    /// so oversold can never exceed overbought, though both may equal 50.
    /// </summary>
    public double RsiOverbought
    {
        get => rsiOverbought;
        set => SetProperty(ref rsiOverbought, Math.Clamp(value, 50, 99));
    }

    public double RsiOversold
    {
        get => rsiOversold;
        set => SetProperty(ref rsiOversold, Math.Clamp(value, 1, 50));
    }

    /// <summary>
    /// All indicator pane heights in this class are clamped to 30 through 600.
    /// </summary>
    public int RsiPaneHeight
    {
        get => rsiPaneHeight;
        set => SetProperty(ref rsiPaneHeight, Math.Clamp(value, 30, 600));
    }

    public bool RsiMaEnabled
    {
        get => rsiMaEnabled;
        set => SetProperty(ref rsiMaEnabled, value);
    }

    public int RsiMaPeriod
    {
        get => rsiMaPeriod;
        set => SetProperty(ref rsiMaPeriod, Math.Clamp(value, 2, 200));
    }

    /// <summary>
    /// Uses the same enum as the NATR average type but raises no NatrChanged, only the base
    /// notification.
    /// </summary>
    public NatrAverageType RsiMaType
    {
        get => rsiMaType;
        set => SetProperty(ref rsiMaType, value);
    }

    public int OpenInterestPaneHeight
    {
        get => openInterestPaneHeight;
        set => SetProperty(ref openInterestPaneHeight, Math.Clamp(value, 30, 600));
    }

    public int OpenInterestHistogramPaneHeight
    {
        get => openInterestHistogramPaneHeight;
        set => SetProperty(ref openInterestHistogramPaneHeight, Math.Clamp(value, 30, 600));
    }

    /// <summary>
    /// The %K period is clamped to 2 through 200, while %D and smoothing allow 1 through 100.
    /// </summary>
    public int StochasticKPeriod
    {
        get => stochasticKPeriod;
        set => SetProperty(ref stochasticKPeriod, Math.Clamp(value, 2, 200));
    }

    public int StochasticDPeriod
    {
        get => stochasticDPeriod;
        set => SetProperty(ref stochasticDPeriod, Math.Clamp(value, 1, 100));
    }

    public int StochasticSmoothing
    {
        get => stochasticSmoothing;
        set => SetProperty(ref stochasticSmoothing, Math.Clamp(value, 1, 100));
    }

    /// <summary>
    /// Same 50 to 99 and 1 to 50 split as RSI, so oversold never exceeds overbought.
    /// </summary>
    public double StochasticOverbought
    {
        get => stochasticOverbought;
        set => SetProperty(ref stochasticOverbought, Math.Clamp(value, 50, 99));
    }

    public double StochasticOversold
    {
        get => stochasticOversold;
        set => SetProperty(ref stochasticOversold, Math.Clamp(value, 1, 50));
    }

    public int StochasticPaneHeight
    {
        get => stochasticPaneHeight;
        set => SetProperty(ref stochasticPaneHeight, Math.Clamp(value, 30, 600));
    }

    /// <summary>
    /// A null value is stored as a new empty list. After SetProperty,
    /// ApplyFavoriteIntervalsToStorage pushes the list into the shared interval storage. Mutating
    /// the returned list in place does not go through this setter, so the storage flags are not
    /// refreshed.
    /// </summary>
    public List<string> FavoriteIntervals
    {
        get => favoriteIntervals;
        set => SetProperty(ref favoriteIntervals, value ?? new List<string>(), ApplyFavoriteIntervalsToStorage);
    }

    /// <summary>
    /// Walks every entry in IntervalStorage.Common and sets IsFavorite to whether the list contains
    /// that entry's Value, using ordinary case-sensitive string equality. An empty list clears
    /// every flag, duplicates have no extra effect, and list values with no storage entry are
    /// ignored.
    /// </summary>
    private void ApplyFavoriteIntervalsToStorage()
    {
        foreach (var interval in IntervalStorage.Common)
        {
            interval.IsFavorite = favoriteIntervals.Contains(interval.Value);
        }
    }

    /// <summary>
    /// Subscribed to this object's own PropertyChanged. It ignores the sender and the property
    /// name, so every change notification becomes one ConfigurationAreaChanged while it is
    /// attached.
    /// </summary>
    private void OnStorageFavoriteChanged(object? sender, PropertyChangedEventArgs args)
    {
        OnConfigurationAreaChanged();
    }

    #endregion

    #region IConfigurationSavableBase implementation

    /// <summary>
    /// Constant tag identifying this area; it is also passed as the argument of
    /// ConfigurationAreaChanged.
    /// </summary>
    public SavableConfigurationType ConfigurationAreaType => SavableConfigurationType.ChartGeneric;
    /// <summary>
    /// Raised from OnConfigurationAreaChanged, which runs for each PropertyChanged while the
    /// self-listener is attached. It does not run during the bulk assignments inside Load and
    /// Reset.
    /// </summary>
    public event EventHandler<SavableConfigurationType>? ConfigurationAreaChanged;

    /// <summary>
    /// Attaches the self-listener and syncs the favorite flags. It can be called more than once
    /// without adding a second handler.
    /// </summary>
    public void InitConfigurationAreaChanged()
    {
        // Removing first makes the add idempotent. Removing a handler that is not attached does
        // nothing, and without this step repeated calls would raise ConfigurationAreaChanged
        // several times per change.
        PropertyChanged -= OnStorageFavoriteChanged;
        PropertyChanged += OnStorageFavoriteChanged;
        // Brings the shared interval storage in line with the current list even if
        // FavoriteIntervals was never assigned through its setter.
        ApplyFavoriteIntervalsToStorage();
    }

    #endregion

    #region methods

    /// <summary>
    /// Forwards to ConfigurationAreaChanged with this instance as sender; with no subscribers
    /// nothing happens.
    /// </summary>
    private void OnConfigurationAreaChanged()
    {
        ConfigurationAreaChanged?.Invoke(this, ConfigurationAreaType);
    }

    #endregion

    #region IChartConfigurationSavable implementation

    // ----------------------------- Load Configuration Data -------------------------------------

    public void Load(ChartConfigurationDTO dto)
    {
        // A null DTO or a null option list leaves every setting as it is and returns before the
        // listener is detached.
        if (dto?.ChartOptions == null)
        {
            return;
        }

        // Options are looked up by OptionType key, so their order in the DTO does not matter. The
        // ContainsKey checks below rely on this dictionary.
        var options = ConfigurationOptionsMapper.OptionsToDictionary(dto.ChartOptions);
        // Detached so that the many assignments below do not each raise ConfigurationAreaChanged.
        // It is reattached on the last line of the method.
        PropertyChanged -= OnStorageFavoriteChanged;

        // Each line passes the current property value, the option key and the dictionary to
        // GetTypedValue, then assigns the result through the public setter. Every clamp and
        // validator therefore applies to stored values too.
        ShowCandleBorder = ConfigurationOptionsMapper.GetTypedValue(ShowCandleBorder, OptionType.ChartShowCandleBorder, options);
        DisableCandleAntialiasing = ConfigurationOptionsMapper.GetTypedValue(DisableCandleAntialiasing, OptionType.ChartDisableCandleAntialiasing, options);
        ShowStatusText = ConfigurationOptionsMapper.GetTypedValue(ShowStatusText, OptionType.ChartShowStatusText, options);
        ShowStatusOhlc = ConfigurationOptionsMapper.GetTypedValue(ShowStatusOhlc, OptionType.ChartShowStatusOhlc, options);
        ShowStatusChange = ConfigurationOptionsMapper.GetTypedValue(ShowStatusChange, OptionType.ChartShowStatusChange, options);
        ShowStatusVol = ConfigurationOptionsMapper.GetTypedValue(ShowStatusVol, OptionType.ChartShowStatusVol, options);
        ShowStatusAvgVol = ConfigurationOptionsMapper.GetTypedValue(ShowStatusAvgVol, OptionType.ChartShowStatusAvgVol, options);
        // Goes through the clamping setter, so a stored thickness of 9 comes back as 5.
        DrawnLinesThickness = ConfigurationOptionsMapper.GetTypedValue(DrawnLinesThickness, OptionType.ChartDrawnLinesThickness, options);
        IsPriceLevelEnabledForDrawings = ConfigurationOptionsMapper.GetTypedValue(IsPriceLevelEnabledForDrawings, OptionType.IsPriceLevelEnabledForDrawings, options);
        ShowGrid = ConfigurationOptionsMapper.GetTypedValue(ShowGrid, OptionType.ChartShowGrid, options);
        ShowBackgroundSymbolText = ConfigurationOptionsMapper.GetTypedValue(ShowBackgroundSymbolText, OptionType.ChartShowBackgroundSymbolText, options);
        // Builds a new model from the stored side Type, with the current model's Type passed as
        // the first argument.
        PositionIndicatorSideConfigurationModel = new PositionIndicatorSideConfigurationModel(ConfigurationOptionsMapper.GetTypedValue(PositionIndicatorSideConfigurationModel.Type, OptionType.ChartPositionIndicatorSide, options));
        // A stored font size below 8 loads as 8. FontSizeChanged can fire here, before the later
        // settings are loaded.
        FontSize = ConfigurationOptionsMapper.GetTypedValue(FontSize, OptionType.ChartFontSize, options);
        ShowScreenerLevels = ConfigurationOptionsMapper.GetTypedValue(ShowScreenerLevels, OptionType.ChartShowScreenerLevels, options);
        ShowPositions = ConfigurationOptionsMapper.GetTypedValue(ShowPositions, OptionType.ChartShowPositions, options);
        ShowOrders = ConfigurationOptionsMapper.GetTypedValue(ShowOrders, OptionType.ChartShowOrders, options);
        // ShowOrders is assigned just above, so it already holds the loaded value when the
        // compatibility branch reads it.
        ShowFilledOrders = ConfigurationOptionsMapper.GetTypedValue(ShowFilledOrders, OptionType.ChartShowFilledOrders, options);
        // Only an option set that has the orders key but lacks the filled-orders key takes this
        // branch. For example, orders stored as false with no filled-orders entry gives
        // ShowFilledOrders false.
        if (!options.ContainsKey(OptionType.ChartShowFilledOrders) && options.ContainsKey(OptionType.ChartShowOrders))
        {
            ShowFilledOrders = ShowOrders; // compatibility
        }
        ShowOrdersShortenedLabel = ConfigurationOptionsMapper.GetTypedValue(ShowOrdersShortenedLabel, OptionType.ChartShowOrdersShortenedLabel, options);
        ShowOrdersHorizontalLine = ConfigurationOptionsMapper.GetTypedValue(ShowOrdersHorizontalLine, OptionType.ChartShowOrdersHorizontalLine, options);
        AllowOrderDrag = ConfigurationOptionsMapper.GetTypedValue(AllowOrderDrag, OptionType.ChartAllowOrderDrag, options);
        ShowPositionsShortenedLabel = ConfigurationOptionsMapper.GetTypedValue(ShowPositionsShortenedLabel, OptionType.ChartShowPositionsShortenedLabel, options);
        ShowStatusMarkPrice = ConfigurationOptionsMapper.GetTypedValue(ShowStatusMarkPrice, OptionType.ChartShowStatusMarkPrice, options);
        ShowStatusIndexPrice = ConfigurationOptionsMapper.GetTypedValue(ShowStatusIndexPrice, OptionType.ChartShowStatusIndexPrice, options);
        StatusVolumesAsDollars = ConfigurationOptionsMapper.GetTypedValue(StatusVolumesAsDollars, OptionType.ChartStatusVolumesAsDollars, options);
        RulerVolumeAsDollars = ConfigurationOptionsMapper.GetTypedValue(RulerVolumeAsDollars, OptionType.ChartRulerVolumeAsDollars, options);
        SyncCrosshairs = ConfigurationOptionsMapper.GetTypedValue(SyncCrosshairs, OptionType.ChartSyncCrosshairs, options);
        CrosshairLineStyleConfigurationModel = new CrosshairLineStyleConfigurationModel(ConfigurationOptionsMapper.GetTypedValue(CrosshairLineStyleConfigurationModel.Type, OptionType.ChartCrosshairLineStyle, options));
        CrosshairLineThickness = ConfigurationOptionsMapper.GetTypedValue(CrosshairLineThickness, OptionType.ChartCrosshairLineThickness, options);
        ShowCrosshairTimeRemaining = ConfigurationOptionsMapper.GetTypedValue(ShowCrosshairTimeRemaining, OptionType.ChartCrosshairTimeRemaining, options);
        AutoScroll = ConfigurationOptionsMapper.GetTypedValue(AutoScroll, OptionType.ChartAutoScroll, options);
        AutoScaleY = ConfigurationOptionsMapper.GetTypedValue(AutoScaleY, OptionType.ChartAutoScaleY, options);
        CopyTickerOnTabClick = ConfigurationOptionsMapper.GetTypedValue(CopyTickerOnTabClick, OptionType.ChartCopyTickerOnTabClick, options);
        MouseWheelZoomModeConfigurationModel = new ChartZoomModeConfigurationModel(ConfigurationOptionsMapper.GetTypedValue(MouseWheelZoomModeConfigurationModel.Type, OptionType.ChartMouseWheelZoomMode, options));
        // PrecisionShortenFrom is loaded through its validator before its enabled flag.
        PrecisionShortenFrom = ConfigurationOptionsMapper.GetTypedValue(PrecisionShortenFrom, OptionType.ChartPrecisionShortenFrom, options);
        PrecisionShortenFromEnabled = ConfigurationOptionsMapper.GetTypedValue(PrecisionShortenFromEnabled, OptionType.ChartPrecisionShortenFromEnabled, options);

        // Every NATR assignment below may trigger NatrChanged; the listener detached above affects
        // only ConfigurationAreaChanged.
        NatrLength = ConfigurationOptionsMapper.GetTypedValue(NatrLength, OptionType.ChartNatrLength, options);
        NatrAvgVolLength = ConfigurationOptionsMapper.GetTypedValue(NatrAvgVolLength, OptionType.ChartNatrAvgVolLength, options);
        NatrAvgType = ConfigurationOptionsMapper.GetTypedValue(NatrAvgType, OptionType.ChartNatrAvgType, options);
        NatrBoardPositionConfigurationModel = new NatrBoardPositionConfigurationModel(ConfigurationOptionsMapper.GetTypedValue(NatrBoardPositionConfigurationModel.Type, OptionType.ChartNatrBoardPosition, options));
        NatrThresholdDayVol = ConfigurationOptionsMapper.GetTypedValue(NatrThresholdDayVol, OptionType.ChartNatrThresholdDayVol, options);
        NatrThresholdAvgVol = ConfigurationOptionsMapper.GetTypedValue(NatrThresholdAvgVol, OptionType.ChartNatrThresholdAvgVol, options);
        NatrThresholdNatr = ConfigurationOptionsMapper.GetTypedValue(NatrThresholdNatr, OptionType.ChartNatrThresholdNatr, options);
        NatrCorrPeriod = ConfigurationOptionsMapper.GetTypedValue(NatrCorrPeriod, OptionType.ChartNatrCorrPeriod, options);
        NatrShowTitles = ConfigurationOptionsMapper.GetTypedValue(NatrShowTitles, OptionType.ChartNatrShowTitles, options);
        NatrShowDayVol = ConfigurationOptionsMapper.GetTypedValue(NatrShowDayVol, OptionType.ChartNatrShowDayVol, options);
        NatrShowAvgVol = ConfigurationOptionsMapper.GetTypedValue(NatrShowAvgVol, OptionType.ChartNatrShowAvgVol, options);
        NatrShowNatr = ConfigurationOptionsMapper.GetTypedValue(NatrShowNatr, OptionType.ChartNatrShowNatr, options);
        NatrShowCorr = ConfigurationOptionsMapper.GetTypedValue(NatrShowCorr, OptionType.ChartNatrShowCorr, options);
        NatrShowFund = ConfigurationOptionsMapper.GetTypedValue(NatrShowFund, OptionType.ChartNatrShowFund, options);
        NatrShowMarkPrice = ConfigurationOptionsMapper.GetTypedValue(NatrShowMarkPrice, OptionType.ChartNatrShowMarkPrice, options);
        NatrShowIndexPrice = ConfigurationOptionsMapper.GetTypedValue(NatrShowIndexPrice, OptionType.ChartNatrShowIndexPrice, options);
        NatrShowPrice = ConfigurationOptionsMapper.GetTypedValue(NatrShowPrice, OptionType.ChartNatrShowPrice, options);
        NatrShowPriceAsDelta = ConfigurationOptionsMapper.GetTypedValue(NatrShowPriceAsDelta, OptionType.ChartNatrShowPriceAsDelta, options);
        NatrShowPriceAs24hChange = ConfigurationOptionsMapper.GetTypedValue(NatrShowPriceAs24hChange, OptionType.ChartNatrShowPriceAs24hChange, options);

        // Volume profile values pass through the ChartUtilities validators again on load and may
        // trigger HorizontalVolumesChanged along the way.
        VolumeProfileIntervals = ConfigurationOptionsMapper.GetTypedValue(VolumeProfileIntervals, OptionType.ChartVolumeProfileIntervals, options);
        VolumeProfileMaxWidthRatio = ConfigurationOptionsMapper.GetTypedValue(VolumeProfileMaxWidthRatio, OptionType.ChartVolumeProfileMaxWidthRatio, options);
        VolumeProfileLookback = ConfigurationOptionsMapper.GetTypedValue(VolumeProfileLookback, OptionType.ChartVolumeProfileLookback, options);
        VolumeProfileShowProfileLine = ConfigurationOptionsMapper.GetTypedValue(VolumeProfileShowProfileLine, OptionType.ChartVolumeProfileShowLine, options);
        VolumeProfileLineThickness = ConfigurationOptionsMapper.GetTypedValue(VolumeProfileLineThickness, OptionType.ChartVolumeProfileLineThickness, options);
        VolumeAggregationModesConfigurationModel = new VolumeAggregationModesConfigurationModel(ConfigurationOptionsMapper.GetTypedValue(VolumeAggregationModesConfigurationModel.Type, OptionType.ChartVolumeAggregationMode, options));

        AutoLevelsMinTouches = ConfigurationOptionsMapper.GetTypedValue(AutoLevelsMinTouches, OptionType.ChartAutoLevelsMinTouches, options);
        AutoLevelsSyncWithOrderbook = ConfigurationOptionsMapper.GetTypedValue(AutoLevelsSyncWithOrderbook, OptionType.ChartAutoLevelsSyncWithOrderbook, options);
        AutoLevelsShowPriceText = ConfigurationOptionsMapper.GetTypedValue(AutoLevelsShowPriceText, OptionType.ChartAutoLevelsShowPriceText, options);
        AutoLevelsShowTouchesText = ConfigurationOptionsMapper.GetTypedValue(AutoLevelsShowTouchesText, OptionType.ChartAutoLevelsShowTouchesText, options);
        AutoLevelsShowVolumeText = ConfigurationOptionsMapper.GetTypedValue(AutoLevelsShowVolumeText, OptionType.ChartAutoLevelsShowVolumeText, options);
        AutoLevelsDistanceFilterEnabled = ConfigurationOptionsMapper.GetTypedValue(AutoLevelsDistanceFilterEnabled, OptionType.ChartAutoLevelsDistanceFilterEnabled, options);
        AutoLevelsDistanceFilterPercent = ConfigurationOptionsMapper.GetTypedValue(AutoLevelsDistanceFilterPercent, OptionType.ChartAutoLevelsDistanceFilterPercent, options);
        AutoTrendsMinTouches = ConfigurationOptionsMapper.GetTypedValue(AutoTrendsMinTouches, OptionType.ChartAutoTrendsMinTouches, options);
        AutoTrendsDistanceFilterEnabled = ConfigurationOptionsMapper.GetTypedValue(AutoTrendsDistanceFilterEnabled, OptionType.ChartAutoTrendsDistanceFilterEnabled, options);
        AutoTrendsDistanceFilterPercent = ConfigurationOptionsMapper.GetTypedValue(AutoTrendsDistanceFilterPercent, OptionType.ChartAutoTrendsDistanceFilterPercent, options);
        AutoTrendsTouchToleranceAtr = ConfigurationOptionsMapper.GetTypedValue(AutoTrendsTouchToleranceAtr, OptionType.ChartAutoTrendsTouchToleranceAtr, options);

        HeatmapMinimalVolume = ConfigurationOptionsMapper.GetTypedValue(HeatmapMinimalVolume, OptionType.ChartHeatmapMinimalVolume, options);
        IsHeatmapVolumeMedian = ConfigurationOptionsMapper.GetTypedValue(IsHeatmapVolumeMedian, OptionType.ChartHeatmapVolumeMedian, options);
        HeatmapVolumeLiveTime = ConfigurationOptionsMapper.GetTypedValue(HeatmapVolumeLiveTime, OptionType.ChartHeatmapVolumeLiveTime, options);
        // Option keys do not always mirror property names, for example ChartHeatmapCandleCount and
        // ChartHeatmapVolumeMultiplier. A new setting needs the same key here and in Save.
        HeatmapBaseVolumeCandleCount = ConfigurationOptionsMapper.GetTypedValue(HeatmapBaseVolumeCandleCount, OptionType.ChartHeatmapCandleCount, options);
        HeatmapBaseVolumeMultiplier = ConfigurationOptionsMapper.GetTypedValue(HeatmapBaseVolumeMultiplier, OptionType.ChartHeatmapVolumeMultiplier, options);
        HeatmapMediumQuantityThreshold = ConfigurationOptionsMapper.GetTypedValue(HeatmapMediumQuantityThreshold, OptionType.ChartHeatmapMediumQuantityThreshold, options);
        HeatmapLargeQuantityThreshold = ConfigurationOptionsMapper.GetTypedValue(HeatmapLargeQuantityThreshold, OptionType.ChartHeatmapLargeQuantityThreshold, options);

        ShowScreenerDensityPriceLevel = ConfigurationOptionsMapper.GetTypedValue(ShowScreenerDensityPriceLevel, OptionType.ChartScreenerDensityPriceLevel, options);
        ShowScreenerDensityVolume = ConfigurationOptionsMapper.GetTypedValue(ShowScreenerDensityVolume, OptionType.ChartScreenerDensityVolume, options);
        ShowScreenerDensityDelta = ConfigurationOptionsMapper.GetTypedValue(ShowScreenerDensityDelta, OptionType.ChartScreenerDensityDelta, options);
        ShowScreenerDensityErosionTime = ConfigurationOptionsMapper.GetTypedValue(ShowScreenerDensityErosionTime, OptionType.ChartScreenerDensityErosionTime, options);
        ShowScreenerDensityVolatility = ConfigurationOptionsMapper.GetTypedValue(ShowScreenerDensityVolatility, OptionType.ChartScreenerDensityVolatility, options);
        ScreenerDensityCombineWithinPercent = ConfigurationOptionsMapper.GetTypedValue(ScreenerDensityCombineWithinPercent, OptionType.ChartScreenerDensityCombineWithinPercent, options);
        // Uses the ChartShowScreenerTextLeft key to read a position Type, matching the key Save
        // writes.
        ScreenerTextPositionConfigurationModel = new ScreenerTextPositionConfigurationModel(ConfigurationOptionsMapper.GetTypedValue(ScreenerTextPositionConfigurationModel.Type, OptionType.ChartShowScreenerTextLeft, options));

        RsiPeriod = ConfigurationOptionsMapper.GetTypedValue(RsiPeriod, OptionType.ChartRsiPeriod, options);
        RsiOverbought = ConfigurationOptionsMapper.GetTypedValue(RsiOverbought, OptionType.ChartRsiOverbought, options);
        RsiOversold = ConfigurationOptionsMapper.GetTypedValue(RsiOversold, OptionType.ChartRsiOversold, options);
        RsiPaneHeight = ConfigurationOptionsMapper.GetTypedValue(RsiPaneHeight, OptionType.ChartRsiPaneHeight, options);
        RsiMaEnabled = ConfigurationOptionsMapper.GetTypedValue(RsiMaEnabled, OptionType.ChartRsiMaEnabled, options);
        RsiMaPeriod = ConfigurationOptionsMapper.GetTypedValue(RsiMaPeriod, OptionType.ChartRsiMaPeriod, options);
        RsiMaType = ConfigurationOptionsMapper.GetTypedValue(RsiMaType, OptionType.ChartRsiMaType, options);

        OpenInterestPaneHeight = ConfigurationOptionsMapper.GetTypedValue(OpenInterestPaneHeight, OptionType.ChartOpenInterestPaneHeight, options);
        OpenInterestHistogramPaneHeight = ConfigurationOptionsMapper.GetTypedValue(OpenInterestHistogramPaneHeight, OptionType.ChartOpenInterestHistogramPaneHeight, options);

        StochasticKPeriod = ConfigurationOptionsMapper.GetTypedValue(StochasticKPeriod, OptionType.ChartStochasticKPeriod, options);
        StochasticDPeriod = ConfigurationOptionsMapper.GetTypedValue(StochasticDPeriod, OptionType.ChartStochasticDPeriod, options);
        StochasticSmoothing = ConfigurationOptionsMapper.GetTypedValue(StochasticSmoothing, OptionType.ChartStochasticSmoothing, options);
        StochasticOverbought = ConfigurationOptionsMapper.GetTypedValue(StochasticOverbought, OptionType.ChartStochasticOverbought, options);
        StochasticOversold = ConfigurationOptionsMapper.GetTypedValue(StochasticOversold, OptionType.ChartStochasticOversold, options);
        StochasticPaneHeight = ConfigurationOptionsMapper.GetTypedValue(StochasticPaneHeight, OptionType.ChartStochasticPaneHeight, options);

        // Assigned last so the setter's callback updates the shared favorite flags after all other
        // settings are in place.
        FavoriteIntervals = ConfigurationOptionsMapper.GetTypedValue(FavoriteIntervals, OptionType.ChartFavoriteIntervals, options);
        // Reattached after loading, so later user edits are reported. The load itself produces no
        // ConfigurationAreaChanged, and the listener is attached here even if
        // InitConfigurationAreaChanged was never called.
        PropertyChanged += OnStorageFavoriteChanged;
    }

    // ---------------------------------- Save Configuration -------------------------------------

    /// <summary>
    /// Converts current configuration state to DTO
    /// </summary>
    public ChartConfigurationDTO Save()
    {
        // A fresh DTO is returned on each call, and its ChartOptions is filled with this
        // instance's current values.
        var dto = new ChartConfigurationDTO();

        // List order is only cosmetic, because Load reads options back by key. Each key here must
        // match the one Load uses for the same property; model-backed settings contribute only
        // their Type.
        var options = new List<OptionDTO>
        {
            ConfigurationOptionsMapper.CreateOption(ShowCandleBorder,
                OptionType.ChartShowCandleBorder),

            ConfigurationOptionsMapper.CreateOption(DisableCandleAntialiasing,
                OptionType.ChartDisableCandleAntialiasing),

            ConfigurationOptionsMapper.CreateOption(ShowGrid,
                OptionType.ChartShowGrid),

            ConfigurationOptionsMapper.CreateOption(ShowStatusText,
                OptionType.ChartShowStatusText),

            ConfigurationOptionsMapper.CreateOption(DrawnLinesThickness,
                OptionType.ChartDrawnLinesThickness),

            ConfigurationOptionsMapper.CreateOption(IsPriceLevelEnabledForDrawings,
                OptionType.IsPriceLevelEnabledForDrawings),

            ConfigurationOptionsMapper.CreateOption(ShowBackgroundSymbolText,
                OptionType.ChartShowBackgroundSymbolText),

            ConfigurationOptionsMapper.CreateOption(PositionIndicatorSideConfigurationModel.Type,
                OptionType.ChartPositionIndicatorSide),

            ConfigurationOptionsMapper.CreateOption(FontSize,
                OptionType.ChartFontSize),

            ConfigurationOptionsMapper.CreateOption(ShowScreenerLevels,
                OptionType.ChartShowScreenerLevels),

            ConfigurationOptionsMapper.CreateOption(ShowPositions,
                OptionType.ChartShowPositions),

            ConfigurationOptionsMapper.CreateOption(ShowOrders,
                OptionType.ChartShowOrders),

            ConfigurationOptionsMapper.CreateOption(ShowFilledOrders,
                OptionType.ChartShowFilledOrders),

            ConfigurationOptionsMapper.CreateOption(ShowOrdersShortenedLabel,
                OptionType.ChartShowOrdersShortenedLabel),
            ConfigurationOptionsMapper.CreateOption(ShowOrdersHorizontalLine,
                OptionType.ChartShowOrdersHorizontalLine),
            ConfigurationOptionsMapper.CreateOption(AllowOrderDrag,
                OptionType.ChartAllowOrderDrag),
            ConfigurationOptionsMapper.CreateOption(ShowPositionsShortenedLabel,
                OptionType.ChartShowPositionsShortenedLabel),

            ConfigurationOptionsMapper.CreateOption(ShowStatusMarkPrice,
                OptionType.ChartShowStatusMarkPrice),
            ConfigurationOptionsMapper.CreateOption(ShowStatusIndexPrice,
                OptionType.ChartShowStatusIndexPrice),
            ConfigurationOptionsMapper.CreateOption(StatusVolumesAsDollars,
                OptionType.ChartStatusVolumesAsDollars),
            ConfigurationOptionsMapper.CreateOption(RulerVolumeAsDollars,
                OptionType.ChartRulerVolumeAsDollars),
            ConfigurationOptionsMapper.CreateOption(SyncCrosshairs,
                OptionType.ChartSyncCrosshairs),
            ConfigurationOptionsMapper.CreateOption(CrosshairLineStyleConfigurationModel.Type,
                OptionType.ChartCrosshairLineStyle),
            ConfigurationOptionsMapper.CreateOption(CrosshairLineThickness,
                OptionType.ChartCrosshairLineThickness),
            ConfigurationOptionsMapper.CreateOption(ShowCrosshairTimeRemaining,
                OptionType.ChartCrosshairTimeRemaining),
            ConfigurationOptionsMapper.CreateOption(AutoScroll,
                OptionType.ChartAutoScroll),
            ConfigurationOptionsMapper.CreateOption(AutoScaleY,
                OptionType.ChartAutoScaleY),
            ConfigurationOptionsMapper.CreateOption(CopyTickerOnTabClick,
                OptionType.ChartCopyTickerOnTabClick),
            ConfigurationOptionsMapper.CreateOption(MouseWheelZoomModeConfigurationModel.Type,
                OptionType.ChartMouseWheelZoomMode),
            ConfigurationOptionsMapper.CreateOption(PrecisionShortenFrom,
                OptionType.ChartPrecisionShortenFrom),
            ConfigurationOptionsMapper.CreateOption(PrecisionShortenFromEnabled,
                OptionType.ChartPrecisionShortenFromEnabled),

            ConfigurationOptionsMapper.CreateOption(ShowStatusOhlc,
                OptionType.ChartShowStatusOhlc),

            ConfigurationOptionsMapper.CreateOption(ShowStatusChange,
                OptionType.ChartShowStatusChange),

            ConfigurationOptionsMapper.CreateOption(ShowStatusVol,
                OptionType.ChartShowStatusVol),

            ConfigurationOptionsMapper.CreateOption(ShowStatusAvgVol,
                OptionType.ChartShowStatusAvgVol),

            ConfigurationOptionsMapper.CreateOption(NatrLength,
                OptionType.ChartNatrLength),
            ConfigurationOptionsMapper.CreateOption(NatrAvgVolLength,
                OptionType.ChartNatrAvgVolLength),
            ConfigurationOptionsMapper.CreateOption(NatrAvgType,
                OptionType.ChartNatrAvgType),
            ConfigurationOptionsMapper.CreateOption(NatrBoardPositionConfigurationModel.Type,
                OptionType.ChartNatrBoardPosition),
            ConfigurationOptionsMapper.CreateOption(NatrThresholdDayVol,
                OptionType.ChartNatrThresholdDayVol),
            ConfigurationOptionsMapper.CreateOption(NatrThresholdAvgVol,
                OptionType.ChartNatrThresholdAvgVol),
            ConfigurationOptionsMapper.CreateOption(NatrThresholdNatr,
                OptionType.ChartNatrThresholdNatr),
            ConfigurationOptionsMapper.CreateOption(NatrCorrPeriod,
                OptionType.ChartNatrCorrPeriod),
            ConfigurationOptionsMapper.CreateOption(NatrShowTitles,
                OptionType.ChartNatrShowTitles),
            ConfigurationOptionsMapper.CreateOption(NatrShowDayVol,
                OptionType.ChartNatrShowDayVol),
            ConfigurationOptionsMapper.CreateOption(NatrShowAvgVol,
                OptionType.ChartNatrShowAvgVol),
            ConfigurationOptionsMapper.CreateOption(NatrShowNatr,
                OptionType.ChartNatrShowNatr),
            ConfigurationOptionsMapper.CreateOption(NatrShowCorr,
                OptionType.ChartNatrShowCorr),
            ConfigurationOptionsMapper.CreateOption(NatrShowFund,
                OptionType.ChartNatrShowFund),
            ConfigurationOptionsMapper.CreateOption(NatrShowMarkPrice,
                OptionType.ChartNatrShowMarkPrice),
            ConfigurationOptionsMapper.CreateOption(NatrShowIndexPrice,
                OptionType.ChartNatrShowIndexPrice),
            ConfigurationOptionsMapper.CreateOption(NatrShowPrice,
                OptionType.ChartNatrShowPrice),
            ConfigurationOptionsMapper.CreateOption(NatrShowPriceAsDelta,
                OptionType.ChartNatrShowPriceAsDelta),
            ConfigurationOptionsMapper.CreateOption(NatrShowPriceAs24hChange,
                OptionType.ChartNatrShowPriceAs24hChange),

            ConfigurationOptionsMapper.CreateOption(VolumeProfileIntervals,
                OptionType.ChartVolumeProfileIntervals),
            ConfigurationOptionsMapper.CreateOption(VolumeProfileMaxWidthRatio,
                OptionType.ChartVolumeProfileMaxWidthRatio),
            ConfigurationOptionsMapper.CreateOption(VolumeProfileLookback,
                OptionType.ChartVolumeProfileLookback),
            ConfigurationOptionsMapper.CreateOption(VolumeProfileShowProfileLine,
                OptionType.ChartVolumeProfileShowLine),
            ConfigurationOptionsMapper.CreateOption(VolumeProfileLineThickness,
                OptionType.ChartVolumeProfileLineThickness),
            ConfigurationOptionsMapper.CreateOption(VolumeAggregationModesConfigurationModel.Type,
                OptionType.ChartVolumeAggregationMode),

            ConfigurationOptionsMapper.CreateOption(AutoLevelsMinTouches,
                OptionType.ChartAutoLevelsMinTouches),
            ConfigurationOptionsMapper.CreateOption(AutoLevelsSyncWithOrderbook,
                OptionType.ChartAutoLevelsSyncWithOrderbook),
            ConfigurationOptionsMapper.CreateOption(AutoLevelsShowPriceText,
                OptionType.ChartAutoLevelsShowPriceText),
            ConfigurationOptionsMapper.CreateOption(AutoLevelsShowTouchesText,
                OptionType.ChartAutoLevelsShowTouchesText),
            ConfigurationOptionsMapper.CreateOption(AutoLevelsShowVolumeText,
                OptionType.ChartAutoLevelsShowVolumeText),
            ConfigurationOptionsMapper.CreateOption(AutoLevelsDistanceFilterEnabled,
                OptionType.ChartAutoLevelsDistanceFilterEnabled),
            ConfigurationOptionsMapper.CreateOption(AutoLevelsDistanceFilterPercent,
                OptionType.ChartAutoLevelsDistanceFilterPercent),
            ConfigurationOptionsMapper.CreateOption(AutoTrendsMinTouches,
                OptionType.ChartAutoTrendsMinTouches),
            ConfigurationOptionsMapper.CreateOption(AutoTrendsDistanceFilterEnabled,
                OptionType.ChartAutoTrendsDistanceFilterEnabled),
            ConfigurationOptionsMapper.CreateOption(AutoTrendsDistanceFilterPercent,
                OptionType.ChartAutoTrendsDistanceFilterPercent),
            ConfigurationOptionsMapper.CreateOption(AutoTrendsTouchToleranceAtr,
                OptionType.ChartAutoTrendsTouchToleranceAtr),

            ConfigurationOptionsMapper.CreateOption(HeatmapMinimalVolume,
                OptionType.ChartHeatmapMinimalVolume),
            ConfigurationOptionsMapper.CreateOption(IsHeatmapVolumeMedian,
                OptionType.ChartHeatmapVolumeMedian),
            ConfigurationOptionsMapper.CreateOption(HeatmapVolumeLiveTime,
                OptionType.ChartHeatmapVolumeLiveTime),
            ConfigurationOptionsMapper.CreateOption(HeatmapBaseVolumeCandleCount,
                OptionType.ChartHeatmapCandleCount),
            ConfigurationOptionsMapper.CreateOption(HeatmapBaseVolumeMultiplier,
                OptionType.ChartHeatmapVolumeMultiplier),
            ConfigurationOptionsMapper.CreateOption(HeatmapMediumQuantityThreshold,
                OptionType.ChartHeatmapMediumQuantityThreshold),
            ConfigurationOptionsMapper.CreateOption(HeatmapLargeQuantityThreshold,
                OptionType.ChartHeatmapLargeQuantityThreshold),

            ConfigurationOptionsMapper.CreateOption(ShowScreenerDensityPriceLevel,
                OptionType.ChartScreenerDensityPriceLevel),
            ConfigurationOptionsMapper.CreateOption(ShowScreenerDensityVolume,
                OptionType.ChartScreenerDensityVolume),
            ConfigurationOptionsMapper.CreateOption(ShowScreenerDensityDelta,
                OptionType.ChartScreenerDensityDelta),
            ConfigurationOptionsMapper.CreateOption(ShowScreenerDensityErosionTime,
                OptionType.ChartScreenerDensityErosionTime),
            ConfigurationOptionsMapper.CreateOption(ShowScreenerDensityVolatility,
                OptionType.ChartScreenerDensityVolatility),
            ConfigurationOptionsMapper.CreateOption(ScreenerDensityCombineWithinPercent,
                OptionType.ChartScreenerDensityCombineWithinPercent),
            ConfigurationOptionsMapper.CreateOption(ScreenerTextPositionConfigurationModel.Type,
                OptionType.ChartShowScreenerTextLeft),

            ConfigurationOptionsMapper.CreateOption(RsiPeriod,
                OptionType.ChartRsiPeriod),
            ConfigurationOptionsMapper.CreateOption(RsiOverbought,
                OptionType.ChartRsiOverbought),
            ConfigurationOptionsMapper.CreateOption(RsiOversold,
                OptionType.ChartRsiOversold),
            ConfigurationOptionsMapper.CreateOption(RsiPaneHeight,
                OptionType.ChartRsiPaneHeight),
            ConfigurationOptionsMapper.CreateOption(RsiMaEnabled,
                OptionType.ChartRsiMaEnabled),
            ConfigurationOptionsMapper.CreateOption(RsiMaPeriod,
                OptionType.ChartRsiMaPeriod),
            ConfigurationOptionsMapper.CreateOption(RsiMaType,
                OptionType.ChartRsiMaType),

            ConfigurationOptionsMapper.CreateOption(OpenInterestPaneHeight,
                OptionType.ChartOpenInterestPaneHeight),
            ConfigurationOptionsMapper.CreateOption(OpenInterestHistogramPaneHeight,
                OptionType.ChartOpenInterestHistogramPaneHeight),

            ConfigurationOptionsMapper.CreateOption(StochasticKPeriod,
                OptionType.ChartStochasticKPeriod),
            ConfigurationOptionsMapper.CreateOption(StochasticDPeriod,
                OptionType.ChartStochasticDPeriod),
            ConfigurationOptionsMapper.CreateOption(StochasticSmoothing,
                OptionType.ChartStochasticSmoothing),
            ConfigurationOptionsMapper.CreateOption(StochasticOverbought,
                OptionType.ChartStochasticOverbought),
            ConfigurationOptionsMapper.CreateOption(StochasticOversold,
                OptionType.ChartStochasticOversold),
            ConfigurationOptionsMapper.CreateOption(StochasticPaneHeight,
                OptionType.ChartStochasticPaneHeight),

            ConfigurationOptionsMapper.CreateOption(FavoriteIntervals,
                OptionType.ChartFavoriteIntervals)
        };

        // The whole option list replaces ChartOptions, so the DTO holds exactly the entries built
        // above.
        dto.ChartOptions = options;
        return dto;
    }

    // ---------------------------------- Reset Configuration -------------------------------------

    public void Reset()
    {
        // Detached for the same reason as in Load: each assignment below would otherwise raise
        // ConfigurationAreaChanged.
        PropertyChanged -= OnStorageFavoriteChanged;
        // A new instance carries the field-initializer defaults. It has no subscribers, and its
        // constructor attaches no self-listener.
        var defaults = new ChartGenericConfiguration();

        // Defaults are copied through the public setters, so clamps run and group events such as
        // NatrChanged and CrosshairSettingsChanged can fire while the reset runs.
        ShowCandleBorder = defaults.ShowCandleBorder;
        DisableCandleAntialiasing = defaults.DisableCandleAntialiasing;
        ShowGrid = defaults.ShowGrid;
        ShowStatusText = defaults.ShowStatusText;
        ShowStatusOhlc = defaults.ShowStatusOhlc;
        ShowStatusChange = defaults.ShowStatusChange;
        ShowStatusVol = defaults.ShowStatusVol;
        ShowStatusAvgVol = defaults.ShowStatusAvgVol;
        DrawnLinesThickness = defaults.DrawnLinesThickness;
        IsPriceLevelEnabledForDrawings = defaults.IsPriceLevelEnabledForDrawings;
        ShowBackgroundSymbolText = defaults.ShowBackgroundSymbolText;

        FontSize = defaults.FontSize;

        ShowScreenerLevels = defaults.ShowScreenerLevels;
        ShowPositions = defaults.ShowPositions;
        ShowOrders = defaults.ShowOrders;
        ShowFilledOrders = defaults.ShowFilledOrders;
        ShowOrdersShortenedLabel = defaults.ShowOrdersShortenedLabel;
        ShowOrdersHorizontalLine = defaults.ShowOrdersHorizontalLine;
        AllowOrderDrag = defaults.AllowOrderDrag;
        ShowPositionsShortenedLabel = defaults.ShowPositionsShortenedLabel;

        ShowStatusMarkPrice = defaults.ShowStatusMarkPrice;
        ShowStatusIndexPrice = defaults.ShowStatusIndexPrice;
        StatusVolumesAsDollars = defaults.StatusVolumesAsDollars;

        RulerVolumeAsDollars = defaults.RulerVolumeAsDollars;

        SyncCrosshairs = defaults.SyncCrosshairs;
        // Model instances are taken by reference from the throwaway defaults object; nothing else
        // holds that object afterwards.
        CrosshairLineStyleConfigurationModel = defaults.CrosshairLineStyleConfigurationModel;
        CrosshairLineThickness = defaults.CrosshairLineThickness;
        ShowCrosshairTimeRemaining = defaults.ShowCrosshairTimeRemaining;

        AutoScroll = defaults.AutoScroll;
        AutoScaleY = defaults.AutoScaleY;
        CopyTickerOnTabClick = defaults.CopyTickerOnTabClick;
        MouseWheelZoomModeConfigurationModel = defaults.MouseWheelZoomModeConfigurationModel;
        // Set later here than in Load, but both orders assign it independently of the other
        // settings.
        PositionIndicatorSideConfigurationModel = defaults.PositionIndicatorSideConfigurationModel;

        // The default backing value of 0 passes through ValidatePrecisionShortenBy here, so the
        // stored result is whatever that validator returns for 0.
        PrecisionShortenFrom = defaults.PrecisionShortenFrom;
        PrecisionShortenFromEnabled = defaults.PrecisionShortenFromEnabled;

        NatrLength = defaults.NatrLength;
        NatrAvgVolLength = defaults.NatrAvgVolLength;
        NatrThresholdDayVol = defaults.NatrThresholdDayVol;
        NatrThresholdAvgVol = defaults.NatrThresholdAvgVol;
        NatrThresholdNatr = defaults.NatrThresholdNatr;
        NatrCorrPeriod = defaults.NatrCorrPeriod;
        NatrShowTitles = defaults.NatrShowTitles;
        NatrShowDayVol = defaults.NatrShowDayVol;
        NatrShowAvgVol = defaults.NatrShowAvgVol;
        NatrShowNatr = defaults.NatrShowNatr;
        NatrShowCorr = defaults.NatrShowCorr;
        NatrShowFund = defaults.NatrShowFund;
        NatrShowMarkPrice = defaults.NatrShowMarkPrice;
        NatrShowIndexPrice = defaults.NatrShowIndexPrice;
        NatrShowPrice = defaults.NatrShowPrice;
        NatrShowPriceAsDelta = defaults.NatrShowPriceAsDelta;
        NatrShowPriceAs24hChange = defaults.NatrShowPriceAs24hChange;
        // NatrAvgType returns to the enum's zero value, and the board position to LeftBottom,
        // taken from the fresh instance.
        NatrAvgType = defaults.NatrAvgType;
        NatrBoardPositionConfigurationModel = defaults.NatrBoardPositionConfigurationModel;

        VolumeProfileIntervals = defaults.VolumeProfileIntervals;
        VolumeProfileMaxWidthRatio = defaults.VolumeProfileMaxWidthRatio;
        VolumeProfileLookback = defaults.VolumeProfileLookback;
        VolumeProfileShowProfileLine = defaults.VolumeProfileShowProfileLine;
        VolumeProfileLineThickness = defaults.VolumeProfileLineThickness;
        VolumeAggregationModesConfigurationModel = defaults.VolumeAggregationModesConfigurationModel;

        AutoLevelsMinTouches = defaults.AutoLevelsMinTouches;
        AutoLevelsSyncWithOrderbook = defaults.AutoLevelsSyncWithOrderbook;
        AutoLevelsShowPriceText = defaults.AutoLevelsShowPriceText;
        AutoLevelsShowTouchesText = defaults.AutoLevelsShowTouchesText;
        AutoLevelsShowVolumeText = defaults.AutoLevelsShowVolumeText;
        AutoLevelsDistanceFilterEnabled = defaults.AutoLevelsDistanceFilterEnabled;
        AutoLevelsDistanceFilterPercent = defaults.AutoLevelsDistanceFilterPercent;
        AutoTrendsMinTouches = defaults.AutoTrendsMinTouches;
        AutoTrendsDistanceFilterEnabled = defaults.AutoTrendsDistanceFilterEnabled;
        AutoTrendsDistanceFilterPercent = defaults.AutoTrendsDistanceFilterPercent;
        AutoTrendsTouchToleranceAtr = defaults.AutoTrendsTouchToleranceAtr;

        HeatmapMinimalVolume = defaults.HeatmapMinimalVolume;
        IsHeatmapVolumeMedian = defaults.IsHeatmapVolumeMedian;
        HeatmapVolumeLiveTime = defaults.HeatmapVolumeLiveTime;
        // The default of 288 now goes through GetValidKlinesLimit, unlike the direct field
        // initializer.
        HeatmapBaseVolumeCandleCount = defaults.HeatmapBaseVolumeCandleCount;
        HeatmapBaseVolumeMultiplier = defaults.HeatmapBaseVolumeMultiplier;
        HeatmapMediumQuantityThreshold = defaults.HeatmapMediumQuantityThreshold;
        HeatmapLargeQuantityThreshold = defaults.HeatmapLargeQuantityThreshold;

        ShowScreenerDensityPriceLevel = defaults.ShowScreenerDensityPriceLevel;
        ShowScreenerDensityVolume = defaults.ShowScreenerDensityVolume;
        ShowScreenerDensityDelta = defaults.ShowScreenerDensityDelta;
        ShowScreenerDensityErosionTime = defaults.ShowScreenerDensityErosionTime;
        ShowScreenerDensityVolatility = defaults.ShowScreenerDensityVolatility;
        ScreenerDensityCombineWithinPercent = defaults.ScreenerDensityCombineWithinPercent;
        ScreenerTextPositionConfigurationModel = defaults.ScreenerTextPositionConfigurationModel;

        RsiPeriod = defaults.RsiPeriod;
        RsiOverbought = defaults.RsiOverbought;
        RsiOversold = defaults.RsiOversold;
        RsiPaneHeight = defaults.RsiPaneHeight;
        RsiMaEnabled = defaults.RsiMaEnabled;
        RsiMaPeriod = defaults.RsiMaPeriod;
        RsiMaType = defaults.RsiMaType;

        OpenInterestPaneHeight = defaults.OpenInterestPaneHeight;
        OpenInterestHistogramPaneHeight = defaults.OpenInterestHistogramPaneHeight;

        StochasticKPeriod = defaults.StochasticKPeriod;
        StochasticDPeriod = defaults.StochasticDPeriod;
        StochasticSmoothing = defaults.StochasticSmoothing;
        StochasticOverbought = defaults.StochasticOverbought;
        StochasticOversold = defaults.StochasticOversold;
        StochasticPaneHeight = defaults.StochasticPaneHeight;

        // Takes the defaults instance's list, itself a fresh copy of DefaultFavoriteIntervals, so
        // later edits cannot reach the static defaults. The setter then reapplies the favorite
        // flags in the shared storage.
        FavoriteIntervals = defaults.FavoriteIntervals;
        // Reattached after the reset; the reset itself does not raise ConfigurationAreaChanged
        // through the self-listener.
        PropertyChanged += OnStorageFavoriteChanged;
    }

    #endregion
}
