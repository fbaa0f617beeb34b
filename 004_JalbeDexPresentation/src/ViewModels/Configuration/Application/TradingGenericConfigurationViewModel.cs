/*
 * Presents the generic order-book trading settings for editing: ruler style, mouse response, three
 * cascade order lists and the default trade quantities. A scope selector chooses either global
 * scope or one exchange and market. Its property changes are forwarded to bindings, and its
 * rebuild requests and market-default reloads both regenerate the trade-quantity rows. In global
 * scope the rows bind to the preset fiat quantity models. In exchange scope they bind to that
 * market's trade-quantity defaults, which are created when missing, and each row also gets the
 * matching global model. Each cascade list's Remove command can run only while that list has more
 * than one entry, and Dispose removes every handler attached here.
 */
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using JalbeDex.ApplicationCore.Configurations;
using JalbeDex.ApplicationCore.Configurations.OrderBook;
using JalbeDex.ApplicationCore.Primitives.Enums.Configuration;
using JalbeDex.ApplicationCore.Primitives.Enums.OrderBook;
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using JalbeDex.ApplicationCore.Primitives.Interfaces.Notifications;
using JalbeDex.ApplicationCore.Primitives.Models.Configuration.OrderBook;
using JalbeDex.ApplicationCore.Primitives.Models.Configuration.OrderBook.Generic;
using JalbeDex.ApplicationCore.Primitives.Models.Configuration.OrderBook.Preset;
using JalbeDex.ApplicationCore.Primitives.Models.Configuration.OrderBook.Volume;
using JalbeDex.ApplicationCore.Primitives.Records;
using JalbeDex.ApplicationCore.Utilities;
using JalbeDex.Presentation.ViewModels.Configuration.Base;
using JalbeDex.Presentation.ViewModels.Configuration.OrderBook;
using JalbeDex.Presentation.ViewModels.Configuration.Trading;
using CommunityToolkit.Mvvm.Input;

namespace JalbeDex.Presentation.ViewModels.Configuration.Application;

public class TradingGenericConfigurationViewModel : BaseConfigurationAreaViewModel
{
    public OrderBookGenericConfiguration GenericConfiguration => AppConfiguration.OrderBookGenericConfiguration;

    /// <summary>
    /// Holds the scope and market state; the properties below only pass reads and writes through to
    /// it.
    /// </summary>
    private readonly DefaultsScopeSelectorViewModel _defaultsScopeSelector = new();

    /// <summary>
    /// The market defaults currently subscribed to and the exact delegate used, stored so that
    /// delegate can be removed on rebuild or dispose.
    /// </summary>
    private OrderBookTradeQuantityDefaults? _activeMarketTradeQuantityDefaults;
    private PropertyChangedEventHandler? _activeMarketTradeQuantityDefaultsChangedHandler;

    public ObservableCollection<OrderBookDefaultsScopeSelectionItem> DefaultsScopeOptions
        => _defaultsScopeSelector.DefaultsScopeOptions;

    public OrderBookDefaultsScopeSelectionItem SelectedDefaultsScope
    {
        get => _defaultsScopeSelector.SelectedDefaultsScope;
        set => _defaultsScopeSelector.SelectedDefaultsScope = value;
    }

    public bool IsGlobalScope => _defaultsScopeSelector.IsGlobalScope;

    public bool IsExchangeScope => _defaultsScopeSelector.IsExchangeScope;

    public MarketType SelectedMarket
    {
        get => _defaultsScopeSelector.SelectedMarket;
        set => _defaultsScopeSelector.SelectedMarket = value;
    }

    public bool IsSpotSelected
    {
        get => _defaultsScopeSelector.IsSpotSelected;
        set => _defaultsScopeSelector.IsSpotSelected = value;
    }

    public bool IsFuturesSelected
    {
        get => _defaultsScopeSelector.IsFuturesSelected;
        set => _defaultsScopeSelector.IsFuturesSelected = value;
    }

    public ObservableCollection<TradingTradeQuantityDefaultRowViewModel> ActiveTradeQuantityRows { get; } = new();

    public IRelayCommand ResetCurrentMarketTradeQuantitiesCommand { get; }

    /// <summary>
    /// Uses the Try lookup so reading this never creates market defaults; if none exist the
    /// comparison is null == false, which gives false.
    /// </summary>
    public bool IsCurrentMarketTradeQuantitiesResetVisible => IsExchangeScope
        && TryGetCurrentMarketDefaults()?.TradeQuantityDefaults.IsEmpty == false;

    public OrderBookRulerStyleConfigurationModel RulerStyleConfigurationModel
    {
        get => _rulerStyleConfigurationModel;
        // Besides storing the model, pushes its Type into the shared configuration.
        set => SetProperty(ref _rulerStyleConfigurationModel, value,
            () => GenericConfiguration.RulerStyle = value.Type);
    }

