using System;
using System.Collections.Generic;
using Binance.Net.Enums;
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using JalbeDex.ApplicationCore.Primitives.Models.Trading;

namespace JalbeDex.ApplicationCore.Utilities.Mappings;

public static partial class TradeMapper
{
    // The first table set of TradeMapper, shaped for an older form of the Common enums. TradeMapper.Maps.cs
    // holds the same tables for the current enums; this copy stays out of the build.
    /// <summary>
    /// Each map below is read with the dictionary indexer, so a source value that has no entry
    /// throws KeyNotFoundException and does not fall back to a default. When a library enum gains a
    /// member, it needs its own entry here before that member can be converted.
    /// </summary>
    private readonly static IReadOnlyDictionary<SymbolStatus, CommonSymbolStatus> _binanceSymbolStatusMap = new Dictionary<SymbolStatus, CommonSymbolStatus>
    {
        { SymbolStatus.PreTrading, CommonSymbolStatus.PreTrading },
        { SymbolStatus.Trading, CommonSymbolStatus.Trading },
        { SymbolStatus.PostTrading, CommonSymbolStatus.PostTrading },
        { SymbolStatus.EndOfDay, CommonSymbolStatus.EndOfDay },
        { SymbolStatus.Halt, CommonSymbolStatus.Halt },
        { SymbolStatus.AuctionMatch, CommonSymbolStatus.AuctionMatch },
        { SymbolStatus.Break, CommonSymbolStatus.Break }
    };

    /// <summary>
    /// Each entry maps to the common value of the same name. ExpiredInMatch stays separate from
    /// Expired, so callers can tell the two apart.
    /// </summary>
    private readonly static IReadOnlyDictionary<OrderStatus, CommonOrderStatus> _binanceOrderStatusMap = new Dictionary<OrderStatus, CommonOrderStatus>
    {
        { OrderStatus.New, CommonOrderStatus.New },
        { OrderStatus.PartiallyFilled, CommonOrderStatus.PartiallyFilled },
        { OrderStatus.Filled, CommonOrderStatus.Filled },
        { OrderStatus.Canceled, CommonOrderStatus.Canceled },
        { OrderStatus.PendingCancel, CommonOrderStatus.PendingCancel },
        { OrderStatus.Rejected, CommonOrderStatus.Rejected },
        { OrderStatus.Expired, CommonOrderStatus.Expired },
        { OrderStatus.ExpiredInMatch, CommonOrderStatus.ExpiredInMatch }
    };

    /// <summary>
    /// Finished algo orders are reported as Filled. Triggering maps to NotTriggered, which is the
    /// waiting state rather than the fired one.
    /// </summary>
    private readonly static IReadOnlyDictionary<AlgoOrderStatus, CommonOrderStatus> _binanceAlgoOrderStatusMap = new Dictionary<AlgoOrderStatus, CommonOrderStatus>
    {
        { AlgoOrderStatus.New, CommonOrderStatus.New },
        { AlgoOrderStatus.Canceled, CommonOrderStatus.Canceled },
        { AlgoOrderStatus.Triggering, CommonOrderStatus.NotTriggered },
        { AlgoOrderStatus.Triggered, CommonOrderStatus.Triggered },
        { AlgoOrderStatus.Finished, CommonOrderStatus.Filled },
        { AlgoOrderStatus.Rejected, CommonOrderStatus.Rejected },
        { AlgoOrderStatus.Expired, CommonOrderStatus.Expired }
    };

    /// <summary>
    /// Cancelled, spelled with two Ls in the library, maps to Canceled. Untriggered maps to
    /// NotTriggered, and Deactivated keeps its own common value.
    /// </summary>
    private readonly static IReadOnlyDictionary<Bybit.Net.Enums.OrderStatus, CommonOrderStatus> _bybitOrderStatusMap = new Dictionary<Bybit.Net.Enums.OrderStatus, CommonOrderStatus>
    {
        { Bybit.Net.Enums.OrderStatus.New, CommonOrderStatus.New },
        { Bybit.Net.Enums.OrderStatus.PartiallyFilled, CommonOrderStatus.PartiallyFilled },
        { Bybit.Net.Enums.OrderStatus.Filled, CommonOrderStatus.Filled },
        { Bybit.Net.Enums.OrderStatus.Cancelled, CommonOrderStatus.Canceled },
        { Bybit.Net.Enums.OrderStatus.Rejected, CommonOrderStatus.Rejected },
        { Bybit.Net.Enums.OrderStatus.PendingCancel, CommonOrderStatus.PendingCancel },
        { Bybit.Net.Enums.OrderStatus.Untriggered, CommonOrderStatus.NotTriggered },
        { Bybit.Net.Enums.OrderStatus.Triggered, CommonOrderStatus.Triggered },
        { Bybit.Net.Enums.OrderStatus.Deactivated, CommonOrderStatus.Deactivated }
    };

    /// <summary>
    /// Each of the ten entries maps to the common value of the same name. Any other spot order type
    /// throws when read with the indexer.
    /// </summary>
    private readonly static IReadOnlyDictionary<SpotOrderType, CommonOrderType> _binanceSpotOrderTypeMap = new Dictionary<SpotOrderType, CommonOrderType>
    {
        { SpotOrderType.Limit, CommonOrderType.Limit },
        { SpotOrderType.Market, CommonOrderType.Market },
        { SpotOrderType.StopLossLimit, CommonOrderType.StopLossLimit },
        { SpotOrderType.StopLossMarket, CommonOrderType.StopLossMarket },
        { SpotOrderType.TakeProfitLimit, CommonOrderType.TakeProfitLimit },
        { SpotOrderType.TakeProfitMarket, CommonOrderType.TakeProfitMarket },
        { SpotOrderType.LimitMaker, CommonOrderType.LimitMaker },
        { SpotOrderType.LimitMakerLimitWithLossLimit, CommonOrderType.LimitMakerLimitWithLossLimit },
        { SpotOrderType.LimitMakerStopLossLimit, CommonOrderType.LimitMakerStopLossLimit },
        { SpotOrderType.LimitMakerTakeProfitLimit, CommonOrderType.LimitMakerTakeProfitLimit }
    };

    /// <summary>
    /// Liquidation orders are reported as Limit, so they are not flagged by IsStopOrder.
    /// </summary>
    private readonly static IReadOnlyDictionary<FuturesOrderType, CommonOrderType> _binanceFuturesOrderTypeMap = new Dictionary<FuturesOrderType, CommonOrderType>
    {
        { FuturesOrderType.Limit, CommonOrderType.Limit },
        { FuturesOrderType.Market, CommonOrderType.Market },
        { FuturesOrderType.Stop, CommonOrderType.StopLimit },
        { FuturesOrderType.StopMarket, CommonOrderType.StopMarket },
        { FuturesOrderType.TakeProfit, CommonOrderType.TakeProfitLimit },
        { FuturesOrderType.TakeProfitMarket, CommonOrderType.TakeProfitMarket },
        { FuturesOrderType.TrailingStopMarket, CommonOrderType.TrailingStopMarket },
        { FuturesOrderType.Liquidation, CommonOrderType.Limit }
    };

