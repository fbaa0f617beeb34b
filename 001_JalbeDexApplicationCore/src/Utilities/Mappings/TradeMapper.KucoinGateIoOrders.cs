/*
 * Converts KuCoin and Gate.io position and order models into the application's common Position and
 * Order types. It covers REST results, socket updates and trigger orders. Each overload takes a
 * CurrencyPair the caller has already resolved, and the futures models multiply their contract
 * counts by its ContractMultiplier. Exchange enums are turned into common values by the ToCommon
 * and ToCommonOrderType overloads. The methods keep no state and can be called in any order, and
 * every Order they build starts with LocalOrderState.Default.
 */
using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using JalbeDex.ApplicationCore.Primitives.Models.Trading;
using GateIo.Net.Objects.Models;
using Kucoin.Net.Enums;
using Kucoin.Net.Objects.Models.Futures;
using Kucoin.Net.Objects.Models.Futures.Socket;
using Kucoin.Net.Objects.Models.Spot;
using Kucoin.Net.Objects.Models.Spot.Socket;
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using GateIoEnum = GateIo.Net.Enums;
using KucoinOrderType = Kucoin.Net.Enums.OrderType;

namespace JalbeDex.ApplicationCore.Utilities.Mappings;

public static partial class TradeMapper
{
    /// <summary>
    /// Quantity is converted from contracts to base units, so 5 contracts with a multiplier of 0.01
    /// give 0.05. A missing margin mode becomes Cross, missing leverage becomes 1, and a missing
    /// side becomes the enum's default value. The slot that the socket overload fills with
    /// RealizedPnl gets 0 here, and the mark price is kept.
    /// </summary>
    public static Position ToCommon(CurrencyPair currencyPair, KucoinPosition position)
    {
        return new Position(currencyPair,
            position.CurrentQuantity * currencyPair.ContractMultiplier,
            position.AverageEntryPrice,
            position.LiquidationPrice,
            position.UnrealizedPnl,
            ToCommon(position.MarginMode ?? FuturesMarginMode.Cross),
            position.Leverage ?? 1,
            ToCommon(position.PositionSide.GetValueOrDefault()),
            0,
            null,
            position.MarkPrice);
    }

    /// <summary>
    /// MarginMode and PositionSide are read with .Value, so an update without them throws
    /// InvalidOperationException. The int cast drops the fraction of leverage, so 2.7 becomes 2.
    /// The mark price is passed as 0 because this overload does not read it.
    /// </summary>
    public static Position ToCommon(CurrencyPair currencyPair, KucoinPositionUpdate position)
    {
        return new Position(currencyPair,
            position.CurrentQuantity * currencyPair.ContractMultiplier,
            position.AverageEntryPrice,
            position.LiquidationPrice,
            position.UnrealizedPnl,
            ToCommon(position.MarginMode!.Value),
            (int)(position.Leverage ?? 1),
            ToCommon(position.PositionSide!.Value),
            position.RealizedPnl,
            null,
            0);
    }

    /// <summary>
    /// Price falls back to StopPrice and then to 0. Status is always Active, whatever the exchange
    /// reports, and spot quantities are not scaled. The direct Side cast relies on
    /// TradingOperationType having the same numeric values as Kucoin's side enum.
    /// </summary>
    public static Order ToCommon(CurrencyPair currencyPair, KucoinOrder order)
    {
        return new Order
        {
            CurrencyPair = currencyPair,
            Price = order.Price ?? order.StopPrice ?? 0,
            Quantity = order.Quantity ?? 0,
            Type = ToCommonOrderType(order.Type, null, null, null, order.Quantity == 0),
            OrderStatus = CommonOrderStatus.Active,
            QuantityFilled = order.QuantityFilled,
            Side = (TradingOperationType)order.Side,
            ReduceOnly = false,
            Id = order.Id,
            State = LocalOrderState.Default
        };
    }