    private OrderBookRulerStyleConfigurationModel _rulerStyleConfigurationModel;

    public MouseResponseTypeConfigurationModel MouseResponseTypeConfigurationModel
    {
        get => _mouseResponseTypeConfigurationModel;
        set => SetProperty(ref _mouseResponseTypeConfigurationModel, value,
            () => GenericConfiguration.MouseResponseType = value.Type);
    }

    private MouseResponseTypeConfigurationModel _mouseResponseTypeConfigurationModel;

    /// <summary>
    /// Resyncs the selection when the configuration's mouse response differs from the shown model,
    /// for example after it changed while this area was closed. It assigns the field directly so
    /// the setter does not write the value back to the configuration, then raises the change
    /// itself.
    /// </summary>
    public override void OnOpened()
    {
        if (MouseResponseTypeConfigurationModel.Type == GenericConfiguration.MouseResponseType)
            return;
        // Falls back to a new model when the configured type has no entry in the list.
        _mouseResponseTypeConfigurationModel = MouseResponseTypeConfigurationModels.FirstOrDefault(m =>
            m.Type == GenericConfiguration.MouseResponseType) ?? new MouseResponseTypeConfigurationModel(GenericConfiguration.MouseResponseType);
        OnPropertyChanged(nameof(MouseResponseTypeConfigurationModel));
    }

    public ObservableCollection<MouseResponseTypeConfigurationModel> MouseResponseTypeConfigurationModels { get; } = new();

    public ObservableCollection<TradingQuantityTypeConfigurationModel> TradingQuantityTypeConfigurationModels { get; } = new();

    public TradingGenericConfigurationViewModel(AppConfiguration appConfiguration, IHandlingNotificationManager notificationManager) : base(appConfiguration, notificationManager)
    {
        // Re-raises the selector's property names on this object so bindings to IsGlobalScope,
        // SelectedMarket and the rest update.
        _defaultsScopeSelector.PropertyChanged += (_, e) => OnPropertyChanged(e.PropertyName);
        _defaultsScopeSelector.ActiveRowsRebuildRequested += RebuildActiveTradeQuantityRows;

        foreach (TradingQuantityType tradingQuantityType in OrderBookDefaultsFields.TradeQuantities)
            TradingQuantityTypeConfigurationModels.Add(new TradingQuantityTypeConfigurationModel(tradingQuantityType));

        // Appends one extra option with a null type after the listed quantity types.
        TradingQuantityTypeConfigurationModels.Add(new TradingQuantityTypeConfigurationModel(null));

        // These subscriptions let each Remove command re-check its count rule whenever its list
        // changes.
        GenericConfiguration.CascadeOrderConfigurationModels.CollectionChanged +=
            CascadeOrderConfigurationModelsOnCollectionChanged;
        GenericConfiguration.AutoCascadeOrderConfigurationModels.CollectionChanged +=
            AutoCascadeOrderConfigurationModelsOnCollectionChanged;
        GenericConfiguration.CascadeStopMarketOrderConfigurationModels.CollectionChanged +=
            CascadeStopMarketOrderConfigurationModelsOnCollectionChanged;

        // One model per MouseResponseType value, in enum order.
        foreach (MouseResponseType mouseResponseType in Enum.GetValues<MouseResponseType>())
            MouseResponseTypeConfigurationModels.Add(new MouseResponseTypeConfigurationModel(mouseResponseType));

        _mouseResponseTypeConfigurationModel = MouseResponseTypeConfigurationModels.FirstOrDefault(m =>
            m.Type == GenericConfiguration.MouseResponseType) ?? new MouseResponseTypeConfigurationModel(GenericConfiguration.MouseResponseType);

        AddCascadeCommand = new RelayCommand<CascadeOrderConfigurationModel>(model =>
        {
            if (model is null) return;
            // New entries copy only the distance of the row clicked and always start with Quantity1;
            // the list is passed in so the entry knows its owning collection.
            GenericConfiguration.CascadeOrderConfigurationModels.Add(new CascadeOrderConfigurationModel(TradingQuantityType.Quantity1, GenericConfiguration.CascadeOrderConfigurationModels)
            {
                Distance = model.Distance
            });
        });

        // The can-execute check allows removal only while more than one entry remains, so the list
        // never becomes empty through this command.
        RemoveCascadeCommand = new RelayCommand<CascadeOrderConfigurationModel>(
            model =>
            {
                if (model is null) return;
                GenericConfiguration.CascadeOrderConfigurationModels.Remove(model);
            },
            _ => GenericConfiguration.CascadeOrderConfigurationModels.Count > 1);

        AddAutoCascadeCommand = new RelayCommand<AutoCascadeOrderConfigurationModel>(model =>
        {
            if (model is null) return;
            // Unlike the other cascade lists, auto-cascade entries copy both the quantity percent
            // and the distance from the clicked row.
            GenericConfiguration.AutoCascadeOrderConfigurationModels.Add(new AutoCascadeOrderConfigurationModel(GenericConfiguration.AutoCascadeOrderConfigurationModels)
            {
                QuantityPercent = model.QuantityPercent,
                Distance = model.Distance
            });
        });

        RemoveAutoCascadeCommand = new RelayCommand<AutoCascadeOrderConfigurationModel>(
            model =>
            {
                if (model is null) return;
                GenericConfiguration.AutoCascadeOrderConfigurationModels.Remove(model);
            },
            _ => GenericConfiguration.AutoCascadeOrderConfigurationModels.Count > 1);

        AddCascadeStopMarketCommand = new RelayCommand<CascadeOrderConfigurationModel>(model =>
        {
            if (model is null) return;
            GenericConfiguration.CascadeStopMarketOrderConfigurationModels.Add(new CascadeOrderConfigurationModel(TradingQuantityType.Quantity1, GenericConfiguration.CascadeStopMarketOrderConfigurationModels)
            {
                Distance = model.Distance
            });
        });

        RemoveCascadeStopMarketCommand = new RelayCommand<CascadeOrderConfigurationModel>(
            model =>
            {
                if (model is null) return;
                GenericConfiguration.CascadeStopMarketOrderConfigurationModels.Remove(model);
            },
            _ => GenericConfiguration.CascadeStopMarketOrderConfigurationModels.Count > 1);

        // Builds the initial rows for whatever scope the selector starts in.
        RebuildActiveTradeQuantityRows();

        // Does nothing in global scope. In exchange scope it clears all overrides of the current
        // market, creating the defaults first if needed, and then rebuilds so the rows and the
        // reset visibility reflect the cleared state.
        ResetCurrentMarketTradeQuantitiesCommand = new RelayCommand(() =>
        {
            if (!IsExchangeScope) return;
            GetCurrentMarketDefaults().TradeQuantityDefaults.ResetAll();
            RebuildActiveTradeQuantityRows();
        });

        // After the configuration reloads its market defaults, the rows are rebuilt so they bind
        // to the current defaults.
        GenericConfiguration.MarketDefaultsReloaded += OnMarketDefaultsReloadedForTradeQuantities;
    }

