/*
 * Converts enum values from the Binance, Bybit, OKX, KuCoin and Gate.io client libraries into the
 * application's common order status, order type, position side, margin, account and market types,
 * and tells whether a common order is a stop-style order. Most ToCommon overloads are
 * single-expression lookups into per-exchange tables keyed by the source value, and the compiler
 * picks one by the argument's enum type. A few conversions use more than the enum value: Binance
 * futures and KuCoin order types also look at quantity, side and trigger condition. Several Gate
 * overloads take nullable values and return a fixed result for null. The methods keep no state, so
 * calls can come in any order.
 */
using System;
using System.Collections.Generic;
using Binance.Net.Enums;
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using JalbeDex.ApplicationCore.Primitives.Models.Trading;

namespace JalbeDex.ApplicationCore.Utilities.Mappings;

public static partial class TradeMapper
{
    /// <summary>
    /// A null order yields false rather than throwing. Every trigger-based type, including stop,
    /// take-profit, trailing, partial and TP/SL variants, counts as a stop order. Plain types such
    /// as Limit or Market, and any type not listed, fall to the discard arm and return false.
    /// </summary>
    public static bool IsStopOrder(Order order)
    {
        return order != null ? order.Type switch 
        { 
            CommonOrderType.StopMarket or  
            CommonOrderType.StopLimit or   
            CommonOrderType.StopLossMarket or  
            CommonOrderType.StopLossLimit or
            CommonOrderType.TakeProfitMarket or   
            CommonOrderType.TakeProfitLimit or    
            CommonOrderType.TrailingStopMarket or 
            CommonOrderType.TrailingStopLimit or  
            CommonOrderType.TrailingProfitMarket or   
            CommonOrderType.TrailingProfitLimit or
            CommonOrderType.Stop or    
            CommonOrderType.PartialStopLossMarket or  
            CommonOrderType.PartialStopLossLimit or   
            CommonOrderType.PartialTakeProfitMarket or    
            CommonOrderType.PartialTakeProfitLimit or 
            CommonOrderType.TpSlOrderMarket or   
            CommonOrderType.TpSlOrderLimit or 
            CommonOrderType.BidirectionalTpslOrderMarket or   
            CommonOrderType.BidirectionalTpslOrderLimit or    
            CommonOrderType.TrailingTpSl => true,
            _ => false
        } : false;
    }

    /// <summary>
    /// Only Buy and Sell are accepted; any other value throws ArgumentOutOfRangeException. This
    /// switch gives the same results as OperationPositionSideMap.
    /// </summary>
    public static RealPositionSide ToRealPositionSide(TradingOperationType operationType) =>
        operationType switch
        {
            TradingOperationType.Buy => RealPositionSide.Long,
            TradingOperationType.Sell => RealPositionSide.Short,
            _ => throw new ArgumentOutOfRangeException(nameof(operationType), operationType, null)
        };

    /// <summary>
    /// Like the other one-line overloads below, this gives no fallback of its own, so a status
    /// missing from the table behaves as the table does.
    /// </summary>
    public static CommonSymbolStatus ToCommon(SymbolStatus symbolStatus) =>
        BinanceSymbolStatusMap[symbolStatus];

    public static CommonOrderStatus ToCommon(OrderStatus orderStatus) =>
        BinanceOrderStatusMap[orderStatus];

    public static CommonOrderStatus ToCommon(AlgoOrderStatus orderStatus) =>
        BinanceAlgoOrderStatusMap[orderStatus];

    public static CommonOrderType ToCommon(SpotOrderType orderType) =>
        BinanceSpotOrderTypeMap[orderType];

    /// <summary>
    /// The when guard covers both StopMarket and TakeProfitMarket. With the default null quantity,
    /// null != 0 is true, so both collapse to CommonOrderType.StopMarket. Only an explicit quantity
    /// of 0 sends them to the table lookup, where a take-profit can keep its own type. For example,
    /// (TakeProfitMarket, 5) gives StopMarket, while (TakeProfitMarket, 0) gives the table's entry.
    /// </summary>
    public static CommonOrderType ToCommon(FuturesOrderType orderType, decimal? quantity = default) =>
        orderType switch
        {
            FuturesOrderType.StopMarket or FuturesOrderType.TakeProfitMarket when quantity != 0 => CommonOrderType.StopMarket,
            _ => BinanceFuturesOrderTypeMap[orderType]
        };

