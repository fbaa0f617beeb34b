/*
 * Translates MEXC spot and futures enums and models from the Mexc.Net client into the
 * application's common enums, orders, positions and assets, and maps a few common values back to
 * MEXC order sides and margin types. Enum conversions use private static read-only dictionaries
 * built once at type initialization, so looking up a value missing from a table throws
 * KeyNotFoundException. The switch-based conversions fall back to a default value instead of
 * throwing. The model mappers call these enum conversions and, for futures, multiply contract
 * counts by the pair's ContractMultiplier and sign quantities by side. The class holds no mutable
 * state, so calls need no particular order.
 */
using Mexc.Net.Enums;
using Mexc.Net.Objects.Models;
using Mexc.Net.Objects.Models.Futures;
using Mexc.Net.Objects.Models.Spot;
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using JalbeDex.ApplicationCore.Primitives.Models.Trading;

namespace JalbeDex.ApplicationCore.Utilities.Mappings.MexcMap;

public static class MexcTradeMapper
{
    // Spot
    private static readonly IReadOnlyDictionary<SymbolStatus, CommonSymbolStatus> SymbolStatus = new Dictionary<SymbolStatus, CommonSymbolStatus>
    {
        { Mexc.Net.Enums.SymbolStatus.Trading, CommonSymbolStatus.Trading },
        { Mexc.Net.Enums.SymbolStatus.BreakingTrading, CommonSymbolStatus.NotTrading },
        { Mexc.Net.Enums.SymbolStatus.NotTraded, CommonSymbolStatus.NotTrading },
    };

    /// <summary>
    /// Spot symbol status lookup. BreakingTrading and NotTraded both become NotTrading, so after
    /// conversion callers cannot tell them apart.
    /// </summary>
    public static CommonSymbolStatus ToCommon(SymbolStatus symbolStatus) => SymbolStatus[symbolStatus];
    
    // Futures
    private static readonly IReadOnlyDictionary<ContractStatus, CommonSymbolStatus> ContractStatus = new Dictionary<ContractStatus, CommonSymbolStatus>
    {
        { Mexc.Net.Enums.ContractStatus.Enabled, CommonSymbolStatus.Trading },
        { Mexc.Net.Enums.ContractStatus.Hidden, CommonSymbolStatus.Delivering },
        { Mexc.Net.Enums.ContractStatus.WaitingOpen, CommonSymbolStatus.PendingTrading },
        { Mexc.Net.Enums.ContractStatus.Offline, CommonSymbolStatus.NotTrading },
        { Mexc.Net.Enums.ContractStatus.FundEmpty, CommonSymbolStatus.NotTrading },
    };

    /// <summary>
    /// Futures contract status lookup. Offline and FundEmpty share NotTrading, so that difference
    /// is lost after conversion. Hidden is the only status reported as Delivering.
    /// </summary>
    public static CommonSymbolStatus ToCommon(ContractStatus symbolStatus) => ContractStatus[symbolStatus];

    #region Shared mappings >>>

    private static readonly IReadOnlyDictionary<OrderType, CommonOrderType> OrderType = new Dictionary<OrderType, CommonOrderType>
    {
        { Mexc.Net.Enums.OrderType.Limit, CommonOrderType.Limit },
        { Mexc.Net.Enums.OrderType.Market, CommonOrderType.Market },
        { Mexc.Net.Enums.OrderType.LimitMaker, CommonOrderType.LimitMaker },
        { Mexc.Net.Enums.OrderType.ImmediateOrCancel, CommonOrderType.ImmediateOrCancel },
        { Mexc.Net.Enums.OrderType.FillOrKill, CommonOrderType.FillOrKill },
        { Mexc.Net.Enums.OrderType.TpSlOrder, CommonOrderType.TpSlOrder },
    };

    /// <summary>
    /// Each of the six spot order types has its own common counterpart, including TpSlOrder.
    /// </summary>
    public static CommonOrderType ToCommon(OrderType orderType) => OrderType[orderType];
    