    /// <summary>
    /// Both is carried through unchanged as CommonPositionSide.Both. The common-to-real side map
    /// later reports it as Long.
    /// </summary>
    private readonly static IReadOnlyDictionary<Binance.Net.Enums.PositionSide, CommonPositionSide> _binancePositionSideMap = new Dictionary<Binance.Net.Enums.PositionSide, CommonPositionSide>
    {
        { Binance.Net.Enums.PositionSide.Long, CommonPositionSide.Long },
        { Binance.Net.Enums.PositionSide.Short, CommonPositionSide.Short },
        { Binance.Net.Enums.PositionSide.Both, CommonPositionSide.Both }
    };

    /// <summary>
    /// Settling and Closed both map to Halt, so the two cannot be told apart after conversion.
    /// </summary>
    private readonly static IReadOnlyDictionary<Bybit.Net.Enums.SymbolStatus, CommonSymbolStatus> _bybitSymbolStatusMap = new Dictionary<Bybit.Net.Enums.SymbolStatus, CommonSymbolStatus>
    {
        { Bybit.Net.Enums.SymbolStatus.PreLaunch, CommonSymbolStatus.PreTrading },
        { Bybit.Net.Enums.SymbolStatus.Trading, CommonSymbolStatus.Trading },
        { Bybit.Net.Enums.SymbolStatus.Settling, CommonSymbolStatus.Halt },
        { Bybit.Net.Enums.SymbolStatus.Closed, CommonSymbolStatus.Halt }
    };

    /// <summary>
    /// Buy becomes Long, Sell becomes Short and None becomes Both. The common-to-real side map then
    /// turns Both into Long, so a Bybit position with no side ends up indistinguishable from a long
    /// one.
    /// </summary>
    private readonly static IReadOnlyDictionary<Bybit.Net.Enums.PositionSide, CommonPositionSide> _bybitPositionSideMap = new Dictionary<Bybit.Net.Enums.PositionSide, CommonPositionSide>
    {
        { Bybit.Net.Enums.PositionSide.Buy, CommonPositionSide.Long },
        { Bybit.Net.Enums.PositionSide.Sell, CommonPositionSide.Short },
        { Bybit.Net.Enums.PositionSide.None, CommonPositionSide.Both }
    };

    /// <summary>
    /// Two-valued map. Cross and Isolated map to the values of the same name.
    /// </summary>
    private readonly static IReadOnlyDictionary<Binance.Net.Enums.FuturesMarginType, CommonMarginType> _binanceFuturesMarginTypeMap = new Dictionary<Binance.Net.Enums.FuturesMarginType, CommonMarginType>
    {
        { Binance.Net.Enums.FuturesMarginType.Cross, CommonMarginType.Cross },
        { Binance.Net.Enums.FuturesMarginType.Isolated, CommonMarginType.Isolated }
    };

    /// <summary>
    /// The keys are the TradeMode values CrossMargin and IsolatedMargin, and they map to the plain
    /// Cross and Isolated margin types.
    /// </summary>
    private readonly static IReadOnlyDictionary<Bybit.Net.Enums.TradeMode, CommonMarginType> _bybitMarginTypeMap = new Dictionary<Bybit.Net.Enums.TradeMode, CommonMarginType>
    {
        { Bybit.Net.Enums.TradeMode.CrossMargin, CommonMarginType.Cross },
        { Bybit.Net.Enums.TradeMode.IsolatedMargin, CommonMarginType.Isolated }
    };

    /// <summary>
    /// Contract maps to PerpFutures and Fund maps to Funding. Unified keeps its own account type.
    /// </summary>
    private readonly static IReadOnlyDictionary<Bybit.Net.Enums.AccountType, CommonAccountType> _bybitAccountTypeMap = new Dictionary<Bybit.Net.Enums.AccountType, CommonAccountType>
    {
        { Bybit.Net.Enums.AccountType.Spot, CommonAccountType.Spot },
        { Bybit.Net.Enums.AccountType.Contract, CommonAccountType.PerpFutures },
        { Bybit.Net.Enums.AccountType.Unified, CommonAccountType.Unified },
        { Bybit.Net.Enums.AccountType.Fund, CommonAccountType.Funding }
    };

    /// <summary>
    /// Inverse contracts map to PerpFutures and Linear contracts map to LinearFutures. A linear
    /// perpetual therefore comes out as LinearFutures, and both categories still resolve to the
    /// PerpFutures account through the Bybit market-to-account map.
    /// </summary>
    private readonly static IReadOnlyDictionary<Bybit.Net.Enums.Category, MarketType> _bybitMarketTypeMap = new Dictionary<Bybit.Net.Enums.Category, MarketType>
    {
        { Bybit.Net.Enums.Category.Inverse, MarketType.PerpFutures },
        { Bybit.Net.Enums.Category.Linear, MarketType.LinearFutures },
        { Bybit.Net.Enums.Category.Option, MarketType.Option },
        { Bybit.Net.Enums.Category.Spot, MarketType.Spot }
    };

    /// <summary>
    /// The key is the pair (order type, stop order type), with null meaning the part is absent.
    /// Only the listed combinations exist; for example, (Market, TrailingStop) has no entry and
    /// throws. Both TrailingStop and Tslresult resolve to TrailingStopLimit.
    /// </summary>
    private readonly static IReadOnlyDictionary<(Bybit.Net.Enums.OrderType?, Bybit.Net.Enums.StopOrderType?), CommonOrderType> _bybitOrderTypeMap = new Dictionary<(Bybit.Net.Enums.OrderType?, Bybit.Net.Enums.StopOrderType?), CommonOrderType>
    {
        { (Bybit.Net.Enums.OrderType.Limit, null), CommonOrderType.Limit },
        { (Bybit.Net.Enums.OrderType.Market, null), CommonOrderType.Market },
        { (null, Bybit.Net.Enums.StopOrderType.Stop), CommonOrderType.Stop },
        { (Bybit.Net.Enums.OrderType.Market, Bybit.Net.Enums.StopOrderType.Stop), CommonOrderType.StopMarket },
        { (Bybit.Net.Enums.OrderType.Limit, Bybit.Net.Enums.StopOrderType.Stop), CommonOrderType.StopLimit },
        { (Bybit.Net.Enums.OrderType.Market, Bybit.Net.Enums.StopOrderType.StopLoss), CommonOrderType.StopLossMarket },
        { (Bybit.Net.Enums.OrderType.Limit, Bybit.Net.Enums.StopOrderType.StopLoss), CommonOrderType.StopLossLimit },
        { (Bybit.Net.Enums.OrderType.Market, Bybit.Net.Enums.StopOrderType.PartialStopLoss), CommonOrderType.PartialStopLossMarket },
        { (Bybit.Net.Enums.OrderType.Limit, Bybit.Net.Enums.StopOrderType.PartialStopLoss), CommonOrderType.PartialStopLossLimit },
        { (Bybit.Net.Enums.OrderType.Market, Bybit.Net.Enums.StopOrderType.TakeProfit), CommonOrderType.TakeProfitMarket },
        { (Bybit.Net.Enums.OrderType.Limit, Bybit.Net.Enums.StopOrderType.TakeProfit), CommonOrderType.TakeProfitLimit },
        { (Bybit.Net.Enums.OrderType.Market, Bybit.Net.Enums.StopOrderType.PartialTakeProfit), CommonOrderType.PartialTakeProfitMarket },
        { (Bybit.Net.Enums.OrderType.Limit, Bybit.Net.Enums.StopOrderType.PartialTakeProfit), CommonOrderType.PartialTakeProfitLimit },
        { (Bybit.Net.Enums.OrderType.Market, Bybit.Net.Enums.StopOrderType.TpSlOrder), CommonOrderType.TpSlOrderMarket },
        { (Bybit.Net.Enums.OrderType.Limit, Bybit.Net.Enums.StopOrderType.TpSlOrder), CommonOrderType.TpSlOrderLimit },
        { (Bybit.Net.Enums.OrderType.Market, Bybit.Net.Enums.StopOrderType.BidirectionalTpslOrder), CommonOrderType.BidirectionalTpslOrderMarket },
        { (Bybit.Net.Enums.OrderType.Limit, Bybit.Net.Enums.StopOrderType.BidirectionalTpslOrder), CommonOrderType.BidirectionalTpslOrderLimit },
        { (Bybit.Net.Enums.OrderType.Limit, Bybit.Net.Enums.StopOrderType.TrailingStop), CommonOrderType.TrailingStopLimit },
        { (Bybit.Net.Enums.OrderType.Limit, Bybit.Net.Enums.StopOrderType.Tslresult), CommonOrderType.TrailingStopLimit }
    };

