/*
 * Keeps one order-book preset for a currency pair as a set of optional overrides layered over the
 * generic configuration, the generated market statistics and the per-market volume defaults, and
 * writes the effective values into a runtime OrderBookPreset. Overrides live in two private
 * nullable fields, in a shared state object the caller may pass in, and in per-preset volume
 * threshold settings; a null override means the inherited value is used. Every change from those
 * sources goes to InitializeValuesInRelevantProperties and to per-field refresh closures built by
 * SetupAndInit, which also keep OverwrittenFields in step. Load and Save convert to and from
 * OrderBookPairDTO, Reset restores defaults, and Dispose detaches the handlers the constructor
 * attached.
 */
using System.ComponentModel;
using JalbeDex.ApplicationCore.Configurations.OrderBook;
using JalbeDex.ApplicationCore.Primitives.DataTransferObjects;
using JalbeDex.ApplicationCore.Primitives.Enums;
using JalbeDex.ApplicationCore.Primitives.Enums.Configuration;
using JalbeDex.ApplicationCore.Primitives.Enums.OrderBook;
using JalbeDex.ApplicationCore.Primitives.Interfaces.Save;
using JalbeDex.ApplicationCore.Primitives.Models.Configuration.OrderBook.Volume;
using JalbeDex.ApplicationCore.Primitives.Records;
using JalbeDex.ApplicationCore.Utilities;

namespace JalbeDex.ApplicationCore.Primitives.Models.Configuration.OrderBook.Preset;

public class OrderBookPresetConfigurationModel : NotifyPropertyChangedBase, IOrderBookPresetConfigurationSavable, IDisposable
{
    private readonly CurrencyPairKey currencyPairKey;
    private readonly Guid? guid;
    private readonly OrderBookPresetType type;
    /// <summary>
    /// Holds the name, the volume settings and the nullable TickSumPeriod,
    /// ClusterTimeIntervalMinutes and UseDollarMode overrides; the constructor can receive an
    /// existing instance, so these values may be shared beyond this model.
    /// </summary>
    private readonly OrderBookSharedPresetState sharedState;
    /// <summary>
    /// Runtime target that receives the effective values computed here; this class only writes into
    /// it.
    /// </summary>
    private readonly OrderBookPreset preset = new();
    private readonly OrderBookVolumeSettingsResolver volumeSettingsResolver = new();

    private readonly OrderBookTradeQuantities orderBookTradeQuantities;

    private readonly OrderBookGenericConfiguration genericConfiguration;
    private readonly OrderBookGeneratedPreset generatedPreset;
    private readonly OrderBookVolumeOverwrittenFieldsBridge volumeOverwrittenFieldsBridge;

    /// <summary>
    /// Keyed per field, each entry reapplies that field's effective value and then adds the field
    /// to OverwrittenFields or removes it, depending on whether an override is set; only the five
    /// fields passed to SetupAndInit have entries.
    /// </summary>
    private readonly Dictionary<OrderBookPresetField, Action> presetFieldResetters = new();
    /// <summary>
    /// Keyed per field, each entry clears that field's override, raises its property change and
    /// then runs the matching entry in presetFieldResetters.
    /// </summary>
    private readonly Dictionary<OrderBookPresetField, Action> presetFieldInitializers = new();
    /// <summary>
    /// Lists the fields whose values come from an override rather than from inherited
    /// configuration.
    /// </summary>
    private readonly EnhancedObservableCollection<OrderBookPresetField> overwrittenFields = new();

    /// <summary>
    /// Null means BaseValue is taken from the generated statistics; a value means the user overrode
    /// it, and Save persists it as is.
    /// </summary>
    private decimal? baseValueToUse;
    /// <summary>
    /// Null means the multiplier comes from the generic configuration.
    /// </summary>
    private decimal? baseValueMultiplierToUse;

    public CurrencyPairKey CurrencyPairKey => currencyPairKey;
    public Guid? Guid => guid;
    public OrderBookPresetType Type => type;
    public OrderBookSharedPresetState SharedState => sharedState;

    /// <summary>
    /// Reads and writes go straight to the shared state; the change notification comes back through
    /// OnSharedStatePropertyChanged.
    /// </summary>
    public string Name { get => SharedState.Name; set => SharedState.Name = value; }
    public OrderBookPreset Preset => preset;
    public OrderBookTradeQuantities OrderBookTradeQuantities => orderBookTradeQuantities;

    public OrderBookVolumeSettings VolumeSettings => SharedState.VolumeSettings;

    public event Action? WasRemoved;

    /// <summary>
    /// Lets an owner raise WasRemoved; this class never invokes it on its own.
    /// </summary>
    public void InvokeRemovedEvent() => WasRemoved?.Invoke();

