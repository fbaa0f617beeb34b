/*
 * Backs one row of an order-book volume threshold editor, for a single field at one of three
 * layers: global defaults, market defaults or a preset. The row edits its own layer's threshold
 * setting through three text properties and two commands. It computes what applies (Effective) and
 * what would apply without its own layer (BaseEffective) by running
 * OrderBookVolumeSettingsResolver over the layer stack on every read. It listens to its setting
 * and to each related settings object, and any relevant change re-raises the full set of row
 * properties. The owner must call Dispose to detach those handlers.
 */
using JalbeDex.ApplicationCore.Localization.Notifications;
using JalbeDex.ApplicationCore.Primitives.Enums.OrderBook;
using JalbeDex.ApplicationCore.Primitives.Models.Configuration.OrderBook.Volume;
using JalbeDex.ApplicationCore.Utilities;
using JalbeDex.Presentation.Commands;
using System.ComponentModel;
using System.Globalization;
using System.Windows.Input;

namespace JalbeDex.Presentation.ViewModels.Configuration.OrderBook;

public sealed class OrderBookVolumeThresholdRowViewModel : DynamicLocalizedNotifyPropertyChangedBase, IDisposable
{
    /// <summary>
    /// The scope chooses which layers Effective and BaseEffective resolve and whether the text
    /// boxes fall back to effective values. It also decides how IsResetVisible is computed.
    /// </summary>
    private readonly OrderBookVolumeThresholdRowScope _scope;
    /// <summary>
    /// This is the layer the row edits: the global, market or preset settings, depending on scope.
    /// _setting is taken from it.
    /// </summary>
    private readonly OrderBookVolumeSettings _localSettings;
    private readonly OrderBookVolumeSettings? _marketSettings;
    private readonly OrderBookVolumeSettings _globalSettings;
    private readonly OrderBookVolumeThresholdSetting _setting;
    private readonly Action? _onUpdated;
    private readonly PropertyChangedEventHandler _settingChangedHandler;
    private readonly PropertyChangedEventHandler _localSettingsChangedHandler;
    private readonly PropertyChangedEventHandler? _globalSettingsChangedHandler;
    private readonly PropertyChangedEventHandler? _marketSettingsChangedHandler;
    private readonly Func<decimal?>? _getPercentBaseValue;
    private bool _hideClusterFill;

    /// <summary>
    /// Global rows pass the same object as both local and global settings and have no market layer,
    /// so the constructor subscribes to that object only once.
    /// </summary>
    public static OrderBookVolumeThresholdRowViewModel CreateGlobal(
        OrderBookVolumeThresholdField field,
        OrderBookVolumeSettings globalSettings,
        Action? onUpdated = null,
        Func<decimal?>? getPercentBaseValue = null)
        => new(field, OrderBookVolumeThresholdRowScope.GlobalDefaults, globalSettings, null, globalSettings, onUpdated, getPercentBaseValue);

    /// <summary>
    /// Market rows edit the market settings with the global settings as their parent. The market
    /// slot stays null because the local layer already is the market.
    /// </summary>
    public static OrderBookVolumeThresholdRowViewModel CreateMarket(
        OrderBookVolumeThresholdField field,
        OrderBookVolumeSettings marketSettings,
        OrderBookVolumeSettings globalSettings,
        Action? onUpdated = null,
        Func<decimal?>? getPercentBaseValue = null)
        => new(field, OrderBookVolumeThresholdRowScope.MarketDefaults, marketSettings, null, globalSettings, onUpdated, getPercentBaseValue);

    /// <summary>
    /// Preset rows sit on top of both the market and global layers, so all three slots are filled.
    /// </summary>
    public static OrderBookVolumeThresholdRowViewModel CreatePreset(
        OrderBookVolumeThresholdField field,
        OrderBookVolumeSettings presetSettings,
        OrderBookVolumeSettings marketSettings,
        OrderBookVolumeSettings globalSettings,
        Action? onUpdated = null,
        Func<decimal?>? getPercentBaseValue = null)
        => new(field, OrderBookVolumeThresholdRowScope.Preset, presetSettings, marketSettings, globalSettings, onUpdated, getPercentBaseValue);

    private readonly OrderBookVolumeSettingsResolver _resolver = new();

