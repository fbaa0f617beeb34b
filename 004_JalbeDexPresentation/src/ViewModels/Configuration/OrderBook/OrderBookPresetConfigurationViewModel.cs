/*
 * Backs the order-book preset settings area. It keeps a list of presets for the order book's
 * selected currency pair and one current preset, and writes that choice back to the order book
 * view model. Changing the current preset moves the listeners for overwritten fields, trade
 * quantities, volume settings and base value off the old preset and onto the new one. It then
 * rebuilds one volume threshold row per field from the preset, market and global settings. Events
 * from the generic configuration, the order book view model and the presets configuration refresh
 * the rows or re-sync the list. Dispose removes the subscriptions made here.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using CommunityToolkit.Mvvm.Input;
using JalbeDex.ApplicationCore.Configurations;
using JalbeDex.ApplicationCore.Configurations.OrderBook;
using JalbeDex.ApplicationCore.Primitives.Enums.Configuration;
using JalbeDex.ApplicationCore.Primitives.Enums.OrderBook;
using JalbeDex.ApplicationCore.Primitives.Models;
using JalbeDex.ApplicationCore.Primitives.Models.Configuration.OrderBook;
using JalbeDex.ApplicationCore.Primitives.Models.Configuration.OrderBook.Preset;
using JalbeDex.ApplicationCore.Primitives.Interfaces.Notifications;
using JalbeDex.ApplicationCore.Primitives.Models.Configuration.OrderBook.Volume;
using JalbeDex.ApplicationCore.Primitives.Records;
using JalbeDex.ApplicationCore.Utilities;
using JalbeDex.Presentation.ViewModels.Configuration.Base;
using JalbeDex.Presentation.ViewModels.OrderBook;

namespace JalbeDex.Presentation.ViewModels.Configuration.OrderBook;

public class OrderBookPresetConfigurationViewModel : BaseConfigurationAreaViewModel
{
    private readonly OrderBookViewModel _orderBookViewModel;
    private readonly OrderBookConfigurationViewModel _parent;
    private readonly OrderBookGenericConfiguration _domGenericConfiguration;
    /// <summary>
    /// Each subscribed object is stored together with its handler, so teardown detaches from the
    /// exact instance it attached to even after CurrentPresetConfiguration already points
    /// elsewhere.
    /// </summary>
    private OrderBookVolumeSettings? _subscribedPresetVolumeSettings;
    private PropertyChangedEventHandler? _presetVolumeSettingsHandler;
    private OrderBookPresetConfigurationModel? _subscribedPresetConfigurationForPercentBase;
    private PropertyChangedEventHandler? _presetConfigurationForPercentBaseHandler;
    private OrderBookTradeQuantities? _subscribedTradeQuantities;
    
    #region Field & Properties

    public OrderBookGenericConfiguration DomGenericConfiguration => _domGenericConfiguration;
    
    public ObservableCollection<OrderBookPresetConfigurationModel> PresetModels { get; set; }

    private OrderBookPresetConfigurationModel _currentPresetConfiguration;

    public OrderBookPresetConfigurationModel CurrentPresetConfiguration
    {
        get => GetProperty(ref _currentPresetConfiguration);
        set
        {
            // Re-selecting the same preset returns here, so the rows are not torn down and rebuilt
            // for nothing.
            if (Equals(_currentPresetConfiguration, value))
                return;
            
            // Teardown comes before the switch and setup comes after it, because
            // SetupPresetVolumeRows reads CurrentPresetConfiguration and must see the new value.
            TeardownPresetVolumeRows();
            SetProperty(ref _currentPresetConfiguration, value, () =>
            {
                _orderBookViewModel.PresetConfiguration = value;
                // Moves the collection-changed handler from the previous preset's
                // overwritten-field collection to the new one, so the reset commands track the
                // preset on screen. The initial empty collection makes the first detach a no-op.
                _overwrittenFields.CollectionChanged -= OverwrittenFieldsOnCollectionChanged;
                _overwrittenFields = value.OverwrittenFields;
                _overwrittenFields.CollectionChanged += OverwrittenFieldsOnCollectionChanged;
                
                // Detaching uses the stored trade quantities rather than the new preset, so the
                // old models stop raising into this view model.
                UnsubscribeFromTradeQuantityChanges(_subscribedTradeQuantities);
                _subscribedTradeQuantities = value.OrderBookTradeQuantities;
                SubscribeToTradeQuantityChanges(_subscribedTradeQuantities);
                
                // Whether the reset and delete commands are enabled depends on the current preset,
                // so they are re-evaluated after every switch.
                ApplyGeneratedFieldCommand.NotifyCanExecuteChanged();
                ApplyAllGeneratedFieldsCommand.NotifyCanExecuteChanged();
                DeletePresetCommand.NotifyCanExecuteChanged();
            });
            SetupPresetVolumeRows();
        }
    }

    /// <summary>
    /// Attaches one shared handler to every lot and fiat quantity model. The unsubscribe method
    /// walks the same two dictionaries to detach it.
    /// </summary>
    private void SubscribeToTradeQuantityChanges(OrderBookTradeQuantities? tradeQuantities)
    {
        if (tradeQuantities is null)
            return;

        foreach (var model in tradeQuantities.LotQuantityModels.Values)
            model.PropertyChanged += TradeQuantityModelOnPropertyChanged;

        foreach (var model in tradeQuantities.FiatQuantityModels.Values)
            model.PropertyChanged += TradeQuantityModelOnPropertyChanged;
    }

    private void UnsubscribeFromTradeQuantityChanges(OrderBookTradeQuantities? tradeQuantities)
    {
        if (tradeQuantities is null)
            return;

        foreach (var model in tradeQuantities.LotQuantityModels.Values)
            model.PropertyChanged -= TradeQuantityModelOnPropertyChanged;

        foreach (var model in tradeQuantities.FiatQuantityModels.Values)
            model.PropertyChanged -= TradeQuantityModelOnPropertyChanged;
    }

    /// <summary>
    /// Only IsModified changes matter, because the trade quantities' modified state is one input to
    /// the apply-all command's enabled check.
    /// </summary>
    private void TradeQuantityModelOnPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName != nameof(QuantityModel.IsModified))
            return;
        
        ApplyAllGeneratedFieldsCommand.NotifyCanExecuteChanged();
    }

    private void OverwrittenFieldsOnCollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
    {
        ApplyGeneratedFieldCommand.NotifyCanExecuteChanged();
        ApplyAllGeneratedFieldsCommand.NotifyCanExecuteChanged();
    }

    private bool _isPresetNameEditing;

    public bool IsPresetNameEditing
    {
        get => _isPresetNameEditing;
        set => SetProperty(ref _isPresetNameEditing, value);
    }
    /// <summary>
    /// Starts as an empty collection so the setter's first detach has a non-null target.
    /// </summary>
    private EnhancedObservableCollection<OrderBookPresetField> _overwrittenFields = [];
    /// <summary>
    /// Holds one row per volume threshold field for the current preset. It is rebuilt on every
    /// preset switch or matching market change.
    /// </summary>
    public ObservableCollection<OrderBookVolumeThresholdRowViewModel> ActivePresetVolumeThresholdRows { get; } = [];

    #endregion
    
    #region ctor

    public OrderBookPresetConfigurationViewModel(
        AppConfiguration appConfiguration,
        OrderBookConfigurationViewModel orderBookConfigurationViewModel,
        OrderBookViewModel orderBookViewModel, 
        IHandlingNotificationManager notificationManager) 
        : base(appConfiguration, notificationManager)
    {
        _parent = orderBookConfigurationViewModel;
        _orderBookViewModel = orderBookViewModel;
        _domGenericConfiguration = appConfiguration.OrderBookGenericConfiguration;
        // The list starts from the presets the configuration returns or creates for the order
        // book's currently selected pair.
        PresetModels = new ObservableCollection<OrderBookPresetConfigurationModel>(AppConfiguration.OrderBookPresetsConfiguration.GetOrCreatePresets(orderBookViewModel.SelectedCurrencyPair));

        EditPresetNameCommand = new RelayCommand<object>(_ => IsPresetNameEditing = !IsPresetNameEditing);
        // A null name leaves the preset name unchanged, but editing mode is still switched off.
        ApplyPresetNameCommand = new RelayCommand<string?>(parameter =>
        {
            if (parameter is not null)
                CurrentPresetConfiguration.Name = parameter;

            IsPresetNameEditing = false;
        });
        CreatePresetCommand = new RelayCommand<object>(parameter =>
        {
            // The new preset is created from the current one. The Contains check keeps the list
            // free of a duplicate when the preset is already present, and selecting it triggers
            // the full switch.
            var newPreset = AppConfiguration.OrderBookPresetsConfiguration.CreateNewCustomPreset(
                orderBookViewModel.SelectedCurrencyPair,
                CurrentPresetConfiguration);
            if (!PresetModels.Contains(newPreset))
                PresetModels.Add(newPreset);

            CurrentPresetConfiguration = newPreset;
        });
        DeletePresetCommand = new RelayCommand<object>(_ =>
        {
            // Targets the preset just before the deleted one, computed before deletion. Example:
            // deleting index 3 selects index 2, and deleting index 0 gives -1, which the clamp
            // below turns into 0.
            var targetIndex = PresetModels.IndexOf(CurrentPresetConfiguration) - 1;

            var isDeleted = AppConfiguration.OrderBookPresetsConfiguration.DeleteCustomPreset(CurrentPresetConfiguration);
            if (!isDeleted)
                return;

            // With no presets left there is nothing to select, so the current preset stays as it
            // is.
            if (PresetModels.Count == 0)
                return;

            targetIndex = targetIndex > 0 ? targetIndex : 0;
            CurrentPresetConfiguration = PresetModels[targetIndex];
        }, _ => CurrentPresetConfiguration.Type != OrderBookPresetType.Default);

        // Resets a single field. The command is enabled only for a field currently in the
        // overwritten set.
        ApplyGeneratedFieldCommand = new RelayCommand<OrderBookPresetField?>(
            parameter =>
            {
                if (parameter.HasValue)
                {
                    CurrentPresetConfiguration.ResetFieldToDefault(parameter.Value);
                }
            },
            parameter => parameter.HasValue 
                         && _overwrittenFields.Contains(parameter.Value));

        ApplyAllGeneratedFieldsCommand = new RelayCommand<object>(_ =>
            {
                CurrentPresetConfiguration.ResetAllFieldsToDefault();
                CurrentPresetConfiguration.OrderBookTradeQuantities.Reset();
            }, 
            _ =>
        {
            // Enabled when any field is overwritten, the preset's volume settings are not empty,
            // or a trade quantity is modified. Example: no overwritten fields, IsEmpty true and
            // nothing modified gives false || false || false, so the command is disabled. A null
            // preset counts as empty.
            var shouldDisable1 = !_overwrittenFields.Any();
            var shouldDisable2 = CurrentPresetConfiguration?.VolumeSettings.IsEmpty ?? true;
            var shouldDisable3 = _subscribedTradeQuantities?.IsModified ?? false;

            return !shouldDisable1 || !shouldDisable2 || shouldDisable3;
        });

        // A null quantity model is ignored through the null-conditional call.
        ResetTradeQuantityCommand = new RelayCommand<QuantityModel>(parameter => parameter?.Reset());

        // These subscriptions are released in Dispose.
        _domGenericConfiguration.GlobalVolumeSettingsChanged += OnDomGlobalVolumeSettingsChanged;
        _domGenericConfiguration.MarketVolumeSettingsChanged += OnDomMarketVolumeSettingsChanged;
        _domGenericConfiguration.PropertyChanged += OnDomGenericConfigurationPropertyChanged;
        _orderBookViewModel.PropertyChanged += OnOrderBookViewModelPropertyChanged;
        AppConfiguration.OrderBookPresetsConfiguration.CustomPresetSetChanged += OnCustomPresetSetChanged;
        // Prefers the preset the order book already uses and otherwise takes the first listed
        // preset. Going through the setter runs the full subscription and row setup.
        CurrentPresetConfiguration = orderBookViewModel.PresetConfiguration ?? PresetModels[0];
    }

    /// <summary>
    /// Fires also when the setter above writes PresetConfiguration. The re-sync then finds the
    /// preset already current and does not switch again.
    /// </summary>
    private void OnOrderBookViewModelPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName != nameof(OrderBookViewModel.PresetConfiguration))
            return;

        RefreshPresetModelsForCurrentPair();
    }

    private void OnCustomPresetSetChanged()
    {
        RefreshPresetModelsForCurrentPair();
    }

    /// <summary>
    /// Syncs the list in place instead of replacing it. Stale entries are removed back to front so
    /// the indexes RemoveAt uses stay valid. Missing ones are appended in the configuration's
    /// order. Then the selection is chosen: the order book's preset wins if it is listed and
    /// differs from the current one. Otherwise the current preset stays if still listed, or else
    /// the first one is taken.
    /// </summary>
    private void RefreshPresetModelsForCurrentPair()
    {
        var pair = _orderBookViewModel.SelectedCurrencyPair;
        var pairPresets = AppConfiguration.OrderBookPresetsConfiguration.GetOrCreatePresets(pair);

        for (var i = PresetModels.Count - 1; i >= 0; i--)
        {
            if (!pairPresets.Contains(PresetModels[i]))
                PresetModels.RemoveAt(i);
        }

        foreach (var preset in pairPresets)
        {
            if (!PresetModels.Contains(preset))
                PresetModels.Add(preset);
        }

        var presetForTab = _orderBookViewModel.PresetConfiguration;
        if (presetForTab is not null && PresetModels.Contains(presetForTab) && !ReferenceEquals(presetForTab, CurrentPresetConfiguration))
        {
            CurrentPresetConfiguration = presetForTab;
            return;
        }

        if (CurrentPresetConfiguration is null || !PresetModels.Contains(CurrentPresetConfiguration))
            CurrentPresetConfiguration = PresetModels.FirstOrDefault() ?? CurrentPresetConfiguration!;
    }

    /// <summary>
    /// A global change only recomputes values on the existing rows.
    /// </summary>
    private void OnDomGlobalVolumeSettingsChanged()
    {
        RefreshPresetVolumeThresholdRows();
    }

    private void OnDomMarketVolumeSettingsChanged(OrderBookMarketDefaultsKey key)
    {
        // Market settings are passed into each row when it is built. A change for the current
        // preset's exchange and market type therefore needs a rebuild to pick up the new or
        // missing market object.
        if (!MatchesCurrentPresetMarket(key))
            return;

        RebuildPresetVolumeThresholdRows();
    }
    
    /// <summary>
    /// Only FillClusterByLargestVolume matters here. It is pushed to each row as the cluster-fill
    /// hidden flag without rebuilding.
    /// </summary>
    private void OnDomGenericConfigurationPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName != nameof(OrderBookGenericConfiguration.FillClusterByLargestVolume))
            return;

        var hideClusterFill = _domGenericConfiguration.FillClusterByLargestVolume;
        foreach (var row in ActivePresetVolumeThresholdRows)
            row.SetClusterFillHidden(hideClusterFill);
    }

    private bool MatchesCurrentPresetMarket(OrderBookMarketDefaultsKey key)
    {
        var currentPreset = CurrentPresetConfiguration;
        if (currentPreset is null)
            return false;

        return key.ExchangeType == currentPreset.CurrencyPairKey.ExchangeType
               && key.MarketType == currentPreset.CurrencyPairKey.MarketType;
    }
    
    private void OnCurrentPresetVolumeSettingsChanged(object sender, PropertyChangedEventArgs e)
    {
        // Reacts to IsEmpty or to any property whose name parses as an
        // OrderBookVolumeThresholdField. Enum.TryParse also accepts numeric strings. IsEmpty also
        // feeds the apply-all command's check.
        if (e.PropertyName != nameof(OrderBookVolumeSettings.IsEmpty)
            && !Enum.TryParse<OrderBookVolumeThresholdField>(e.PropertyName, out _))
            return;

        RefreshPresetVolumeThresholdRows();
        ApplyAllGeneratedFieldsCommand.NotifyCanExecuteChanged();
    }

    /// <summary>
    /// Works from the stored references, not CurrentPresetConfiguration, so it always detaches from
    /// the preset that was actually subscribed. The rows are disposed before the collection is
    /// cleared.
    /// </summary>
    private void TeardownPresetVolumeRows()
    {
        UnsubscribePresetConfigurationForPercentBase();
        if (_subscribedPresetVolumeSettings is not null && _presetVolumeSettingsHandler is not null)
            _subscribedPresetVolumeSettings.PropertyChanged -= _presetVolumeSettingsHandler;

        _subscribedPresetVolumeSettings = null;
        _presetVolumeSettingsHandler = null;

        foreach (var row in ActivePresetVolumeThresholdRows)
            row.Dispose();

        ActivePresetVolumeThresholdRows.Clear();
    }

    /// <summary>
    /// The handler delegate is kept in a field so the identical instance can be removed in
    /// teardown.
    /// </summary>
    private void SetupPresetVolumeRows()
    {
        if (CurrentPresetConfiguration is null)
            return;

        _subscribedPresetVolumeSettings = CurrentPresetConfiguration.VolumeSettings;
        _presetVolumeSettingsHandler = OnCurrentPresetVolumeSettingsChanged;
        _subscribedPresetVolumeSettings.PropertyChanged += _presetVolumeSettingsHandler;
        SubscribePresetConfigurationForPercentBase();

        RebuildPresetVolumeThresholdRows();
    }

    private void SubscribePresetConfigurationForPercentBase()
    {
        if (CurrentPresetConfiguration is null)
            return;

        // Unsubscribing first keeps the handler from being attached twice to the same preset.
        UnsubscribePresetConfigurationForPercentBase();
        _subscribedPresetConfigurationForPercentBase = CurrentPresetConfiguration;
        _presetConfigurationForPercentBaseHandler = OnCurrentPresetConfigurationForPercentBaseChanged;
        _subscribedPresetConfigurationForPercentBase.PropertyChanged += _presetConfigurationForPercentBaseHandler;
    }

    private void UnsubscribePresetConfigurationForPercentBase()
    {
        if (_subscribedPresetConfigurationForPercentBase is not null &&
            _presetConfigurationForPercentBaseHandler is not null)
            _subscribedPresetConfigurationForPercentBase.PropertyChanged -= _presetConfigurationForPercentBaseHandler;

        _subscribedPresetConfigurationForPercentBase = null;
        _presetConfigurationForPercentBaseHandler = null;
    }

    /// <summary>
    /// BaseValue and its multiplier feed each row's percent base, so either change recomputes the
    /// row values.
    /// </summary>
    private void OnCurrentPresetConfigurationForPercentBaseChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName != nameof(OrderBookPresetConfigurationModel.BaseValue)
            && e.PropertyName != nameof(OrderBookPresetConfigurationModel.BaseValueMultiplierPercent))
            return;

        RefreshPresetVolumeThresholdRows();
    }

    private void RebuildPresetVolumeThresholdRows()
    {
        // Rows are disposed before clearing so none stays attached after removal.
        foreach (var row in ActivePresetVolumeThresholdRows)
            row.Dispose();

        ActivePresetVolumeThresholdRows.Clear();

        if (CurrentPresetConfiguration is null)
            return;

        var presetSettings = CurrentPresetConfiguration.VolumeSettings;
        var marketSettings = _domGenericConfiguration.GetMarketVolumeSettingsOrNull(
            CurrentPresetConfiguration.CurrencyPairKey);
        var globalSettings = _domGenericConfiguration.VolumeSettings;
        var hideClusterFill = _domGenericConfiguration.FillClusterByLargestVolume;

        foreach (var field in OrderBookDefaultsFields.VolumeThresholds)
        {
            // The percent base lambda reads CurrentPresetConfiguration when it is called, not when
            // the row is built. Example: BaseValue 200 and multiplier 50 give 200 * 50 / 100 =
            // 100.
            var row = OrderBookVolumeThresholdRowViewModel.CreatePreset(
                field,
                presetSettings,
                marketSettings,
                globalSettings,
                onUpdated: null,
                getPercentBaseValue: () => CurrentPresetConfiguration.BaseValue
                    * CurrentPresetConfiguration.BaseValueMultiplierPercent
                    / 100);
            row.SetClusterFillHidden(hideClusterFill);
            ActivePresetVolumeThresholdRows.Add(row);
        }

        // A rebuild can follow a change in the volume settings, which is one input to the
        // apply-all command's check.
        ApplyAllGeneratedFieldsCommand.NotifyCanExecuteChanged();
    }

    /// <summary>
    /// Recomputes the shown values on the existing rows without recreating them, so the row objects
    /// stay the same.
    /// </summary>
    private void RefreshPresetVolumeThresholdRows()
    {
        foreach (var row in ActivePresetVolumeThresholdRows)
            row.RefreshEffectiveValues();
    }

    #endregion
    
    #region Commands
    
    public IRelayCommand<OrderBookPresetField?> ApplyGeneratedFieldCommand { get; }
    public IRelayCommand<object> ApplyAllGeneratedFieldsCommand { get; }
    public IRelayCommand<QuantityModel> ResetTradeQuantityCommand { get; }
    
    public IRelayCommand ApplyPresetNameCommand { get; }
    public IRelayCommand EditPresetNameCommand { get; }

    public IRelayCommand CreatePresetCommand { get; }
    public IRelayCommand DeletePresetCommand { get; }
    #endregion
    
    #region Overrides

    public override void Dispose()
    {
        // Teardown releases the preset-level listeners and rows first. The long-lived event
        // subscriptions are removed afterwards, before the base class disposes.
        TeardownPresetVolumeRows();
        _domGenericConfiguration.GlobalVolumeSettingsChanged -= OnDomGlobalVolumeSettingsChanged;
        _domGenericConfiguration.MarketVolumeSettingsChanged -= OnDomMarketVolumeSettingsChanged;
        _domGenericConfiguration.PropertyChanged -= OnDomGenericConfigurationPropertyChanged;
        _orderBookViewModel.PropertyChanged -= OnOrderBookViewModelPropertyChanged;
        AppConfiguration.OrderBookPresetsConfiguration.CustomPresetSetChanged -= OnCustomPresetSetChanged;
        _overwrittenFields.CollectionChanged -= OverwrittenFieldsOnCollectionChanged;
        UnsubscribeFromTradeQuantityChanges(_subscribedTradeQuantities);
        base.Dispose();
    }
    #endregion
}
