/*
 * Keeps five fiat (USDT) trade quantities and five lot quantities for one currency pair's order
 * book preset, and derives each lot default by dividing the matching fiat quantity by a price.
 * Fiat defaults are resolved from the generic configuration and resolved again whenever its global
 * trade quantities, or the trade quantities of this pair's exchange and market, change. Once
 * SetLotQuantity has supplied a price, each such refresh and each fiat quantity change also
 * recomputes the lot defaults. When a shared preset state is given, local fiat overrides are
 * mirrored both ways with it, and a flag keeps a synced value from being sent back to where it
 * came from. Load and Save move the local quantities in and out of DTOs, and property changes on
 * the ten models raise ConfigurationAreaChanged only after RegisterEvents has run, through
 * InitConfigurationAreaChanged or Load.
 */
using System;
using System.ComponentModel;
using JalbeDex.ApplicationCore.Primitives.Models.Configuration.OrderBook.Preset;
using JalbeDex.ApplicationCore.Primitives.DataTransferObjects;
using JalbeDex.ApplicationCore.Primitives.Enums.Configuration;
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using JalbeDex.ApplicationCore.Primitives.Interfaces.Save;
using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using JalbeDex.ApplicationCore.Primitives.Records;
using JalbeDex.ApplicationCore.Configurations.OrderBook;
using JalbeDex.ApplicationCore.Utilities;
using System.Collections.Generic;
using System.Linq;

namespace JalbeDex.ApplicationCore.Primitives.Models.Configuration.OrderBook.Preset;

public class OrderBookTradeQuantities : ITradeQuantitiesSavable, IDisposable
{
    private readonly OrderBookGenericConfiguration _orderBookGenericConfiguration;
    private readonly CurrencyPairKey _currencyPairKey;
    /// <summary>
    /// Optional; when null, no fiat override mirroring takes place and the shared-state handlers
    /// are never attached.
    /// </summary>
    private readonly OrderBookSharedPresetState? _sharedState;
    /// <summary>
    /// Last price passed to SetLotQuantity; while it is null, OnFiatQuantityChanged and
    /// RefreshQuantityModelDefaults compute no lot defaults.
    /// </summary>
    private decimal? _priceForLotCalculation;
    private decimal? _minLotFilterForLotCalculation;
    /// <summary>
    /// Set by the CurrencyPair overload and cleared by the decimal overload, so
    /// RefreshQuantityModelDefaults replays whichever overload ran last.
    /// </summary>
    private CurrencyPair? _currencyPairForLotCalculation;
    /// <summary>
    /// True while values move between this preset and the shared state, so the change notification
    /// caused by that write is not treated as a new edit and echoed back.
    /// </summary>
    private bool _isSyncingFiatOverrides;
    /// <summary>
    /// Rounding digits for lot quantities below 100; starts at 1 and is replaced by each
    /// SetLotQuantity call.
    /// </summary>
    private int _priceDecimalPlaces = 1;
    private readonly QuantityModel _lotQuantityModel1;
    private readonly QuantityModel _lotQuantityModel2;
    private readonly QuantityModel _lotQuantityModel3;
    private readonly QuantityModel _lotQuantityModel4;
    private readonly QuantityModel _lotQuantityModel5;
    private readonly QuantityModel _fiatQuantityModel1;
    private readonly QuantityModel _fiatQuantityModel2;
    private readonly QuantityModel _fiatQuantityModel3;
    private readonly QuantityModel _fiatQuantityModel4;
    private readonly QuantityModel _fiatQuantityModel5;
    private EventHandler<SavableConfigurationType>? _configurationAreaChanged;
    private readonly SavableConfigurationType _configurationAreaType = SavableConfigurationType.OrderBookTradeQuantities;