    /// <summary>
    /// Futures order types use other MEXC names for the same concepts: ConventionalLimit,
    /// ConventionalMarket and PostOnly become Limit, Market and LimitMaker. This lets spot and
    /// futures orders be compared on one common type.
    /// </summary>
    private static readonly IReadOnlyDictionary<FuturesOrderType, CommonOrderType> FuturesOrderType = new Dictionary<FuturesOrderType, CommonOrderType>
    {
        { Mexc.Net.Enums.FuturesOrderType.ConventionalLimit, CommonOrderType.Limit },
        { Mexc.Net.Enums.FuturesOrderType.ConventionalMarket, CommonOrderType.Market },
        { Mexc.Net.Enums.FuturesOrderType.PostOnly, CommonOrderType.LimitMaker },
        { Mexc.Net.Enums.FuturesOrderType.ImmediateOrCancel, CommonOrderType.ImmediateOrCancel },
        { Mexc.Net.Enums.FuturesOrderType.FillOrKill, CommonOrderType.FillOrKill },
    };

    public static CommonOrderType ToCommon(FuturesOrderType orderType) => FuturesOrderType[orderType];

    /// <summary>
    /// Both Inactive and Uncompleted count as Active, so a futures order that is not completed,
    /// cancelled or invalid looks open to callers. This table has no partial state, so partial
    /// progress is visible only through QuantityFilled in the futures order mapper.
    /// </summary>
    private static readonly IReadOnlyDictionary<FuturesOrderStatus, CommonOrderStatus> FuturesOrderStatus = new Dictionary<FuturesOrderStatus, CommonOrderStatus>
    {
        { Mexc.Net.Enums.FuturesOrderStatus.Inactive, CommonOrderStatus.Active },
        { Mexc.Net.Enums.FuturesOrderStatus.Uncompleted, CommonOrderStatus.Active },
        { Mexc.Net.Enums.FuturesOrderStatus.Completed, CommonOrderStatus.Filled },
        { Mexc.Net.Enums.FuturesOrderStatus.Canceled, CommonOrderStatus.Cancelled },
        { Mexc.Net.Enums.FuturesOrderStatus.Invalid, CommonOrderStatus.Invalid },
    };

    public static CommonOrderStatus ToCommon(FuturesOrderStatus orderStatus) => FuturesOrderStatus[orderStatus];
    
    /// <summary>
    /// Spot statuses keep the partial states PartiallyFilled and PartiallyCanceled, which the
    /// futures table lacks.
    /// </summary>
    private static readonly IReadOnlyDictionary<OrderStatus, CommonOrderStatus> OrderStatus  = new Dictionary<OrderStatus, CommonOrderStatus>
    {
        { Mexc.Net.Enums.OrderStatus.New, CommonOrderStatus.Active },
        { Mexc.Net.Enums.OrderStatus.Filled, CommonOrderStatus.Filled },
        { Mexc.Net.Enums.OrderStatus.PartiallyFilled, CommonOrderStatus.PartiallyFilled },
        { Mexc.Net.Enums.OrderStatus.Canceled, CommonOrderStatus.Cancelled },
        { Mexc.Net.Enums.OrderStatus.PartiallyCanceled, CommonOrderStatus.PartiallyCanceled }
    };

    public static CommonOrderStatus ToCommon(OrderStatus status) => OrderStatus[status];

    /// <summary>
    /// Take-profit/stop-loss statuses. Executed becomes Triggered and UnTriggered becomes
    /// Untriggered; the trigger-order and TP/SL mappers below both rely on this table.
    /// </summary>
    private static readonly IReadOnlyDictionary<TpSlStatus, CommonOrderStatus> TpSlStatus  = new Dictionary<TpSlStatus, CommonOrderStatus>
    {
        { Mexc.Net.Enums.TpSlStatus.UnTriggered, CommonOrderStatus.Untriggered },
        { Mexc.Net.Enums.TpSlStatus.Cancelled, CommonOrderStatus.Cancelled },
        { Mexc.Net.Enums.TpSlStatus.Executed, CommonOrderStatus.Triggered },
        { Mexc.Net.Enums.TpSlStatus.Invalid, CommonOrderStatus.Invalid },
        { Mexc.Net.Enums.TpSlStatus.Failed, CommonOrderStatus.Failed },
    };

    public static CommonOrderStatus ToCommon(TpSlStatus status) => TpSlStatus[status];
    