    /// <summary>
    /// The stop price takes precedence over the limit price, and any order with a stop price is
    /// passed to the type mapping as Market. A price that is null or 0 is flagged to
    /// ToCommonOrderType so it can tell market orders from limit orders. The quantity is scaled to
    /// base units, and the ReduceOnly flag is carried over.
    /// </summary>
    public static Order ToCommon(CurrencyPair currencyPair, KucoinFuturesOrder order)
    {
        return new Order
        {
            CurrencyPair = currencyPair,
            Price = order.StopPrice ?? order.Price ?? 0,
            Quantity = (order.Quantity ?? 0) * currencyPair.ContractMultiplier,
            Type = ToCommonOrderType(order.StopPrice is not null ? KucoinOrderType.Market : order.Type, order.Side, order.StopOrderType,
                (order.Price == null || order.Price == 0),
                order.Quantity == 0),
            OrderStatus = ToCommon(order.Status),
            QuantityFilled = order.QuantityFilled,
            Side = (TradingOperationType)order.Side,
            ReduceOnly = order.ReduceOnly,
            Id = order.Id,
            State = LocalOrderState.Default
        };
    }

    /// <summary>
    /// A new-order event with no status is treated as Created, and nothing has been filled yet, so
    /// QuantityFilled is 0.
    /// </summary>
    public static Order ToCommon(CurrencyPair currencyPair, KucoinStreamOrderNewUpdate order)
    {
        return new Order
        {
            CurrencyPair = currencyPair,
            OrderStatus = order.Status is null ? CommonOrderStatus.Created : ToCommon(order.Status.Value),
            Id = order.OrderId,
            Price = order.Price,
            Quantity = order.OriginalQuantity,
            Type = ToCommonOrderType(order.OrderType, null, null, null, order.OriginalQuantity == 0),
            QuantityFilled = 0,
            Side = (TradingOperationType)order.Side,
            ReduceOnly = false,
            State = LocalOrderState.Default
        };
    }

    /// <summary>
    /// As with new orders, a missing status becomes Created. Otherwise the spot update carries its
    /// own filled quantity, and the quantities are not scaled.
    /// </summary>
    public static Order ToCommon(CurrencyPair currencyPair, KucoinStreamOrderUpdate order)
    {
        return new Order
        {
            CurrencyPair = currencyPair,
            OrderStatus = order.Status is null ? CommonOrderStatus.Created : ToCommon(order.Status!.Value),
            Id = order.OrderId,
            Price = order.Price,
            Quantity = order.OriginalQuantity,
            Type = ToCommonOrderType(order.OrderType, null, null, null, order.Quantity == 0),
            QuantityFilled = order.QuantityFilled,
            Side = (TradingOperationType)order.Side,
            ReduceOnly = false,
            State = LocalOrderState.Default
        };
    }

    /// <summary>
    /// Price falls back to the match price and then to 0. Both the quantity and the filled quantity
    /// are scaled by the contract multiplier.
    /// </summary>
    public static Order ToCommon(CurrencyPair currencyPair, KucoinStreamFuturesOrderUpdate order)
    {
        return new Order
        {
            CurrencyPair = currencyPair,
            OrderStatus = ToCommon(order.Status),
            Id = order.OrderId,
            Price = order.Price ?? order.MatchPrice ?? 0,
            Quantity = order.Quantity * currencyPair.ContractMultiplier,
            Type = ToCommonOrderType(order.OrderType, null, null, null, order.Quantity == 0),
            QuantityFilled = order.QuantityFilled * currencyPair.ContractMultiplier,
            Side = (TradingOperationType)order.Side,
            ReduceOnly = false,
            State = LocalOrderState.Default
        };
    }

    public static Order ToCommon(CurrencyPair currencyPair, KucoinStreamFuturesStopOrderUpdate order)
    {
        // The type is worked out first from the order type, side, stop direction and whether a
        // limit price is missing.
        var type = ToCommonOrderType(order.OrderType, order.OrderSide, order.Stop, order.OrderPrice is null, order.Quantity == 0);
        // The status comes from the event's Type field. Market stop orders report their stop
        // price, and other orders report OrderPrice or 0.
        return new Order
        {
            CurrencyPair = currencyPair,
            OrderStatus = ToCommon(order.Type),
            Id = order.Id,
            Price = order.OrderType == KucoinOrderType.Market ? order.StopPrice : order.OrderPrice ?? 0,
            Type = type,
            Quantity = order.Quantity * currencyPair.ContractMultiplier,
            QuantityFilled = 0,
            Side = (TradingOperationType)order.OrderSide,
            ReduceOnly = false,
            State = LocalOrderState.Default
        };
    }

