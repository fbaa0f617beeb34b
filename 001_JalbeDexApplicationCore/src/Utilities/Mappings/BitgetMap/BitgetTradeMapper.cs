/*
 * Converts Bitget.Net V2 exchange enums and models into the application's exchange-neutral types:
 * symbol statuses, account types, order statuses, order types, margin modes, position sides,
 * positions and orders. Most enum conversions index a static read-only dictionary directly, so a
 * value missing from a table throws KeyNotFoundException instead of returning a default. The
 * order-type conversions use switch expressions that fall back to Undefined. The Position and
 * Order builders call these enum helpers, so a lookup failure in any of them escapes from the
 * builder. The tables are filled once when the type initializes and are only read after that.
 */
using Bitget.Net.Enums.V2;
using Bitget.Net.Objects.Models.V2;
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using JalbeDex.ApplicationCore.Primitives.Models.Trading;

namespace JalbeDex.ApplicationCore.Utilities.Mappings.BitgetMap;

public static class BitgetTradeMapper
{
    /// <summary>
    /// Offline and Halt both become NotTrading, so this mapping cannot be reversed. Gray keeps its
    /// own common status.
    /// </summary>
    private static readonly IReadOnlyDictionary<Bitget.Net.Enums.SymbolStatus, CommonSymbolStatus> Symbol2CommonSymbolStatus =
        new Dictionary<Bitget.Net.Enums.SymbolStatus, CommonSymbolStatus>
        {
            { Bitget.Net.Enums.SymbolStatus.Offline, CommonSymbolStatus.NotTrading },
            { Bitget.Net.Enums.SymbolStatus.Gray, CommonSymbolStatus.Gray },
            { Bitget.Net.Enums.SymbolStatus.Halt, CommonSymbolStatus.NotTrading },
            { Bitget.Net.Enums.SymbolStatus.Online, CommonSymbolStatus.Trading }
        };

    #region STATUS

    /// <summary>
    /// Uses the dictionary indexer with no TryGetValue, so any SymbolStatus outside the four keys
    /// throws KeyNotFoundException.
    /// </summary>
    public static CommonSymbolStatus ToCommon(Bitget.Net.Enums.SymbolStatus symbolStatus)
    {
        return Symbol2CommonSymbolStatus[symbolStatus];
    }

    /// <summary>
    /// Only Normal counts as Trading. LimitOpen becomes Limited and RestrictedApi keeps a status of
    /// its own, so callers that only check for Trading treat both as unavailable.
    /// </summary>
    private static readonly IReadOnlyDictionary<FuturesSymbolStatus, CommonSymbolStatus>
        FuturesSymbol2CommonSymbolStatus =
            new Dictionary<FuturesSymbolStatus, CommonSymbolStatus>
            {
                { FuturesSymbolStatus.Normal, CommonSymbolStatus.Trading },
                { FuturesSymbolStatus.Maintain, CommonSymbolStatus.NotTrading },
                { FuturesSymbolStatus.LimitOpen, CommonSymbolStatus.Limited },
                { FuturesSymbolStatus.RestrictedApi, CommonSymbolStatus.RestrictedApi }
            };

    /// <summary>
    /// Same indexer lookup as the spot overload, so a futures status outside the four keys throws.
    /// </summary>
    public static CommonSymbolStatus ToCommon(FuturesSymbolStatus symbolStatus)
    {
        return FuturesSymbol2CommonSymbolStatus[symbolStatus];
    }

    /// <summary>
    /// Spot and Futures are the only keys, so any other MarketType value throws in
    /// ToCommonAccountType.
    /// </summary>
    private static readonly IReadOnlyDictionary<MarketType, CommonAccountType> MarketType2CommonAccountType =
        new Dictionary<MarketType, CommonAccountType>
        {
            { MarketType.Spot, CommonAccountType.Spot },
            { MarketType.Futures, CommonAccountType.Futures }
        };

    public static CommonAccountType ToCommonAccountType(MarketType marketType)
    {
        return MarketType2CommonAccountType[marketType];
    }

