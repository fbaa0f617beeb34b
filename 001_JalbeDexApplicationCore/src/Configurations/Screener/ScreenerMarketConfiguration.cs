/*
 * Holds the screener settings for one exchange and market pair: liquidity filters, order-book
 * density limits and notification rule thresholds. Every setter passes its input through a clamp
 * or validator before SetProperty stores it, then calls one of three private handlers. Each
 * handler raises an area event: ScreenerFiltersAreaChanged, ScreenerNotificationsAreaChanged or
 * ScreenerGlobalAreaChanged. Load and Reset clear the shared _isInitialized flag before writing
 * values, which keeps those three events silent during the bulk update. Save produces the same DTO
 * shape that Load reads, keyed by the same OptionType and NotificationRuleType values, so one
 * instance can rebuild another's state.
 */
using JalbeDex.ApplicationCore.Primitives;
using JalbeDex.ApplicationCore.Primitives.DataTransferObjects;
using JalbeDex.ApplicationCore.Primitives.Enums.Configuration;
using JalbeDex.ApplicationCore.Primitives.Enums.Screener;
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using JalbeDex.ApplicationCore.Primitives.Interfaces.Save;
using JalbeDex.ApplicationCore.Utilities;
using JalbeDex.ApplicationCore.Utilities.Mappings;

namespace JalbeDex.ApplicationCore.Configurations.Screener;

/// <summary>
/// One instance per exchange and market. The type is fixed at construction and every other setting
/// can change afterward. The two quantity threshold setters raise their own event, which the
/// _isInitialized flag does not gate.
/// </summary>
public class ScreenerMarketConfiguration : NotifyPropertyChangedBase, IScreenerMarketConfigurationSavable
{
    /// <summary>
    /// Readonly backing fields that only the init accessors below write, so exchange and market
    /// cannot change once an instance exists.
    /// </summary>
    private readonly CommonExchangeType _exchangeType;
    private readonly MarketType _marketType;

    /// <summary>
    /// Both identity properties are required, so any object initializer, including the one in
    /// Reset, must supply them.
    /// </summary>
    public required CommonExchangeType ExchangeType
    {
        get => _exchangeType;
        init => _exchangeType = value;
    }

    public required MarketType MarketType
    {
        get => _marketType;
        init => _marketType = value;
    }

    /// <summary>
    /// Starts true for a new instance. Load replaces it with false whenever the DTO has no Enabled
    /// value, unlike the other fields, which keep their current value.
    /// </summary>
    private bool _isEnabled = true;

    public bool IsEnabled
    {
        get => _isEnabled;
        // This is the only setter routed to OnEnabledChanged, so it alone raises
        // ScreenerGlobalAreaChanged.
        set => SetProperty(ref _isEnabled, value, OnEnabledChanged);
    }

    // ОБЪЕМ РЫНКА

    private decimal _minimalVolume = 300_000;

    /// <summary>
    /// Minimum market volume for the filter. Negative input is stored as 0, for example -5 becomes
    /// 0, and 0 itself is kept.
    /// </summary>
    public decimal MinimalVolume
    {
        get => _minimalVolume;
        // Zero and positive values pass unchanged. Any change raises the filters-area event once
        // initialized.
        set => SetProperty(ref _minimalVolume, value > 0 ? value : 0, OnQualityOptionsChanged);
    }

    /// <summary>
    /// A long, unlike the decimal MinimalVolume, so Load and Save carry it through
    /// LiquidityConfigDTO as a whole number.
    /// </summary>
    private long _hardcodedVolume = 300_000;

    public long HardcodedVolume
    {
        get => _hardcodedVolume;
        // Same clamp as MinimalVolume: negative values are stored as 0.
        set => SetProperty(ref _hardcodedVolume, value > 0 ? value : 0, OnQualityOptionsChanged);
    }

    private bool _useHardcodedVolume;

    /// <summary>
    /// Toggle paired with HardcodedVolume. Changes raise the filters-area event like the volume
    /// values.
    /// </summary>
    public bool UseHardcodedVolume
    {
        get => _useHardcodedVolume;
        set => SetProperty(ref _useHardcodedVolume, value, OnQualityOptionsChanged);
    }

    // УРОВЕНЬ КОЭФФИЦИЕНТА

    private decimal _maxDistanceFromSpread = 0.2m;

    /// <summary>
    /// The raw value is not stored directly. It goes through
    /// OrderBookPresetsUtilities.ValidateUnlimitedZeroPercent first, the same validator
    /// MaxDensityMergeDistance uses.
    /// </summary>
    public decimal MaxDistanceFromSpread
    {
        get => _maxDistanceFromSpread;
        set => SetProperty(ref _maxDistanceFromSpread, OrderBookPresetsUtilities.ValidateUnlimitedZeroPercent(value), OnQualityOptionsChanged);
    }