    private void OnMarketDefaultsReloadedForTradeQuantities()
    {
        RebuildActiveTradeQuantityRows();
    }

    /// <summary>
    /// Throws when the selected scope has no exchange, so it must only be called in exchange scope.
    /// </summary>
    private OrderBookMarketDefaultsKey GetCurrentMarketKey() =>
        new(SelectedDefaultsScope?.ExchangeType ?? throw new InvalidOperationException("Exchange scope is not selected."), SelectedMarket);

    private OrderBookMarketDefaultsConfigurationModel GetCurrentMarketDefaults() =>
        GenericConfiguration.GetOrCreateMarketDefaults(GetCurrentMarketKey());

    private OrderBookMarketDefaultsConfigurationModel? TryGetCurrentMarketDefaults()
    {
        // Returns null in global scope instead of throwing, and looks up without creating.
        if (SelectedDefaultsScope?.ExchangeType is not { } exchangeType) return null;
        var key = new OrderBookMarketDefaultsKey(exchangeType, SelectedMarket);
        return GenericConfiguration.TryGetMarketDefaults(key);
    }

    private static OrderBookDefaultQuantityModel GetGlobalQuantityModel(
        OrderBookGenericConfiguration generic,
        TradingQuantityType type)
    {
        // Any type outside Quantity1 to Quantity5 falls back to the first preset model.
        return type switch
        {
            TradingQuantityType.Quantity1 => generic.DefaultFiatQuantityModel1,
            TradingQuantityType.Quantity2 => generic.DefaultFiatQuantityModel2,
            TradingQuantityType.Quantity3 => generic.DefaultFiatQuantityModel3,
            TradingQuantityType.Quantity4 => generic.DefaultFiatQuantityModel4,
            TradingQuantityType.Quantity5 => generic.DefaultFiatQuantityModel5,
            _ => generic.DefaultFiatQuantityModel1
        };
    }