    private OrderBookVolumeThresholdRowViewModel(
        OrderBookVolumeThresholdField field,
        OrderBookVolumeThresholdRowScope scope,
        OrderBookVolumeSettings localSettings,
        OrderBookVolumeSettings? marketSettings,
        OrderBookVolumeSettings globalSettings,
        Action? onUpdated,
        Func<decimal?>? getPercentBaseValue)
    {
        Field = field;
        _scope = scope;
        _localSettings = localSettings;
        _marketSettings = marketSettings;
        _globalSettings = globalSettings;
        _setting = localSettings.Get(field);
        _onUpdated = onUpdated;
        _getPercentBaseValue = getPercentBaseValue;
        // Toggling the mode hands both the current and the inherited resolution to the helper,
        // then notifies the owner and refreshes every bound property.
        ToggleModeCommand = new RelayCommand(_ =>
        {
            OrderBookVolumeThresholdRowUiHelper.ToggleInputMode(_setting, Effective, BaseEffective);
            _onUpdated?.Invoke();
            RaiseRowPropertiesChanged();
        });
        ResetAllCommand = new RelayCommand(_ =>
        {
            _setting.ResetAll();
            _onUpdated?.Invoke();
            RaiseRowPropertiesChanged();
        });
        // Edits made through the text setters reach the UI only through this handler, because
        // those setters raise no notifications themselves.
        _settingChangedHandler = (_, _) => RaiseRowPropertiesChanged();
        _setting.PropertyChanged += _settingChangedHandler;

        _localSettingsChangedHandler = OnRelatedVolumeSettingsChanged;
        _localSettings.PropertyChanged += _localSettingsChangedHandler;

        // In global scope the local and global settings are the same object. Subscribing twice
        // would refresh the row twice per change and would need two unsubscriptions.
        if (!ReferenceEquals(_globalSettings, _localSettings))
        {
            _globalSettingsChangedHandler = OnRelatedVolumeSettingsChanged;
            _globalSettings.PropertyChanged += _globalSettingsChangedHandler;
        }

        if (_marketSettings is not null)
        {
            _marketSettingsChangedHandler = OnRelatedVolumeSettingsChanged;
            _marketSettings.PropertyChanged += _marketSettingsChangedHandler;
        }
    }

    public OrderBookVolumeThresholdField Field { get; }

    [LocalizedProperty]
    public string DisplayName => L[OrderBookVolumeThresholdDescriptors.Get(Field).TranslationKey];

    public string PercentText
    {
        // Non-global rows show an empty box while they inherit, so only their own overrides
        // appear. Global rows always show a number because they fall back to the resolved value.
        get => _setting.Percent?.ToString(CultureInfo.InvariantCulture)
            ?? (_scope == OrderBookVolumeThresholdRowScope.GlobalDefaults ? EffectivePercentText : string.Empty);
        set
        {
            // Blank input clears the override, so the value is inherited again.
            if (string.IsNullOrWhiteSpace(value))
            {
                _setting.Percent = null;
                _onUpdated?.Invoke();
                return;
            }

            // Invariant parsing with NumberStyles.Any accepts "1,500.5" as 1500.5. Text that fails
            // to parse leaves the setting unchanged and does not call _onUpdated.
            if (decimal.TryParse(value, NumberStyles.Any, CultureInfo.InvariantCulture, out var parsed))
            {
                // The per-field normalizer may adjust the parsed number before it is stored.
                var normalized = OrderBookVolumeThresholdValidation.NormalizePercentValue(Field, parsed);
                _setting.Percent = normalized;
                _onUpdated?.Invoke();
            }
        }
    }

    public string DollarText
    {
        // Uses the same fallback and parsing rules as PercentText, with the dollar normalizer.
        get => _setting.Dollar?.ToString(CultureInfo.InvariantCulture)
            ?? (_scope == OrderBookVolumeThresholdRowScope.GlobalDefaults ? EffectiveDollarText : string.Empty);
        set
        {
            if (string.IsNullOrWhiteSpace(value))
            {
                _setting.Dollar = null;
                _onUpdated?.Invoke();
                return;
            }

            if (decimal.TryParse(value, NumberStyles.Any, CultureInfo.InvariantCulture, out var parsed))
            {
                var normalized = OrderBookVolumeThresholdValidation.NormalizeDollarValue(Field, parsed);
                _setting.Dollar = normalized;
                _onUpdated?.Invoke();
            }
        }
    }

    public string LotText
    {
        // Uses the same fallback and parsing rules as PercentText, with the lot normalizer.
        get => _setting.Lot?.ToString(CultureInfo.InvariantCulture)
            ?? (_scope == OrderBookVolumeThresholdRowScope.GlobalDefaults ? EffectiveLotText : string.Empty);
        set
        {
            if (string.IsNullOrWhiteSpace(value))
            {
                _setting.Lot = null;
                _onUpdated?.Invoke();
                return;
            }

            if (decimal.TryParse(value, NumberStyles.Any, CultureInfo.InvariantCulture, out var parsed))
            {
                var normalized = OrderBookVolumeThresholdValidation.NormalizeLotValue(Field, parsed);
                _setting.Lot = normalized;
                _onUpdated?.Invoke();
            }
        }
    }