    /// <summary>
    /// New and Live both become Created, while Initial becomes Active. Several exchange statuses
    /// share one common value, so the original status cannot be recovered from the result.
    /// </summary>
    private static readonly IReadOnlyDictionary<Bitget.Net.Enums.V2.OrderStatus, CommonOrderStatus>
        OrderStatus2CommonOrderStatus = new Dictionary<Bitget.Net.Enums.V2.OrderStatus, CommonOrderStatus>
        {
            { Bitget.Net.Enums.V2.OrderStatus.New, CommonOrderStatus.Created },
            { Bitget.Net.Enums.V2.OrderStatus.Initial, CommonOrderStatus.Active },
            { Bitget.Net.Enums.V2.OrderStatus.Live, CommonOrderStatus.Created },
            { Bitget.Net.Enums.V2.OrderStatus.PartiallyFilled, CommonOrderStatus.PartiallyFilled },
            { Bitget.Net.Enums.V2.OrderStatus.Filled, CommonOrderStatus.Filled },
            { Bitget.Net.Enums.V2.OrderStatus.Cancelled, CommonOrderStatus.Cancelled },
            { Bitget.Net.Enums.V2.OrderStatus.Rejected, CommonOrderStatus.Rejected }
        };

    /// <summary>
    /// Any order status outside the seven keys throws. The order builders below that pass a status
    /// here let that exception propagate.
    /// </summary>
    public static CommonOrderStatus ToCommon(Bitget.Net.Enums.V2.OrderStatus orderStatus)
    {
        return OrderStatus2CommonOrderStatus[orderStatus];
    }

    /// <summary>
    /// Only Limit and Market have a common equivalent. Every other OrderType returns Undefined
    /// instead of throwing, unlike the dictionary-based conversions.
    /// </summary>
    public static CommonOrderType ToCommonOrderType(OrderType orderType)
    {
        return orderType switch
        {
            OrderType.Limit => CommonOrderType.Limit,
            OrderType.Market => CommonOrderType.Market,
            _ => CommonOrderType.Undefined
        };
    }

    /// <summary>
    /// Only Crossed and Isolated are keys, and Crossed is renamed to Cross.
    /// </summary>
    private static readonly IReadOnlyDictionary<MarginMode, CommonMarginType> MarginMode2CommonMarginType =
        new Dictionary<MarginMode, CommonMarginType>
        {
            { MarginMode.Crossed, CommonMarginType.Cross },
            { MarginMode.Isolated, CommonMarginType.Isolated }
        };

    /// <summary>
    /// Throws KeyNotFoundException for any margin mode not in the table, which also aborts both
    /// Position builders.
    /// </summary>
    public static CommonMarginType ToCommon(MarginMode marginMode)
    {
        return MarginMode2CommonMarginType[marginMode];
    }

    /// <summary>
    /// Net is mapped to Both, while Long and Short map one-to-one.
    /// </summary>
    private static readonly IReadOnlyDictionary<PositionSide, CommonPositionSide> PositionSide2CommonPositionSide =
        new Dictionary<PositionSide, CommonPositionSide>
        {
            { PositionSide.Long, CommonPositionSide.Long }, { PositionSide.Short, CommonPositionSide.Short },
            { PositionSide.Net, CommonPositionSide.Both }
        };

    public static CommonPositionSide ToCommon(PositionSide positionSide)
    {
        return PositionSide2CommonPositionSide[positionSide];
    }

    private static readonly IReadOnlyDictionary<TriggerOrderStatus, CommonOrderStatus>
        TriggerOrderStatus2CommonOrderStatus = new Dictionary<TriggerOrderStatus, CommonOrderStatus>
        {
            { TriggerOrderStatus.NotTriggered, CommonOrderStatus.Active },
            { TriggerOrderStatus.Executed, CommonOrderStatus.Triggered },
            { TriggerOrderStatus.Finished, CommonOrderStatus.Done },
            { TriggerOrderStatus.Cancelled, CommonOrderStatus.Cancelled },
            { TriggerOrderStatus.Failed, CommonOrderStatus.Failed }
        };

    /// <summary>
    /// A null status yields Created. A non-null status outside the five keys throws. For example,
    /// Executed becomes Triggered and Finished becomes Done.
    /// </summary>
    public static CommonOrderStatus ToCommon(TriggerOrderStatus? orderStatus)
    {
        return orderStatus.HasValue ? TriggerOrderStatus2CommonOrderStatus[orderStatus.Value] : CommonOrderStatus.Created;
    }