    /// <summary>
    /// Saved and loaded under the DTO name VolumeLiveTimeSec. Negative input is stored as 0.
    /// </summary>
    private int _volumeLiveTime = 300;

    public int VolumeLiveTime
    {
        get => _volumeLiveTime;
        set => SetProperty(ref _volumeLiveTime, value > 0 ? value : 0, OnQualityOptionsChanged);
    }

    /// <summary>
    /// Plain flag with no clamping. A change raises the filters-area event.
    /// </summary>
    private bool _isVolumeMedian = true;

    public bool IsVolumeMedian
    {
        get => _isVolumeMedian;
        set => SetProperty(ref _isVolumeMedian, value, OnQualityOptionsChanged);
    }

    /// <summary>
    /// The initializer evaluates to 288 (4 × 24 × 3). Values assigned later go through
    /// ScreenerConfigurationUtilities.GetValidKlinesLimit, but this default does not.
    /// </summary>
    private int _baseVolume5mCandleCount = 4 * 24 * 3;

    public int BaseVolume5mCandleCount
    {
        get => _baseVolume5mCandleCount;
        set => SetProperty(ref _baseVolume5mCandleCount, ScreenerConfigurationUtilities.GetValidKlinesLimit(value), OnQualityOptionsChanged);
    }

    private decimal _baseVolumeMultiplier = 3.0m;

    /// <summary>
    /// Stored rounded to one decimal place. Zero or negative input becomes 0.1 instead of 0, so the
    /// stored multiplier is never below 0.1.
    /// </summary>
    public decimal BaseVolumeMultiplier
    {
        get => _baseVolumeMultiplier;
        // Math.Round on decimal uses banker's rounding. For example, 2.46 becomes 2.5, 2.25
        // becomes 2.2, and -3 becomes 0.1.
        set => SetProperty(ref _baseVolumeMultiplier, value > 0 ? Math.Round(value, 1) : 0.1m, OnQualityOptionsChanged);
    }

    // СТАКАН

    private int _densityErosionTime = 30;

    /// <summary>
    /// Saved as DensityErosionTimeSec. Negative input is stored as 0.
    /// </summary>
    public int DensityErosionTime
    {
        get => _densityErosionTime;
        set => SetProperty(ref _densityErosionTime, value > 0 ? value : 0, OnQualityOptionsChanged);
    }

    /// <summary>
    /// Separate from the three area events. The medium and large thresholds raise it directly,
    /// without checking _isInitialized, so it also fires while Load or Reset assigns them.
    /// </summary>
    public event Action? QuantityThresholdsChanged;

    private decimal _mediumQuantityThreshold = 4.0m;

    /// <summary>
    /// Zero or negative input becomes 1 instead of 0. For example, -2 is stored as 1.
    /// </summary>
    public decimal MediumQuantityThreshold
    {
        get => _mediumQuantityThreshold;
        // The lambda invokes QuantityThresholdsChanged in place of an area handler, so this change
        // never raises ScreenerFiltersAreaChanged.
        set => SetProperty(ref _mediumQuantityThreshold, value > 0 ? value : 1, () => QuantityThresholdsChanged?.Invoke());
    }

    private decimal _largeQuantityThreshold = 5.0m;

    public decimal LargeQuantityThreshold
    {
        get => _largeQuantityThreshold;
        // Same clamp as the medium threshold. Nothing here checks that the large value is at least
        // the medium one.
        set => SetProperty(ref _largeQuantityThreshold, value > 0 ? value : 1, () => QuantityThresholdsChanged?.Invoke());
    }

    private decimal _maxDensityMergeDistance = 0.4m;

    public decimal MaxDensityMergeDistance
    {
        get => _maxDensityMergeDistance;
        // Shares the order-book percent validator with MaxDistanceFromSpread. Unlike the other two
        // density values, it reports through the filters-area event.
        set => SetProperty(ref _maxDensityMergeDistance, OrderBookPresetsUtilities.ValidateUnlimitedZeroPercent(value), OnQualityOptionsChanged);
    }

    // УВЕДОМЛЕНИЯ

    private decimal _densityNearbyThreshold = ScreenerMetricsUtils.DefaultDensityNearbyThreshold;

    /// <summary>
    /// Notification-area values start from ScreenerMetricsUtils defaults. Their setters route to
    /// OnNotificationAreaChanged.
    /// </summary>
    public decimal DensityNearbyThreshold
    {
        get => _densityNearbyThreshold;
        // The value is rounded to one decimal place, then floored at 0. For example, 1.26 becomes
        // 1.3 and -0.3 becomes 0.
        set => SetProperty(ref _densityNearbyThreshold, Math.Max(0, Math.Round(value, 1)), OnNotificationAreaChanged);
    }

