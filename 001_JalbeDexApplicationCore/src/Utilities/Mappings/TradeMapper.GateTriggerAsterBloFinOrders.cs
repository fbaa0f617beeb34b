/*
 * Converts Gate.io trigger orders, Aster futures and spot orders and positions, and BloFin orders
 * and positions from their client-library models into the application's common Order and Position
 * records. Each overload is stateless and takes the CurrencyPair, whose ContractMultiplier turns
 * contract counts into base quantities for Gate perpetual and BloFin data. The overloads choose
 * one price from the venue's price, stop, trigger or activation fields, using fallbacks when those
 * are null or zero. They work out the trading side and lean on sibling ToCommon overloads for
 * status, order type, margin type and position side. No call order or shared state is involved.
 */
using Aster.Net.Objects.Models;
using BloFin.Net.Objects.Models;
using GateIo.Net.Enums;
using GateIo.Net.Objects.Models;
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using JalbeDex.ApplicationCore.Primitives.Models.Trading;
using System;
using System.Globalization;
using AsterOrderType = Aster.Net.Enums.OrderType;
using BloFinPositionSide = BloFin.Net.Enums.PositionSide;

namespace JalbeDex.ApplicationCore.Utilities.Mappings;

public static partial class TradeMapper {
    /// <summary>
    /// The status is derived from FiredOrderId alone: 0 means the trigger never produced an order
    /// and is reported as Cancelled, and any other value as Filled. The price takes StopPrice for
    /// stop orders and Price otherwise, falling back to TriggerPrice when the preferred field is
    /// null.
    /// </summary>
    public static Order ToCommon(CurrencyPair currencyPair, GateIoTriggerOrderUpdate order)
        => new() {
            CurrencyPair = currencyPair,
            OrderStatus = order.FiredOrderId == 0 ? CommonOrderStatus.Cancelled : CommonOrderStatus.Filled,
            Id = order.Id,
            Price = order.IsStopOrder ? order.StopPrice ?? order.TriggerPrice : order.Price ?? order.TriggerPrice,
            Quantity = order.Quantity,
            Type = ToCommonOrderType(order),
            QuantityFilled = 0,
            Side = order.OrderSide == OrderSide.Buy ? TradingOperationType.Buy : TradingOperationType.Sell,
            ReduceOnly = false,
            State = LocalOrderState.Default
        };

    /// <summary>
    /// Perpetual trigger quantities are signed, so the sign picks the side and the absolute value
    /// is scaled; for example, -3 contracts at multiplier 0.01 gives a Sell of 0.03.
    /// </summary>
    public static Order ToCommon(CurrencyPair currencyPair, GateIoPerpTriggerOrderUpdate order) {
        var type = ToCommonOrderType(order, currencyPair);
        // A zero quantity is accepted only for conditional, take-profit, stop-loss and trailing
        // types, where CloseSide decides the side: closing a long sells and closing a short buys.
        // Any other combination throws InvalidOperationException.
        var direction =
            order.Order.Quantity > 0 ? TradingOperationType.Buy :
            order.Order.Quantity < 0 ? TradingOperationType.Sell :
            type switch {
                CommonOrderType.Conditional or
                CommonOrderType.TakeProfitMarket or CommonOrderType.TakeProfitLimit or
                CommonOrderType.StopLossMarket or CommonOrderType.StopLossLimit or
                CommonOrderType.TrailingStopMarket =>
                    order.Order.CloseSide switch {
                        CloseSide.CloseLong => TradingOperationType.Sell,
                        CloseSide.CloseShort => TradingOperationType.Buy,
                        _ => throw new InvalidOperationException($"CloseSide = {order.Order.CloseSide}")
                    },
                _ => throw new InvalidOperationException($"Order type = {order.OrderType}")
            };
        return new() {
            CurrencyPair = currencyPair,
            OrderStatus = ToCommon(order.Status),
            Id = order.Id.ToString(),
            Price = order.Trigger.Price,
            Quantity = Math.Abs(order.Order.Quantity) * currencyPair.ContractMultiplier,
            Type = type,
            QuantityFilled = 0,
            Side = direction,
            ReduceOnly = order.Order.ReduceOnly,
            State = LocalOrderState.Default
        };
    }