    public EnhancedObservableCollection<OrderBookPresetField> OverwrittenFields => overwrittenFields;

    private readonly SavableConfigurationType configurationAreaType = SavableConfigurationType.OrderBookPreset;

    public OrderBookPresetConfigurationModel(
        OrderBookGenericConfiguration genericConfiguration, OrderBookGeneratedPreset generatedPreset,
        CurrencyPairKey currencyPairKey, Guid? guid, OrderBookPresetType type, OrderBookSharedPresetState? sharedState = null)
    {
        this.genericConfiguration = genericConfiguration;
        this.generatedPreset = generatedPreset;

        this.currencyPairKey = currencyPairKey;
        this.guid = guid;
        this.type = type;
        // Without a shared state a private one is created, keyed by the guid or by Guid.Empty when
        // there is none.
        this.sharedState = sharedState ?? new OrderBookSharedPresetState(guid ?? System.Guid.Empty);

        // Only Custom presets hand the shared state to the trade quantities; other types pass
        // null.
        orderBookTradeQuantities = new OrderBookTradeQuantities(genericConfiguration, currencyPairKey,
            type == OrderBookPresetType.Custom ? SharedState : null);
        volumeOverwrittenFieldsBridge = new OrderBookVolumeOverwrittenFieldsBridge(VolumeSettings, OverwrittenFields);

        // Handlers are attached before any refresh closure is registered; Dispose detaches the
        // same six handlers.
        genericConfiguration.PresetFieldChanged += OnPresetFieldChanged;
        generatedPreset.PropertyChanged += OnGeneratedPropertyChanged;
        genericConfiguration.GlobalVolumeSettingsChanged += OnGlobalVolumeSettingsChanged;
        genericConfiguration.MarketVolumeSettingsChanged += OnMarketVolumeSettingsChanged;
        VolumeSettings.PropertyChanged += OnVolumeSettingsPropertyChanged;
        SharedState.PropertyChanged += OnSharedStatePropertyChanged;

        // Registers the refresh and reset closures for the five overridable scalar fields. Nothing
        // is applied yet, so these calls must finish before the two initializers below, which look
        // the closures up by key. For BaseValue and the multiplier, the refresh step is the full
        // recomputation.
        SetupAndInit(OrderBookPresetField.BaseValue,
            nameof(BaseValue), () => baseValueToUse is not null, InitializeValuesInRelevantProperties, () => baseValueToUse = null);

        SetupAndInit(OrderBookPresetField.BaseValueMultiplier,
            nameof(BaseValueMultiplierPercent), () => baseValueMultiplierToUse is not null, InitializeValuesInRelevantProperties, () => baseValueMultiplierToUse = null);

        SetupAndInit(OrderBookPresetField.TickSumPeriod,
            nameof(TickSumPeriod), () => SharedState.TickSumPeriod is not null, () => Preset.TickSumPeriod = TickSumPeriod,
            () => SharedState.TickSumPeriod = null);

        SetupAndInit(OrderBookPresetField.ClusterTimeIntervalMinutes,
            nameof(ClusterTimeIntervalMinutes), () => SharedState.ClusterTimeIntervalMinutes is not null,
            () => Preset.ClusterTimeIntervalMinutes = ClusterTimeIntervalMinutes,
            () => SharedState.ClusterTimeIntervalMinutes = null);

        SetupAndInit(OrderBookPresetField.UseDollarMode,
            nameof(UseDollarMode), () => SharedState.UseDollarMode is not null, () => Preset.UseDollarMode = UseDollarMode,
            () => SharedState.UseDollarMode = null);

        // Lot quantities are set first, then every threshold and shared value is pushed into
        // Preset.
        InitializeLotQuantities();
        InitializeValuesInRelevantProperties();
    }

    /// <summary>
    /// A per-preset volume setting changed: recompute, notify the percent properties, then tell
    /// savers the configuration area changed.
    /// </summary>
    private void OnVolumeSettingsPropertyChanged(object? sender, PropertyChangedEventArgs args)
    {
        OnSharedStatePropertyChanged();
        OnConfigurationAreaChanged();
    }

    private void OnGlobalVolumeSettingsChanged() => OnSharedStatePropertyChanged();

    /// <summary>
    /// Reacts only when the changed market defaults are for this pair's exchange and market type;
    /// the symbol is not compared.
    /// </summary>
    private void OnMarketVolumeSettingsChanged(OrderBookMarketDefaultsKey key)
    {
        if (key.ExchangeType == CurrencyPairKey.ExchangeType && key.MarketType == CurrencyPairKey.MarketType)
            OnSharedStatePropertyChanged();
    }