    private decimal _natrThreshold = ScreenerMetricsUtils.DefaultNatrThreshold;

    public decimal NatrThreshold
    {
        get => _natrThreshold;
        // Most percent thresholds use ValidatePositivePercent with a second argument of 1.
        // VolatilityExpandThreshold and VolumeExpandThreshold pass 2.
        set => SetProperty(ref _natrThreshold, ScreenerMetricsUtils.ValidatePositivePercent(value, 1), OnNotificationAreaChanged);
    }

    private decimal _btcCorrelationThreshold = ScreenerMetricsUtils.DefaultBtcCorrelationThreshold;

    public decimal BtcCorrelationThreshold
    {
        get => _btcCorrelationThreshold;
        // Correlation uses its own validator, ScreenerMetricsUtils.ValidateBtcCorrelation, instead
        // of the positive-percent one.
        set => SetProperty(ref _btcCorrelationThreshold, ScreenerMetricsUtils.ValidateBtcCorrelation(value), OnNotificationAreaChanged);
    }

    private decimal _relativeVolumeThreshold = ScreenerMetricsUtils.DefaultRelativeVolumeThreshold;

    public decimal RelativeVolumeThreshold
    {
        get => _relativeVolumeThreshold;
        set => SetProperty(ref _relativeVolumeThreshold, ScreenerMetricsUtils.ValidatePositivePercent(value, 1), OnNotificationAreaChanged);
    }

    private decimal _minChangePercent1h = ScreenerMetricsUtils.DefaultMinChangePercent1h;

    public decimal MinChangePercent1h
    {
        get => _minChangePercent1h;
        set => SetProperty(ref _minChangePercent1h, ScreenerMetricsUtils.ValidatePositivePercent(value, 1), OnNotificationAreaChanged);
    }

    private decimal _minChangePercent4h = ScreenerMetricsUtils.DefaultMinChangePercent4h;

    public decimal MinChangePercent4h
    {
        get => _minChangePercent4h;
        set => SetProperty(ref _minChangePercent4h, ScreenerMetricsUtils.ValidatePositivePercent(value, 1), OnNotificationAreaChanged);
    }

    private decimal _minChangePercent24h = ScreenerMetricsUtils.DefaultMinChangePercent24h;

    public decimal MinChangePercent24h
    {
        get => _minChangePercent24h;
        set => SetProperty(ref _minChangePercent24h, ScreenerMetricsUtils.ValidatePositivePercent(value, 1), OnNotificationAreaChanged);
    }

    private decimal _volatilityThreshold = ScreenerMetricsUtils.DefaultVolatilityThreshold;

    public decimal VolatilityThreshold
    {
        get => _volatilityThreshold;
        set => SetProperty(ref _volatilityThreshold, ScreenerMetricsUtils.ValidatePositivePercent(value, 1), OnNotificationAreaChanged);
    }

    private decimal _volatilityExpandThreshold = ScreenerMetricsUtils.DefaultVolatilityExpandThreshold;

    public decimal VolatilityExpandThreshold
    {
        get => _volatilityExpandThreshold;
        // One of two thresholds that pass 2 to ValidatePositivePercent, the other being
        // VolumeExpandThreshold.
        set => SetProperty(ref _volatilityExpandThreshold, ScreenerMetricsUtils.ValidatePositivePercent(value, 2), OnNotificationAreaChanged);
    }

    private decimal _impulsePercentThreshold = ScreenerMetricsUtils.DefaultImpulsePercentThreshold;

    public decimal ImpulsePercentThreshold
    {
        get => _impulsePercentThreshold;
        set => SetProperty(ref _impulsePercentThreshold, ScreenerMetricsUtils.ValidatePositivePercent(value, 1), OnNotificationAreaChanged);
    }

    /// <summary>
    /// Nullable, unlike the other thresholds. It stays null until first assigned, and the getter
    /// supplies the default meanwhile.
    /// </summary>
    private decimal? _volumeExpandThreshold;

    public decimal VolumeExpandThreshold
    {
        // While the field is null, this returns ScreenerMetricsUtils.DefaultVolumeExpandThreshold.
        // Save therefore always writes a concrete number.
        get => _volumeExpandThreshold ?? ScreenerMetricsUtils.DefaultVolumeExpandThreshold;
        // The validated decimal is stored into the nullable field. After any assignment, including
        // those from Load and Reset, the field is non-null and the fallback no longer applies.
        set => SetProperty(ref _volumeExpandThreshold, ScreenerMetricsUtils.ValidatePositivePercent(value, 2), OnNotificationAreaChanged);
    }