    private static readonly IReadOnlyDictionary<MarginType, CommonMarginType> MarginType = new Dictionary<MarginType, CommonMarginType>
    {
        { Mexc.Net.Enums.MarginType.Isolated, CommonMarginType.Isolated },
        { Mexc.Net.Enums.MarginType.Cross, CommonMarginType.Cross },
    };

    /// <summary>
    /// Only Isolated and Cross are in the table. ToMexc below converts in the other direction and
    /// falls back to Isolated instead of throwing.
    /// </summary>
    public static CommonMarginType ToCommon(MarginType marginType) => MarginType[marginType];
    
    private static readonly IReadOnlyDictionary<PositionSide, CommonPositionSide> PositionSide = new Dictionary<PositionSide, CommonPositionSide>
    {
        { Mexc.Net.Enums.PositionSide.Long, CommonPositionSide.Long },
        { Mexc.Net.Enums.PositionSide.Short, CommonPositionSide.Short },
    };

    /// <summary>
    /// Table-based conversion of a MEXC position side. ToMexcCloseSide goes the other way when
    /// building closing orders.
    /// </summary>
    public static CommonPositionSide ToCommon(PositionSide positionSide) => PositionSide[positionSide];
    
    // Trading side: opening long and closing short buy, opening short and closing long sell.
    public static TradingOperationType ToCommon(FuturesOrderSide side) => side switch
    {
        Mexc.Net.Enums.FuturesOrderSide.OpenLong      => TradingOperationType.Buy,
        Mexc.Net.Enums.FuturesOrderSide.CloseShort    => TradingOperationType.Buy,
        Mexc.Net.Enums.FuturesOrderSide.OpenShort     => TradingOperationType.Sell,
        Mexc.Net.Enums.FuturesOrderSide.CloseLong     => TradingOperationType.Sell,
        _ => TradingOperationType.Buy
    };

    // Closing order side: CloseLong or CloseShort (reduceOnly order)
    public static bool IsClosingSide(FuturesOrderSide side) =>
        side is Mexc.Net.Enums.FuturesOrderSide.CloseLong or Mexc.Net.Enums.FuturesOrderSide.CloseShort;

    // Map operation to the MEXC open side.
    public static FuturesOrderSide ToMexcOpenSide(TradingOperationType operation) => operation switch
    {
        TradingOperationType.Buy  => Mexc.Net.Enums.FuturesOrderSide.OpenLong,   // BUY (Long side)
        TradingOperationType.Sell => Mexc.Net.Enums.FuturesOrderSide.OpenShort,  // SELL (Short side)
        _ => Mexc.Net.Enums.FuturesOrderSide.OpenLong
    };

    // Map a position side to the MEXC order side that closes that position.
    public static FuturesOrderSide ToMexcCloseSide(CommonPositionSide positionSide) => positionSide switch
    {
        CommonPositionSide.Long  => Mexc.Net.Enums.FuturesOrderSide.CloseLong,  // sell to close long
        CommonPositionSide.Short => Mexc.Net.Enums.FuturesOrderSide.CloseShort, // buy to close short
        _ => Mexc.Net.Enums.FuturesOrderSide.CloseLong,
    };

    /// <summary>
    /// Reverse of the MarginType table. Any common value other than Cross or Isolated falls back to
    /// Isolated.
    /// </summary>
    public static MarginType ToMexc(CommonMarginType marginType) => marginType switch
    {
        CommonMarginType.Cross => Mexc.Net.Enums.MarginType.Cross,
        CommonMarginType.Isolated => Mexc.Net.Enums.MarginType.Isolated,
        _ => Mexc.Net.Enums.MarginType.Isolated
    };

    #endregion >>>

    // Map spot order model to common order model
    public static Order ToCommon(CurrencyPair pair, MexcOrder order)
    {
        // Spot orders are never reduce-only. Price uses StopPrice when the limit price is zero,
        // and becomes 0 when the chosen value is null. Side is a plain enum cast, so it depends on
        // MEXC's order side and TradingOperationType sharing numeric values.
        return new Order
        {
            CurrencyPair = pair,
            OrderStatus = ToCommon(order.Status),
            Id = order.OrderId,
            Price = (order.Price == 0 ? order.StopPrice : order.Price) ?? 0,
            Quantity = order.Quantity,
            Type = ToCommon(order.OrderType),
            Side = (TradingOperationType)order.Side,
            ReduceOnly = false,
            State = LocalOrderState.Default
        };
    }