    /// <summary>
    /// Recomputes runtime values and re-raises the seven percent properties, whose getters depend
    /// on the settings that may have changed.
    /// </summary>
    private void OnSharedStatePropertyChanged()
    {
        InitializeValuesInRelevantProperties();
        OnVolumeSettingsPropertyChanged();
    }

    private void OnVolumeSettingsPropertyChanged()
    {
        OnPropertyChanged(nameof(FillLimitPercent));
        OnPropertyChanged(nameof(LargeVolumeLimitPercent));
        OnPropertyChanged(nameof(ExtraLargeVolumeLimitPercent));
        OnPropertyChanged(nameof(ClusterFillLimitPercent));
        OnPropertyChanged(nameof(ClusterVisibleLimitPercent));
        OnPropertyChanged(nameof(VisibleTickVolumePercent));
        OnPropertyChanged(nameof(FilteredTickVolumePercent));
    }

    /// <summary>
    /// Clears every volume override and the overwritten list, then runs all five initializers. The
    /// BaseValue and multiplier initializers each end in a full recomputation, so Preset is
    /// refreshed afterwards.
    /// </summary>
    public void ResetAllFieldsToDefault()
    {
        VolumeSettings.ResetAll();
        OverwrittenFields.Clear();
        foreach (var initializer in presetFieldInitializers.Values)
            initializer();
    }

    /// <summary>
    /// Volume threshold fields are looked up through their descriptor: that setting is reset, its
    /// percent property is notified, and values are recomputed. Any other field must be one of the
    /// five registered in the constructor, or the dictionary indexer throws KeyNotFoundException.
    /// </summary>
    public void ResetFieldToDefault(OrderBookPresetField field)
    {
        if (OrderBookVolumeThresholdDescriptors.TryGetByPresetField(field, out var descriptor) && descriptor is not null)
        {
            VolumeSettings.Get(descriptor.Field).ResetAll();
            OnPropertyChanged(descriptor.Field);
            InitializeValuesInRelevantProperties();
            return;
        }

        presetFieldInitializers[field]();
    }

    /// <summary>
    /// Maps a threshold field to its percent property name so the matching property change is
    /// raised.
    /// </summary>
    private void OnPropertyChanged(OrderBookVolumeThresholdField field) =>
        OnPropertyChanged(OrderBookVolumeThresholdDescriptors.Get(field).PercentPropertyName);

    /// <summary>
    /// Builds two closures for a field. The refresh closure runs updater and then syncs
    /// OverwrittenFields by asking overwriteChecker whether an override is present. The reset
    /// closure clears the override with resetter, raises generatedPropertyName, and then refreshes.
    /// For example, resetting TickSumPeriod sets SharedState.TickSumPeriod to null, so the refresh
    /// copies the generic value into Preset and removes the field from the list.
    /// </summary>
    private void SetupAndInit(OrderBookPresetField field, string generatedPropertyName, Func<bool> overwriteChecker, Action updater, Action resetter)
    {
        presetFieldResetters[field] = () =>
        {
            updater();

            if (overwriteChecker())
            {
                // The Contains check prevents duplicate entries when refresh runs repeatedly while
                // an override stays set.
                if (!OverwrittenFields.Contains(field))
                    OverwrittenFields.Add(field);
            }
            else
            {
                OverwrittenFields.Remove(field);
            }
        };

        presetFieldInitializers[field] = () =>
        {
            resetter();
            OnPropertyChanged(generatedPropertyName);
            presetFieldResetters[field]();
        };
    }

    /// <summary>
    /// Relays shared-state changes. This relies on the shared state reporting property names equal
    /// to this class's property names. Each scalar case also refreshes its field so Preset and
    /// OverwrittenFields follow. Other names are ignored.
    /// </summary>
    private void OnSharedStatePropertyChanged(object? sender, PropertyChangedEventArgs args)
    {
        switch (args.PropertyName)
        {
            case nameof(Name):
                OnPropertyChanged(nameof(Name));
                return;
            case nameof(TickSumPeriod):
                OnPropertyChanged(nameof(TickSumPeriod));
                presetFieldResetters[OrderBookPresetField.TickSumPeriod]();
                return;
            case nameof(ClusterTimeIntervalMinutes):
                OnPropertyChanged(nameof(ClusterTimeIntervalMinutes));
                presetFieldResetters[OrderBookPresetField.ClusterTimeIntervalMinutes]();
                return;
            case nameof(UseDollarMode):
                OnPropertyChanged(nameof(UseDollarMode));
                presetFieldResetters[OrderBookPresetField.UseDollarMode]();
                return;
        }
    }