    /// <summary>
    /// Each notification rule has an Enabled flag that defaults to true. Load and Save pair these
    /// flags with the thresholds per NotificationRuleType.
    /// </summary>
    private bool _densityNearbyThresholdEnabled = true;

    public bool DensityNearbyThresholdEnabled
    {
        get => _densityNearbyThresholdEnabled;
        set => SetProperty(ref _densityNearbyThresholdEnabled, value, OnNotificationAreaChanged);
    }

    private bool _natrThresholdEnabled = true;

    public bool NatrThresholdEnabled
    {
        get => _natrThresholdEnabled;
        set => SetProperty(ref _natrThresholdEnabled, value, OnNotificationAreaChanged);
    }

    private bool _btcCorrelationThresholdEnabled = true;

    public bool BtcCorrelationThresholdEnabled
    {
        get => _btcCorrelationThresholdEnabled;
        set => SetProperty(ref _btcCorrelationThresholdEnabled, value, OnNotificationAreaChanged);
    }

    private bool _relativeVolumeThresholdEnabled = true;

    public bool RelativeVolumeThresholdEnabled
    {
        get => _relativeVolumeThresholdEnabled;
        set => SetProperty(ref _relativeVolumeThresholdEnabled, value, OnNotificationAreaChanged);
    }

    private bool _minChangePercent1hEnabled = true;

    public bool MinChangePercent1hEnabled
    {
        get => _minChangePercent1hEnabled;
        set => SetProperty(ref _minChangePercent1hEnabled, value, OnNotificationAreaChanged);
    }

    private bool _minChangePercent4hEnabled = true;

    public bool MinChangePercent4hEnabled
    {
        get => _minChangePercent4hEnabled;
        set => SetProperty(ref _minChangePercent4hEnabled, value, OnNotificationAreaChanged);
    }

    private bool _minChangePercent24hEnabled = true;

    public bool MinChangePercent24hEnabled
    {
        get => _minChangePercent24hEnabled;
        set => SetProperty(ref _minChangePercent24hEnabled, value, OnNotificationAreaChanged);
    }

    private bool _volatilityThresholdEnabled = true;

    public bool VolatilityThresholdEnabled
    {
        get => _volatilityThresholdEnabled;
        set => SetProperty(ref _volatilityThresholdEnabled, value, OnNotificationAreaChanged);
    }

    private bool _volatilityExpandThresholdEnabled = true;

    public bool VolatilityExpandThresholdEnabled
    {
        get => _volatilityExpandThresholdEnabled;
        set => SetProperty(ref _volatilityExpandThresholdEnabled, value, OnNotificationAreaChanged);
    }

    private bool _impulsePercentThresholdEnabled = true;

    public bool ImpulsePercentThresholdEnabled
    {
        get => _impulsePercentThresholdEnabled;
        set => SetProperty(ref _impulsePercentThresholdEnabled, value, OnNotificationAreaChanged);
    }

    private bool _volumeExpandThresholdEnabled = true;

    public bool VolumeExpandThresholdEnabled
    {
        get => _volumeExpandThresholdEnabled;
        set => SetProperty(ref _volumeExpandThresholdEnabled, value, OnNotificationAreaChanged);
    }

    /// <summary>
    /// This rule has a flag but no threshold. Save writes its RuleConfigDTO with only Enabled set.
    /// </summary>
    private bool _newDensityEnabled = true;

    public bool NewDensityEnabled
    {
        get => _newDensityEnabled;
        set => SetProperty(ref _newDensityEnabled, value, OnNotificationAreaChanged);
    }

    /// <summary>
    /// Defaults to false, while every per-rule flag above defaults to true.
    /// </summary>
    private bool _isNotificationsEnabled;

    public bool IsNotificationsEnabled
    {
        get => _isNotificationsEnabled;
        // This master notification switch calls OnQualityOptionsChanged, so toggling it raises
        // ScreenerFiltersAreaChanged, not the notifications event.
        set => SetProperty(ref _isNotificationsEnabled, value, OnQualityOptionsChanged);
    }

    // СОБЫТИЯ

    private bool _isInitialized = true;

    /// <summary>
    /// While _isInitialized is false, the three area handlers return early, so bulk writes in Load
    /// and Reset raise none of the three area events. The flag starts true, so setters on a new
    /// instance raise events immediately.
    /// </summary>
    private void OnQualityOptionsChanged()
    {
        // False only between DisableConfigArea and EnableConfigArea calls.
        if (!_isInitialized)
            return;

        ScreenerFiltersAreaChanged?.Invoke();
    }