    /// <summary>
    /// Option accounts are grouped with PerpFutures here, in the same way as in the Binance and OKX
    /// maps.
    /// </summary>
    private readonly static IReadOnlyDictionary<MarketType, CommonAccountType> _bybitMarketToAccountMap = new Dictionary<MarketType, CommonAccountType>
    {
        { MarketType.Spot,  CommonAccountType.Spot },
        { MarketType.LinearFutures, CommonAccountType.PerpFutures },
        { MarketType.PerpFutures, CommonAccountType.PerpFutures },
        { MarketType.Option, CommonAccountType.PerpFutures }
    };

    /// <summary>
    /// This table holds the same four entries as the Bybit and OKX market-to-account maps, with
    /// Option grouped under PerpFutures. The Bybit summary relies on the three staying identical.
    /// </summary>
    private readonly static IReadOnlyDictionary<MarketType, CommonAccountType> _binanceMarketToAccountMap = new Dictionary<MarketType, CommonAccountType>
    {
        { MarketType.Spot,  CommonAccountType.Spot },
        { MarketType.LinearFutures, CommonAccountType.PerpFutures },
        { MarketType.PerpFutures, CommonAccountType.PerpFutures },
        { MarketType.Option, CommonAccountType.PerpFutures }
    };

    /// <summary>
    /// There is no Option entry here, so looking up MarketType.Option throws. The GateIo map below
    /// behaves the same way.
    /// </summary>
    private readonly static IReadOnlyDictionary<MarketType, CommonAccountType> _kucoinMarketToAccountMap = new Dictionary<MarketType, CommonAccountType>
    {
        { MarketType.Spot,  CommonAccountType.Spot },
        { MarketType.LinearFutures, CommonAccountType.PerpFutures },
        { MarketType.PerpFutures, CommonAccountType.PerpFutures },
    };

    /// <summary>
    /// Same content as the Binance and Bybit market-to-account maps. Option resolves to PerpFutures
    /// rather than to an account type of its own.
    /// </summary>
    private readonly static IReadOnlyDictionary<MarketType, CommonAccountType> _okxMarketToAccountMap = new Dictionary<MarketType, CommonAccountType>
    {
        { MarketType.Spot, CommonAccountType.Spot },
        { MarketType.LinearFutures, CommonAccountType.PerpFutures },
        { MarketType.PerpFutures, CommonAccountType.PerpFutures },
        { MarketType.Option, CommonAccountType.PerpFutures }
    };

    /// <summary>
    /// Both (one-way mode) is treated as Long, so callers cannot tell a one-way position apart from
    /// a real long after this conversion.
    /// </summary>
    private readonly static IReadOnlyDictionary<CommonPositionSide, RealPositionSide> _commonPositionSideToRealPositionSide = new Dictionary<CommonPositionSide, RealPositionSide>
    {
        { CommonPositionSide.Both, RealPositionSide.Long },
        { CommonPositionSide.Long, RealPositionSide.Long },
        { CommonPositionSide.Short, RealPositionSide.Short }
    };

    /// <summary>
    /// Only Buy and Sell have entries. Buy gives Long and Sell gives Short, and any other
    /// TradingOperationType value throws when read with the indexer.
    /// </summary>
    private readonly static IReadOnlyDictionary<TradingOperationType, RealPositionSide> _tradingOperationTypeToRealPosition = new Dictionary<TradingOperationType, RealPositionSide>()
    {
        { TradingOperationType.Buy, RealPositionSide.Long },
        { TradingOperationType.Sell, RealPositionSide.Short }
    };

    /// <summary>
    /// PreOpen maps to PreTrading, Suspend maps to Halt, and Expired keeps its own common value.
    /// </summary>
    private readonly static IReadOnlyDictionary<OKX.Net.Enums.InstrumentState, CommonSymbolStatus> _okxSymbolStatusMap = new Dictionary<OKX.Net.Enums.InstrumentState, CommonSymbolStatus>
    {
        { OKX.Net.Enums.InstrumentState.PreOpen, CommonSymbolStatus.PreTrading },
        { OKX.Net.Enums.InstrumentState.Live, CommonSymbolStatus.Trading },
        { OKX.Net.Enums.InstrumentState.Suspend, CommonSymbolStatus.Halt },
        { OKX.Net.Enums.InstrumentState.Expired, CommonSymbolStatus.Expired }
    };

    /// <summary>
    /// Only Market and Limit have entries, so any other OKX order type throws when read with the
    /// indexer.
    /// </summary>
    private readonly static IReadOnlyDictionary<OKX.Net.Enums.OrderType, CommonOrderType> _okxOrderTypeMap = new Dictionary<OKX.Net.Enums.OrderType, CommonOrderType>
    {
        { OKX.Net.Enums.OrderType.Market, CommonOrderType.Market },
        { OKX.Net.Enums.OrderType.Limit, CommonOrderType.Limit },
    };

    /// <summary>
    /// Both MovingInEffect values collapse into PendingCancel.
    /// </summary>
    private readonly static IReadOnlyDictionary<OKX.Net.Enums.OrderStatus, CommonOrderStatus> _okxOrderStatusMap = new Dictionary<OKX.Net.Enums.OrderStatus, CommonOrderStatus>
    {
        { OKX.Net.Enums.OrderStatus.New, CommonOrderStatus.New },
        { OKX.Net.Enums.OrderStatus.PartiallyFilled, CommonOrderStatus.PartiallyFilled },
        { OKX.Net.Enums.OrderStatus.Filled, CommonOrderStatus.Filled },
        { OKX.Net.Enums.OrderStatus.Canceled, CommonOrderStatus.Canceled },
        { OKX.Net.Enums.OrderStatus.MovingInEffect, CommonOrderStatus.PendingCancel },
        { OKX.Net.Enums.OrderStatus.MovingInEffect2, CommonOrderStatus.PendingCancel }
    };