    public static CommonPositionSide ToCommon(Binance.Net.Enums.PositionSide positionSide) =>
        BinancePositionSideMap[positionSide];

    public static CommonSymbolStatus ToCommon(Bybit.Net.Enums.SymbolStatus symbolStatus) =>
        BybitSymbolStatusMap[symbolStatus];

    public static CommonOrderStatus ToCommon(Bybit.Net.Enums.OrderStatus orderStatus) =>
        BybitOrderStatusMap[orderStatus];

    public static CommonPositionSide ToCommon(Bybit.Net.Enums.PositionSide positionSide) =>
        BybitPositionSideMap[positionSide];

    public static CommonMarginType ToCommon(Binance.Net.Enums.FuturesMarginType positionSide) =>
        BinanceMarginTypeMap[positionSide];

    public static CommonMarginType ToCommon(Bybit.Net.Enums.TradeMode tradeMode) =>
        BybitTradeModeMap[tradeMode];

    public static CommonAccountType ToCommon(Bybit.Net.Enums.AccountType accountType) =>
        BybitAccountTypeMap[accountType];

    public static MarketType ToCommon(Bybit.Net.Enums.Category category) =>
        BybitCategoryMap[category];

    /// <summary>
    /// The key is the pair of order type and stop order type, and either may be null. Null forms
    /// part of the key, so a plain order with no stop type is looked up as (type, null).
    /// </summary>
    public static CommonOrderType ToCommon(Bybit.Net.Enums.OrderType? orderType, Bybit.Net.Enums.StopOrderType? stopOrderType, decimal price, decimal lastPrice) =>
        BybitOrderTypeMap[(orderType, stopOrderType)];

    public static CommonSymbolStatus ToCommon(OKX.Net.Enums.InstrumentState symbolStatus) =>
        OkxInstrumentStateMap[symbolStatus];

    public static CommonOrderType ToCommon(OKX.Net.Enums.OrderType orderType) =>
        OkxOrderTypeMap[orderType];

    public static CommonOrderStatus ToCommon(OKX.Net.Enums.OrderStatus orderStatus) =>
        OkxOrderStatusMap[orderStatus];

    public static CommonMarginType ToCommon(OKX.Net.Enums.MarginMode marginMode) =>
        OkxMarginModeMap[marginMode];

    public static CommonPositionSide ToCommon(OKX.Net.Enums.PositionSide positionSide) =>
        OkxPositionSideMap[positionSide];

    public static MarketType ToCommon(OKX.Net.Enums.InstrumentType instrumentType) =>
        OkxInstrumentTypeMap[instrumentType];

    public static CommonOrderStatus ToCommon(OKX.Net.Enums.AlgoOrderState algoOrderState) =>
        OkxAlgoOrderStateMap[algoOrderState];

    public static CommonOrderStatus ToCommon(Kucoin.Net.Enums.OrderStatus orderStatus) =>
        KucoinOrderStatusMap[orderStatus];