    /// <summary>
    /// Raised by the threshold and per-rule flag setters in the notification group.
    /// </summary>
    private void OnNotificationAreaChanged()
    {
        if (!_isInitialized)
            return;

        ScreenerNotificationsAreaChanged?.Invoke();
    }

    /// <summary>
    /// Besides IsEnabled's setter, Reset calls this directly once events are back on, so a reset
    /// raises exactly one area event.
    /// </summary>
    private void OnEnabledChanged()
    {
        if (!_isInitialized)
            return;

        ScreenerGlobalAreaChanged?.Invoke();
    }

    /// <summary>
    /// Listeners can use these three events to re-read only the group of settings that changed.
    /// </summary>
    public event Action? ScreenerFiltersAreaChanged;
    public event Action? ScreenerNotificationsAreaChanged;
    public event Action? ScreenerGlobalAreaChanged;

    // ПУБЛИЧНЫЕ МЕТОДЫ

    public void InitConfigurationAreaChanged()
    {
        // The net effect is only that _isInitialized ends up true. Calling this re-enables area
        // events if anything left them off.
        DisableConfigArea();
        EnableConfigArea();
    }

    /// <summary>
    /// Mutates shared state that all three area handlers read. Every caller must pair it with
    /// EnableConfigArea.
    /// </summary>
    private void DisableConfigArea() => _isInitialized = false;

    private void EnableConfigArea() => _isInitialized = true;