    /// <summary>
    /// A leverage of 0 marks a cross-margin position, whose leverage is then read from
    /// CrossLeverageLimit. For example, leverage 0 with a limit of 10 gives Cross at 10, while
    /// leverage 5 gives Isolated at 5.
    /// </summary>
    public static Position ToCommon(CurrencyPair currencyPair, GateIoPosition position)
    {
        return new Position(currencyPair,
            position.Size * currencyPair.ContractMultiplier,
            position.EntryPrice ?? 0,
            position.LiquidationPrice ?? 0,
            position.UnrealisedPnl ?? 0,
            position.Leverage == 0
                ? CommonMarginType.Cross
                : CommonMarginType.Isolated,
            position.Leverage == 0
                ? position.CrossLeverageLimit ?? 0
                : position.Leverage,
            ToCommon(position.PositionMode),
            0,
            null,
            position.MarkPrice ?? 0);
    }

    /// <summary>
    /// This works like the REST position, but the update does not supply unrealized PnL or a mark
    /// price, so both are passed as 0.
    /// </summary>
    public static Position ToCommon(CurrencyPair currencyPair, GateIoPositionUpdate position)
    {
        return new Position(currencyPair,
            position.Size * currencyPair.ContractMultiplier,
            position.EntryPrice ?? 0,
            position.LiquidationPrice ?? 0,
            0,
            position.Leverage == 0
                ? CommonMarginType.Cross
                : CommonMarginType.Isolated,
            position.Leverage == 0
                ? position.CrossLeverageLimit ?? 0
                : position.Leverage,
            ToCommon(position.PositionMode),
            0,
            null,
            0);
    }

    public static Order ToCommon(CurrencyPair currencyPair, GateIoOrder order)
    {
        // The average fill price is preferred once it is non-zero. For example, an average of 0
        // with a price of 100 gives 100, and if both are missing the price is 0.
        var price = order.AveragePrice is null or 0 ? order.Price ?? 0 : order.AveragePrice ?? 0;
        return new Order
        {
            CurrencyPair = currencyPair,
            OrderStatus = ToCommon(order.Status),
            Id = order.Id.ToString(),
            Price = price,
            Quantity = order.Quantity,
            Type = ToCommon(order.Type),
            QuantityFilled = order.QuantityFilled,
            Side = order.Side == GateIoEnum.OrderSide.Buy ? TradingOperationType.Buy : TradingOperationType.Sell,
            ReduceOnly = false,
            State = LocalOrderState.Default
        };
    }

    public static Order ToCommon(CurrencyPair currencyPair, GateIoTriggerOrder order)
    {
        // An explicit status wins. Without one, a TriggeredOrderId of null or 0 means the trigger
        // has not fired (Active), and any other value means it fired (Filled).
        var status = order.Status is not null
            ? ToCommon(order.Status)
            : order.TriggeredOrderId is null or 0
                ? CommonOrderStatus.Active
                : CommonOrderStatus.Filled;
        // The price of the order to be placed is preferred, and the trigger price is used when it
        // is null.
        var price = order.Order.Price ?? order.Trigger.Price;
        var orderType = CommonOrderType.Undefined;
        // The trigger direction decides the kind of order: greater-than-or-equal gives take-profit
        // and less-than-or-equal gives stop-loss. Order types other than Limit and Market stay
        // Undefined.
        if (order.Order.Type == GateIo.Net.Enums.NewOrderType.Limit)
        {
            orderType = order.Trigger.TriggerType switch
            {
                GateIo.Net.Enums.TriggerType.GreaterThanOrEqual => CommonOrderType.TakeProfitLimit,
                GateIo.Net.Enums.TriggerType.LessThanOrEqual => CommonOrderType.StopLossLimit,
                _ => CommonOrderType.Limit
            };
        }
        else if (order.Order.Type == GateIo.Net.Enums.NewOrderType.Market)
        {
            orderType = order.Trigger.TriggerType switch
            {
                GateIo.Net.Enums.TriggerType.GreaterThanOrEqual => CommonOrderType.TakeProfitMarket,
                GateIo.Net.Enums.TriggerType.LessThanOrEqual => CommonOrderType.StopLossMarket,
                _ => CommonOrderType.Market
            };
        }

        return new Order
        {
            CurrencyPair = currencyPair,
            OrderStatus = status,
            Id = order.Id.ToString(),
            Price = price,
            Quantity = order.Order.Quantity,
            Type = orderType,
            QuantityFilled = 0,
            Side = order.Order.Side == GateIoEnum.OrderSide.Buy ? TradingOperationType.Buy : TradingOperationType.Sell,
            ReduceOnly = false,
            State = LocalOrderState.Default
        };
    }