    /// <summary>
    /// Threshold fields changed in the generic configuration trigger a full recomputation; any
    /// other field is refreshed through its closure and must be one of the five registered ones.
    /// </summary>
    private void OnPresetFieldChanged(object? sender, OrderBookPresetField field)
    {
        switch (field)
        {
            case
                OrderBookPresetField.FillLimit or
                OrderBookPresetField.LargeVolumeLimit or
                OrderBookPresetField.ExtraLargeVolumeLimit or
                OrderBookPresetField.ClusterFillLimit or
                OrderBookPresetField.ClusterNotableLimit or
                OrderBookPresetField.VisibleTickVolume or
                OrderBookPresetField.FilteredTickVolume:
                InitializeValuesInRelevantProperties();
                break;
            default:
                presetFieldResetters[field]();
                break;
        }
    }

    private void OnGeneratedPropertyChanged(object? sender, PropertyChangedEventArgs args)
    {
        switch (args.PropertyName)
        {
            // BaseValue is refreshed only when the statistic that changed is the one selected by
            // GeneratedPresetMathType; with an unmatched math type none of these three cases
            // refreshes it.
            case nameof(generatedPreset.BaseMedianValue):
            {
                if (genericConfiguration.GeneratedPresetMathType == GeneratedPresetMathType.Median)
                    presetFieldResetters[OrderBookPresetField.BaseValue]();
                break;
            }
            case "BaseMaxValue":
            {
                if (genericConfiguration.GeneratedPresetMathType == GeneratedPresetMathType.Max)
                    presetFieldResetters[OrderBookPresetField.BaseValue]();
                break;
            }
            case "BaseAverageValue":
            {
                if (genericConfiguration.GeneratedPresetMathType == GeneratedPresetMathType.Average)
                    presetFieldResetters[OrderBookPresetField.BaseValue]();
                break;
            }
            // A new last price changes lot-based thresholds and lot quantities, so both are
            // recomputed.
            case nameof(generatedPreset.LastPrice)
              or nameof(generatedPreset.LastPriceWasSetInGenerated):
            {
                InitializeLotQuantities();
                InitializeValuesInRelevantProperties();
                break;
            }
        }
    }

    private void InitializeLotQuantities()
    {
        var lastPrice = generatedPreset.LastPrice;
        // The property pattern rejects a null or non-positive LastPrice and a null CurrencyPair,
        // which makes the null-forgiving accesses below safe.
        if (generatedPreset is not { LastPrice: > 0, CurrencyPair: not null })
            return;

        OrderBookTradeQuantities.SetLotQuantity(lastPrice!.Value, generatedPreset.CurrencyPair!);
    }

    /// <summary>
    /// Computes the runtime value of every volume threshold from the settings resolved across the
    /// per-preset, per-market and global volume settings, then refreshes the shared scalar fields.
    /// </summary>
    private void InitializeValuesInRelevantProperties()
    {
        var settings = genericConfiguration.GetMarketVolumeSettingsOrNull(CurrencyPairKey);
        // With no last price, lot-mode thresholds multiply by 0 and then go through the clamp
        // below.
        var lastPrice = generatedPreset.LastPrice ?? 0;
        foreach (var descriptor in OrderBookVolumeThresholdDescriptors.All)
        {
            var resolved = volumeSettingsResolver.ResolveThreshold(
                descriptor.Field,
                VolumeSettings,
                settings,
                genericConfiguration.VolumeSettings);

            // Dollar mode uses the amount directly, Lot mode converts lots to money with the last
            // price, and percent mode scales the base value. Example: BaseValue 1000, multiplier
            // 200 and Percent 50 give 1000 × 2 × 0.5 = 1000.
            var value = resolved.InputMode switch
            {
                OrderBookVolumeInputMode.Dollar => resolved.Dollar,
                OrderBookVolumeInputMode.Lot => resolved.Lot * lastPrice,
                _ => BaseValue * (BaseValueMultiplierPercent / 100) * (resolved.Percent / 100)
            };

            // Descriptors that allow zero turn negative results into 0; the others turn zero or
            // negative results into 1, so such thresholds stay positive.
            value = descriptor.AllowZero
                ? (value >= 0m ? value : 0m)
                : (value > 0m ? value : 1m);
            descriptor.SetRuntimeValue(Preset, value);
        }

        // BaseValue and the multiplier are skipped because their refresh closures call this
        // method, and running them here would recurse without end.
        foreach (var presetFieldResetterPair in presetFieldResetters.Where(x =>
                     x.Key != OrderBookPresetField.BaseValue && x.Key != OrderBookPresetField.BaseValueMultiplier))
        {
            presetFieldResetterPair.Value();
        }

        Preset.BaseValueMultiplierPercent = BaseValueMultiplierPercent;
    }

    public decimal BaseValue
    {
        // Example: with no override and math type Max, this returns the generated BaseMaxValue.
        get => baseValueToUse ?? BaseAverageValueUse;
        set
        {
            // Zero or negative input is stored as 1. The BaseValue refresh closure, which
            // recomputes values and marks the field overwritten, is passed to SetProperty.
            SetProperty(ref baseValueToUse, value > 0 ? value : 1,
                presetFieldResetters[OrderBookPresetField.BaseValue],
                nameof(BaseValue));
        }
    }