    /// <summary>
    /// Applies a persisted DTO on top of the current values. Missing sections, fields and rules
    /// leave the existing values in place, except Enabled.
    /// </summary>
    public void Load(MarketConfigDTO dto)
    {
        // A null DTO changes nothing and leaves the event flag as it is.
        if (dto == null)
            return;

        // Silences the area events for the whole load. Each assignment below still goes through
        // its setter's clamp or validator.
        DisableConfigArea();

        // A missing Enabled value turns the market off rather than keeping its current state.
        IsEnabled = dto.Enabled ?? false;

        // Each liquidity field uses ?? with the current property as fallback. A null field
        // therefore writes back the existing value, which leaves it unchanged after clamping.
        if (dto.Liquidity != null)
        {
            // For example, MinimalVolume = -10 in the DTO is stored as 0 because the setter clamps
            // it.
            MinimalVolume = dto.Liquidity.MinimalVolume ?? MinimalVolume;
            IsVolumeMedian = dto.Liquidity.IsVolumeMedian ?? IsVolumeMedian;
            BaseVolume5mCandleCount = dto.Liquidity.BaseVolume5mCandleCount ?? BaseVolume5mCandleCount;
            BaseVolumeMultiplier = dto.Liquidity.BaseVolumeMultiplier ?? BaseVolumeMultiplier;
            MaxDistanceFromSpread = dto.Liquidity.MaxDistanceFromSpread ?? MaxDistanceFromSpread;
            VolumeLiveTime = dto.Liquidity.VolumeLiveTimeSec ?? VolumeLiveTime;
            DensityErosionTime = dto.Liquidity.DensityErosionTimeSec ?? DensityErosionTime;
            HardcodedVolume = dto.Liquidity.HardcodedVolume ?? HardcodedVolume;
            UseHardcodedVolume = dto.Liquidity.UseHardcodedVolume ?? UseHardcodedVolume;
        }

        // A null or empty option list skips this block, so the three density values keep their
        // current settings.
        if (dto.MarketOptions != null && dto.MarketOptions.Count > 0)
        {
            // The option list becomes a lookup once, and the three reads below share it.
            var optionsDict = ConfigurationOptionsMapper.OptionsToDictionary(dto.MarketOptions);
            // The current value is passed as the first argument and the lookup is by OptionType.
            // These assignments fire QuantityThresholdsChanged even though area events are
            // silenced.
            MediumQuantityThreshold = ConfigurationOptionsMapper.GetTypedValue(MediumQuantityThreshold, OptionType.ScreenerMediumQuantityThreshold, optionsDict);
            LargeQuantityThreshold = ConfigurationOptionsMapper.GetTypedValue(LargeQuantityThreshold, OptionType.ScreenerLargeQuantityThreshold, optionsDict);
            MaxDensityMergeDistance = ConfigurationOptionsMapper.GetTypedValue(MaxDensityMergeDistance, OptionType.ScreenerMaxDensityMergeDistance, optionsDict);
        }

        // With no Notifications section, the master switch and all rules stay as they are.
        if (dto.Notifications != null)
        {
            // Through this property's setter, the switch would normally raise the filters-area
            // event, which stays silenced here.
            IsNotificationsEnabled = dto.Notifications.Enabled ?? IsNotificationsEnabled;

            // Rules are keyed by the int value of NotificationRuleType, matching the keys Save
            // writes. Rules absent from the dictionary are left untouched.
            if (dto.Notifications.Rules != null)
            {
                // NATR
                if (dto.Notifications.Rules.TryGetValue((int)NotificationRuleType.Natr, out var natrRule))
                {
                    // The Enabled flag and the threshold are applied independently, so a rule may
                    // update one and keep the other.
                    NatrThresholdEnabled = natrRule.Enabled ?? NatrThresholdEnabled;
                    // A threshold is assigned only when present, which means a null in the DTO
                    // never overwrites the existing threshold.
                    if (natrRule.Threshold.HasValue) NatrThreshold = natrRule.Threshold.Value;
                }

                // Correlation
                if (dto.Notifications.Rules.TryGetValue((int)NotificationRuleType.BtcCorr, out var corrRule))
                {
                    BtcCorrelationThresholdEnabled = corrRule.Enabled ?? BtcCorrelationThresholdEnabled;
                    if (corrRule.Threshold.HasValue) BtcCorrelationThreshold = corrRule.Threshold.Value;
                }

                // Volume
                if (dto.Notifications.Rules.TryGetValue((int)NotificationRuleType.RelativeVolume, out var volRule))
                {
                    RelativeVolumeThresholdEnabled = volRule.Enabled ?? RelativeVolumeThresholdEnabled;
                    if (volRule.Threshold.HasValue) RelativeVolumeThreshold = volRule.Threshold.Value;
                }

                // MinChangePercent1h
                if (dto.Notifications.Rules.TryGetValue((int)NotificationRuleType.ChangePercent1h, out var change1hRule))
                {
                    MinChangePercent1hEnabled = change1hRule.Enabled ?? MinChangePercent1hEnabled;
                    if (change1hRule.Threshold.HasValue) MinChangePercent1h = change1hRule.Threshold.Value;
                }

                // MinChangePercent4h
                if (dto.Notifications.Rules.TryGetValue((int)NotificationRuleType.ChangePercent4h, out var changeRule))
                {
                    MinChangePercent4hEnabled = changeRule.Enabled ?? MinChangePercent4hEnabled;
                    if (changeRule.Threshold.HasValue) MinChangePercent4h = changeRule.Threshold.Value;
                }

                if (dto.Notifications.Rules.TryGetValue((int)NotificationRuleType.ChangePercent24h, out var change24hRule))
                {
                    MinChangePercent24hEnabled = change24hRule.Enabled ?? MinChangePercent24hEnabled;
                    if (change24hRule.Threshold.HasValue) MinChangePercent24h = change24hRule.Threshold.Value;
                }

                // VolatilityPercent
                if (dto.Notifications.Rules.TryGetValue((int)NotificationRuleType.Volatility, out var volatilityRule))
                {
                    VolatilityThresholdEnabled = volatilityRule.Enabled ?? VolatilityThresholdEnabled;
                    if (volatilityRule.Threshold.HasValue) VolatilityThreshold = volatilityRule.Threshold.Value;
                }

                // VolatilityExpandPercent
                if (dto.Notifications.Rules.TryGetValue((int)NotificationRuleType.VolatilityExpand, out var volatilityExpandRule))
                {
                    VolatilityExpandThresholdEnabled = volatilityExpandRule.Enabled ?? VolatilityExpandThresholdEnabled;
                    if (volatilityExpandRule.Threshold.HasValue) VolatilityExpandThreshold = volatilityExpandRule.Threshold.Value;
                }

                // ImpulsePercent
                if (dto.Notifications.Rules.TryGetValue((int)NotificationRuleType.ImpulsePercent, out var impulseRule))
                {
                    ImpulsePercentThresholdEnabled = impulseRule.Enabled ?? ImpulsePercentThresholdEnabled;
                    if (impulseRule.Threshold.HasValue) ImpulsePercentThreshold = impulseRule.Threshold.Value;
                }

                // DensityNearbyPercent
                if (dto.Notifications.Rules.TryGetValue((int)NotificationRuleType.DensityNearby, out var densityNearbyRule))
                {
                    DensityNearbyThresholdEnabled = densityNearbyRule.Enabled ?? DensityNearbyThresholdEnabled;
                    if (densityNearbyRule.Threshold.HasValue) DensityNearbyThreshold = densityNearbyRule.Threshold.Value;
                }

                // VolumeExpandPercent
                if (dto.Notifications.Rules.TryGetValue((int)NotificationRuleType.VolumeExpand, out var volumeExpandRule))
                {
                    VolumeExpandThresholdEnabled = volumeExpandRule.Enabled ?? VolumeExpandThresholdEnabled;
                    if (volumeExpandRule.Threshold.HasValue) VolumeExpandThreshold = volumeExpandRule.Threshold.Value;
                }

                // NewDensity
                if (dto.Notifications.Rules.TryGetValue((int)NotificationRuleType.NewDensity, out var newDensityRule))
                {
                    // NewDensity carries only an Enabled flag, so no threshold is read here.
                    NewDensityEnabled = newDensityRule.Enabled ?? NewDensityEnabled;
                }
            }
        }

        // Area events come back on, but Load raises none itself. Listeners learn of a load only
        // through calls made elsewhere.
        EnableConfigArea();
    }