    // Map ws spot order update to common order model
    public static Order ToCommon(CurrencyPair pair, MexcUserOrderUpdate order)
    {
        // For WebSocket updates, the id falls back to ClientOrderId when OrderId is null, and a
        // zero price is replaced by AveragePrice. Side uses the same numeric enum cast as the spot
        // order mapper.
        return new Order
        {
            CurrencyPair = pair,
            OrderStatus = ToCommon(order.Status),
            Id = order.OrderId ?? order.ClientOrderId,
            Price = (order.Price == 0 ? order.AveragePrice : order.Price) ?? 0,
            Quantity = order.Quantity,
            Type = ToCommon(order.OrderType),
            Side = (TradingOperationType)order.Side,
            ReduceOnly = false,
            State = LocalOrderState.Default
        };
    }

    // Map futures order model to common order model
    public static Order ToCommon(CurrencyPair pair, MexcFuturesOrder order)
    {
        // Quantity = base coin amount that activates the order => positive for buy, negative for sell
        var baseQty = order.Quantity * pair.ContractMultiplier;
        // The sign follows the trade side from ToCommon(FuturesOrderSide), which treats any
        // unlisted side as Buy. Example: 5 contracts with ContractMultiplier 0.01 give baseQty
        // 0.05. That stays 0.05 for OpenLong or CloseShort and becomes -0.05 for OpenShort or
        // CloseLong.
        var quantity = ToCommon(order.OrderSide) == TradingOperationType.Buy ? baseQty : -baseQty;

        // Price takes the first non-null of Price, StopLossPrice, TakeProfitPrice and
        // AveragePrice, or 0 if all are null. QuantityFilled is scaled by the same multiplier but
        // stays unsigned. The order is reduce-only if MEXC flags it or its side closes a position.
        // An empty FeeAsset is stored as null.
        return new Order
        {
            CurrencyPair = pair,
            OrderStatus = ToCommon(order.Status),
            Id = order.OrderId.ToString(),
            Price = order.Price ?? order.StopLossPrice ?? order.TakeProfitPrice ?? order.AveragePrice ?? 0,
            Quantity = quantity,
            QuantityFilled = order.QuantityFilled * pair.ContractMultiplier,
            Type = ToCommon(order.OrderType),
            Side = ToCommon(order.OrderSide),
            ReduceOnly = order.ReduceOnly || IsClosingSide(order.OrderSide),
            State = LocalOrderState.Default,
            Fee = order.TotalFee ?? 0,
            FeeAsset = string.IsNullOrEmpty(order.FeeAsset) ? null : order.FeeAsset
        };
    }
    
    // Map futures stop order model to common order model (MexcFuturesTriggerOrder = Plan trigger orders)
    public static Order ToCommon(CurrencyPair pair, MexcFuturesTriggerOrder triggerOrder)
    {
        // Uses the same contract-to-base scaling and side sign as the futures order mapper.
        var baseQty = triggerOrder.Quantity * pair.ContractMultiplier;
        var tradeSide = ToCommon(triggerOrder.Side);
        var quantity = tradeSide == TradingOperationType.Buy ? baseQty : -baseQty;

        // Status comes from the TP/SL status table. The trigger price is exposed as Price, while
        // the limit price only decides the type: above zero gives StopLimit, zero or below gives
        // StopMarket. Reduce-only depends only on whether the side is a closing side.
        return new Order
        {
            CurrencyPair = pair,
            OrderStatus = ToCommon(triggerOrder.Status),
            Id = triggerOrder.Id.ToString(),
            Price = triggerOrder.TriggerPrice,
            Quantity = quantity,
            Type = triggerOrder.Price > 0 ? CommonOrderType.StopLimit : CommonOrderType.StopMarket,
            Side = tradeSide,
            ReduceOnly = IsClosingSide(triggerOrder.Side),
            State = LocalOrderState.Default
        };
    }
    