    /// <summary>
    /// Null entry, liquidation and mark prices become 0, and a missing margin type becomes the enum
    /// default. Realized PnL is 0 and the breakeven price is left null.
    /// </summary>
    public static Position ToCommon(CurrencyPair currencyPair, AsterPosition position)
    => new(
        currencyPair: currencyPair,
        quantity: position.PositionAmount,
        entryPrice: position.AverageEntryPrice ?? 0m,
        liquidationPrice: position.LiquidationPrice ?? 0m,
        unrealizedPnl: position.UnrealizedProfit,
        marginType: position.MarginType.HasValue ? ToCommon(position.MarginType.Value) : default,
        leverage: position.Leverage,
        side: ToCommon(position.PositionSide),
        realizedPnl: 0m,
        breakevenPrice: null,
        marketPrice: position.MarkPrice ?? 0m
    );

    /// <summary>
    /// Leverage comes from the currency pair, not from the update, while liquidation and market
    /// prices are set to 0.
    /// </summary>
    public static Position ToCommon(CurrencyPair currencyPair, AsterPositionUpdate position)
    => new(
        currencyPair: currencyPair,
        quantity: position.Quantity,
        entryPrice: position.EntryPrice,
        liquidationPrice: 0m,
        unrealizedPnl: position.UnrealizedPnl,
        marginType: ToCommon(position.MarginType),
        leverage: currencyPair.Leverage,
        side: ToCommon(position.PositionSide),
        realizedPnl: position.RealizedPnl,
        breakevenPrice: position.BreakEvenPrice,
        marketPrice: 0m
    );

    /// <summary>
    /// Each of the three branches selects a price; only trailing-stop orders carry an
    /// ActivationPrice. The side is a direct enum cast, so it relies on Aster's side values lining
    /// up numerically with TradingOperationType.
    /// </summary>
    public static Order ToCommon(CurrencyPair currencyPair, AsterOrder order)
    {
        decimal? actPrice;
        decimal price;

        // This branch returns early and leaves ActivationPrice and QuantityFilled at their
        // defaults; for example, StopPrice 0 with Price 25 gives 25.
        if (order.Type is AsterOrderType.Stop or AsterOrderType.TakeProfit)
        {
            // Stop and TakeProfit orders are marked using StopPrice when it is set
            return new Order
            {
                CurrencyPair = currencyPair,
                OrderStatus = ToCommon(order.Status),
                Id = order.Id.ToString(),
                Price = order.StopPrice is null or 0 ? order.Price : order.StopPrice.Value,

                Quantity = order.Quantity,
                Type = ToCommon(order.Type, order.Quantity),

                Side = (TradingOperationType)order.Side,
                ReduceOnly = order.ReduceOnly,
                State = LocalOrderState.Default,
            };
        }
        else if (order.Type == AsterOrderType.TrailingStopMarket)
        {
            // TrailingStopMarket orders also carry their activation price
            actPrice = order.ActivatePrice is not null and not 0 ? order.ActivatePrice.Value : null;
            // The test is equivalent to Price == 0, so a zero Price falls back to StopPrice, or to
            // 0 when StopPrice is null.
            price = !(order.Price != 0) ? order.StopPrice ?? 0 : order.Price;
        }
        else
        {
            // Price has priority, StopPrice is used when Price is not set
            actPrice = null;
            price = order.Price == 0 ? order.StopPrice ?? 0 : order.Price;
        }

        // The trailing-stop branch and the general branch share this construction, with actPrice
        // still null for the general branch.
        return new Order {
            CurrencyPair = currencyPair,
            OrderStatus = ToCommon(order.Status),
            Id = order.Id.ToString(),
            Price = price,

            Quantity = order.Quantity,
            Type = ToCommon(order.Type, order.Quantity),

            Side = (TradingOperationType)order.Side,
            ReduceOnly = order.ReduceOnly,
            State = LocalOrderState.Default,

            ActivationPrice = actPrice,
        };
    }
    
