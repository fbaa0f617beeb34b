/*
 * Holds the default order quantity tied to one trading unit type and one quantity type. Only the
 * quantity can change after construction, and it raises change notifications.
 */
using JalbeDex.ApplicationCore.Localization;
using JalbeDex.ApplicationCore.Localization.Notifications;
using JalbeDex.ApplicationCore.Primitives.Enums.Configuration;
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using JalbeDex.ApplicationCore.Utilities;

namespace JalbeDex.ApplicationCore.Primitives.Models.Configuration.OrderBook.Preset;

public class OrderBookDefaultQuantityModel : NotifyPropertyChangedBase
{
    private readonly TradingUnitType _tradingUnitType;
    private readonly TradingQuantityType _quantityType;
    private decimal _quantity;

    public TradingUnitType TradingUnitType => _tradingUnitType;
    public TradingQuantityType QuantityType => _quantityType;

    public OrderBookDefaultQuantityModel(TradingUnitType tradingUnitType, TradingQuantityType quantityType)
    {
        _tradingUnitType = tradingUnitType;
        _quantityType = quantityType;
    }

    public decimal Quantity
    {
        get => GetProperty(ref _quantity);
        // Zero and negative inputs are stored as zero, so setting -3 leaves Quantity at 0.
        set => SetProperty(ref _quantity, value > decimal.Zero ? value : decimal.Zero);
    }

    /// <summary>
    /// Joins the localized text with the quantity type's underlying integer, not its member name;
    /// an enum member whose value is 2 yields the text followed by "2".
    /// </summary>
    [LocalizedProperty]
    public string Name => $"{L.DefaultTradeQuantityText}{(int)QuantityType}";
}