    /// <summary>
    /// Two-level switch: the plan type picks the order family, then the order type picks the Limit
    /// or Market variant. For example, TakeProfit with Market gives TakeProfitMarket, and
    /// TrailingStopLoss with Limit gives TrailingStopLimit. StopLoss gives StopLimit or StopMarket,
    /// which are different values from the StopLossLimit and StopLossMarket produced by the
    /// StopLossLimit plan type. Any unlisted plan type or order type gives Undefined.
    /// </summary>
    public static CommonOrderType ToCommonOrderType(BitgetFuturesTriggerOrder o)
    {
        return o.PlanType switch
        {
            TriggerOrderPlanType.StopLoss => o.OrderType switch
            {
                OrderType.Limit => CommonOrderType.StopLimit,
                OrderType.Market => CommonOrderType.StopMarket,
                _ => CommonOrderType.Undefined
            },
            TriggerOrderPlanType.TrailingStopLoss => o.OrderType switch
            {
                OrderType.Limit => CommonOrderType.TrailingStopLimit,
                OrderType.Market => CommonOrderType.TrailingStopMarket,
                _ => CommonOrderType.Undefined
            },
            TriggerOrderPlanType.TakeProfit => o.OrderType switch
            {
                OrderType.Limit => CommonOrderType.TakeProfitLimit,
                OrderType.Market => CommonOrderType.TakeProfitMarket,
                _ => CommonOrderType.Undefined
            },
            TriggerOrderPlanType.StopLossLimit => o.OrderType switch
            {
                OrderType.Limit => CommonOrderType.StopLossLimit,
                OrderType.Market => CommonOrderType.StopLossMarket,
                _ => CommonOrderType.Undefined
            },
            TriggerOrderPlanType.PartialTakeProfit => o.OrderType switch
            {
                OrderType.Limit => CommonOrderType.PartialTakeProfitLimit,
                OrderType.Market => CommonOrderType.PartialTakeProfitMarket,
                _ => CommonOrderType.Undefined
            },
            TriggerOrderPlanType.PartialStopLoss => o.OrderType switch
            {
                OrderType.Limit => CommonOrderType.PartialStopLossLimit,
                OrderType.Market => CommonOrderType.PartialStopLossMarket,
                _ => CommonOrderType.Undefined
            },
            _ => CommonOrderType.Undefined
        };
    }

    /// <summary>
    /// Works like the trigger-order overload but switches on UpdatePlanType for pushed updates. It
    /// adds UpdateTpSl, which gives TrailingTpSl for both Limit and Market. Any other order type
    /// under any plan type still gives Undefined.
    /// </summary>
    public static CommonOrderType ToCommonOrderType(BitgetFuturesTriggerOrderUpdate o)
    {
        return o.PlanType switch
        {
            UpdatePlanType.StopLoss => o.OrderType switch
            {
                OrderType.Limit => CommonOrderType.StopLimit,
                OrderType.Market => CommonOrderType.StopMarket,
                _ => CommonOrderType.Undefined
            },
            UpdatePlanType.TrailingStopLoss => o.OrderType switch
            {
                OrderType.Limit => CommonOrderType.TrailingStopLimit,
                OrderType.Market => CommonOrderType.TrailingStopMarket,
                _ => CommonOrderType.Undefined
            },
            UpdatePlanType.TakeProfit => o.OrderType switch
            {
                OrderType.Limit => CommonOrderType.TakeProfitLimit,
                OrderType.Market => CommonOrderType.TakeProfitMarket,
                _ => CommonOrderType.Undefined
            },
            UpdatePlanType.StopLossLimit => o.OrderType switch
            {
                OrderType.Limit => CommonOrderType.StopLossLimit,
                OrderType.Market => CommonOrderType.StopLossMarket,
                _ => CommonOrderType.Undefined
            },
            UpdatePlanType.PartialTakeProfit => o.OrderType switch
            {
                OrderType.Limit => CommonOrderType.PartialTakeProfitLimit,
                OrderType.Market => CommonOrderType.PartialTakeProfitMarket,
                _ => CommonOrderType.Undefined
            },
            UpdatePlanType.PartialStopLoss => o.OrderType switch
            {
                OrderType.Limit => CommonOrderType.PartialStopLossLimit,
                OrderType.Market => CommonOrderType.PartialStopLossMarket,
                _ => CommonOrderType.Undefined
            },
            UpdatePlanType.UpdateTpSl => o.OrderType switch
            {
                OrderType.Limit => CommonOrderType.TrailingTpSl,
                OrderType.Market => CommonOrderType.TrailingTpSl,
                _ => CommonOrderType.Undefined
            },
            _ => CommonOrderType.Undefined
        };
    }