    public decimal BaseValueMultiplierPercent
    {
        get => baseValueMultiplierToUse ?? genericConfiguration.BaseValueMultiplierPercent;
        set
        {
            SetProperty(ref baseValueMultiplierToUse,
                OrderBookPresetsUtilities.ValidateUnlimitedPercent(value),
                presetFieldResetters[OrderBookPresetField.BaseValueMultiplier],
                nameof(BaseValueMultiplierPercent));
        }
    }

    /// <summary>
    /// Picks the generated statistic named by GeneratedPresetMathType; an unmatched type falls back
    /// to the average.
    /// </summary>
    private decimal BaseAverageValueUse =>
        genericConfiguration.GeneratedPresetMathType switch
        {
            GeneratedPresetMathType.Median => generatedPreset.BaseMedianValue,
            GeneratedPresetMathType.Average => generatedPreset.BaseAverageValue,
            GeneratedPresetMathType.Max => generatedPreset.BaseMaxValue,
            _ => generatedPreset.BaseAverageValue
        };

    private OrderBookVolumeThresholdSetting GetThresholdSetting(OrderBookVolumeThresholdField field) => VolumeSettings.Get(field);

    /// <summary>
    /// The getter returns the resolved percent, which may be inherited, while the setter always
    /// writes the per-preset setting. The early return compares against that per-preset value, not
    /// the resolved one.
    /// </summary>
    public decimal FillLimitPercent
    {
        get => GetResolvedPercent(OrderBookVolumeThresholdField.FillLimit);
        set
        {
            // Input is validated as an unlimited percent and then normalized for this field before
            // it is stored.
            var normalized = OrderBookVolumeThresholdValidation.NormalizePercentValue(OrderBookVolumeThresholdField.FillLimit, OrderBookPresetsUtilities.ValidateUnlimitedPercent(value));
            var resolved = GetThresholdSetting(OrderBookVolumeThresholdField.FillLimit);
            if (resolved.Percent == normalized)
                return;
            resolved.Percent = normalized;
            OnPropertyChanged(nameof(FillLimitPercent));
            InitializeValuesInRelevantProperties();
        }
    }

    public decimal LargeVolumeLimitPercent
    {
        get => GetResolvedPercent(OrderBookVolumeThresholdField.LargeVolumeLimit);
        set
        {
            var normalized = OrderBookVolumeThresholdValidation.NormalizePercentValue(OrderBookVolumeThresholdField.LargeVolumeLimit, OrderBookPresetsUtilities.ValidateUnlimitedPercent(value));
            var resolved = GetThresholdSetting(OrderBookVolumeThresholdField.LargeVolumeLimit);
            if (resolved.Percent == normalized)
                return;
            resolved.Percent = normalized;
            OnPropertyChanged(nameof(LargeVolumeLimitPercent));
            InitializeValuesInRelevantProperties();
        }
    }

    public decimal ExtraLargeVolumeLimitPercent
    {
        get => GetResolvedPercent(OrderBookVolumeThresholdField.ExtraLargeVolumeLimit);
        set
        {
            var normalized = OrderBookVolumeThresholdValidation.NormalizePercentValue(OrderBookVolumeThresholdField.ExtraLargeVolumeLimit, OrderBookPresetsUtilities.ValidateUnlimitedPercent(value));
            var resolved = GetThresholdSetting(OrderBookVolumeThresholdField.ExtraLargeVolumeLimit);
            if (resolved.Percent == normalized)
                return;
            resolved.Percent = normalized;
            OnPropertyChanged(nameof(ExtraLargeVolumeLimitPercent));
            InitializeValuesInRelevantProperties();
        }
    }

    public decimal ClusterFillLimitPercent
    {
        get => GetResolvedPercent(OrderBookVolumeThresholdField.ClusterFillLimit);
        set
        {
            var normalized = OrderBookVolumeThresholdValidation.NormalizePercentValue(OrderBookVolumeThresholdField.ClusterFillLimit, OrderBookPresetsUtilities.ValidateUnlimitedPercent(value));
            var resolved = GetThresholdSetting(OrderBookVolumeThresholdField.ClusterFillLimit);
            if (resolved.Percent == normalized)
                return;
            resolved.Percent = normalized;
            OnPropertyChanged(nameof(ClusterFillLimitPercent));
            InitializeValuesInRelevantProperties();
        }
    }