    /// <summary>
    /// Only the Stop case uses side, condition, market flag and isQuantity0. The other listed types
    /// map directly, and any unlisted type falls to Limit.
    /// </summary>
    public static CommonOrderType ToCommonOrderType(Kucoin.Net.Enums.OrderType orderType, Kucoin.Net.Enums.OrderSide? side, Kucoin.Net.Enums.StopCondition? stopCondition, bool? isMarketStop, bool isQuantity0)
    {
        switch (orderType)
        {
            case Kucoin.Net.Enums.OrderType.Limit:
                return CommonOrderType.Limit;
            case Kucoin.Net.Enums.OrderType.Market:
                return CommonOrderType.Market;
            case Kucoin.Net.Enums.OrderType.StopLimit:
                return CommonOrderType.StopLimit;
            case Kucoin.Net.Enums.OrderType.StopMarket:
                return CommonOrderType.StopMarket;
            case Kucoin.Net.Enums.OrderType.Stop:
                // If any of side, stopCondition or isMarketStop is missing, the order can't be
                // classified further and stays a generic Stop.
                if (side == null || stopCondition == null || isMarketStop == null)
                    return CommonOrderType.Stop;

                // A market stop with zero quantity is narrowed to stop-loss or take-profit by side
                // and trigger direction. For example, a Sell with LessThanOrEqual gives
                // StopLossMarket, and a Buy with LessThanOrEqual gives TakeProfitMarket.
                if (isMarketStop.Value && isQuantity0)
                {
                    if (side == Kucoin.Net.Enums.OrderSide.Sell)
                    {
                        if (stopCondition == Kucoin.Net.Enums.StopCondition.LessThanOrEqual)
                            return CommonOrderType.StopLossMarket;
                        if (stopCondition == Kucoin.Net.Enums.StopCondition.GreaterThanOrEqual)
                            return CommonOrderType.TakeProfitMarket;
                    }

                    if (side == Kucoin.Net.Enums.OrderSide.Buy)
                    {
                        if (stopCondition == Kucoin.Net.Enums.StopCondition.GreaterThanOrEqual)
                            return CommonOrderType.StopLossMarket;
                        if (stopCondition == Kucoin.Net.Enums.StopCondition.LessThanOrEqual)
                            return CommonOrderType.TakeProfitMarket;
                    }
                }

                // This is reached when the order is not a market stop, when quantity is nonzero,
                // or when no side and condition pair matched above. The market flag alone then
                // picks StopMarket or StopLimit.
                return isMarketStop.Value ? CommonOrderType.StopMarket : CommonOrderType.StopLimit;
            default:
                return CommonOrderType.Limit;
        }
    }

    public static CommonMarginType ToCommon(Kucoin.Net.Enums.FuturesMarginMode futuresMarginMode) =>
        KucoinMarginModeMap[futuresMarginMode];

    public static CommonPositionSide ToCommon(Kucoin.Net.Enums.PositionSide positionSide) =>
        KucoinPositionSideMap[positionSide];

    public static CommonOrderStatus ToCommon(Kucoin.Net.Enums.ExtendedOrderStatus extendedOrderStatus) =>
        KucoinExtendedOrderStatusMap[extendedOrderStatus];

    public static CommonOrderStatus ToCommon(Kucoin.Net.Enums.StopOrderEvent stopOrderEvent) =>
        KucoinStopOrderEventMap[stopOrderEvent];

    public static CommonSymbolStatus ToCommon(GateIo.Net.Enums.SymbolStatus symbolStatus) =>
        GateSymbolStatusMap[symbolStatus];

    public static CommonOrderStatus ToCommon(GateIo.Net.Enums.OrderStatus orderStatus) =>
        GateOrderStatusMap[orderStatus];

    public static CommonOrderType ToCommon(GateIo.Net.Enums.OrderType orderType) =>
        GateOrderTypeMap[orderType];

    /// <summary>
    /// A null trigger status is treated as Done instead of being looked up.
    /// </summary>
    public static CommonOrderStatus ToCommon(GateIo.Net.Enums.TriggerOrderStatus? orderStatus) =>
        orderStatus.HasValue ? GateTriggerOrderStatusMap[orderStatus.Value] : CommonOrderStatus.Done;

    public static CommonOrderType ToCommon(GateIo.Net.Enums.NewOrderType orderType) =>
        GateNewOrderTypeMap[orderType];

    public static CommonOrderStatus ToCommon(GateIo.Net.Enums.FuturesTriggerOrderStatus orderStatus) =>
        GateFuturesTriggerOrderStatusMap[orderStatus];

    /// <summary>
    /// The key combines the nullable trigger type with whether the trigger price is greater. The
    /// same Gate type can therefore map to different common types depending on trigger direction.
    /// </summary>
    public static CommonOrderType ToCommon(GateIo.Net.Enums.TriggerOrderType? orderType, bool isTriggerPriceGreater) =>
        GateTriggerOrderTypeMap[(orderType, isTriggerPriceGreater)];

    /// <summary>
    /// With no position mode reported, the side defaults to Both.
    /// </summary>
    public static CommonPositionSide ToCommon(GateIo.Net.Enums.PositionMode? positionMode) =>
        positionMode.HasValue ? GatePositionModeMap[positionMode.Value] : CommonPositionSide.Both;

    /// <summary>
    /// A null finish type means the order has not finished, so it maps to Created.
    /// </summary>
    public static CommonOrderStatus ToCommon(GateIo.Net.Enums.OrderFinishType? finishType) =>
        finishType.HasValue ? GateOrderFinishTypeMap[finishType.Value] : CommonOrderStatus.Created;
}