    // Map futures stop order model to common order model (MexcStopOrder = non-trigger stop-limit orders)
    public static Order ToCommon(CurrencyPair pair, MexcStopOrder stopOrder)
    {
        // Uses the same scaling and signing as the other futures mappers.
        var baseQty = stopOrder.Quantity * pair.ContractMultiplier;
        var tradeSide = ToCommon(stopOrder.Side);
        var quantity = tradeSide == TradingOperationType.Buy ? baseQty : -baseQty;

        // No status enum is read here: a finished stop order is reported as Filled and any other
        // as Active. Price prefers TriggerPrice, then TakeProfitPrice, StopLossPrice and Price. A
        // null limit price counts as 0 and gives StopMarket.
        return new Order
        {
            CurrencyPair = pair,
            OrderStatus = stopOrder.IsFinished ? CommonOrderStatus.Filled : CommonOrderStatus.Active,
            Id = stopOrder.Id.ToString(),
            Price = stopOrder.TriggerPrice ?? stopOrder.TakeProfitPrice ?? stopOrder.StopLossPrice ?? stopOrder.Price ?? 0,
            Quantity = quantity,
            Type = stopOrder.Price.GetValueOrDefault() > 0 ? CommonOrderType.StopLimit : CommonOrderType.StopMarket,
            Side = tradeSide,
            ReduceOnly = stopOrder.ReduceOnly || IsClosingSide(stopOrder.Side),
            State = LocalOrderState.Default
        };
    }
    
    // Map futures tp/sl order model to common order model (MexcTpSlOrder = TakeProfit/Stoploss)
    public static Order ToCommon(string id, CurrencyPair pair, MexcTpSlOrder tpSlOrder, CommonPositionSide positionSide)
    {
        // The id alone decides which leg of the TP/SL pair this order describes.
        CommonOrderType type;
        decimal price;
        // Any id that does not end with the take-profit suffix is treated as the stop-loss leg and
        // priced from StopLossPrice. A null id makes EndsWith throw.
        if (!id.EndsWith(TpSlType.TakeProfit.Suffix()))
        {
            price = tpSlOrder.StopLossPrice ?? 0;
            type = CommonOrderType.StopLossMarket;
        }
        else
        {
            price = tpSlOrder.TakeProfitPrice ?? 0;
            type = CommonOrderType.TakeProfitMarket;
        }
        // The side is the one that closes the given position. Long goes through CloseLong to Sell,
        // Short through CloseShort to Buy, and any other value through CloseLong to Sell.
        var side = ToCommon(ToMexcCloseSide(positionSide));
        // Quantity is set to zero. The resulting order is always reduce-only, and its type is
        // always one of the two market variants chosen above.
        var quantity = decimal.Zero;

        return new Order
        {
            CurrencyPair = pair,
            OrderStatus = ToCommon(tpSlOrder.Status),
            Id = id,
            Price = price,
            Quantity = quantity,
            Type = type,
            Side = side,
            ReduceOnly = true,
            State = LocalOrderState.Default
        };
    }

    // Map futures position model to common position model
    public static Position ToCommon(CurrencyPair pair, MexcPosition position)
    {
        // Position size is signed by the position side. With 3 contracts and multiplier 10, a long
        // gives 30 and a short gives -30.
        var positionType = ToCommon(position.PositionSide);
        var baseQty = position.PositionSize * pair.ContractMultiplier;

        // Null Pnl and TotalFee become 0, and the remaining positional arguments are passed as
        // fixed null and 0 values. The id is not a constructor argument, so it is set afterwards
        // through the initializer.
        return new Position(pair,
            positionType == CommonPositionSide.Long ? baseQty : -baseQty,
            position.HoldAveragePrice,
            position.LiquidationPrice,
            position.Pnl ?? 0,
            ToCommon(position.MarginType),
            position.Leverage,
            positionType,
            position.RealisedPnl,
            null,
            0,
            position.TotalFee ?? 0,
            null)
        {
            Id = position.PositionId
        };
    }

    // Map futures asset model to common asset model
    public static Asset ToCommon(MexcFuturesBalance balance)
    {
        // Balances from this mapper are always tagged as MEXC futures, and the asset name is
        // passed through unchanged.
        return new Asset
        {
            ExchangeType = CommonExchangeType.Mexc,
            AccountType = CommonAccountType.Futures,
            AssetName = balance.Asset,
            AvailableBalance = balance.AvailableBalance,
            WalletBalance = balance.Equity, // Using Equity as WalletBalance
            UnrealizedPnl = balance.UnrealizedPnl
        };
    }
}