    /// <summary>
    /// Both dictionaries are filled once in the constructor with the same instances the numbered
    /// properties return, keyed Quantity1 to Quantity5.
    /// </summary>
    public Dictionary<TradingQuantityType, QuantityModel> LotQuantityModels { get; } = new();
    public Dictionary<TradingQuantityType, QuantityModel> FiatQuantityModels { get; } = new();
    /// <summary>
    /// Lot default models keyed by quantity type; CalculateLotQuantity writes their Quantity, and
    /// each one is the default behind the matching lot QuantityModel.
    /// </summary>
    private readonly Dictionary<TradingQuantityType, OrderBookDefaultQuantityModel> _lotDefaultModelsByType = new();

    public bool IsModified =>
        FiatQuantityModels.Any(static kvp => kvp.Value.IsModified) ||
        LotQuantityModels.Any(static kvp => kvp.Value.IsModified);

    /// <summary>
    /// Fiat default models, one for each entry of OrderBookDefaultsFields.TradeQuantities, whose
    /// Quantity comes from ResolveTradeQuantityDefault.
    /// </summary>
    private readonly Dictionary<TradingQuantityType, OrderBookDefaultQuantityModel> _fiatDefaultModelsByType = new();
    /// <summary>
    /// Created at field initialisation so the constructor can hand them to the lot QuantityModels
    /// before the lookup dictionary is filled.
    /// </summary>
    private readonly OrderBookDefaultQuantityModel _lotQuantityModel1Calculation = new(TradingUnitType.Lot, TradingQuantityType.Quantity1);
    private readonly OrderBookDefaultQuantityModel _lotQuantityModel2Calculation = new(TradingUnitType.Lot, TradingQuantityType.Quantity2);
    private readonly OrderBookDefaultQuantityModel _lotQuantityModel3Calculation = new(TradingUnitType.Lot, TradingQuantityType.Quantity3);
    private readonly OrderBookDefaultQuantityModel _lotQuantityModel4Calculation = new(TradingUnitType.Lot, TradingQuantityType.Quantity4);
    private readonly OrderBookDefaultQuantityModel _lotQuantityModel5Calculation = new(TradingUnitType.Lot, TradingQuantityType.Quantity5);