    /// <summary>
    /// Unlike the first four percent properties, this one and the two tick properties round to two
    /// decimals and turn negatives into 0 before normalizing. Example: -3 becomes 0 and 12.345
    /// becomes 12.34.
    /// </summary>
    public decimal ClusterVisibleLimitPercent
    {
        get => GetResolvedPercent(OrderBookVolumeThresholdField.ClusterVisibleLimit);
        set
        {
            var normalized = OrderBookVolumeThresholdValidation.NormalizePercentValue(OrderBookVolumeThresholdField.ClusterVisibleLimit, value >= 0 ? Math.Round(value, 2) : 0);
            var resolved = GetThresholdSetting(OrderBookVolumeThresholdField.ClusterVisibleLimit);
            if (resolved.Percent == normalized)
                return;
            resolved.Percent = normalized;
            OnPropertyChanged(nameof(ClusterVisibleLimitPercent));
            InitializeValuesInRelevantProperties();
        }
    }

    public decimal VisibleTickVolumePercent
    {
        get => GetResolvedPercent(OrderBookVolumeThresholdField.VisibleTickVolume);
        set
        {
            var normalized = OrderBookVolumeThresholdValidation.NormalizePercentValue(OrderBookVolumeThresholdField.VisibleTickVolume, value >= 0 ? Math.Round(value, 2) : 0);
            var resolved = GetThresholdSetting(OrderBookVolumeThresholdField.VisibleTickVolume);
            if (resolved.Percent == normalized)
                return;
            resolved.Percent = normalized;
            OnPropertyChanged(nameof(VisibleTickVolumePercent));
            InitializeValuesInRelevantProperties();
        }
    }

    public decimal FilteredTickVolumePercent
    {
        get => GetResolvedPercent(OrderBookVolumeThresholdField.FilteredTickVolume);
        set
        {
            var normalized = OrderBookVolumeThresholdValidation.NormalizePercentValue(OrderBookVolumeThresholdField.FilteredTickVolume, value >= 0 ? Math.Round(value, 2) : 0);
            var resolved = GetThresholdSetting(OrderBookVolumeThresholdField.FilteredTickVolume);
            if (resolved.Percent == normalized)
                return;
            resolved.Percent = normalized;
            OnPropertyChanged(nameof(FilteredTickVolumePercent));
            InitializeValuesInRelevantProperties();
        }
    }

    /// <summary>
    /// Resolves the same way as InitializeValuesInRelevantProperties but returns only the percent,
    /// whatever input mode the threshold uses.
    /// </summary>
    private decimal GetResolvedPercent(OrderBookVolumeThresholdField field)
    {
        var settings = genericConfiguration.GetMarketVolumeSettingsOrNull(CurrencyPairKey);
        return volumeSettingsResolver.ResolveThreshold(field, VolumeSettings, settings, genericConfiguration.VolumeSettings).Percent;
    }

    public int ClusterTimeIntervalMinutes
    {
        get => SharedState.ClusterTimeIntervalMinutes ?? genericConfiguration.ClusterTimeIntervalMinutes;
        set
        {
            // Values below 5 become 1; from 5 up they pass through GetValidInterval. Example: 3
            // becomes 1. Writing the shared state leads back here through
            // OnSharedStatePropertyChanged, which refreshes Preset.
            var newValue = value >= 5 ? OrderBookPresetsUtilities.GetValidInterval(value) : 1;
            if (SharedState.ClusterTimeIntervalMinutes == newValue)
                return;
            SharedState.ClusterTimeIntervalMinutes = newValue;
        }
    }

    public int TickSumPeriod
    {
        get => SharedState.TickSumPeriod ?? genericConfiguration.TickSumPeriod;
        set
        {
            // Negative periods are stored as 0.
            var newValue = value >= 0 ? value : 0;
            if (SharedState.TickSumPeriod == newValue)
                return;
            SharedState.TickSumPeriod = newValue;
        }
    }

    public bool UseDollarMode
    {
        get => SharedState.UseDollarMode ?? genericConfiguration.UseDollarMode;
        set
        {
            // Setting a value equal to the inherited default still stores it as an override,
            // because only null means inherited.
            if (SharedState.UseDollarMode == value)
                return;
            SharedState.UseDollarMode = value;
        }
    }

    public SavableConfigurationType ConfigurationAreaType => configurationAreaType;
    public event EventHandler<SavableConfigurationType>? ConfigurationAreaChanged;

    /// <summary>
    /// Detaching before attaching keeps handlers from being added twice when this is called more
    /// than once.
    /// </summary>
    public void InitConfigurationAreaChanged()
    {
        OrderBookTradeQuantities.InitConfigurationAreaChanged();

        DeInitConfigurationAreaChanged();
        InitConfigurationAreaChangedInternal();
    }

    private void OnConfigurationAreaChanged() => ConfigurationAreaChanged?.Invoke(this, ConfigurationAreaType);