    /// <summary>
    /// Gate.io perp quantities are signed, so a positive quantity means buy and zero or negative
    /// means sell. A price of 0 with ImmediateOrCancel is how a market order is recognised. The
    /// filled amount is the quantity minus what remains, scaled to base units.
    /// </summary>
    public static Order ToCommon(CurrencyPair currencyPair, GateIoPerpOrder order)
    {
        return new Order
        {
            CurrencyPair = currencyPair,
            OrderStatus = ToCommon(order.Status),
            Id = order.Id.ToString(),
            Price = order.Price ?? 0,
            Quantity = order.Quantity * currencyPair.ContractMultiplier,
            Type = order.Price == 0 && order.TimeInForce == GateIoEnum.TimeInForce.ImmediateOrCancel
                ? CommonOrderType.Market
                : CommonOrderType.Limit,
            QuantityFilled = (order.Quantity - order.QuantityRemaining) * currencyPair.ContractMultiplier,
            Side = order.Quantity > 0
                ? TradingOperationType.Buy
                : TradingOperationType.Sell,
            ReduceOnly = order.IsReduceOnly,
            State = LocalOrderState.Default
        };
    }

    /// <summary>
    /// The trigger price wins unless it is 0. The quantity uses the absolute value so that sell
    /// orders show a positive amount, while the sign still decides the side.
    /// </summary>
    public static Order ToCommon(CurrencyPair currencyPair, GateIoPerpTriggerOrder order)
    {
        return new Order
        {
            CurrencyPair = currencyPair,
            OrderStatus = ToCommon(order.Status),
            Id = order.Id.ToString(),
            Price = order.Trigger.Price != 0
                ? order.Trigger.Price
                : order.Order.Price ?? 0,
            Quantity = Math.Abs(order.Order.Quantity) * currencyPair.ContractMultiplier,
            Type = ToCommonOrderType(order),
            QuantityFilled = 0,
            Side = order.Order.Quantity > 0
                ? TradingOperationType.Buy
                : TradingOperationType.Sell,
            ReduceOnly = order.Order.ReduceOnly,
            State = LocalOrderState.Default
        };
    }

    public static Order ToCommon(CurrencyPair currencyPair, GateIoOrderUpdate order)
    {
        // The status comes from FinishType, and the filled amount is the quantity minus what
        // remains. For example, 10 with 4 remaining gives 6 filled.
        var price = order.AveragePrice is null or 0 ? order.Price ?? 0 : order.AveragePrice ?? 0;
        return new Order
        {
            CurrencyPair = currencyPair,
            OrderStatus = ToCommon(order.FinishType),
            Id = order.Id,
            Price = price,
            Quantity = order.Quantity,
            Type = ToCommon(order.OrderType),
            QuantityFilled = order.Quantity - order.QuantityRemaining,
            Side = order.Side == GateIoEnum.OrderSide.Buy ? TradingOperationType.Buy : TradingOperationType.Sell,
            ReduceOnly = false,
            State = LocalOrderState.Default
        };
    }
}