    /// <summary>
    /// Two-valued map. Cross and Isolated map to the values of the same name.
    /// </summary>
    private readonly static IReadOnlyDictionary<OKX.Net.Enums.MarginMode, CommonMarginType> _okxMarginTypeMap = new Dictionary<OKX.Net.Enums.MarginMode, CommonMarginType>
    {
        { OKX.Net.Enums.MarginMode.Cross, CommonMarginType.Cross },
        { OKX.Net.Enums.MarginMode.Isolated, CommonMarginType.Isolated },
    };

    /// <summary>
    /// Net is the OKX value that maps to Both. It is later treated as Long by the common-to-real
    /// side map.
    /// </summary>
    private readonly static IReadOnlyDictionary<OKX.Net.Enums.PositionSide, CommonPositionSide> _okxPositionSideMap = new Dictionary<OKX.Net.Enums.PositionSide, CommonPositionSide>
    {
        { OKX.Net.Enums.PositionSide.Long, CommonPositionSide.Long },
        { OKX.Net.Enums.PositionSide.Short, CommonPositionSide.Short },
        { OKX.Net.Enums.PositionSide.Net, CommonPositionSide.Both },
    };

    /// <summary>
    /// Swap maps to PerpFutures and Futures maps to LinearFutures, so OKX dated futures share a
    /// MarketType with Bybit linear contracts. Option keeps its own value and only joins
    /// PerpFutures when it reaches the account map.
    /// </summary>
    private readonly static IReadOnlyDictionary<OKX.Net.Enums.InstrumentType, MarketType> _okxInstrumentTypeToMarketTypeMap = new Dictionary<OKX.Net.Enums.InstrumentType, MarketType>
    {
        { OKX.Net.Enums.InstrumentType.Spot, MarketType.Spot },
        { OKX.Net.Enums.InstrumentType.Swap, MarketType.PerpFutures },
        { OKX.Net.Enums.InstrumentType.Futures, MarketType.LinearFutures },
        { OKX.Net.Enums.InstrumentType.Option, MarketType.Option }
    };

    /// <summary>
    /// Effective becomes Filled and PartiallyEffective becomes PartiallyFilled. OrderFailed is
    /// reported as Rejected, and live algo orders count as New.
    /// </summary>
    private readonly static IReadOnlyDictionary<OKX.Net.Enums.AlgoOrderState, CommonOrderStatus> _okxAlgoOrderStateMap = new Dictionary< OKX.Net.Enums.AlgoOrderState, CommonOrderStatus>
    {
        { OKX.Net.Enums.AlgoOrderState.Live, CommonOrderStatus.New },
        { OKX.Net.Enums.AlgoOrderState.PartiallyEffective, CommonOrderStatus.PartiallyFilled },
        { OKX.Net.Enums.AlgoOrderState.Effective, CommonOrderStatus.Filled },
        { OKX.Net.Enums.AlgoOrderState.Canceled, CommonOrderStatus.Canceled },
        { OKX.Net.Enums.AlgoOrderState.OrderFailed, CommonOrderStatus.Rejected }
    };

    /// <summary>
    /// Kucoin reports only Active and Done. Done is not split into filled or canceled.
    /// </summary>
    private readonly static IReadOnlyDictionary<Kucoin.Net.Enums.OrderStatus, CommonOrderStatus> _kucoinOrderStatusMap = new Dictionary<Kucoin.Net.Enums.OrderStatus, CommonOrderStatus>
    {
        { Kucoin.Net.Enums.OrderStatus.Active, CommonOrderStatus.New },
        { Kucoin.Net.Enums.OrderStatus.Done, CommonOrderStatus.Done },
    };

    /// <summary>
    /// Each tuple part left as `default` is null, so that entry matches only when the field is
    /// actually null, not any value. For example, (Limit, Buy, null, null) is not a key here.
    /// </summary>
    private static readonly IReadOnlyDictionary<(Kucoin.Net.Enums.OrderType Type, Kucoin.Net.Enums.OrderSide? Side, Kucoin.Net.Enums.StopCondition? Condition, bool? IsMarkerStop), CommonOrderType> _kucoinOrderTypeMap = new Dictionary<(Kucoin.Net.Enums.OrderType, Kucoin.Net.Enums.OrderSide?, Kucoin.Net.Enums.StopCondition?, bool?), CommonOrderType>
    {
        { (Kucoin.Net.Enums.OrderType.Limit, default, default, default), CommonOrderType.Limit },
        { (Kucoin.Net.Enums.OrderType.Market, default, default, default), CommonOrderType.Market },
        { (Kucoin.Net.Enums.OrderType.Limit, default, default, false), CommonOrderType.Limit },
        { (Kucoin.Net.Enums.OrderType.Market, default, default, false), CommonOrderType.Market },
        { (Kucoin.Net.Enums.OrderType.StopLimit, default, default, default), CommonOrderType.StopLimit },
        { (Kucoin.Net.Enums.OrderType.StopMarket, default, default, default), CommonOrderType.StopMarket },
        { (Kucoin.Net.Enums.OrderType.Stop, Kucoin.Net.Enums.OrderSide.Buy, Kucoin.Net.Enums.StopCondition.GreaterThanOrEqual, true), CommonOrderType.StopLossMarket },
        { (Kucoin.Net.Enums.OrderType.Stop, Kucoin.Net.Enums.OrderSide.Buy, Kucoin.Net.Enums.StopCondition.LessThanOrEqual, true), CommonOrderType.TakeProfitMarket },
        { (Kucoin.Net.Enums.OrderType.Stop, Kucoin.Net.Enums.OrderSide.Sell, Kucoin.Net.Enums.StopCondition.LessThanOrEqual, true), CommonOrderType.StopLossMarket },
        { (Kucoin.Net.Enums.OrderType.Stop, Kucoin.Net.Enums.OrderSide.Sell, Kucoin.Net.Enums.StopCondition.GreaterThanOrEqual, true), CommonOrderType.TakeProfitMarket },
        { (Kucoin.Net.Enums.OrderType.Stop, default, Kucoin.Net.Enums.StopCondition.GreaterThanOrEqual, true), CommonOrderType.StopMarket },
        { (Kucoin.Net.Enums.OrderType.Stop, default, Kucoin.Net.Enums.StopCondition.GreaterThanOrEqual, false), CommonOrderType.StopLimit },
        { (Kucoin.Net.Enums.OrderType.Stop, default, Kucoin.Net.Enums.StopCondition.GreaterThanOrEqual, default), CommonOrderType.Stop }
    };

    /// <summary>
    /// The keys are FuturesMarginMode values, and there are only Cross and Isolated.
    /// </summary>
    private readonly static IReadOnlyDictionary<Kucoin.Net.Enums.FuturesMarginMode, CommonMarginType> _kucoinMarginTypeMap = new Dictionary<Kucoin.Net.Enums.FuturesMarginMode, CommonMarginType>
    {
        { Kucoin.Net.Enums.FuturesMarginMode.Cross, CommonMarginType.Cross },
        { Kucoin.Net.Enums.FuturesMarginMode.Isolated, CommonMarginType.Isolated }
    };