    /// <summary>
    /// Maps the other way, from a common order type to a cancel filter. Only StopMarket and
    /// StopLimit give Loss, and only TakeProfitMarket and TakeProfitLimit give Profit. Everything
    /// else falls to NormalPlan, including the StopLoss, partial and trailing types. For example,
    /// StopLossMarket gives NormalPlan, not Loss.
    /// </summary>
    public static CancelTriggerPlanTypeFilter ToTriggerPlanTypeFilter(
        CommonOrderType orderType)
    {
        return orderType switch
        {
            CommonOrderType.StopMarket or CommonOrderType.StopLimit => CancelTriggerPlanTypeFilter.Loss,
            CommonOrderType.TakeProfitMarket or CommonOrderType.TakeProfitLimit => CancelTriggerPlanTypeFilter.Profit,
            _ => CancelTriggerPlanTypeFilter.NormalPlan
        };
    }

    /// <summary>
    /// Builds the Position from positional arguments. The two slots that the update overload fills
    /// with realized profit and break-even price get default here, and the slot after them takes
    /// MarkPrice where the update overload passes 0. Leverage is cast to decimal. Margin mode and
    /// position side go through the throwing dictionary lookups.
    /// </summary>
    public static Position ToCommon(CurrencyPair currencyPair,
        BitgetPosition position)
    {
        return new Position(currencyPair, position.Total, position.AverageOpenPrice,
            position.LiquidationPrice, position.UnrealizedProfitAndLoss, ToCommon(position.MarginMode),
            (decimal)position.Leverage, ToCommon(position.PositionSide), default, default,
            position.MarkPrice,
            position.TotalFee);
    }

    /// <summary>
    /// Fills realized profit and loss and break-even price from the update, and passes 0 in the
    /// slot where the snapshot overload passes MarkPrice.
    /// </summary>
    public static Position ToCommon(CurrencyPair currencyPair,
        BitgetPositionUpdate position)
    {
        return new Position(currencyPair, position.Total, position.AverageOpenPrice,
            position.LiquidationPrice, position.UnrealizedProfitAndLoss, ToCommon(position.MarginMode),
            (decimal)position.Leverage, ToCommon(position.PositionSide),
            position.RealizedProfitAndLoss, position.BreakEvenPrice, 0,
            position.TotalFee);
    }

    /// <summary>
    /// Price falls back from limit price to average fill price to trigger price, then 0. For
    /// example, Price null and AveragePrice 101.5 gives 101.5. Side is a direct enum cast, so it
    /// keeps the underlying numeric value. ReduceOnly is always false here.
    /// </summary>
    public static Order ToCommon(CurrencyPair currencyPair, BitgetOrder order)
    {
        return new Order
        {
            CurrencyPair = currencyPair,
            OrderStatus = ToCommon(order.Status),
            Id = order.OrderId,
            Price = order.Price ?? order.AveragePrice ?? order.TriggerPrice ?? 0,
            Quantity = order.Quantity,
            Type = ToCommonOrderType(order.OrderType),
            Side = (TradingOperationType)order.Side,
            ReduceOnly = false,
            State = LocalOrderState.Default
        };
    }

    /// <summary>
    /// The price chain tries take-profit and then stop-loss price after the average price, before
    /// falling back to 0. ReduceOnly is copied from the order, unlike the spot overload.
    /// </summary>
    public static Order ToCommon(CurrencyPair currencyPair, BitgetFuturesOrder order)
    {
        return new Order
        {
            CurrencyPair = currencyPair,
            OrderStatus = ToCommon(order.Status),
            Id = order.OrderId,
            Price = order.Price ?? order.AveragePrice ?? order.TakeProfitPrice ?? order.StopLossPrice ?? 0,
            Quantity = order.Quantity,
            Type = ToCommonOrderType(order.OrderType),
            Side = (TradingOperationType)order.Side,
            ReduceOnly = order.ReduceOnly,
            State = LocalOrderState.Default
        };
    }