    /// <summary>
    /// In every scope the readable text comes out as _setting.Dollar ?? Effective.Dollar, because
    /// the inner fallback is also Effective.Dollar. The same holds for the lot pair below.
    /// </summary>
    private decimal? DollarTextValue => _setting.Dollar ?? (_scope == OrderBookVolumeThresholdRowScope.GlobalDefaults ? Effective.Dollar : null);
    public string DollarReadableText => FormatCompactDollar(DollarTextValue ?? Effective.Dollar);

    private decimal? LotTextValue => _setting.Lot ?? (_scope == OrderBookVolumeThresholdRowScope.GlobalDefaults ? Effective.Lot : null);
    public string LotReadableText => FormatCompactLot(LotTextValue ?? Effective.Lot);

    /// <summary>
    /// Only the ClusterFillLimit row can be hidden; every other field stays visible whatever
    /// SetClusterFillHidden receives.
    /// </summary>
    public bool IsVisible => Field != OrderBookVolumeThresholdField.ClusterFillLimit || !_hideClusterFill;

    /// <summary>
    /// Only IsVisible is raised, since hiding the row changes no value.
    /// </summary>
    public void SetClusterFillHidden(bool hidden)
    {
        _hideClusterFill = hidden;
        OnPropertyChanged(nameof(IsVisible));
    }

    public bool IsModeOverridden => _setting.HasModeOverride;

    public bool IsValueOverridden => _setting.HasValueOverride;

    public bool IsDollarMode => Effective.InputMode is OrderBookVolumeInputMode.Dollar;

    public bool IsPercentMode => Effective.InputMode is OrderBookVolumeInputMode.PercentOfBase;

    public bool IsLotMode => Effective.InputMode is OrderBookVolumeInputMode.Lot;

    public string ModeToggleText => OrderBookVolumeThresholdRowUiHelper.GetModeToggleText(Effective.InputMode);

    /// <summary>
    /// Global rows have no parent layer to override, so Reset shows whenever the resolved mode,
    /// percent, dollar or lot differs from the built-in defaults. Lower layers show it whenever
    /// they carry their own mode or value.
    /// </summary>
    public bool IsResetVisible => _scope == OrderBookVolumeThresholdRowScope.GlobalDefaults
        ? !ResolvedEquals(Effective, BaseEffective)
        : _setting.HasModeOverride || _setting.HasValueOverride;

    public string EffectivePercentText => Effective.Percent.ToString(CultureInfo.InvariantCulture);

    public string EffectiveDollarText => Effective.Dollar.ToString(CultureInfo.InvariantCulture);

    public string EffectiveLotText => Effective.Lot.ToString(CultureInfo.InvariantCulture);

    public string EffectiveModeText => Effective.InputMode.ToString();

    /// <summary>
    /// Converts the effective percentage into an amount using the caller's base value; for example,
    /// a base of 2,500,000 at 5 percent gives 125,000. Without a callback, or when the callback
    /// returns null, the value is null and the text is empty.
    /// </summary>
    public decimal? PercentDerivedValue
    {
        get
        {
            var baseValue = _getPercentBaseValue?.Invoke();
            if (baseValue is null)
            {
                return null;
            }

            return baseValue.Value * Effective.Percent / 100m;
        }
    }

    public string PercentDerivedValueText => PercentDerivedValue is null
        ? string.Empty
        : FormatCompactDollar(PercentDerivedValue.Value);

    public ICommand ToggleModeCommand { get; }

    public ICommand ResetAllCommand { get; }

    /// <summary>
    /// Recomputed from the settings on every read and never cached, so each bound property sees the
    /// current layers. The global row resolves its own settings as the only layer.
    /// </summary>
    public ResolvedVolumeThreshold Effective => _scope switch
    {
        OrderBookVolumeThresholdRowScope.GlobalDefaults => _resolver.ResolveThreshold(Field, null, null, _localSettings),
        OrderBookVolumeThresholdRowScope.MarketDefaults => _resolver.ResolveThreshold(Field, null, _localSettings, _globalSettings),
        OrderBookVolumeThresholdRowScope.Preset => _resolver.ResolveThreshold(Field, _localSettings, _marketSettings, _globalSettings),
        _ => throw new ArgumentOutOfRangeException(nameof(_scope))
    };

    /// <summary>
    /// This is what the row would resolve to if its own layer were empty. For the global row that
    /// is the built-in defaults in PercentOfBase mode, for market rows the global layer, and for
    /// presets the market layer over the global one.
    /// </summary>
    public ResolvedVolumeThreshold BaseEffective => _scope switch
    {
        OrderBookVolumeThresholdRowScope.GlobalDefaults => new(
            OrderBookVolumeInputMode.PercentOfBase,
            OrderBookVolumeDefaults.GetPercent(Field),
            OrderBookVolumeDefaults.GetDollar(Field),
            OrderBookVolumeDefaults.GetLot(Field)),
        OrderBookVolumeThresholdRowScope.MarketDefaults => _resolver.ResolveThreshold(Field, null, null, _globalSettings),
        OrderBookVolumeThresholdRowScope.Preset => _resolver.ResolveThreshold(Field, null, _marketSettings, _globalSettings),
        _ => throw new ArgumentOutOfRangeException(nameof(_scope))
    };