    /// <summary>
    /// Long, Short and Both map one-to-one.
    /// </summary>
    private readonly static IReadOnlyDictionary<Kucoin.Net.Enums.PositionSide, CommonPositionSide> _kucoinPositionSideMap = new Dictionary<Kucoin.Net.Enums.PositionSide, CommonPositionSide>
    {
        { Kucoin.Net.Enums.PositionSide.Long, CommonPositionSide.Long },
        { Kucoin.Net.Enums.PositionSide.Short, CommonPositionSide.Short },
        { Kucoin.Net.Enums.PositionSide.Both, CommonPositionSide.Both }
    };

    /// <summary>
    /// Pending maps to the waiting state, NotTriggered, and Pass maps to Triggered. These two are
    /// the only keys.
    /// </summary>
    private readonly static IReadOnlyDictionary<Kucoin.Net.Enums.ExtendedOrderStatus, CommonOrderStatus> _kucoinExtendedOrderStatusMap = new Dictionary<Kucoin.Net.Enums.ExtendedOrderStatus, CommonOrderStatus>
    {
        { Kucoin.Net.Enums.ExtendedOrderStatus.Pending, CommonOrderStatus.NotTriggered },
        { Kucoin.Net.Enums.ExtendedOrderStatus.Pass, CommonOrderStatus.Triggered }
    };

    /// <summary>
    /// Done stays Done here rather than becoming Filled, which matches the Kucoin order status map.
    /// TriggerFailed keeps its own common value instead of being folded into Rejected.
    /// </summary>
    private readonly static IReadOnlyDictionary<Kucoin.Net.Enums.StopOrderEvent, CommonOrderStatus> _kucoinStopOrderEventMap = new Dictionary<Kucoin.Net.Enums.StopOrderEvent, CommonOrderStatus>
    {
        { Kucoin.Net.Enums.StopOrderEvent.Canceled, CommonOrderStatus.Canceled },
        { Kucoin.Net.Enums.StopOrderEvent.Done, CommonOrderStatus.Done },
        { Kucoin.Net.Enums.StopOrderEvent.TriggerFailed, CommonOrderStatus.TriggerFailed }
    };

    /// <summary>
    /// The values come in two pairs of synonyms. Trading and Tradable both give Trading, and
    /// NotTrading and Untradable both give Halt.
    /// </summary>
    private readonly static IReadOnlyDictionary<GateIo.Net.Enums.SymbolStatus, CommonSymbolStatus> _gateIoSymbolStatusMap = new Dictionary<GateIo.Net.Enums.SymbolStatus, CommonSymbolStatus>
    {
        { GateIo.Net.Enums.SymbolStatus.NotTrading, CommonSymbolStatus.Halt },
        { GateIo.Net.Enums.SymbolStatus.Trading, CommonSymbolStatus.Trading },
        { GateIo.Net.Enums.SymbolStatus.Tradable, CommonSymbolStatus.Trading },
        { GateIo.Net.Enums.SymbolStatus.Untradable, CommonSymbolStatus.Halt }
    };

    /// <summary>
    /// Finished is reported as Filled here. The trigger-order maps further down send the same name
    /// to NotTriggered, so the meaning of Finished depends on which table the value is read from.
    /// </summary>
    private readonly static IReadOnlyDictionary<GateIo.Net.Enums.OrderStatus, CommonOrderStatus> _gateIoOrderStatusMap = new Dictionary<GateIo.Net.Enums.OrderStatus, CommonOrderStatus>
    {
        { GateIo.Net.Enums.OrderStatus.Open, CommonOrderStatus.New },
        { GateIo.Net.Enums.OrderStatus.Finished, CommonOrderStatus.Filled },
        { GateIo.Net.Enums.OrderStatus.Cancelled, CommonOrderStatus.Canceled }
    };

    /// <summary>
    /// Only Limit and Market have entries.
    /// </summary>
    private readonly static IReadOnlyDictionary<GateIo.Net.Enums.OrderType, CommonOrderType> _gateIoOrderTypeMap = new Dictionary<GateIo.Net.Enums.OrderType, CommonOrderType>
    {
        { GateIo.Net.Enums.OrderType.Limit, CommonOrderType.Limit },
        { GateIo.Net.Enums.OrderType.Market, CommonOrderType.Market }
    };

    /// <summary>
    /// Finished maps to NotTriggered here, not to Filled. The futures trigger map below does the
    /// same.
    /// </summary>
    private readonly static IReadOnlyDictionary<GateIo.Net.Enums.TriggerOrderStatus, CommonOrderStatus> _gateIoTriggerOrderStatusMap = new Dictionary<GateIo.Net.Enums.TriggerOrderStatus, CommonOrderStatus>
    {
        { GateIo.Net.Enums.TriggerOrderStatus.Open, CommonOrderStatus.New },
        { GateIo.Net.Enums.TriggerOrderStatus.Finished, CommonOrderStatus.NotTriggered },
        { GateIo.Net.Enums.TriggerOrderStatus.Cancelled, CommonOrderStatus.Canceled },
        { GateIo.Net.Enums.TriggerOrderStatus.Failed, CommonOrderStatus.Rejected },
        { GateIo.Net.Enums.TriggerOrderStatus.Expired, CommonOrderStatus.Expired }
    };

    /// <summary>
    /// The key is NewOrderType, not OrderType, and only Limit, StopLimit and StopMarket convert.
    /// </summary>
    private readonly static IReadOnlyDictionary<GateIo.Net.Enums.NewOrderType, CommonOrderType> _gateIoTriggerOrderTypeMap = new Dictionary<GateIo.Net.Enums.NewOrderType, CommonOrderType>
    {
        { GateIo.Net.Enums.NewOrderType.Limit, CommonOrderType.Limit },
        { GateIo.Net.Enums.NewOrderType.StopLimit, CommonOrderType.StopLimit },
        { GateIo.Net.Enums.NewOrderType.StopMarket, CommonOrderType.StopMarket }
    };

    /// <summary>
    /// Inactive becomes Deactivated, which the spot trigger map never produces. This table has no
    /// Expired entry, unlike the spot trigger status map, so the two tables accept different sets
    /// of source values.
    /// </summary>
    private readonly static IReadOnlyDictionary<GateIo.Net.Enums.FuturesTriggerOrderStatus, CommonOrderStatus> _gateIoFuturesTriggerOrderStatus = new Dictionary<GateIo.Net.Enums.FuturesTriggerOrderStatus, CommonOrderStatus>
    {
        { GateIo.Net.Enums.FuturesTriggerOrderStatus.Open, CommonOrderStatus.New },
        { GateIo.Net.Enums.FuturesTriggerOrderStatus.Canceled, CommonOrderStatus.Canceled },
        { GateIo.Net.Enums.FuturesTriggerOrderStatus.Failed, CommonOrderStatus.Rejected },
        { GateIo.Net.Enums.FuturesTriggerOrderStatus.Inactive, CommonOrderStatus.Deactivated },
        { GateIo.Net.Enums.FuturesTriggerOrderStatus.Finished, CommonOrderStatus.NotTriggered }
    };