    private void OnConfigurationAreaChanged(object? sender, SavableConfigurationType type) => OnConfigurationAreaChanged();

    private void OnConfigurationAreaChanged(object? sender, PropertyChangedEventArgs args) => OnConfigurationAreaChanged();

    public void Load(OrderBookPairDTO dto) => Load(dto, true);

    /// <summary>
    /// Handlers are detached while loading so each assignment does not fire
    /// ConfigurationAreaChanged, and they are reattached at the end. With loadSharedState false,
    /// the shared name, scalar overrides and volume settings are kept, and only this preset's base
    /// overrides and trade quantities are replaced.
    /// </summary>
    internal void Load(OrderBookPairDTO dto, bool loadSharedState)
    {
        DeInitConfigurationAreaChanged();

        baseValueToUse = null;
        baseValueMultiplierToUse = null;

        // The two base overrides are cleared first and marked again below only if the DTO supplies
        // them.
        OverwrittenFields.Remove(OrderBookPresetField.BaseValue);
        OverwrittenFields.Remove(OrderBookPresetField.BaseValueMultiplier);

        if (loadSharedState)
        {
            OverwrittenFields.Remove(OrderBookPresetField.TickSumPeriod);
            OverwrittenFields.Remove(OrderBookPresetField.ClusterTimeIntervalMinutes);
            OverwrittenFields.Remove(OrderBookPresetField.UseDollarMode);

            VolumeSettings.ResetAll();
            // A DTO with VolumeSettings uses the mapping; without it the older multiplier fields
            // are read instead.
            if (dto.VolumeSettings != null)
                OrderBookVolumeSettingsDtoMapping.Apply(VolumeSettings, dto.VolumeSettings);
            else
                LoadLegacyVolumeSettings(dto);

            // Missing sections leave null, so those fields go back to inheriting.
            SharedState.ClusterTimeIntervalMinutes = dto.Cluster?.TimeInterval;
            SharedState.TickSumPeriod = dto.Ticks?.SummationPeriod;
            SharedState.UseDollarMode = dto.UseDollarMode;
        }

        var volumesDto = dto.Volumes;
        if (volumesDto is not null)
        {
            baseValueToUse = volumesDto.BaseValue;
            baseValueMultiplierToUse = volumesDto.BaseValueMultiplier;
        }

        OrderBookTradeQuantities.Load((dto.LotQuantities, dto.UsdQuantities), loadSharedState);

        if (baseValueToUse is not null && !OverwrittenFields.Contains(OrderBookPresetField.BaseValue))
            OverwrittenFields.Add(OrderBookPresetField.BaseValue);
        if (baseValueMultiplierToUse is not null && !OverwrittenFields.Contains(OrderBookPresetField.BaseValueMultiplier))
            OverwrittenFields.Add(OrderBookPresetField.BaseValueMultiplier);

        // Recomputation is skipped until the generated preset is initialized, since base values
        // and last price come from it.
        if (generatedPreset.IsInitialized)
            InitializeValuesInRelevantProperties();

        InitConfigurationAreaChangedInternal();
    }

    /// <summary>
    /// Maps the older multiplier fields onto threshold percents, normalizing each. Absent values
    /// keep the defaults set by ResetAll.
    /// </summary>
    private void LoadLegacyVolumeSettings(OrderBookPairDTO dto)
    {
        VolumeSettings.ResetAll();

        var volumesDto = dto.Volumes;
        if (volumesDto is not null)
        {
            if (volumesDto.FillVolumeMultiplier.HasValue)
                VolumeSettings.Get(OrderBookVolumeThresholdField.FillLimit).Percent =
                    OrderBookVolumeThresholdValidation.NormalizePercentValue(OrderBookVolumeThresholdField.FillLimit, volumesDto.FillVolumeMultiplier.Value);
            if (volumesDto.LargeVolumeMultiplier.HasValue)
                VolumeSettings.Get(OrderBookVolumeThresholdField.LargeVolumeLimit).Percent =
                    OrderBookVolumeThresholdValidation.NormalizePercentValue(OrderBookVolumeThresholdField.LargeVolumeLimit, volumesDto.LargeVolumeMultiplier.Value);
            if (volumesDto.ExtraLargeVolumeMultiplier.HasValue)
                VolumeSettings.Get(OrderBookVolumeThresholdField.ExtraLargeVolumeLimit).Percent =
                    OrderBookVolumeThresholdValidation.NormalizePercentValue(OrderBookVolumeThresholdField.ExtraLargeVolumeLimit, volumesDto.ExtraLargeVolumeMultiplier.Value);
        }

        var clusterDto = dto.Cluster;
        if (clusterDto is not null)
        {
            if (clusterDto.FillVolumeMultiplier.HasValue)
                VolumeSettings.Get(OrderBookVolumeThresholdField.ClusterFillLimit).Percent =
                    OrderBookVolumeThresholdValidation.NormalizePercentValue(OrderBookVolumeThresholdField.ClusterFillLimit, clusterDto.FillVolumeMultiplier.Value);
            if (clusterDto.VisibleVolumeMultiplier.HasValue)
                VolumeSettings.Get(OrderBookVolumeThresholdField.ClusterVisibleLimit).Percent =
                    OrderBookVolumeThresholdValidation.NormalizePercentValue(OrderBookVolumeThresholdField.ClusterVisibleLimit, clusterDto.VisibleVolumeMultiplier.Value);
        }

        var ticksDto = dto.Ticks;
        if (ticksDto is not null)
        {
            if (ticksDto.VisibleVolumeMultiplier.HasValue)
                VolumeSettings.Get(OrderBookVolumeThresholdField.VisibleTickVolume).Percent =
                    OrderBookVolumeThresholdValidation.NormalizePercentValue(OrderBookVolumeThresholdField.VisibleTickVolume, ticksDto.VisibleVolumeMultiplier.Value);
            if (ticksDto.FilteredVolumeMultiplier.HasValue)
                VolumeSettings.Get(OrderBookVolumeThresholdField.FilteredTickVolume).Percent =
                    OrderBookVolumeThresholdValidation.NormalizePercentValue(OrderBookVolumeThresholdField.FilteredTickVolume, ticksDto.FilteredVolumeMultiplier.Value);
        }
    }