    /// <summary>
    /// This handles the streamed update form of an Aster order, so it reads OrderId and IsReduce.
    /// It also uses plain zero checks on StopPrice, and no activation price is carried.
    /// </summary>
    public static Order ToCommon(CurrencyPair currencyPair, AsterOrderUpdateData order) {

        if (order.Type is AsterOrderType.Stop or AsterOrderType.TakeProfit)
        {
            // Stop and TakeProfit orders are marked using StopPrice when it is set
            return new Order {
                CurrencyPair = currencyPair,
                OrderStatus = ToCommon(order.Status),
                Id = order.OrderId.ToString(),
                Price = order.StopPrice == 0 ? order.Price : order.StopPrice,

                Quantity = order.Quantity,
                Type = ToCommon(order.Type, order.Quantity),

                Side = (TradingOperationType)order.Side,
                ReduceOnly = order.IsReduce,
                State = LocalOrderState.Default
            };
        }

        // Price has priority, StopPrice is used when Price is not set
        return new Order {
            CurrencyPair = currencyPair,
            OrderStatus = ToCommon(order.Status),
            Id = order.OrderId.ToString(),
            Price = order.Price == 0 ? order.StopPrice : order.Price,

            Quantity = order.Quantity,
            Type = ToCommon(order.Type, order.Quantity),

            Side = (TradingOperationType)order.Side,
            ReduceOnly = order.IsReduce,
            State = LocalOrderState.Default
        };
    }

    /// <summary>
    /// The spot order type maps through the single-argument type overload, and filled quantity is
    /// copied unscaled.
    /// </summary>
    public static Order ToCommon(CurrencyPair currencyPair, AsterSpotOrder order)
    => new() {
        CurrencyPair = currencyPair,
        OrderStatus = ToCommon(order.Status),
        Id = order.Id.ToString(),
        // StopPrice is used when it is set
        Price = order.StopPrice is null or 0 ?
            order.Price : order.StopPrice.Value,

        Quantity = order.Quantity,
        Type = ToCommon(order.Type),

        // For plotting purposes
        QuantityFilled = order.QuantityFilled,
        Side = (TradingOperationType)order.Side,
        ReduceOnly = false,
        State = LocalOrderState.Default
    };

    /// <summary>
    /// Spot updates prefer Price and fall back to StopPrice only when Price is exactly 0.
    /// QuantityFilled stays at its default.
    /// </summary>
    public static Order ToCommon(CurrencyPair currencyPair, AsterSpotOrderUpdate order)
    => new() {
        CurrencyPair = currencyPair,
        OrderStatus = ToCommon(order.Status),
        Id = order.Id.ToString(),

        Price = order.Price == 0 ?
            order.StopPrice :
            order.Price,

        Quantity = order.Quantity,
        Type = ToCommon(order.Type),

        Side = (TradingOperationType)order.Side,
        ReduceOnly = false,
        State = LocalOrderState.Default
    };