    /// <summary>
    /// The nullable trigger type and the bool together form the key, and a `default` bool is false.
    /// For example, (ClosePositionByStopLoss, false) gives StopLossMarket, but
    /// (ClosePositionByStopLoss, true) has no entry and throws. When the trigger type is null, the
    /// bool alone chooses StopMarket (true) or TakeProfitMarket (false).
    /// </summary>
    private readonly static IReadOnlyDictionary<(GateIo.Net.Enums.TriggerOrderType?, bool), CommonOrderType> _gateIoTriggerOrderTaskType = new Dictionary<(GateIo.Net.Enums.TriggerOrderType?, bool), CommonOrderType>
    {
        { ( GateIo.Net.Enums.TriggerOrderType.ClosePositionByStopLoss, default ), CommonOrderType.StopLossMarket },
        { ( GateIo.Net.Enums.TriggerOrderType.ClosePositionByProfit, default ), CommonOrderType.TakeProfitMarket },
        { ( default, true ), CommonOrderType.StopMarket },
        { ( default, false ), CommonOrderType.TakeProfitMarket }
    };

    /// <summary>
    /// The source type is a position mode, but its three values map straight onto position sides.
    /// Both stays Both.
    /// </summary>
    private readonly static IReadOnlyDictionary<GateIo.Net.Enums.PositionMode, CommonPositionSide> _gateIoPositionMode = new Dictionary<GateIo.Net.Enums.PositionMode, CommonPositionSide>
    {
        { GateIo.Net.Enums.PositionMode.Long, CommonPositionSide.Long },
        { GateIo.Net.Enums.PositionMode.Short, CommonPositionSide.Short },
        { GateIo.Net.Enums.PositionMode.Both, CommonPositionSide.Both }
    };

    /// <summary>
    /// Only two finish reasons have entries. MarginNotEnough becomes Rejected, and any other
    /// OrderFinishType value throws when read with the indexer.
    /// </summary>
    private readonly static IReadOnlyDictionary<GateIo.Net.Enums.OrderFinishType, CommonOrderStatus> _gateIoOrderFinishType = new Dictionary<GateIo.Net.Enums.OrderFinishType, CommonOrderStatus>
    {
        { GateIo.Net.Enums.OrderFinishType.MarginNotEnough, CommonOrderStatus.Rejected },
        { GateIo.Net.Enums.OrderFinishType.Filled, CommonOrderStatus.Filled }
    };

    #region Market Type
    /// <summary>
    /// Option has no entry, so looking it up throws, the same as in the Kucoin market-to-account
    /// map. LinearFutures and PerpFutures both resolve to the PerpFutures account.
    /// </summary>
    private readonly static IReadOnlyDictionary<MarketType, CommonAccountType> _gateIoMarketToAccountMap = new Dictionary<MarketType, CommonAccountType>
    {
        { MarketType.Spot,  CommonAccountType.Spot },
        { MarketType.LinearFutures, CommonAccountType.PerpFutures },
        { MarketType.PerpFutures, CommonAccountType.PerpFutures },
    };
    #endregion

    /// <summary>
    /// Unknown is treated as PreTrading rather than throwing. The contract map below does the same.
    /// </summary>
    private readonly static IReadOnlyDictionary<HTX.Net.Enums.SymbolStatus, CommonSymbolStatus> _htxSymbolStatusMap = new Dictionary<HTX.Net.Enums.SymbolStatus, CommonSymbolStatus>
    {
        { HTX.Net.Enums.SymbolStatus.Unknown, CommonSymbolStatus.PreTrading },
        { HTX.Net.Enums.SymbolStatus.Listed, CommonSymbolStatus.Trading },
        { HTX.Net.Enums.SymbolStatus.Delisting, CommonSymbolStatus.Halt },
        { HTX.Net.Enums.SymbolStatus.Limited, CommonSymbolStatus.Halt },
        { HTX.Net.Enums.SymbolStatus.Delisted, CommonSymbolStatus.Expired }
    };

    /// <summary>
    /// Delivering, Delisting and Suspending all become Halt and cannot be told apart afterwards.
    /// Delivered maps to Expired.
    /// </summary>
    private readonly static IReadOnlyDictionary<HTX.Net.Enums.ContractStatus, CommonSymbolStatus> _htxContractStatusMap = new Dictionary<HTX.Net.Enums.ContractStatus, CommonSymbolStatus>
    {
        { HTX.Net.Enums.ContractStatus.Delivering, CommonSymbolStatus.Halt },
        { HTX.Net.Enums.ContractStatus.Listed, CommonSymbolStatus.Trading },
        { HTX.Net.Enums.ContractStatus.Delisting, CommonSymbolStatus.Halt },
        { HTX.Net.Enums.ContractStatus.Suspending, CommonSymbolStatus.Halt },
        { HTX.Net.Enums.ContractStatus.Delivered, CommonSymbolStatus.Expired },
        { HTX.Net.Enums.ContractStatus.Unknown, CommonSymbolStatus.PreTrading }
    };

    /// <summary>
    /// Delisted and Expired both become Expired and Unlisted becomes Halt. No Upbit status maps to
    /// PreTrading.
    /// </summary>
    private readonly static IReadOnlyDictionary<Upbit.Net.Enums.SymbolStatus, CommonSymbolStatus> _upbitSymbolStatusMap = new Dictionary<Upbit.Net.Enums.SymbolStatus, CommonSymbolStatus>
    {
        { Upbit.Net.Enums.SymbolStatus.Live, CommonSymbolStatus.Trading },
        { Upbit.Net.Enums.SymbolStatus.Unlisted, CommonSymbolStatus.Halt },
        { Upbit.Net.Enums.SymbolStatus.Delisted, CommonSymbolStatus.Expired },
        { Upbit.Net.Enums.SymbolStatus.Expired, CommonSymbolStatus.Expired }
    };

    /// <summary>
    /// Offline and Pause both map to Halt and cannot be told apart afterwards. NotOnline is treated
    /// as PreTrading.
    /// </summary>
    private readonly static IReadOnlyDictionary<BingX.Net.Enums.SymbolStatus, CommonSymbolStatus> _bingXSymbolStatusMap = new Dictionary<BingX.Net.Enums.SymbolStatus, CommonSymbolStatus>
    {
        { BingX.Net.Enums.SymbolStatus.NotOnline, CommonSymbolStatus.PreTrading },
        { BingX.Net.Enums.SymbolStatus.Online, CommonSymbolStatus.Trading },
        { BingX.Net.Enums.SymbolStatus.Offline, CommonSymbolStatus.Halt },
        { BingX.Net.Enums.SymbolStatus.Pause, CommonSymbolStatus.Halt }
    };

    /// <summary>
    /// The keys are the raw integer codes 0 through 7. Any other integer throws.
    /// </summary>
    private readonly static IReadOnlyDictionary<int, CommonSymbolStatus> _biFinSymbolStatusMap = new Dictionary<int, CommonSymbolStatus>
    {
        { 0, CommonSymbolStatus.PreTrading },
        { 1, CommonSymbolStatus.Trading },
        { 2, CommonSymbolStatus.Trading },
        { 3, CommonSymbolStatus.Trading },
        { 4, CommonSymbolStatus.Halt },
        { 5, CommonSymbolStatus.Halt },
        { 6, CommonSymbolStatus.Expired },
        { 7, CommonSymbolStatus.PreTrading }
    };