    private static bool ResolvedEquals(ResolvedVolumeThreshold a, ResolvedVolumeThreshold b)
        => a.InputMode == b.InputMode
        && a.Percent == b.Percent
        && a.Dollar == b.Dollar
        && a.Lot == b.Lot;

    /// <summary>
    /// Settings objects report changes by property name. Only IsEmpty, or a name equal to this
    /// row's field enum name, refreshes the row, so changes to other fields are ignored.
    /// </summary>
    private void OnRelatedVolumeSettingsChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName != nameof(OrderBookVolumeSettings.IsEmpty)
            && e.PropertyName != Field.ToString())
        {
            return;
        }

        RaiseRowPropertiesChanged();
    }

    /// <summary>
    /// Raises every property that depends on _setting or Effective. Any new property derived from
    /// them must be added here, or the view will not update.
    /// </summary>
    private void RaiseRowPropertiesChanged()
    {
        OnPropertyChanged(nameof(PercentText));
        OnPropertyChanged(nameof(DollarText));
        OnPropertyChanged(nameof(LotText));
        OnPropertyChanged(nameof(DollarReadableText));
        OnPropertyChanged(nameof(LotReadableText));
        OnPropertyChanged(nameof(IsModeOverridden));
        OnPropertyChanged(nameof(IsValueOverridden));
        OnPropertyChanged(nameof(IsDollarMode));
        OnPropertyChanged(nameof(IsPercentMode));
        OnPropertyChanged(nameof(IsLotMode));
        OnPropertyChanged(nameof(ModeToggleText));
        OnPropertyChanged(nameof(IsResetVisible));
        OnPropertyChanged(nameof(EffectivePercentText));
        OnPropertyChanged(nameof(EffectiveDollarText));
        OnPropertyChanged(nameof(EffectiveLotText));
        OnPropertyChanged(nameof(EffectiveModeText));
        OnPropertyChanged(nameof(PercentDerivedValue));
        OnPropertyChanged(nameof(PercentDerivedValueText));
    }

    /// <summary>
    /// PercentDerivedValue depends on _getPercentBaseValue, which no handler watches, so the owner
    /// must call this when that base value changes.
    /// </summary>
    public void RefreshEffectiveValues()
    {
        RaiseRowPropertiesChanged();
    }

    /// <summary>
    /// Amounts of one million or more show one decimal in millions, and amounts of one thousand or
    /// more show one decimal in thousands; anything smaller is rounded to two decimals. Math.Round
    /// uses banker's rounding, so 1,250,000 gives "$1.2M". Negative amounts fall through to the
    /// last branch.
    /// </summary>
    private static string FormatCompactDollar(decimal quantity, int decimals = 2)
    {
        if (quantity >= 1_000_000m)
        {
            return "$" + Math.Round(quantity / 1_000_000m, 1).ToString(CultureInfo.InvariantCulture) + "M";
        }

        if (quantity >= 1_000m)
        {
            return "$" + Math.Round(quantity / 1_000m, 1).ToString(CultureInfo.InvariantCulture) + "K";
        }

        return "$" + decimal.Round(quantity, decimals).ToString(CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Uses the same thresholds as FormatCompactDollar, but amounts under one thousand are
    /// truncated, so 12.9 gives "12 Lot".
    /// </summary>
    private static string FormatCompactLot(decimal quantity)
    {
        if (quantity >= 1_000_000m)
        {
            return Math.Round(quantity / 1_000_000m, 1).ToString(CultureInfo.InvariantCulture) + "M Lot";
        }

        if (quantity >= 1_000m)
        {
            return Math.Round(quantity / 1_000m, 1).ToString(CultureInfo.InvariantCulture) + "K Lot";
        }

        return Math.Truncate(quantity).ToString(CultureInfo.InvariantCulture) + " Lot";
    }

    /// <summary>
    /// Detaches exactly the handlers the constructor attached. The null checks match the scopes in
    /// which the global or market handler was never set.
    /// </summary>
    public void Dispose()
    {
        _setting.PropertyChanged -= _settingChangedHandler;
        _localSettings.PropertyChanged -= _localSettingsChangedHandler;
        if (_globalSettingsChangedHandler is not null)
        {
            _globalSettings.PropertyChanged -= _globalSettingsChangedHandler;
        }
        if (_marketSettings is not null && _marketSettingsChangedHandler is not null)
        {
            _marketSettings.PropertyChanged -= _marketSettingsChangedHandler;
        }
    }
}