    public static Position ToCommon(CurrencyPair currencyPair, BloFinPosition position) {
        // The common position side maps directly from BloFin's side and is separate from the
        // signed quantity computed below.
        var side = ToCommon(position.PositionSide);
        // BloFin reports the side separately from the size, so the size is made absolute and then
        // signed: -1 for Short or for a net position with a negative size, +1 otherwise, e.g. a
        // short of 5 contracts at 0.1 gives -0.5.
        var direction = position.PositionSide == BloFinPositionSide.Short
            || (position.PositionSide != BloFinPositionSide.Long && position.PositionSize < 0m) ? -1m : 1m;
        // A null liquidation price becomes 0, and the trailing positional 0m fills the
        // constructor's final parameter.
        return new(
            currencyPair,

            // Quantity
            direction * Math.Abs(position.PositionSize) * currencyPair.ContractMultiplier,
            position.AveragePrice,
            position.LiquidationPrice ?? 0m,
            position.UnrealizedPnl,
            marginType: ToCommon(position.MarginMode),
            leverage: position.Leverage,
            side: side,
            realizedPnl: 0m,
            breakevenPrice: null,
            marketPrice: position.MarkPrice,
            0m);
    }
    /// <summary>
    /// The price prefers the average fill price, then the order price, then 0. Only Quantity is
    /// multiplied by ContractMultiplier.
    /// </summary>
    public static Order ToCommon(CurrencyPair currencyPair, BloFinOrder order)
    => new() {
        CurrencyPair = currencyPair,
        OrderStatus = ToCommon(order.Status),
        Id = order.OrderId,

        Price = order.AveragePrice ?? order.Price ?? 0,
        Quantity = order.Quantity * currencyPair.ContractMultiplier,
        Type = ToCommon(order.OrderType),
        
        QuantityFilled = order.QuantityFilled,
        Side = (TradingOperationType)order.Side,
        ReduceOnly = order.ReduceOnly,
        State = LocalOrderState.Default
    };
    /// <summary>
    /// Whether SlTriggerPrice is present decides the type. When both triggers are set, the order is
    /// treated as a stop-loss at SlTriggerPrice; otherwise it is a take-profit at TpTriggerPrice or
    /// 0.
    /// </summary>
    public static Order ToCommon(CurrencyPair currencyPair, BloFinTpSlOrder order) {
        var type = !order.SlTriggerPrice.HasValue ?
            CommonOrderType.TakeProfitMarket : CommonOrderType.StopLossMarket;
        decimal price;
        if(!order.SlTriggerPrice.HasValue)            
            price = order.TpTriggerPrice ?? 0;
        else
            price = order.SlTriggerPrice ?? 0;
        return new() {
            CurrencyPair = currencyPair,
            OrderStatus = ToCommon(order.Status),
            Id = order.OrderId,

            Price = price,
            Quantity = (order.Quantity ?? 0) * currencyPair.ContractMultiplier,
            Type = type,
            Side = (TradingOperationType)order.Side,
            ReduceOnly = order.ReduceOnly,
            State = LocalOrderState.Default
        };
    }
    /// <summary>
    /// Every algo order maps to StopMarket at its trigger price, or 0, and is never marked
    /// reduce-only.
    /// </summary>
    public static Order ToCommon(CurrencyPair currencyPair, BloFinAlgoOrder order) 
        => new() {
            CurrencyPair = currencyPair,
            OrderStatus = ToCommon(order.Status),
            Id = order.OrderId,

            Price = order.TriggerPrice ?? 0,
            Quantity = order.Quantity * currencyPair.ContractMultiplier,
            Type = CommonOrderType.StopMarket,
            Side = (TradingOperationType)order.Side,
            ReduceOnly = false,
            State = LocalOrderState.Default
        };
    public static Order ToCommon(CurrencyPair currencyPair, BloFinAlgoOrderUpdate order) {
        // TriggerPrice arrives as text and is parsed first; TpTriggerPrice is the fallback. A
        // stop-loss-only update with no parsable TriggerPrice therefore gets price 0.
        var price = ParseNullableDecimal(order.TriggerPrice) ?? order.TpTriggerPrice ?? 0;
        // A take-profit trigger outranks a stop-loss trigger, and an update with neither trigger
        // becomes Conditional.
        var type = order.TpTriggerPrice is not null ?
            CommonOrderType.TakeProfitMarket : order.SlTriggerPrice is not null ?
                CommonOrderType.StopLossMarket : CommonOrderType.Conditional;
        
        return new() {
            CurrencyPair = currencyPair,
            OrderStatus = ToCommon(order.Status),
            Id = string.IsNullOrEmpty(order.AlgoOrderId) ? order.TpslOrderId : order.AlgoOrderId,

            Price = price,
            Quantity = order.Quantity * currencyPair.ContractMultiplier,
            Type = type,
            Side = (TradingOperationType)order.Side,
            ReduceOnly = order.ReduceOnly,
            State = LocalOrderState.Default
        };
    }

    /// <summary>
    /// Null, empty or whitespace text and unparsable text all give null. NumberStyles.Any with the
    /// invariant culture accepts thousands separators, so "1,234.5" parses as 1234.5.
    /// </summary>
    private static decimal? ParseNullableDecimal(string? s) =>
        string.IsNullOrWhiteSpace(s)
            ? null
            : decimal.TryParse(s, NumberStyles.Any, CultureInfo.InvariantCulture, out var d) ? d : null;
}