    /// <summary>
    /// PreSettle and PreDelivering are counted as PreTrading. Five states, including Settling and
    /// Delivering, collapse into Halt, and Closed is the only value that maps to Expired.
    /// </summary>
    private readonly static IReadOnlyDictionary<Aster.Net.Enums.SymbolStatus, CommonSymbolStatus> _asterSymbolStatusMap = new Dictionary<Aster.Net.Enums.SymbolStatus, CommonSymbolStatus>
    {
        { Aster.Net.Enums.SymbolStatus.Trading, CommonSymbolStatus.Trading },
        { Aster.Net.Enums.SymbolStatus.PreTrading, CommonSymbolStatus.PreTrading },
        { Aster.Net.Enums.SymbolStatus.PreSettle, CommonSymbolStatus.PreTrading },
        { Aster.Net.Enums.SymbolStatus.PreDelivering, CommonSymbolStatus.PreTrading },
        { Aster.Net.Enums.SymbolStatus.AuctionMatch, CommonSymbolStatus.Halt },
        { Aster.Net.Enums.SymbolStatus.PostTrading, CommonSymbolStatus.Halt },
        { Aster.Net.Enums.SymbolStatus.Break, CommonSymbolStatus.Halt },
        { Aster.Net.Enums.SymbolStatus.Settling, CommonSymbolStatus.Halt },
        { Aster.Net.Enums.SymbolStatus.Delivering, CommonSymbolStatus.Halt },
        { Aster.Net.Enums.SymbolStatus.Closed, CommonSymbolStatus.Expired }
    };

    /// <summary>
    /// TriggerFailed keeps its own common value.
    /// </summary>
    private readonly static IReadOnlyDictionary<Aster.Net.Enums.OrderStatus, CommonOrderStatus> _asterOrderStatusMap = new Dictionary<Aster.Net.Enums.OrderStatus, CommonOrderStatus>
    {
        { Aster.Net.Enums.OrderStatus.New, CommonOrderStatus.New },
        { Aster.Net.Enums.OrderStatus.PartiallyFilled, CommonOrderStatus.PartiallyFilled },
        { Aster.Net.Enums.OrderStatus.Filled, CommonOrderStatus.Filled },
        { Aster.Net.Enums.OrderStatus.Canceled, CommonOrderStatus.Canceled },
        { Aster.Net.Enums.OrderStatus.Rejected, CommonOrderStatus.Rejected },
        { Aster.Net.Enums.OrderStatus.Expired, CommonOrderStatus.Expired },
        { Aster.Net.Enums.OrderStatus.TriggerFailed, CommonOrderStatus.TriggerFailed }
    };

    /// <summary>
    /// Stop and TakeProfit without a Market suffix become the Limit variants, StopLimit and
    /// TakeProfitLimit. This is the same rule as in the Binance futures order type map.
    /// </summary>
    private readonly static IReadOnlyDictionary<Aster.Net.Enums.OrderType, CommonOrderType> _asterOrderTypeMap = new Dictionary<Aster.Net.Enums.OrderType, CommonOrderType>
    {
        { Aster.Net.Enums.OrderType.Limit, CommonOrderType.Limit },
        { Aster.Net.Enums.OrderType.Market, CommonOrderType.Market },
        { Aster.Net.Enums.OrderType.Stop, CommonOrderType.StopLimit },
        { Aster.Net.Enums.OrderType.StopMarket, CommonOrderType.StopMarket },
        { Aster.Net.Enums.OrderType.TakeProfit, CommonOrderType.TakeProfitLimit },
        { Aster.Net.Enums.OrderType.TakeProfitMarket, CommonOrderType.TakeProfitMarket },
        { Aster.Net.Enums.OrderType.TrailingStopMarket, CommonOrderType.TrailingStopMarket }
    };

    /// <summary>
    /// Long, Short and Both map one-to-one. Both is later treated as Long by the real-side map.
    /// </summary>
    private readonly static IReadOnlyDictionary<Aster.Net.Enums.PositionSide, CommonPositionSide> _asterPositionSideMap = new Dictionary<Aster.Net.Enums.PositionSide, CommonPositionSide>
    {
        { Aster.Net.Enums.PositionSide.Long, CommonPositionSide.Long },
        { Aster.Net.Enums.PositionSide.Short, CommonPositionSide.Short },
        { Aster.Net.Enums.PositionSide.Both, CommonPositionSide.Both }
    };

    /// <summary>
    /// Two-valued map. Cross and Isolated map to the values of the same name.
    /// </summary>
    private readonly static IReadOnlyDictionary<Aster.Net.Enums.MarginType, CommonMarginType> _asterMarginTypeMap = new Dictionary<Aster.Net.Enums.MarginType, CommonMarginType>
    {
        { Aster.Net.Enums.MarginType.Cross, CommonMarginType.Cross },
        { Aster.Net.Enums.MarginType.Isolated, CommonMarginType.Isolated }
    };

    /// <summary>
    /// Five different cancel reasons collapse into Canceled, so the reason is lost after
    /// conversion. Only the seven listed statuses convert.
    /// </summary>
    private readonly static IReadOnlyDictionary<HyperLiquid.Net.Enums.OrderStatus, CommonOrderStatus> _hyperLiquidOrderStatusMap = new Dictionary<HyperLiquid.Net.Enums.OrderStatus, CommonOrderStatus>
    {
        { HyperLiquid.Net.Enums.OrderStatus.Open, CommonOrderStatus.New },
        { HyperLiquid.Net.Enums.OrderStatus.Filled, CommonOrderStatus.Filled },
        { HyperLiquid.Net.Enums.OrderStatus.Canceled, CommonOrderStatus.Canceled },
        { HyperLiquid.Net.Enums.OrderStatus.ReduceOnlyCanceled, CommonOrderStatus.Canceled },
        { HyperLiquid.Net.Enums.OrderStatus.IocCanceled, CommonOrderStatus.Canceled },
        { HyperLiquid.Net.Enums.OrderStatus.SelfTradeCanceled, CommonOrderStatus.Canceled },
        { HyperLiquid.Net.Enums.OrderStatus.LiquidationCanceled, CommonOrderStatus.Canceled },
    };

    /// <summary>
    /// The spot table has three states. Unlike the contract table, it has no Waiting entry, so no
    /// BitMart spot symbol is reported as PreTrading.
    /// </summary>
    private readonly static IReadOnlyDictionary<BitMart.Net.Enums.SymbolStatus, CommonSymbolStatus> _bitMartSymbolStatusMap = new Dictionary<BitMart.Net.Enums.SymbolStatus, CommonSymbolStatus>
    {
        { BitMart.Net.Enums.SymbolStatus.Trading, CommonSymbolStatus.Trading },
        { BitMart.Net.Enums.SymbolStatus.Delisted, CommonSymbolStatus.Expired },
        { BitMart.Net.Enums.SymbolStatus.Suspended, CommonSymbolStatus.Halt }
    };