    /// <summary>
    /// Uses the plan-type-aware ToCommonOrderType(order), so the trigger plan affects the common
    /// type. Price tries five fields in turn, with trigger price last before 0.
    /// </summary>
    public static Order ToCommon(CurrencyPair currencyPair, BitgetFuturesTriggerOrder order)
    {
        return new Order
        {
            CurrencyPair = currencyPair,
            OrderStatus = ToCommon(order.Status),
            Id = order.OrderId,
            Price = order.Price ?? order.AveragePrice ?? order.TakeProfitPrice ??
                order.StopLossPrice ?? order.TriggerPrice ?? 0,
            Quantity = order.Quantity,
            Type = ToCommonOrderType(order),
            Side = (TradingOperationType)order.Side,
            ReduceOnly = false,
            State = LocalOrderState.Default
        };
    }

    /// <summary>
    /// The update's OrderQuantity is nullable, and null becomes a quantity of 0. Price only falls
    /// back from limit price to average price, then 0.
    /// </summary>
    public static Order ToCommon(CurrencyPair currencyPair, BitgetOrderUpdate order)
    {
        return new Order
        {
            CurrencyPair = currencyPair,
            OrderStatus = ToCommon(order.Status),
            Id = order.OrderId,
            Price = order.Price ?? order.AveragePrice ?? 0,
            Quantity = order.OrderQuantity ?? 0,
            Type = ToCommonOrderType(order.OrderType),
            Side = (TradingOperationType)order.Side,
            ReduceOnly = false,
            State = LocalOrderState.Default
        };
    }

    /// <summary>
    /// Price uses the same two-step fallback to 0 as the spot update. ReduceOnly is copied from the
    /// update.
    /// </summary>
    public static Order ToCommon(CurrencyPair currencyPair, BitgetFuturesOrderUpdate order)
    {
        return new Order
        {
            CurrencyPair = currencyPair,
            OrderStatus = ToCommon(order.Status),
            Id = order.OrderId,
            Price = order.Price ?? order.AveragePrice ?? 0,
            Quantity = order.Quantity,
            Type = ToCommonOrderType(order.OrderType),
            Side = (TradingOperationType)order.Side,
            ReduceOnly = order.ReduceOnly,
            State = LocalOrderState.Default
        };
    }

    /// <summary>
    /// Price is taken straight from TriggerPrice with no fallback. Quantity switches to
    /// ActualQuantity only when Quantity is exactly zero. For example, Quantity 0 with
    /// ActualQuantity 2.5 gives 2.5, while Quantity 3 gives 3 whatever ActualQuantity holds.
    /// </summary>
    public static Order ToCommon(CurrencyPair currencyPair, BitgetTriggerOrderUpdate order)
    {
        return new Order
        {
            CurrencyPair = currencyPair,
            OrderStatus = ToCommon(order.Status),
            Id = order.OrderId,
            Price = order.TriggerPrice,
            Quantity = order.Quantity == decimal.Zero ? order.ActualQuantity : order.Quantity,
            Type = ToCommonOrderType(order.OrderType),
            Side = (TradingOperationType)order.Side,
            ReduceOnly = false,
            State = LocalOrderState.Default
        };
    }

    /// <summary>
    /// Price tries six fields: limit price, trigger price, stop-loss and take-profit prices, then
    /// their trigger prices, then 0. Quantity uses the same zero-means-ActualQuantity rule as the
    /// spot trigger update. Type comes from the UpdatePlanType-aware overload.
    /// </summary>
    public static Order ToCommon(CurrencyPair currencyPair, BitgetFuturesTriggerOrderUpdate order)
    {
        return new Order
        {
            CurrencyPair = currencyPair,
            OrderStatus = ToCommon(order.Status),
            Id = order.OrderId,
            Price = order.Price ?? order.TriggerPrice ?? order.StopLossPrice ??
                order.TakeProfitPrice ?? order.StopLossTriggerPrice ?? order.TakeProfitTriggerPrice ?? 0,
            Quantity = order.Quantity == decimal.Zero ? order.ActualQuantity : order.Quantity,
            Type = ToCommonOrderType(order),
            Side = (TradingOperationType)order.Side,
            ReduceOnly = false,
            State = LocalOrderState.Default
        };
    }

    #endregion
}