    public OrderBookTradeQuantities(OrderBookGenericConfiguration orderBookGenericConfiguration, CurrencyPairKey currencyPairKey, OrderBookSharedPresetState? sharedState = null)
    {
        _orderBookGenericConfiguration = orderBookGenericConfiguration;
        _currencyPairKey = currencyPairKey;
        _sharedState = sharedState;

        _lotQuantityModel1 = new QuantityModel(_lotQuantityModel1Calculation, TradingQuantityType.Quantity1);
        _lotQuantityModel2 = new QuantityModel(_lotQuantityModel2Calculation, TradingQuantityType.Quantity2);
        _lotQuantityModel3 = new QuantityModel(_lotQuantityModel3Calculation, TradingQuantityType.Quantity3);
        _lotQuantityModel4 = new QuantityModel(_lotQuantityModel4Calculation, TradingQuantityType.Quantity4);
        _lotQuantityModel5 = new QuantityModel(_lotQuantityModel5Calculation, TradingQuantityType.Quantity5);

        // The fiat default models must exist before RefreshQuantityModelDefaults writes them and
        // before the fiat QuantityModels take them; the indexers below throw KeyNotFoundException
        // if TradeQuantities lacks any of Quantity1 to Quantity5.
        foreach (var quantityType in OrderBookDefaultsFields.TradeQuantities)
        {
            _fiatDefaultModelsByType[quantityType] = new OrderBookDefaultQuantityModel(TradingUnitType.Usdt, quantityType);
        }
        // No price is stored yet, so this call only resolves the fiat defaults; lot defaults stay
        // uncomputed until SetLotQuantity is called.
        RefreshQuantityModelDefaults();
        _fiatQuantityModel1 = new QuantityModel(_fiatDefaultModelsByType[TradingQuantityType.Quantity1], TradingQuantityType.Quantity1);
        _fiatQuantityModel2 = new QuantityModel(_fiatDefaultModelsByType[TradingQuantityType.Quantity2], TradingQuantityType.Quantity2);
        _fiatQuantityModel3 = new QuantityModel(_fiatDefaultModelsByType[TradingQuantityType.Quantity3], TradingQuantityType.Quantity3);
        _fiatQuantityModel4 = new QuantityModel(_fiatDefaultModelsByType[TradingQuantityType.Quantity4], TradingQuantityType.Quantity4);
        _fiatQuantityModel5 = new QuantityModel(_fiatDefaultModelsByType[TradingQuantityType.Quantity5], TradingQuantityType.Quantity5);

        LotQuantityModels.Add(TradingQuantityType.Quantity1, LotQuantityModel1);
        LotQuantityModels.Add(TradingQuantityType.Quantity2, LotQuantityModel2);
        LotQuantityModels.Add(TradingQuantityType.Quantity3, LotQuantityModel3);
        LotQuantityModels.Add(TradingQuantityType.Quantity4, LotQuantityModel4);
        LotQuantityModels.Add(TradingQuantityType.Quantity5, LotQuantityModel5);

        FiatQuantityModels.Add(TradingQuantityType.Quantity1, FiatQuantityModel1);
        FiatQuantityModels.Add(TradingQuantityType.Quantity2, FiatQuantityModel2);
        FiatQuantityModels.Add(TradingQuantityType.Quantity3, FiatQuantityModel3);
        FiatQuantityModels.Add(TradingQuantityType.Quantity4, FiatQuantityModel4);
        FiatQuantityModels.Add(TradingQuantityType.Quantity5, FiatQuantityModel5);

        _lotDefaultModelsByType.Add(TradingQuantityType.Quantity1, _lotQuantityModel1Calculation);
        _lotDefaultModelsByType.Add(TradingQuantityType.Quantity2, _lotQuantityModel2Calculation);
        _lotDefaultModelsByType.Add(TradingQuantityType.Quantity3, _lotQuantityModel3Calculation);
        _lotDefaultModelsByType.Add(TradingQuantityType.Quantity4, _lotQuantityModel4Calculation);
        _lotDefaultModelsByType.Add(TradingQuantityType.Quantity5, _lotQuantityModel5Calculation);

        // A QuantityChanged on a fiat model recomputes the lot default of the same quantity type.
        foreach (var model in FiatQuantityModels.Values)
        {
            model.QuantityChanged += OnFiatQuantityChanged;
        }
        _orderBookGenericConfiguration.GlobalTradeQuantitiesChanged += OnGlobalTradeQuantitiesChanged;
        _orderBookGenericConfiguration.MarketTradeQuantitiesChanged += OnMarketTradeQuantitiesChanged;

        // Overrides are first pulled from the shared state and only then are the edit handlers
        // attached, so this initial copy is not pushed back.
        if (_sharedState != null)
        {
            SyncFiatOverridesFromShared();
            _sharedState.FiatOverrideChanged += OnSharedFiatOverrideChanged;
            foreach (var qm in FiatQuantityModels.Values)
                qm.PropertyChanged += OnFiatLocalQuantityChanged;
        }
    }

    /// <summary>
    /// Overwrites every fiat model's LocalQuantity with the shared override; the finally block
    /// clears the flag even if a setter throws.
    /// </summary>
    private void SyncFiatOverridesFromShared()
    {
        if (_sharedState == null)
            return;
        _isSyncingFiatOverrides = true;
        try
        {
            foreach (var quantityType in OrderBookDefaultsFields.TradeQuantities)
            {
                FiatQuantityModels[quantityType].LocalQuantity = _sharedState.GetFiatOverride(quantityType);
            }
        }
        finally
        {
            _isSyncingFiatOverrides = false;
        }
    }