    /// <summary>
    /// Builds a complete DTO from the current property values. Every liquidity field, all three
    /// options and all twelve rules are written, including those still at their defaults.
    /// </summary>
    public MarketConfigDTO Save()
    {
        // The field names here match those Load reads from dto.Liquidity, so a Save followed by a
        // Load restores the same values.
        var liquidityData = new LiquidityConfigDTO
        {
            MinimalVolume = MinimalVolume,
            IsVolumeMedian = IsVolumeMedian,
            BaseVolume5mCandleCount = BaseVolume5mCandleCount,
            BaseVolumeMultiplier = BaseVolumeMultiplier,
            MaxDistanceFromSpread = MaxDistanceFromSpread,
            VolumeLiveTimeSec = VolumeLiveTime,
            DensityErosionTimeSec = DensityErosionTime,
            HardcodedVolume = HardcodedVolume,
            UseHardcodedVolume = UseHardcodedVolume,
        };

        // Written through ConfigurationOptionsMapper.CreateOption with the same OptionType keys
        // that Load looks up.
        var marketOptions = new List<OptionDTO>
        {
            ConfigurationOptionsMapper.CreateOption(MediumQuantityThreshold, OptionType.ScreenerMediumQuantityThreshold),
            ConfigurationOptionsMapper.CreateOption(LargeQuantityThreshold, OptionType.ScreenerLargeQuantityThreshold),
            ConfigurationOptionsMapper.CreateOption(MaxDensityMergeDistance, OptionType.ScreenerMaxDensityMergeDistance),
        };

        // The int keys match the TryGetValue lookups in Load, so each rule round-trips under its
        // NotificationRuleType.
        var rules = new Dictionary<int, RuleConfigDTO>();

        // Each rule stores both its flag and its current threshold. A disabled rule still keeps
        // its number.
        rules[(int)NotificationRuleType.Natr] = new() { Enabled = NatrThresholdEnabled, Threshold = NatrThreshold };
        rules[(int)NotificationRuleType.BtcCorr] = new() { Enabled = BtcCorrelationThresholdEnabled, Threshold = BtcCorrelationThreshold };
        rules[(int)NotificationRuleType.RelativeVolume] = new() { Enabled = RelativeVolumeThresholdEnabled, Threshold = RelativeVolumeThreshold };
        rules[(int)NotificationRuleType.ChangePercent1h] = new() { Enabled = MinChangePercent1hEnabled, Threshold = MinChangePercent1h };
        rules[(int)NotificationRuleType.ChangePercent4h] = new() { Enabled = MinChangePercent4hEnabled, Threshold = MinChangePercent4h };
        rules[(int)NotificationRuleType.ChangePercent24h] = new() { Enabled = MinChangePercent24hEnabled, Threshold = MinChangePercent24h };
        rules[(int)NotificationRuleType.Volatility] = new() { Enabled = VolatilityThresholdEnabled, Threshold = VolatilityThreshold };
        rules[(int)NotificationRuleType.VolatilityExpand] = new() { Enabled = VolatilityExpandThresholdEnabled, Threshold = VolatilityExpandThreshold };
        rules[(int)NotificationRuleType.ImpulsePercent] = new() { Enabled = ImpulsePercentThresholdEnabled, Threshold = ImpulsePercentThreshold };
        rules[(int)NotificationRuleType.DensityNearby] = new() { Enabled = DensityNearbyThresholdEnabled, Threshold = DensityNearbyThreshold };
        rules[(int)NotificationRuleType.VolumeExpand] = new() { Enabled = VolumeExpandThresholdEnabled, Threshold = VolumeExpandThreshold };
        // No Threshold is set for NewDensity, matching Load, which reads only its flag.
        rules[(int)NotificationRuleType.NewDensity] = new() { Enabled = NewDensityEnabled };

        var notificationsData = new NotificationsConfigDTO
        {
            Enabled = IsNotificationsEnabled,
            Rules = rules.Count > 0 ? rules : null
        };

        // Enabled comes from IsEnabled, which Load reads back with false as the fallback when
        // absent.
        return new MarketConfigDTO
        {
            Enabled = IsEnabled,
            Liquidity = liquidityData,
            MarketOptions = marketOptions,
            Notifications = notificationsData
        };
    }