    /// <summary>
    /// Waiting maps to PreTrading and Settling maps to Halt. Both Delisted and Closed become
    /// Expired.
    /// </summary>
    private readonly static IReadOnlyDictionary<BitMart.Net.Enums.ContractStatus, CommonSymbolStatus> _bitMartContractStatusMap = new Dictionary<BitMart.Net.Enums.ContractStatus, CommonSymbolStatus>
    {
        { BitMart.Net.Enums.ContractStatus.Trading, CommonSymbolStatus.Trading },
        { BitMart.Net.Enums.ContractStatus.Delisted, CommonSymbolStatus.Expired },
        { BitMart.Net.Enums.ContractStatus.Suspended, CommonSymbolStatus.Halt },
        { BitMart.Net.Enums.ContractStatus.Waiting, CommonSymbolStatus.PreTrading },
        { BitMart.Net.Enums.ContractStatus.Settling, CommonSymbolStatus.Halt },
        { BitMart.Net.Enums.ContractStatus.Closed, CommonSymbolStatus.Expired }
    };

    /// <summary>
    /// Every restricted mode, seven in all, collapses into Halt. Only Trading maps to Trading, and
    /// PrelaunchTrading maps to PreTrading.
    /// </summary>
    private readonly static IReadOnlyDictionary<Kraken.Net.Enums.SymbolStatus, CommonSymbolStatus> _krakenSymbolStatusMap = new Dictionary<Kraken.Net.Enums.SymbolStatus, CommonSymbolStatus>
    {
        { Kraken.Net.Enums.SymbolStatus.Trading, CommonSymbolStatus.Trading },
        { Kraken.Net.Enums.SymbolStatus.CancelOnly, CommonSymbolStatus.Halt },
        { Kraken.Net.Enums.SymbolStatus.PostOnly, CommonSymbolStatus.Halt },
        { Kraken.Net.Enums.SymbolStatus.AuctionHalt, CommonSymbolStatus.Halt },
        { Kraken.Net.Enums.SymbolStatus.Reduceonly, CommonSymbolStatus.Halt },
        { Kraken.Net.Enums.SymbolStatus.Glfdisabled, CommonSymbolStatus.Halt },
        { Kraken.Net.Enums.SymbolStatus.PostOnlyMaker, CommonSymbolStatus.Halt },
        { Kraken.Net.Enums.SymbolStatus.ReduceonlyMaker, CommonSymbolStatus.Halt },
        { Kraken.Net.Enums.SymbolStatus.PrelaunchTrading, CommonSymbolStatus.PreTrading },
        { Kraken.Net.Enums.SymbolStatus.Delisted, CommonSymbolStatus.Expired }
    };

    /// <summary>
    /// Preopen and Test are reported as Trading.
    /// </summary>
    private readonly static IReadOnlyDictionary<BloFin.Net.Enums.SymbolStatus, CommonSymbolStatus> _bloFinSymbolStatusMap = new Dictionary<BloFin.Net.Enums.SymbolStatus, CommonSymbolStatus>
    {
        { BloFin.Net.Enums.SymbolStatus.Frozen, CommonSymbolStatus.Halt },
        { BloFin.Net.Enums.SymbolStatus.Live, CommonSymbolStatus.Trading },
        { BloFin.Net.Enums.SymbolStatus.Suspend, CommonSymbolStatus.Halt },
        { BloFin.Net.Enums.SymbolStatus.Preopen, CommonSymbolStatus.Trading },
        { BloFin.Net.Enums.SymbolStatus.Test, CommonSymbolStatus.Trading }
    };

    /// <summary>
    /// Only these four statuses convert. Live is reported as New.
    /// </summary>
    private readonly static IReadOnlyDictionary<BloFin.Net.Enums.OrderStatus, CommonOrderStatus> _bloFinOrderStatusMap = new Dictionary<BloFin.Net.Enums.OrderStatus, CommonOrderStatus>
    {
        { BloFin.Net.Enums.OrderStatus.Live, CommonOrderStatus.New },
        { BloFin.Net.Enums.OrderStatus.PartiallyFilled, CommonOrderStatus.PartiallyFilled },
        { BloFin.Net.Enums.OrderStatus.Filled, CommonOrderStatus.Filled },
        { BloFin.Net.Enums.OrderStatus.Canceled, CommonOrderStatus.Canceled },
    };

    /// <summary>
    /// The layout mirrors the OKX algo state map. Effective becomes Filled and OrderFailed becomes
    /// Rejected.
    /// </summary>
    private readonly static IReadOnlyDictionary<BloFin.Net.Enums.TpSlOrderStatus, CommonOrderStatus> _bloFinTpSlOrderStatusMap = new Dictionary<BloFin.Net.Enums.TpSlOrderStatus, CommonOrderStatus>
    {
        { BloFin.Net.Enums.TpSlOrderStatus.Live, CommonOrderStatus.New },
        { BloFin.Net.Enums.TpSlOrderStatus.Effective, CommonOrderStatus.Filled },
        { BloFin.Net.Enums.TpSlOrderStatus.Canceled, CommonOrderStatus.Canceled },
        { BloFin.Net.Enums.TpSlOrderStatus.OrderFailed, CommonOrderStatus.Rejected },
    };

    /// <summary>
    /// PostOnly, FOK and IOC are kept as separate common order types rather than folded into Limit.
    /// </summary>
    private readonly static IReadOnlyDictionary<BloFin.Net.Enums.OrderType, CommonOrderType> _bloFinOrderTypeMap = new Dictionary<BloFin.Net.Enums.OrderType, CommonOrderType>
    {
        { BloFin.Net.Enums.OrderType.Market, CommonOrderType.Market },
        { BloFin.Net.Enums.OrderType.Limit, CommonOrderType.Limit },
        { BloFin.Net.Enums.OrderType.PostOnly, CommonOrderType.PostOnly },
        { BloFin.Net.Enums.OrderType.FOK, CommonOrderType.FillOrKill },
        { BloFin.Net.Enums.OrderType.IOC, CommonOrderType.ImmediateOrCancel },
    };

    /// <summary>
    /// Net maps to Both, as in the OKX map, and so becomes Long once it passes through the
    /// real-side conversion.
    /// </summary>
    private readonly static IReadOnlyDictionary<BloFin.Net.Enums.PositionSide, CommonPositionSide> _bloFinPositionSideMap = new Dictionary<BloFin.Net.Enums.PositionSide, CommonPositionSide>
    {
        { BloFin.Net.Enums.PositionSide.Long, CommonPositionSide.Long },
        { BloFin.Net.Enums.PositionSide.Short, CommonPositionSide.Short },
        { BloFin.Net.Enums.PositionSide.Net, CommonPositionSide.Both }
    };

    /// <summary>
    /// Two-valued map. Cross and Isolated map to the values of the same name.
    /// </summary>
    private readonly static IReadOnlyDictionary<BloFin.Net.Enums.MarginMode, CommonMarginType> _bloFinMarginTypeMap = new Dictionary<BloFin.Net.Enums.MarginMode, CommonMarginType>
    {
        { BloFin.Net.Enums.MarginMode.Cross, CommonMarginType.Cross },
        { BloFin.Net.Enums.MarginMode.Isolated, CommonMarginType.Isolated }
    };

}
