/*
 * Holds one exchange order's identity, pair, side, type, price, quantities, fees and local state;
 * only OrderStatus and Price write through the base SetProperty.
 */
using System;
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using JalbeDex.ApplicationCore.Primitives.Interfaces.Trade;
using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using JalbeDex.ApplicationCore.Utilities;

namespace JalbeDex.ApplicationCore.Primitives.Models.Trading;

public class Order : NotifyPropertyChangedBase, ICurrencyPairDependable
{
    private CommonOrderStatus _orderStatus;
    private decimal _price;

    /// <summary>
    /// Init-only, so the pair is fixed once the object initializer has run, and that initializer
    /// must set every required member.
    /// </summary>
    public required CurrencyPair CurrencyPair { get; init; }
    
    public required string Id { get; set; }

    public required CommonOrderStatus OrderStatus
    {
        get => _orderStatus;
        set => SetProperty(ref _orderStatus, value);
    }

    public required TradingOperationType Side { get; set; }

    public required CommonOrderType Type { get; set; }

    public required decimal Price
    {
        get => _price;
        set => SetProperty(ref _price, value);
    }

    public required decimal Quantity { get; set; }

    /// <summary>
    /// Optional and stays 0 until set, so RemainingQuantity then equals the absolute Quantity.
    /// </summary>
    public decimal QuantityFilled { get; set; }

    public required bool ReduceOnly { get; set; }

    public required LocalOrderState State { get; set; }

    public decimal Fee { get; set; }

    public string FeeAsset { get; set; }

    public DateTime? FilledTime { get; set; }

    /// <summary>
    /// Absolute values let signed quantities work: Quantity -5 and filled -2 give 3, while an
    /// overfill goes below zero.
    /// </summary>
    public decimal RemainingQuantity =>
        Math.Abs(Quantity) - Math.Abs(QuantityFilled);

    public decimal? ActivationPrice { get; set; }
}