    /// <summary>
    /// Restores every setting to the values a new instance holds for the same exchange and market.
    /// </summary>
    public void Reset()
    {
        // Silences the area events while values are copied. The quantity thresholds still raise
        // QuantityThresholdsChanged as they are set.
        DisableConfigArea();

        // The required ExchangeType and MarketType are copied so the new instance satisfies its
        // required members. Its field initializers supply all the defaults.
        var defaultInstance = new ScreenerMarketConfiguration() { ExchangeType = ExchangeType, MarketType = MarketType };

        IsEnabled = defaultInstance.IsEnabled;

        // Copies go through the setters, so defaults pass the same clamps and validators as user
        // input. VolumeExpandThreshold ends up stored as a concrete value here.
        ResetScreenerValues(defaultInstance);

        // Must precede the call below, or OnEnabledChanged would return early and raise nothing.
        EnableConfigArea();

        // Only the global-area event is raised after a reset. No filters or notifications event
        // follows it.
        OnEnabledChanged();
    }

    /// <summary>
    /// Assigns each public setting from the default instance. Any setting added later needs a line
    /// here, or Reset will leave it unchanged.
    /// </summary>
    private void ResetScreenerValues(ScreenerMarketConfiguration defaultInstance)
    {
        MinimalVolume = defaultInstance.MinimalVolume;
        MaxDistanceFromSpread = defaultInstance.MaxDistanceFromSpread;
        VolumeLiveTime = defaultInstance.VolumeLiveTime;
        MediumQuantityThreshold = defaultInstance.MediumQuantityThreshold;
        LargeQuantityThreshold = defaultInstance.LargeQuantityThreshold;
        MaxDensityMergeDistance = defaultInstance.MaxDensityMergeDistance;
        IsVolumeMedian = defaultInstance.IsVolumeMedian;
        BaseVolume5mCandleCount = defaultInstance.BaseVolume5mCandleCount;
        BaseVolumeMultiplier = defaultInstance.BaseVolumeMultiplier;
        DensityErosionTime = defaultInstance.DensityErosionTime;
        HardcodedVolume = defaultInstance.HardcodedVolume;
        UseHardcodedVolume = defaultInstance.UseHardcodedVolume;
        IsNotificationsEnabled = defaultInstance.IsNotificationsEnabled;

        // Per-rule flags all default to true. The master IsNotificationsEnabled defaults to false.
        NatrThresholdEnabled = defaultInstance.NatrThresholdEnabled;
        BtcCorrelationThresholdEnabled = defaultInstance.BtcCorrelationThresholdEnabled;
        RelativeVolumeThresholdEnabled = defaultInstance.RelativeVolumeThresholdEnabled;
        MinChangePercent1hEnabled = defaultInstance.MinChangePercent1hEnabled;
        MinChangePercent4hEnabled = defaultInstance.MinChangePercent4hEnabled;
        MinChangePercent24hEnabled = defaultInstance.MinChangePercent24hEnabled;
        VolatilityThresholdEnabled = defaultInstance.VolatilityThresholdEnabled;
        VolatilityExpandThresholdEnabled = defaultInstance.VolatilityExpandThresholdEnabled;
        ImpulsePercentThresholdEnabled = defaultInstance.ImpulsePercentThresholdEnabled;
        DensityNearbyThresholdEnabled = defaultInstance.DensityNearbyThresholdEnabled;
        VolumeExpandThresholdEnabled = defaultInstance.VolumeExpandThresholdEnabled;
        NewDensityEnabled = defaultInstance.NewDensityEnabled;
        IsNotificationsEnabled = defaultInstance.IsNotificationsEnabled;

        // The thresholds come last. Their validated defaults replace any user-set values.
        DensityNearbyThreshold = defaultInstance.DensityNearbyThreshold;
        NatrThreshold = defaultInstance.NatrThreshold;
        BtcCorrelationThreshold = defaultInstance.BtcCorrelationThreshold;
        RelativeVolumeThreshold = defaultInstance.RelativeVolumeThreshold;
        MinChangePercent1h = defaultInstance.MinChangePercent1h;
        MinChangePercent4h = defaultInstance.MinChangePercent4h;
        MinChangePercent24h = defaultInstance.MinChangePercent24h;
        VolatilityThreshold = defaultInstance.VolatilityThreshold;
        VolatilityExpandThreshold = defaultInstance.VolatilityExpandThreshold;
        ImpulsePercentThreshold = defaultInstance.ImpulsePercentThreshold;
        // Reading from the default instance returns DefaultVolumeExpandThreshold through the
        // getter fallback, because that instance never assigned the field.
        VolumeExpandThreshold = defaultInstance.VolumeExpandThreshold;
    }
}