    /// <summary>
    /// Detaches from the previous market first so old defaults stop raising visibility updates, and
    /// disposes each old row before clearing the collection.
    /// </summary>
    private void RebuildActiveTradeQuantityRows()
    {
        UnsubscribeActiveMarketTradeQuantities();

        foreach (var row in ActiveTradeQuantityRows)
            row.Dispose();
        ActiveTradeQuantityRows.Clear();

        if (IsGlobalScope)
        {
            foreach (TradingQuantityType type in OrderBookDefaultsFields.TradeQuantities)
            {
                ActiveTradeQuantityRows.Add(new TradingTradeQuantityDefaultRowViewModel(
                    GenericConfiguration,
                    type,
                    GetGlobalQuantityModel(GenericConfiguration, type)));
            }

            // Raised in both branches because a change of scope alone can flip the reset
            // visibility.
            OnPropertyChanged(nameof(IsCurrentMarketTradeQuantitiesResetVisible));
            return;
        }

        // Creates the market defaults if they do not exist yet, so opening a market in exchange
        // scope always yields rows.
        var marketDefaults = GetCurrentMarketDefaults();
        // Subscribes so the reset button appears or hides as overrides are edited.
        SubscribeActiveMarketTradeQuantities(marketDefaults.TradeQuantityDefaults);
        foreach (TradingQuantityType type in OrderBookDefaultsFields.TradeQuantities)
        {
            ActiveTradeQuantityRows.Add(new TradingTradeQuantityDefaultRowViewModel(
                GenericConfiguration,
                type,
                marketDefaults.TradeQuantityDefaults,
                marketDefaults.Key,
                GetGlobalQuantityModel(GenericConfiguration, type)));
        }

        OnPropertyChanged(nameof(IsCurrentMarketTradeQuantitiesResetVisible));
    }

    private void SubscribeActiveMarketTradeQuantities(OrderBookTradeQuantityDefaults defaults)
    {
        _activeMarketTradeQuantityDefaults = defaults;
        // Any property change on the defaults re-evaluates the visibility; the handler does not
        // filter by property name.
        _activeMarketTradeQuantityDefaultsChangedHandler = (_, _) => OnPropertyChanged(nameof(IsCurrentMarketTradeQuantitiesResetVisible));
        _activeMarketTradeQuantityDefaults.PropertyChanged += _activeMarketTradeQuantityDefaultsChangedHandler;
    }

    private void UnsubscribeActiveMarketTradeQuantities()
    {
        // Both are null on the first rebuild and after a previous unsubscribe, so the removal is
        // skipped then.
        if (_activeMarketTradeQuantityDefaults is not null && _activeMarketTradeQuantityDefaultsChangedHandler is not null)
            _activeMarketTradeQuantityDefaults.PropertyChanged -= _activeMarketTradeQuantityDefaultsChangedHandler;
        _activeMarketTradeQuantityDefaults = null;
        _activeMarketTradeQuantityDefaultsChangedHandler = null;
    }

    private void DisposeActiveTradeQuantityRows()
    {
        foreach (var row in ActiveTradeQuantityRows)
            row.Dispose();
        ActiveTradeQuantityRows.Clear();
    }

    /// <summary>
    /// Removes every handler attached to the long-lived configuration so it no longer references
    /// this view model.
    /// </summary>
    public override void Dispose()
    {
        UnsubscribeActiveMarketTradeQuantities();
        DisposeActiveTradeQuantityRows();
        GenericConfiguration.MarketDefaultsReloaded -= OnMarketDefaultsReloadedForTradeQuantities;

        GenericConfiguration.CascadeOrderConfigurationModels.CollectionChanged -=
            CascadeOrderConfigurationModelsOnCollectionChanged;
        GenericConfiguration.AutoCascadeOrderConfigurationModels.CollectionChanged -=
            AutoCascadeOrderConfigurationModelsOnCollectionChanged;
        GenericConfiguration.CascadeStopMarketOrderConfigurationModels.CollectionChanged -=
            CascadeStopMarketOrderConfigurationModelsOnCollectionChanged;

        base.Dispose();
    }

    private void CascadeOrderConfigurationModelsOnCollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
    {
        // Makes the UI re-check the Count > 1 rule after any add or remove.
        RemoveCascadeCommand.NotifyCanExecuteChanged();
    }

    private void AutoCascadeOrderConfigurationModelsOnCollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
    {
        RemoveAutoCascadeCommand.NotifyCanExecuteChanged();
    }

    private void CascadeStopMarketOrderConfigurationModelsOnCollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
    {
        RemoveCascadeStopMarketCommand.NotifyCanExecuteChanged();
    }

    public IRelayCommand AddCascadeCommand { get; }

    public IRelayCommand RemoveCascadeCommand { get; }

    public IRelayCommand AddAutoCascadeCommand { get; }

    public IRelayCommand RemoveAutoCascadeCommand { get; }

    public IRelayCommand AddCascadeStopMarketCommand { get; }

    public IRelayCommand RemoveCascadeStopMarketCommand { get; }
}