    /// <summary>
    /// Persists the raw overrides, with null for inherited values, rather than the effective
    /// values, so a later Load restores the same inheritance.
    /// </summary>
    public OrderBookPairDTO Save()
    {
        var (lotQuantities, usdQuantities) = OrderBookTradeQuantities.Save();

        return new OrderBookPairDTO
        {
            Symbol = CurrencyPairKey.Symbol,
            MarketType = CurrencyPairKey.MarketType,
            ExchangeType = CurrencyPairKey.ExchangeType,
            IsDefault = Type == OrderBookPresetType.Default,
            PresetName = Name,
            Guid = Guid,
            LotQuantities = lotQuantities,
            UsdQuantities = usdQuantities,
            VolumeSettings = OrderBookVolumeSettingsDtoMapping.ToDto(VolumeSettings),
            Volumes = new VolumesDTO
            {
                BaseValue = baseValueToUse,
                BaseValueMultiplier = baseValueMultiplierToUse
            },
            Cluster = new ClusterDTO
            {
                TimeInterval = SharedState.ClusterTimeIntervalMinutes
            },
            Ticks = new TicksDTO
            {
                SummationPeriod = SharedState.TickSumPeriod
            },
            UseDollarMode = SharedState.UseDollarMode
        };
    }

    /// <summary>
    /// Handlers are detached during the reset and reattached afterwards, so no
    /// ConfigurationAreaChanged is raised by this call itself.
    /// </summary>
    public void Reset()
    {
        DeInitConfigurationAreaChanged();
        OrderBookTradeQuantities.Reset();
        ResetAllFieldsToDefault();
        InitConfigurationAreaChangedInternal();
    }

    /// <summary>
    /// Any property change of this model, or a change in trade quantities, is reported to savers as
    /// a change of the OrderBookPreset configuration area.
    /// </summary>
    private void InitConfigurationAreaChangedInternal()
    {
        PropertyChanged += OnConfigurationAreaChanged;
        OrderBookTradeQuantities.ConfigurationAreaChanged += OnConfigurationAreaChanged;
    }

    private void DeInitConfigurationAreaChanged()
    {
        PropertyChanged -= OnConfigurationAreaChanged;
        OrderBookTradeQuantities.ConfigurationAreaChanged -= OnConfigurationAreaChanged;
    }

    /// <summary>
    /// Detaches every handler attached in the constructor, including those on the possibly shared
    /// state, and disposes the owned bridge and trade quantities.
    /// </summary>
    public void Dispose()
    {
        generatedPreset.PropertyChanged -= OnGeneratedPropertyChanged;
        genericConfiguration.PresetFieldChanged -= OnPresetFieldChanged;
        genericConfiguration.GlobalVolumeSettingsChanged -= OnGlobalVolumeSettingsChanged;
        genericConfiguration.MarketVolumeSettingsChanged -= OnMarketVolumeSettingsChanged;
        VolumeSettings.PropertyChanged -= OnVolumeSettingsPropertyChanged;
        SharedState.PropertyChanged -= OnSharedStatePropertyChanged;
        volumeOverwrittenFieldsBridge.Dispose();
        OrderBookTradeQuantities.Dispose();
        DeInitConfigurationAreaChanged();
    }
}