    /// <summary>
    /// Applies one shared override to the matching fiat model; it returns early while this instance
    /// is itself writing to the shared state, and for quantity types it has no model for.
    /// </summary>
    private void OnSharedFiatOverrideChanged(TradingQuantityType quantityType)
    {
        if (_isSyncingFiatOverrides)
            return;
        if (!FiatQuantityModels.TryGetValue(quantityType, out var model))
            return;
        _isSyncingFiatOverrides = true;
        try
        {
            model.LocalQuantity = _sharedState!.GetFiatOverride(quantityType);
        }
        finally
        {
            _isSyncingFiatOverrides = false;
        }
    }

    /// <summary>
    /// Local fiat edits are pushed to the shared state, which then notifies the other presets. Only
    /// LocalQuantity and Quantity changes count, and changes made during a sync are ignored.
    /// </summary>
    private void OnFiatLocalQuantityChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (_sharedState == null || _isSyncingFiatOverrides)
            return;
        if (e.PropertyName != nameof(QuantityModel.LocalQuantity) && e.PropertyName != nameof(QuantityModel.Quantity))
            return;
        if (sender is not QuantityModel model)
            return;
        // The raw LocalQuantity is sent even when only Quantity changed, so the shared state
        // always holds this preset's override.
        var quantityType = model.QuantityType;
        var raw = model.LocalQuantity;
        // If the shared state raises FiatOverrideChanged back to this instance during the call,
        // the flag makes OnSharedFiatOverrideChanged return without rewriting the model.
        _isSyncingFiatOverrides = true;
        try
        {
            _sharedState.TrySetFiatOverride(quantityType, raw);
        }
        finally
        {
            _isSyncingFiatOverrides = false;
        }
    }

    private void OnGlobalTradeQuantitiesChanged()
    {
        RefreshQuantityModelDefaults();
    }

    /// <summary>
    /// Only changes for the same exchange type and market type as this pair matter; changes for
    /// other markets are ignored.
    /// </summary>
    private void OnMarketTradeQuantitiesChanged(OrderBookMarketDefaultsKey key)
    {
        if (key.ExchangeType == _currencyPairKey.ExchangeType &&
            key.MarketType == _currencyPairKey.MarketType)
        {
            RefreshQuantityModelDefaults();
        }
    }

    /// <summary>
    /// Re-resolves every fiat default, then replays the last SetLotQuantity overload with the
    /// stored price so the lot defaults follow the new fiat values; before any price is known only
    /// the fiat side changes.
    /// </summary>
    private void RefreshQuantityModelDefaults()
    {
        foreach (var quantityType in OrderBookDefaultsFields.TradeQuantities)
        {
            _fiatDefaultModelsByType[quantityType].Quantity =
                _orderBookGenericConfiguration.ResolveTradeQuantityDefault(_currencyPairKey, quantityType);
        }
        if (_priceForLotCalculation.HasValue)
        {
            if (_currencyPairForLotCalculation != null)
            {
                SetLotQuantity(_priceForLotCalculation.Value, _currencyPairForLotCalculation);
            }
            else if (_minLotFilterForLotCalculation.HasValue)
            {
                SetLotQuantity(_priceForLotCalculation.Value, _minLotFilterForLotCalculation.Value);
            }
        }
    }

    /// <summary>
    /// Recomputes only the lot default of the changed quantity type, using the stored price and
    /// rounding digits.
    /// </summary>
    private void OnFiatQuantityChanged(object? sender, TradingQuantityType quantityType)
    {
        if (_priceForLotCalculation.HasValue &&
            _lotDefaultModelsByType.TryGetValue(quantityType, out var lotModel) &&
            FiatQuantityModels.TryGetValue(quantityType, out var qm))
        {
            CalculateLotQuantity(lotModel, qm.Quantity, _priceForLotCalculation.Value, _priceDecimalPlaces);
        }
    }

    /// <summary>
    /// Stores the price and min lot filter for later refreshes and takes the rounding digits from
    /// the min lot filter alone, then recomputes all five lot defaults.
    /// </summary>
    public void SetLotQuantity(decimal price, decimal minLotFilter)
    {
        _priceForLotCalculation = price;
        _minLotFilterForLotCalculation = minLotFilter;
        _currencyPairForLotCalculation = null;
        _priceDecimalPlaces = TradeUtilities.GetEffectiveDecimalPlaces(minLotFilter);

        foreach (var quantityType in OrderBookDefaultsFields.TradeQuantities)
        {
            CalculateLotQuantity(
                _lotDefaultModelsByType[quantityType],
                FiatQuantityModels[quantityType].Quantity,
                price,
                _priceDecimalPlaces);
        }
    }

    /// <summary>
    /// Rounding digits are the largest of the lot step's digits, the min lot filter's digits and
    /// LotQuantityPrecision; a null or non-positive step and a non-positive min lot filter each
    /// count as 0.
    /// </summary>
    public void SetLotQuantity(decimal price, CurrencyPair currencyPair)
    {
        _priceForLotCalculation = price;
        _currencyPairForLotCalculation = currencyPair;
        _minLotFilterForLotCalculation = currencyPair.MinLotFilter;

        int decimalPlacesFromLotStep = currencyPair.LotQuantityStep is > 0
            ? TradeUtilities.GetEffectiveDecimalPlaces(currencyPair.LotQuantityStep.Value)
            : 0;
        int decimalPlacesFromMinLot = currencyPair.MinLotFilter > 0
            ? TradeUtilities.GetEffectiveDecimalPlaces(currencyPair.MinLotFilter)
            : 0;
        _priceDecimalPlaces = Math.Max(decimalPlacesFromLotStep,
            Math.Max(decimalPlacesFromMinLot, currencyPair.LotQuantityPrecision));

        foreach (var quantityType in OrderBookDefaultsFields.TradeQuantities)
        {
            CalculateLotQuantity(
                _lotDefaultModelsByType[quantityType],
                FiatQuantityModels[quantityType].Quantity,
                price,
                _priceDecimalPlaces);
        }
    }

    /// <summary>
    /// A price of zero or less leaves the lot model unchanged; otherwise the lot default is the
    /// fiat quantity divided by the price.
    /// </summary>
    private static void CalculateLotQuantity(
        OrderBookDefaultQuantityModel lotModel,
        decimal fiatQuantity,
        decimal price,
        int decimalPlacesFromLotStep)
    {
        if (price <= 0)
            return;

        // A very small positive price can push the quotient beyond the decimal range, and the
        // division then throws OverflowException.
        decimal lotQuantity = (fiatQuantity / price);

        // Example: fiat 250 at price 4 gives 62.5, which is below 100 and is rounded to the digits
        // argument; fiat 1000 at price 3 gives 333.33…, which is rounded to 333. Math.Round on
        // decimal rounds midpoints to even by default, so 62.25 at one digit becomes 62.2.
        lotQuantity = lotQuantity < 100
            ? Math.Round(lotQuantity, decimalPlacesFromLotStep)
            : Math.Round(lotQuantity, 0);

        lotModel.Quantity = lotQuantity;
    }

    public QuantityModel LotQuantityModel1 => _lotQuantityModel1;

    public QuantityModel LotQuantityModel2 => _lotQuantityModel2;

    public QuantityModel LotQuantityModel3 => _lotQuantityModel3;

    public QuantityModel LotQuantityModel4 => _lotQuantityModel4;

    public QuantityModel LotQuantityModel5 => _lotQuantityModel5;

    public QuantityModel FiatQuantityModel1 => _fiatQuantityModel1;

    public QuantityModel FiatQuantityModel2 => _fiatQuantityModel2;

    public QuantityModel FiatQuantityModel3 => _fiatQuantityModel3;

    public QuantityModel FiatQuantityModel4 => _fiatQuantityModel4;

    public QuantityModel FiatQuantityModel5 => _fiatQuantityModel5;

    /// <summary>
    /// Explicit accessors route subscriptions to the private delegate field that
    /// OnConfigurationAreaChanged invokes.
    /// </summary>
    public event EventHandler<SavableConfigurationType> ConfigurationAreaChanged
    {
        add => _configurationAreaChanged += value;
        remove => _configurationAreaChanged -= value;
    }

    public SavableConfigurationType ConfigurationAreaType => _configurationAreaType;

    /// <summary>
    /// Unregistering first means repeated calls never attach HandleQuantityModelChange to the same
    /// model twice.
    /// </summary>
    public void InitConfigurationAreaChanged()
    {
        UnregisterEvents();
        RegisterEvents();
    }

    private void OnConfigurationAreaChanged()
    {
        _configurationAreaChanged?.Invoke(this, ConfigurationAreaType);
    }

    /// <summary>
    /// Any property change on any of the ten models reports this area as changed, whatever the
    /// property name.
    /// </summary>
    private void HandleQuantityModelChange(object? sender, PropertyChangedEventArgs e)
    {
        OnConfigurationAreaChanged();
    }

    /// <summary>
    /// The public overload always applies the fiat DTO as well as the lot DTO.
    /// </summary>
    public void Load((LotQuantitiesDTO? lot, UsdQuantitiesDTO? fiat) dto)
    {
        Load(dto, true);
    }

    /// <summary>
    /// With applyFiatFromDto false, the fiat DTO is ignored and fiat overrides come from the shared
    /// state if there is one; otherwise they keep their current values. A null lot or fiat DTO
    /// leaves those models unchanged.
    /// </summary>
    internal void Load((LotQuantitiesDTO? lot, UsdQuantitiesDTO? fiat) dto, bool applyFiatFromDto)
    {
        // Detaching first keeps the LocalQuantity writes below from raising
        // ConfigurationAreaChanged; RegisterEvents at the end attaches the handlers even if
        // InitConfigurationAreaChanged was never called.
        UnregisterEvents();
        var lot = dto.lot;
        if (lot != null)
        {
            LotQuantityModel1.LocalQuantity = lot.LotQuantity1;
            LotQuantityModel2.LocalQuantity = lot.LotQuantity2;
            LotQuantityModel3.LocalQuantity = lot.LotQuantity3;
            LotQuantityModel4.LocalQuantity = lot.LotQuantity4;
            LotQuantityModel5.LocalQuantity = lot.LotQuantity5;
        }
        if (applyFiatFromDto)
        {
            var fiat = dto.fiat;
            if (fiat != null)
            {
                // The shared-state edit handler is still attached here, so when a shared state
                // exists these writes are also pushed to it as overrides.
                FiatQuantityModel1.LocalQuantity = fiat.UsdQuantity1;
                FiatQuantityModel2.LocalQuantity = fiat.UsdQuantity2;
                FiatQuantityModel3.LocalQuantity = fiat.UsdQuantity3;
                FiatQuantityModel4.LocalQuantity = fiat.UsdQuantity4;
                FiatQuantityModel5.LocalQuantity = fiat.UsdQuantity5;
            }
        }
        else if (_sharedState != null)
        {
            SyncFiatOverridesFromShared();
        }
        RegisterEvents();
    }

    /// <summary>
    /// Always returns both DTOs, filled with the models' LocalQuantity values rather than their
    /// resolved Quantity.
    /// </summary>
    public (LotQuantitiesDTO? lot, UsdQuantitiesDTO? fiat) Save()
    {
        var lot = new LotQuantitiesDTO();
        lot.LotQuantity1 = LotQuantityModel1.LocalQuantity;
        lot.LotQuantity2 = LotQuantityModel2.LocalQuantity;
        lot.LotQuantity3 = LotQuantityModel3.LocalQuantity;
        lot.LotQuantity4 = LotQuantityModel4.LocalQuantity;
        lot.LotQuantity5 = LotQuantityModel5.LocalQuantity;

        var fiat = new UsdQuantitiesDTO()
        {
            UsdQuantity1 = FiatQuantityModel1.LocalQuantity,
            UsdQuantity2 = FiatQuantityModel2.LocalQuantity,
            UsdQuantity3 = FiatQuantityModel3.LocalQuantity,
            UsdQuantity4 = FiatQuantityModel4.LocalQuantity,
            UsdQuantity5 = FiatQuantityModel5.LocalQuantity
        };

        return (lot, fiat);
    }

    /// <summary>
    /// Whether these resets raise ConfigurationAreaChanged depends on whether RegisterEvents has
    /// run, and any PropertyChanged from a fiat reset also reaches the shared-state and
    /// lot-recalculation handlers.
    /// </summary>
    public void Reset()
    {
        LotQuantityModel1.Reset();
        LotQuantityModel2.Reset();
        LotQuantityModel3.Reset();
        LotQuantityModel4.Reset();
        LotQuantityModel5.Reset();
        FiatQuantityModel1.Reset();
        FiatQuantityModel2.Reset();
        FiatQuantityModel3.Reset();
        FiatQuantityModel4.Reset();
        FiatQuantityModel5.Reset();
    }

    private void RegisterEvents()
    {
        LotQuantityModel1.PropertyChanged += HandleQuantityModelChange;
        LotQuantityModel2.PropertyChanged += HandleQuantityModelChange;
        LotQuantityModel3.PropertyChanged += HandleQuantityModelChange;
        LotQuantityModel4.PropertyChanged += HandleQuantityModelChange;
        LotQuantityModel5.PropertyChanged += HandleQuantityModelChange;
        FiatQuantityModel1.PropertyChanged += HandleQuantityModelChange;
        FiatQuantityModel2.PropertyChanged += HandleQuantityModelChange;
        FiatQuantityModel3.PropertyChanged += HandleQuantityModelChange;
        FiatQuantityModel4.PropertyChanged += HandleQuantityModelChange;
        FiatQuantityModel5.PropertyChanged += HandleQuantityModelChange;
    }

    private void UnregisterEvents()
    {
        LotQuantityModel1.PropertyChanged -= HandleQuantityModelChange;
        LotQuantityModel2.PropertyChanged -= HandleQuantityModelChange;
        LotQuantityModel3.PropertyChanged -= HandleQuantityModelChange;
        LotQuantityModel4.PropertyChanged -= HandleQuantityModelChange;
        LotQuantityModel5.PropertyChanged -= HandleQuantityModelChange;
        FiatQuantityModel1.PropertyChanged -= HandleQuantityModelChange;
        FiatQuantityModel2.PropertyChanged -= HandleQuantityModelChange;
        FiatQuantityModel3.PropertyChanged -= HandleQuantityModelChange;
        FiatQuantityModel4.PropertyChanged -= HandleQuantityModelChange;
        FiatQuantityModel5.PropertyChanged -= HandleQuantityModelChange;
    }

    /// <summary>
    /// Detaches every handler this instance attached to the generic configuration, the shared state
    /// and its models, so none of them keep calling into it, and then disposes all ten
    /// QuantityModels.
    /// </summary>
    public void Dispose()
    {
        UnregisterEvents();
        _orderBookGenericConfiguration.GlobalTradeQuantitiesChanged -= OnGlobalTradeQuantitiesChanged;
        _orderBookGenericConfiguration.MarketTradeQuantitiesChanged -= OnMarketTradeQuantitiesChanged;
        if (_sharedState != null)
        {
            _sharedState.FiatOverrideChanged -= OnSharedFiatOverrideChanged;
            foreach (var qm in FiatQuantityModels.Values)
                qm.PropertyChanged -= OnFiatLocalQuantityChanged;
        }
        foreach (var qm in LotQuantityModels.Values)
        {
            qm.Dispose();
        }

        foreach (var qm in FiatQuantityModels.Values)
        {
            qm.QuantityChanged -= OnFiatQuantityChanged;
            qm.Dispose();
        }
    }
}
