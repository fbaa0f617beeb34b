/*
 * Translates values from the enums of several exchange client libraries (order status, order type,
 * symbol status, position side, margin mode, account type and market category) into the
 * application's Common* enums, MarketType and RealPositionSide. A few tables also map between the
 * application's own enums. Each table is a static readonly field exposed as IReadOnlyDictionary
 * and is built once by the static constructor. The runtime runs that constructor before any static
 * member of TradeMapper is first used. The tables are the only state here and every caller of the
 * class shares them. Most tables are many-to-one, so the vendor value cannot be recovered from the
 * common value it maps to.
 */
using System.Collections.Generic;
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using JalbeDex.ApplicationCore.Primitives.Models.Trading;

namespace JalbeDex.ApplicationCore.Utilities.Mappings;

public static partial class TradeMapper
{
    // The lookup tables, filled by the static constructor below.
    private static readonly IReadOnlyDictionary<Binance.Net.Enums.SymbolStatus, CommonSymbolStatus> BinanceSymbolStatusMap;
    /// <summary>
    /// Plain Binance order statuses. Algo orders carry a different Binance enum, so they get their
    /// own table on the next line, and the two tables map some names differently.
    /// </summary>
    private static readonly IReadOnlyDictionary<Binance.Net.Enums.OrderStatus, CommonOrderStatus> BinanceOrderStatusMap;
    /// <summary>
    /// Kept apart from BinanceOrderStatusMap because AlgoOrderStatus and OrderStatus are distinct
    /// enum types, and a dictionary key type admits only one of them.
    /// </summary>
    private static readonly IReadOnlyDictionary<Binance.Net.Enums.AlgoOrderStatus, CommonOrderStatus> BinanceAlgoOrderStatusMap;
    private static readonly IReadOnlyDictionary<Bybit.Net.Enums.OrderStatus, CommonOrderStatus> BybitOrderStatusMap;
    private static readonly IReadOnlyDictionary<Binance.Net.Enums.SpotOrderType, CommonOrderType> BinanceSpotOrderTypeMap;
    private static readonly IReadOnlyDictionary<Binance.Net.Enums.FuturesOrderType, CommonOrderType> BinanceFuturesOrderTypeMap;
    private static readonly IReadOnlyDictionary<Binance.Net.Enums.PositionSide, CommonPositionSide> BinancePositionSideMap;
    /// <summary>
    /// Bybit symbol statuses. The table holds fewer entries than the Binance one, and PreLaunch
    /// maps to its own common value rather than to PreTrading.
    /// </summary>
    private static readonly IReadOnlyDictionary<Bybit.Net.Enums.SymbolStatus, CommonSymbolStatus> BybitSymbolStatusMap;
    private static readonly IReadOnlyDictionary<Bybit.Net.Enums.PositionSide, CommonPositionSide> BybitPositionSideMap;
    private static readonly IReadOnlyDictionary<Binance.Net.Enums.FuturesMarginType, CommonMarginType> BinanceMarginTypeMap;
    private static readonly IReadOnlyDictionary<Bybit.Net.Enums.TradeMode, CommonMarginType> BybitTradeModeMap;
    private static readonly IReadOnlyDictionary<Bybit.Net.Enums.AccountType, CommonAccountType> BybitAccountTypeMap;
    private static readonly IReadOnlyDictionary<Bybit.Net.Enums.Category, MarketType> BybitCategoryMap;
    /// <summary>
    /// The key is a pair of nullable enums, so null in either slot is part of the key and matches
    /// only an entry written with null in that slot.
    /// </summary>
    private static readonly IReadOnlyDictionary<(Bybit.Net.Enums.OrderType?, Bybit.Net.Enums.StopOrderType?), CommonOrderType> BybitOrderTypeMap;
    /// <summary>
    /// Generic MarketType to account type table. The two tables after it give exchange-specific
    /// answers for the same keys.
    /// </summary>
    private static readonly IReadOnlyDictionary<MarketType, CommonAccountType> MarketAccountTypeMap;
    private static readonly IReadOnlyDictionary<MarketType, CommonAccountType> BybitMarketAccountTypeMap;
    /// <summary>
    /// Bridges CommonPositionSide to RealPositionSide, a separate enum that
    /// OperationPositionSideMap below also produces.
    /// </summary>
    private static readonly IReadOnlyDictionary<CommonPositionSide, RealPositionSide> RealPositionSideMap;
    private static readonly IReadOnlyDictionary<TradingOperationType, RealPositionSide> OperationPositionSideMap;
    private static readonly IReadOnlyDictionary<OKX.Net.Enums.InstrumentState, CommonSymbolStatus> OkxInstrumentStateMap;
    private static readonly IReadOnlyDictionary<OKX.Net.Enums.OrderType, CommonOrderType> OkxOrderTypeMap;
    private static readonly IReadOnlyDictionary<OKX.Net.Enums.OrderStatus, CommonOrderStatus> OkxOrderStatusMap;
    private static readonly IReadOnlyDictionary<OKX.Net.Enums.MarginMode, CommonMarginType> OkxMarginModeMap;
    private static readonly IReadOnlyDictionary<OKX.Net.Enums.PositionSide, CommonPositionSide> OkxPositionSideMap;
    private static readonly IReadOnlyDictionary<OKX.Net.Enums.InstrumentType, MarketType> OkxInstrumentTypeMap;
    private static readonly IReadOnlyDictionary<OKX.Net.Enums.AlgoOrderState, CommonOrderStatus> OkxAlgoOrderStateMap;
    private static readonly IReadOnlyDictionary<Kucoin.Net.Enums.OrderStatus, CommonOrderStatus> KucoinOrderStatusMap;
    private static readonly IReadOnlyDictionary<Kucoin.Net.Enums.FuturesMarginMode, CommonMarginType> KucoinMarginModeMap;
    private static readonly IReadOnlyDictionary<Kucoin.Net.Enums.PositionSide, CommonPositionSide> KucoinPositionSideMap;
    private static readonly IReadOnlyDictionary<Kucoin.Net.Enums.ExtendedOrderStatus, CommonOrderStatus> KucoinExtendedOrderStatusMap;
    private static readonly IReadOnlyDictionary<Kucoin.Net.Enums.StopOrderEvent, CommonOrderStatus> KucoinStopOrderEventMap;
    private static readonly IReadOnlyDictionary<GateIo.Net.Enums.SymbolStatus, CommonSymbolStatus> GateSymbolStatusMap;
    private static readonly IReadOnlyDictionary<GateIo.Net.Enums.OrderStatus, CommonOrderStatus> GateOrderStatusMap;
    private static readonly IReadOnlyDictionary<GateIo.Net.Enums.OrderType, CommonOrderType> GateOrderTypeMap;
    private static readonly IReadOnlyDictionary<GateIo.Net.Enums.TriggerOrderStatus, CommonOrderStatus> GateTriggerOrderStatusMap;
    private static readonly IReadOnlyDictionary<GateIo.Net.Enums.NewOrderType, CommonOrderType> GateNewOrderTypeMap;
    private static readonly IReadOnlyDictionary<GateIo.Net.Enums.FuturesTriggerOrderStatus, CommonOrderStatus> GateFuturesTriggerOrderStatusMap;
    /// <summary>
    /// The key pairs a nullable trigger type with a plain bool, and the bool flips which of two
    /// order types an entry yields.
    /// </summary>
    private static readonly IReadOnlyDictionary<(GateIo.Net.Enums.TriggerOrderType?, bool), CommonOrderType> GateTriggerOrderTypeMap;
    private static readonly IReadOnlyDictionary<GateIo.Net.Enums.PositionMode, CommonPositionSide> GatePositionModeMap;
    private static readonly IReadOnlyDictionary<GateIo.Net.Enums.OrderFinishType, CommonOrderStatus> GateOrderFinishTypeMap;
    private static readonly IReadOnlyDictionary<MarketType, CommonAccountType> GateAccountTypeMap;
    private static readonly IReadOnlyDictionary<HTX.Net.Enums.SymbolStatus, CommonSymbolStatus> HtxSymbolStatusMap;
    private static readonly IReadOnlyDictionary<HTX.Net.Enums.ContractStatus, CommonSymbolStatus> HtxContractStatusMap;
    private static readonly IReadOnlyDictionary<Upbit.Net.Enums.SymbolStatus, CommonSymbolStatus> UpbitSymbolStatusMap;
    private static readonly IReadOnlyDictionary<BingX.Net.Enums.SymbolStatus, CommonSymbolStatus> BingXSymbolStatusMap;
    /// <summary>
    /// Unlike every other table, this one is keyed by a raw int instead of an enum. Only the listed
    /// integers have entries, and no enum check is applied to the key.
    /// </summary>
    private static readonly IReadOnlyDictionary<int, CommonSymbolStatus> NumericSymbolStatusMap;
    private static readonly IReadOnlyDictionary<Aster.Net.Enums.SymbolStatus, CommonSymbolStatus> AsterSymbolStatusMap;
    private static readonly IReadOnlyDictionary<Aster.Net.Enums.OrderStatus, CommonOrderStatus> AsterOrderStatusMap;
    private static readonly IReadOnlyDictionary<Aster.Net.Enums.OrderType, CommonOrderType> AsterOrderTypeMap;
    private static readonly IReadOnlyDictionary<Aster.Net.Enums.PositionSide, CommonPositionSide> AsterPositionSideMap;
    private static readonly IReadOnlyDictionary<Aster.Net.Enums.MarginType, CommonMarginType> AsterMarginTypeMap;
    private static readonly IReadOnlyDictionary<HyperLiquid.Net.Enums.OrderStatus, CommonOrderStatus> HyperLiquidOrderStatusMap;
    private static readonly IReadOnlyDictionary<BitMart.Net.Enums.SymbolStatus, CommonSymbolStatus> BitMartSymbolStatusMap;
    private static readonly IReadOnlyDictionary<BitMart.Net.Enums.ContractStatus, CommonSymbolStatus> BitMartContractStatusMap;
    private static readonly IReadOnlyDictionary<Kraken.Net.Enums.SymbolStatus, CommonSymbolStatus> KrakenSymbolStatusMap;
    private static readonly IReadOnlyDictionary<BloFin.Net.Enums.SymbolStatus, CommonSymbolStatus> BloFinSymbolStatusMap;
    private static readonly IReadOnlyDictionary<BloFin.Net.Enums.OrderStatus, CommonOrderStatus> BloFinOrderStatusMap;
    private static readonly IReadOnlyDictionary<BloFin.Net.Enums.TpSlOrderStatus, CommonOrderStatus> BloFinTpSlOrderStatusMap;
    private static readonly IReadOnlyDictionary<BloFin.Net.Enums.OrderType, CommonOrderType> BloFinOrderTypeMap;
    private static readonly IReadOnlyDictionary<BloFin.Net.Enums.PositionSide, CommonPositionSide> BloFinPositionSideMap;
    private static readonly IReadOnlyDictionary<BloFin.Net.Enums.MarginMode, CommonMarginType> BloFinMarginModeMap;

    /// <summary>
    /// The runtime runs this constructor once, and other threads touching TradeMapper meanwhile
    /// wait for it to finish. Each collection initializer calls Dictionary.Add, so a key listed
    /// twice in any table throws ArgumentException. That exception surfaces as
    /// TypeInitializationException, and every later use of TradeMapper then fails for the life of
    /// the process. Check for duplicates when adding a row.
    /// </summary>
    static TradeMapper()
    {
        // One-to-one by name except for PostTrading, EndOfDay, Halt, Break and Close. All five
        // collapse to NotTrading, so a NotTrading result does not say which of them the symbol was
        // in.
        BinanceSymbolStatusMap = new Dictionary<Binance.Net.Enums.SymbolStatus, CommonSymbolStatus>
        {
            { Binance.Net.Enums.SymbolStatus.PreTrading, CommonSymbolStatus.PreTrading },
            { Binance.Net.Enums.SymbolStatus.PendingTrading, CommonSymbolStatus.PendingTrading },
            { Binance.Net.Enums.SymbolStatus.Trading, CommonSymbolStatus.Trading },
            { Binance.Net.Enums.SymbolStatus.PostTrading, CommonSymbolStatus.NotTrading },
            { Binance.Net.Enums.SymbolStatus.EndOfDay, CommonSymbolStatus.NotTrading },
            { Binance.Net.Enums.SymbolStatus.Halt, CommonSymbolStatus.NotTrading },
            { Binance.Net.Enums.SymbolStatus.AuctionMatch, CommonSymbolStatus.AuctionMatch },
            { Binance.Net.Enums.SymbolStatus.Break, CommonSymbolStatus.NotTrading },
            { Binance.Net.Enums.SymbolStatus.Close, CommonSymbolStatus.NotTrading },
            { Binance.Net.Enums.SymbolStatus.PreDelivering, CommonSymbolStatus.PreDelivering },
            { Binance.Net.Enums.SymbolStatus.Delivering, CommonSymbolStatus.Delivering },
            { Binance.Net.Enums.SymbolStatus.PreSettle, CommonSymbolStatus.PreSettle },
            { Binance.Net.Enums.SymbolStatus.Settling, CommonSymbolStatus.Settling }
        };

        // PendingNew maps to Created while New maps to Active. PendingCancel maps to Cancelled
        // just like Canceled, so a caller reading Cancelled cannot tell the two apart. Insurance
        // and Adl both become Liquidation. ExpiredInMatch keeps its own common value instead of
        // joining Expired.
        BinanceOrderStatusMap = new Dictionary<Binance.Net.Enums.OrderStatus, CommonOrderStatus>
        {
            { Binance.Net.Enums.OrderStatus.PendingNew, CommonOrderStatus.Created },
            { Binance.Net.Enums.OrderStatus.New, CommonOrderStatus.Active },
            { Binance.Net.Enums.OrderStatus.PartiallyFilled, CommonOrderStatus.PartiallyFilled },
            { Binance.Net.Enums.OrderStatus.Filled, CommonOrderStatus.Filled },
            { Binance.Net.Enums.OrderStatus.Canceled, CommonOrderStatus.Cancelled },
            { Binance.Net.Enums.OrderStatus.PendingCancel, CommonOrderStatus.Cancelled },
            { Binance.Net.Enums.OrderStatus.Rejected, CommonOrderStatus.Rejected },
            { Binance.Net.Enums.OrderStatus.Expired, CommonOrderStatus.Expired },
            { Binance.Net.Enums.OrderStatus.Insurance, CommonOrderStatus.Liquidation },
            { Binance.Net.Enums.OrderStatus.Adl, CommonOrderStatus.Liquidation },
            { Binance.Net.Enums.OrderStatus.ExpiredInMatch, CommonOrderStatus.ExpiredInMatch }
        };

        // Here New maps to Created, not Active as in the plain order table. Triggering and
        // Triggered both give Triggered, and Finished has its own common value instead of Filled.
        BinanceAlgoOrderStatusMap = new Dictionary<Binance.Net.Enums.AlgoOrderStatus, CommonOrderStatus>
        {
            { Binance.Net.Enums.AlgoOrderStatus.New, CommonOrderStatus.Created },
            { Binance.Net.Enums.AlgoOrderStatus.Canceled, CommonOrderStatus.Cancelled },
            { Binance.Net.Enums.AlgoOrderStatus.Triggering, CommonOrderStatus.Triggered },
            { Binance.Net.Enums.AlgoOrderStatus.Triggered, CommonOrderStatus.Triggered },
            { Binance.Net.Enums.AlgoOrderStatus.Finished, CommonOrderStatus.Finished },
            { Binance.Net.Enums.AlgoOrderStatus.Rejected, CommonOrderStatus.Rejected },
            { Binance.Net.Enums.AlgoOrderStatus.Expired, CommonOrderStatus.Expired }
        };

        // PartiallyFilledCanceled maps to PartiallyFilled, not Cancelled, so the common value
        // keeps the partial fill and loses the cancel. Both New and Active yield Active.
        // Untriggered, Triggered and Deactivated pass through by name.
        BybitOrderStatusMap = new Dictionary<Bybit.Net.Enums.OrderStatus, CommonOrderStatus>
        {
            { Bybit.Net.Enums.OrderStatus.Created, CommonOrderStatus.Created },
            { Bybit.Net.Enums.OrderStatus.New, CommonOrderStatus.Active },
            { Bybit.Net.Enums.OrderStatus.Rejected, CommonOrderStatus.Rejected },
            { Bybit.Net.Enums.OrderStatus.PartiallyFilled, CommonOrderStatus.PartiallyFilled },
            { Bybit.Net.Enums.OrderStatus.PartiallyFilledCanceled, CommonOrderStatus.PartiallyFilled },
            { Bybit.Net.Enums.OrderStatus.Filled, CommonOrderStatus.Filled },
            { Bybit.Net.Enums.OrderStatus.Cancelled, CommonOrderStatus.Cancelled },
            { Bybit.Net.Enums.OrderStatus.Untriggered, CommonOrderStatus.Untriggered },
            { Bybit.Net.Enums.OrderStatus.Triggered, CommonOrderStatus.Triggered },
            { Bybit.Net.Enums.OrderStatus.Deactivated, CommonOrderStatus.Deactivated },
            { Bybit.Net.Enums.OrderStatus.Active, CommonOrderStatus.Active }
        };

        // A Binance spot type without a Limit suffix becomes the Market variant. For example,
        // StopLoss gives StopLossMarket and TakeProfitLimit gives TakeProfitLimit. LimitMaker is
        // kept separate from Limit.
        BinanceSpotOrderTypeMap = new Dictionary<Binance.Net.Enums.SpotOrderType, CommonOrderType>
        {
            { Binance.Net.Enums.SpotOrderType.Limit, CommonOrderType.Limit },
            { Binance.Net.Enums.SpotOrderType.Market, CommonOrderType.Market },
            { Binance.Net.Enums.SpotOrderType.StopLoss, CommonOrderType.StopLossMarket },
            { Binance.Net.Enums.SpotOrderType.StopLossLimit, CommonOrderType.StopLossLimit },
            { Binance.Net.Enums.SpotOrderType.TakeProfit, CommonOrderType.TakeProfitMarket },
            { Binance.Net.Enums.SpotOrderType.TakeProfitLimit, CommonOrderType.TakeProfitLimit },
            { Binance.Net.Enums.SpotOrderType.LimitMaker, CommonOrderType.LimitMaker }
        };

        // Both Stop and TakeProfit map to StopLimit, so a StopLimit result may have come from
        // either. StopMarket gives StopLossMarket, and TakeProfitMarket keeps its name.
        // Liquidation is treated as an order type here.
        BinanceFuturesOrderTypeMap = new Dictionary<Binance.Net.Enums.FuturesOrderType, CommonOrderType>
        {
            { Binance.Net.Enums.FuturesOrderType.Limit, CommonOrderType.Limit },
            { Binance.Net.Enums.FuturesOrderType.Market, CommonOrderType.Market },
            { Binance.Net.Enums.FuturesOrderType.StopMarket, CommonOrderType.StopLossMarket },
            { Binance.Net.Enums.FuturesOrderType.Stop, CommonOrderType.StopLimit },
            { Binance.Net.Enums.FuturesOrderType.TakeProfitMarket, CommonOrderType.TakeProfitMarket },
            { Binance.Net.Enums.FuturesOrderType.TakeProfit, CommonOrderType.StopLimit },
            { Binance.Net.Enums.FuturesOrderType.TrailingStopMarket, CommonOrderType.TrailingStopMarket },
            { Binance.Net.Enums.FuturesOrderType.Liquidation, CommonOrderType.Liquidation }
        };

        // Three entries, matched by name. Both is the value used when a position is not split into
        // long and short legs.
        BinancePositionSideMap = new Dictionary<Binance.Net.Enums.PositionSide, CommonPositionSide>
        {
            { Binance.Net.Enums.PositionSide.Long, CommonPositionSide.Long },
            { Binance.Net.Enums.PositionSide.Short, CommonPositionSide.Short },
            { Binance.Net.Enums.PositionSide.Both, CommonPositionSide.Both }
        };

        // Closed is the only status that collapses to NotTrading. Settling and Delivering keep the
        // same common values the Binance table uses.
        BybitSymbolStatusMap = new Dictionary<Bybit.Net.Enums.SymbolStatus, CommonSymbolStatus>
        {
            { Bybit.Net.Enums.SymbolStatus.PreLaunch, CommonSymbolStatus.PreLaunch },
            { Bybit.Net.Enums.SymbolStatus.Trading, CommonSymbolStatus.Trading },
            { Bybit.Net.Enums.SymbolStatus.Settling, CommonSymbolStatus.Settling },
            { Bybit.Net.Enums.SymbolStatus.Delivering, CommonSymbolStatus.Delivering },
            { Bybit.Net.Enums.SymbolStatus.Closed, CommonSymbolStatus.NotTrading }
        };

        // Bybit reports sides as Buy, Sell and None. Buy gives Long, Sell gives Short and None
        // gives Both, so results line up with the other exchanges' Long/Short/Both tables.
        BybitPositionSideMap = new Dictionary<Bybit.Net.Enums.PositionSide, CommonPositionSide>
        {
            { Bybit.Net.Enums.PositionSide.Buy, CommonPositionSide.Long },
            { Bybit.Net.Enums.PositionSide.Sell, CommonPositionSide.Short },
            { Bybit.Net.Enums.PositionSide.None, CommonPositionSide.Both }
        };

        // Two entries; any other FuturesMarginType value has no entry.
        BinanceMarginTypeMap = new Dictionary<Binance.Net.Enums.FuturesMarginType, CommonMarginType>
        {
            { Binance.Net.Enums.FuturesMarginType.Cross, CommonMarginType.Cross },
            { Binance.Net.Enums.FuturesMarginType.Isolated, CommonMarginType.Isolated }
        };

        // Bybit expresses margin through TradeMode. CrossMargin gives Cross and Isolated gives
        // Isolated.
        BybitTradeModeMap = new Dictionary<Bybit.Net.Enums.TradeMode, CommonMarginType>
        {
            { Bybit.Net.Enums.TradeMode.CrossMargin, CommonMarginType.Cross },
            { Bybit.Net.Enums.TradeMode.Isolated, CommonMarginType.Isolated }
        };

        // Contract is the one renamed entry and becomes Futures. The other six account types keep
        // their names.
        BybitAccountTypeMap = new Dictionary<Bybit.Net.Enums.AccountType, CommonAccountType>
        {
            { Bybit.Net.Enums.AccountType.Spot, CommonAccountType.Spot },
            { Bybit.Net.Enums.AccountType.Contract, CommonAccountType.Futures },
            { Bybit.Net.Enums.AccountType.Investment, CommonAccountType.Investment },
            { Bybit.Net.Enums.AccountType.CopyTrading, CommonAccountType.CopyTrading },
            { Bybit.Net.Enums.AccountType.Option, CommonAccountType.Option },
            { Bybit.Net.Enums.AccountType.Fund, CommonAccountType.Fund },
            { Bybit.Net.Enums.AccountType.Unified, CommonAccountType.Unified }
        };

        // Only Spot and Linear have entries, with Linear reported as Futures. A lookup of any
        // other Category value finds nothing.
        BybitCategoryMap = new Dictionary<Bybit.Net.Enums.Category, MarketType>
        {
            { Bybit.Net.Enums.Category.Spot, MarketType.Spot },
            { Bybit.Net.Enums.Category.Linear, MarketType.Futures }
        };

        // Order type is chosen from the pair (OrderType, StopOrderType), and tuple equality
        // compares each slot, including null against null. For example, (Limit, TakeProfit) gives
        // TakeProfitLimit and (Market, null) gives Market. (null, Stop) gives Stop, while (Market,
        // Stop) gives StopMarket. (null, null) gives Undefined. A pair not listed, such as (null,
        // TakeProfit) or (LimitMaker, StopLoss), has no entry.
        BybitOrderTypeMap = new Dictionary<(Bybit.Net.Enums.OrderType?, Bybit.Net.Enums.StopOrderType?), CommonOrderType>
        {
            { (Bybit.Net.Enums.OrderType.Market, Bybit.Net.Enums.StopOrderType.TakeProfit), CommonOrderType.TakeProfitMarket },
            { (Bybit.Net.Enums.OrderType.Market, Bybit.Net.Enums.StopOrderType.StopLoss), CommonOrderType.StopLossMarket },
            { (Bybit.Net.Enums.OrderType.Limit, Bybit.Net.Enums.StopOrderType.TakeProfit), CommonOrderType.TakeProfitLimit },
            { (Bybit.Net.Enums.OrderType.Limit, Bybit.Net.Enums.StopOrderType.StopLoss), CommonOrderType.StopLossLimit },
            { (Bybit.Net.Enums.OrderType.Market, null), CommonOrderType.Market },
            { (Bybit.Net.Enums.OrderType.Limit, null), CommonOrderType.Limit },
            { (Bybit.Net.Enums.OrderType.LimitMaker, null), CommonOrderType.LimitMaker },
            { (Bybit.Net.Enums.OrderType.Market, Bybit.Net.Enums.StopOrderType.TrailingStop), CommonOrderType.TrailingStopMarket },
            { (Bybit.Net.Enums.OrderType.Limit, Bybit.Net.Enums.StopOrderType.TrailingStop), CommonOrderType.TrailingStopLimit },
            { (Bybit.Net.Enums.OrderType.Market, Bybit.Net.Enums.StopOrderType.TrailingProfit), CommonOrderType.TrailingProfitMarket },
            { (Bybit.Net.Enums.OrderType.Limit, Bybit.Net.Enums.StopOrderType.TrailingProfit), CommonOrderType.TrailingProfitLimit },
            { (null, Bybit.Net.Enums.StopOrderType.Stop), CommonOrderType.Stop },
            { (Bybit.Net.Enums.OrderType.Market, Bybit.Net.Enums.StopOrderType.PartialStopLoss), CommonOrderType.PartialStopLossMarket },
            { (Bybit.Net.Enums.OrderType.Limit, Bybit.Net.Enums.StopOrderType.PartialStopLoss), CommonOrderType.PartialStopLossLimit },
            { (Bybit.Net.Enums.OrderType.Market, Bybit.Net.Enums.StopOrderType.PartialTakeProfit), CommonOrderType.PartialTakeProfitMarket },
            { (Bybit.Net.Enums.OrderType.Limit, Bybit.Net.Enums.StopOrderType.PartialTakeProfit), CommonOrderType.PartialTakeProfitLimit },
            { (Bybit.Net.Enums.OrderType.Market, Bybit.Net.Enums.StopOrderType.TpslOrder), CommonOrderType.TpSlOrderMarket },
            { (Bybit.Net.Enums.OrderType.Limit, Bybit.Net.Enums.StopOrderType.TpslOrder), CommonOrderType.TpSlOrderLimit },
            { (Bybit.Net.Enums.OrderType.Market, Bybit.Net.Enums.StopOrderType.OcoOrder), CommonOrderType.OcoOrderMarket },
            { (Bybit.Net.Enums.OrderType.Limit, Bybit.Net.Enums.StopOrderType.OcoOrder), CommonOrderType.OcoOrderLimit },
            { (Bybit.Net.Enums.OrderType.Market, Bybit.Net.Enums.StopOrderType.MmRateClose), CommonOrderType.MmRateCloseMarket },
            { (Bybit.Net.Enums.OrderType.Limit, Bybit.Net.Enums.StopOrderType.MmRateClose), CommonOrderType.MmRateCloseLimit },
            { (Bybit.Net.Enums.OrderType.Market, Bybit.Net.Enums.StopOrderType.BidirectionalTpslOrder), CommonOrderType.BidirectionalTpslOrderMarket },
            { (Bybit.Net.Enums.OrderType.Limit, Bybit.Net.Enums.StopOrderType.BidirectionalTpslOrder), CommonOrderType.BidirectionalTpslOrderLimit },
            { (Bybit.Net.Enums.OrderType.Market, Bybit.Net.Enums.StopOrderType.Stop), CommonOrderType.StopMarket },
            { (Bybit.Net.Enums.OrderType.Limit, Bybit.Net.Enums.StopOrderType.Stop), CommonOrderType.StopLimit },
            { (null, null), CommonOrderType.Undefined }
        };

        // Used where account type depends only on the market. It keeps Spot and Futures distinct,
        // unlike the Bybit and Gate tables that follow for the same keys.
        MarketAccountTypeMap = new Dictionary<MarketType, CommonAccountType>
        {
            { MarketType.Spot, CommonAccountType.Spot },
            { MarketType.Futures, CommonAccountType.Futures }
        };

        // Bybit resolves both Spot and Futures to Unified, so account type cannot tell the two
        // markets apart for this exchange. Compare MarketAccountTypeMap, which keeps them
        // separate.
        BybitMarketAccountTypeMap = new Dictionary<MarketType, CommonAccountType>
        {
            { MarketType.Spot, CommonAccountType.Unified },
            { MarketType.Futures, CommonAccountType.Unified }
        };

        // Same three names on both sides. It exists only to move a value from CommonPositionSide
        // into RealPositionSide.
        RealPositionSideMap = new Dictionary<CommonPositionSide, RealPositionSide>
        {
            { CommonPositionSide.Long, RealPositionSide.Long },
            { CommonPositionSide.Short, RealPositionSide.Short },
            { CommonPositionSide.Both, RealPositionSide.Both }
        };

        // The resulting side is the opposite of the operation: Buy gives Short and Sell gives
        // Long. Only these two operation types have entries.
        OperationPositionSideMap = new Dictionary<TradingOperationType, RealPositionSide>
        {
            { TradingOperationType.Buy, RealPositionSide.Short },
            { TradingOperationType.Sell, RealPositionSide.Long }
        };

        // Live gives Trading and Preopen gives PreOpen. Suspend and Settlement both give
        // NotTrading, so settlement is not kept apart here as it is in the Binance and Bybit
        // tables.
        OkxInstrumentStateMap = new Dictionary<OKX.Net.Enums.InstrumentState, CommonSymbolStatus>
        {
            { OKX.Net.Enums.InstrumentState.Live, CommonSymbolStatus.Trading },
            { OKX.Net.Enums.InstrumentState.Suspend, CommonSymbolStatus.NotTrading },
            { OKX.Net.Enums.InstrumentState.Preopen, CommonSymbolStatus.PreOpen },
            { OKX.Net.Enums.InstrumentState.Settlement, CommonSymbolStatus.NotTrading }
        };

        // Several OKX order types that describe execution rules, such as FillOrKill, PostOnly and
        // ImmediateOrCancel, map to common order types of the same name. Elp is the one renamed
        // entry and becomes plain Limit.
        OkxOrderTypeMap = new Dictionary<OKX.Net.Enums.OrderType, CommonOrderType>
        {
            { OKX.Net.Enums.OrderType.Limit, CommonOrderType.Limit },
            { OKX.Net.Enums.OrderType.Market, CommonOrderType.Market },
            { OKX.Net.Enums.OrderType.OptimalLimitOrder, CommonOrderType.OptimalLimitOrder },
            { OKX.Net.Enums.OrderType.FillOrKill, CommonOrderType.FillOrKill },
            { OKX.Net.Enums.OrderType.PostOnly, CommonOrderType.PostOnly },
            { OKX.Net.Enums.OrderType.ImmediateOrCancel, CommonOrderType.ImmediateOrCancel },
            { OKX.Net.Enums.OrderType.MarketMakerProtection, CommonOrderType.MarketMakerProtection },
            { OKX.Net.Enums.OrderType.MarketMakerProtectionAndPostOnly, CommonOrderType.MarketMakerProtectionPostOnly },
            { OKX.Net.Enums.OrderType.Elp, CommonOrderType.Limit }
        };

        // Four entries. Live gives Active, and a lookup of any other OKX OrderStatus value finds
        // nothing.
        OkxOrderStatusMap = new Dictionary<OKX.Net.Enums.OrderStatus, CommonOrderStatus>
        {
            { OKX.Net.Enums.OrderStatus.Live, CommonOrderStatus.Active },
            { OKX.Net.Enums.OrderStatus.Canceled, CommonOrderStatus.Cancelled },
            { OKX.Net.Enums.OrderStatus.PartiallyFilled, CommonOrderStatus.PartiallyFilled },
            { OKX.Net.Enums.OrderStatus.Filled, CommonOrderStatus.Filled }
        };

        // Two entries matched by name.
        OkxMarginModeMap = new Dictionary<OKX.Net.Enums.MarginMode, CommonMarginType>
        {
            { OKX.Net.Enums.MarginMode.Isolated, CommonMarginType.Isolated },
            { OKX.Net.Enums.MarginMode.Cross, CommonMarginType.Cross }
        };

        // Net gives Both, the same choice BloFinPositionSideMap makes for its Net value.
        OkxPositionSideMap = new Dictionary<OKX.Net.Enums.PositionSide, CommonPositionSide>
        {
            { OKX.Net.Enums.PositionSide.Long, CommonPositionSide.Long },
            { OKX.Net.Enums.PositionSide.Short, CommonPositionSide.Short },
            { OKX.Net.Enums.PositionSide.Net, CommonPositionSide.Both }
        };

        // Only Spot and Swap have entries, with Swap reported as Futures. Other instrument types
        // find nothing.
        OkxInstrumentTypeMap = new Dictionary<OKX.Net.Enums.InstrumentType, MarketType>
        {
            { OKX.Net.Enums.InstrumentType.Spot, MarketType.Spot },
            { OKX.Net.Enums.InstrumentType.Swap, MarketType.Futures }
        };

        // Effective gives Filled, PartiallyEffective gives PartiallyFilled and OrderFailed gives
        // Failed. BloFinTpSlOrderStatusMap maps its own Effective to Triggered instead.
        OkxAlgoOrderStateMap = new Dictionary<OKX.Net.Enums.AlgoOrderState, CommonOrderStatus>
        {
            { OKX.Net.Enums.AlgoOrderState.Live, CommonOrderStatus.Active },
            { OKX.Net.Enums.AlgoOrderState.Pause, CommonOrderStatus.Pause },
            { OKX.Net.Enums.AlgoOrderState.Effective, CommonOrderStatus.Filled },
            { OKX.Net.Enums.AlgoOrderState.PartiallyEffective, CommonOrderStatus.PartiallyFilled },
            { OKX.Net.Enums.AlgoOrderState.Canceled, CommonOrderStatus.Cancelled },
            { OKX.Net.Enums.AlgoOrderState.OrderFailed, CommonOrderStatus.Failed }
        };

        // Only two statuses exist here. Done does not say whether the order was filled or
        // cancelled, and that is carried into the common value.
        KucoinOrderStatusMap = new Dictionary<Kucoin.Net.Enums.OrderStatus, CommonOrderStatus>
        {
            { Kucoin.Net.Enums.OrderStatus.Active, CommonOrderStatus.Active },
            { Kucoin.Net.Enums.OrderStatus.Done, CommonOrderStatus.Done }
        };

        // Two entries matched by name.
        KucoinMarginModeMap = new Dictionary<Kucoin.Net.Enums.FuturesMarginMode, CommonMarginType>
        {
            { Kucoin.Net.Enums.FuturesMarginMode.Cross, CommonMarginType.Cross },
            { Kucoin.Net.Enums.FuturesMarginMode.Isolated, CommonMarginType.Isolated }
        };

        // Three entries matched by name, with Both listed first.
        KucoinPositionSideMap = new Dictionary<Kucoin.Net.Enums.PositionSide, CommonPositionSide>
        {
            { Kucoin.Net.Enums.PositionSide.Both, CommonPositionSide.Both },
            { Kucoin.Net.Enums.PositionSide.Long, CommonPositionSide.Long },
            { Kucoin.Net.Enums.PositionSide.Short, CommonPositionSide.Short }
        };

        // New gives Created and Open gives Active. Match keeps its own common value, and Done
        // stays as undifferentiated as in KucoinOrderStatusMap.
        KucoinExtendedOrderStatusMap = new Dictionary<Kucoin.Net.Enums.ExtendedOrderStatus, CommonOrderStatus>
        {
            { Kucoin.Net.Enums.ExtendedOrderStatus.New, CommonOrderStatus.Created },
            { Kucoin.Net.Enums.ExtendedOrderStatus.Match, CommonOrderStatus.Match },
            { Kucoin.Net.Enums.ExtendedOrderStatus.Open, CommonOrderStatus.Active },
            { Kucoin.Net.Enums.ExtendedOrderStatus.Done, CommonOrderStatus.Done }
        };

        // Maps stop-order events rather than statuses. Open gives Active, Triggered gives
        // Triggered and Canceled gives Cancelled.
        KucoinStopOrderEventMap = new Dictionary<Kucoin.Net.Enums.StopOrderEvent, CommonOrderStatus>
        {
            { Kucoin.Net.Enums.StopOrderEvent.Open, CommonOrderStatus.Active },
            { Kucoin.Net.Enums.StopOrderEvent.Triggered, CommonOrderStatus.Triggered },
            { Kucoin.Net.Enums.StopOrderEvent.Canceled, CommonOrderStatus.Cancelled }
        };

        // Buyable and Sellable keep their own common values instead of folding into Trading. Only
        // Tradable gives Trading and Untradable gives NotTrading.
        GateSymbolStatusMap = new Dictionary<GateIo.Net.Enums.SymbolStatus, CommonSymbolStatus>
        {
            { GateIo.Net.Enums.SymbolStatus.Untradable, CommonSymbolStatus.NotTrading },
            { GateIo.Net.Enums.SymbolStatus.Buyable, CommonSymbolStatus.Buyable },
            { GateIo.Net.Enums.SymbolStatus.Sellable, CommonSymbolStatus.Sellable },
            { GateIo.Net.Enums.SymbolStatus.Tradable, CommonSymbolStatus.Trading }
        };

        // Closed maps to its own common value Closed rather than Filled, so a caller cannot infer
        // a fill from it.
        GateOrderStatusMap = new Dictionary<GateIo.Net.Enums.OrderStatus, CommonOrderStatus>
        {
            { GateIo.Net.Enums.OrderStatus.Open, CommonOrderStatus.Active },
            { GateIo.Net.Enums.OrderStatus.Closed, CommonOrderStatus.Closed },
            { GateIo.Net.Enums.OrderStatus.Canceled, CommonOrderStatus.Cancelled }
        };

        // Besides Limit and Market, the borrow and repay variants pass through by name.
        GateOrderTypeMap = new Dictionary<GateIo.Net.Enums.OrderType, CommonOrderType>
        {
            { GateIo.Net.Enums.OrderType.Limit, CommonOrderType.Limit },
            { GateIo.Net.Enums.OrderType.Market, CommonOrderType.Market },
            { GateIo.Net.Enums.OrderType.LimitRepay, CommonOrderType.LimitRepay },
            { GateIo.Net.Enums.OrderType.MarketRepay, CommonOrderType.MarketRepay },
            { GateIo.Net.Enums.OrderType.LimitBorrow, CommonOrderType.LimitBorrow },
            { GateIo.Net.Enums.OrderType.MarketBorrow, CommonOrderType.MarketBorrow },
            { GateIo.Net.Enums.OrderType.LimitBorrowRepay, CommonOrderType.LimitBorrowRepay }
        };

        // Five entries. Finished gives Finished rather than Filled, and Expired keeps Expired,
        // unlike the finish-type table further down.
        GateTriggerOrderStatusMap = new Dictionary<GateIo.Net.Enums.TriggerOrderStatus, CommonOrderStatus>
        {
            { GateIo.Net.Enums.TriggerOrderStatus.Open, CommonOrderStatus.Active },
            { GateIo.Net.Enums.TriggerOrderStatus.Canceled, CommonOrderStatus.Cancelled },
            { GateIo.Net.Enums.TriggerOrderStatus.Finished, CommonOrderStatus.Finished },
            { GateIo.Net.Enums.TriggerOrderStatus.Failed, CommonOrderStatus.Failed },
            { GateIo.Net.Enums.TriggerOrderStatus.Expired, CommonOrderStatus.Expired }
        };

        // Two entries. Any other NewOrderType value finds nothing.
        GateNewOrderTypeMap = new Dictionary<GateIo.Net.Enums.NewOrderType, CommonOrderType>
        {
            { GateIo.Net.Enums.NewOrderType.Limit, CommonOrderType.Limit },
            { GateIo.Net.Enums.NewOrderType.Market, CommonOrderType.Market }
        };

        // Inactive and Invalid each keep their own common value. Only Open gives Active.
        GateFuturesTriggerOrderStatusMap = new Dictionary<GateIo.Net.Enums.FuturesTriggerOrderStatus, CommonOrderStatus>
        {
            { GateIo.Net.Enums.FuturesTriggerOrderStatus.Open, CommonOrderStatus.Active },
            { GateIo.Net.Enums.FuturesTriggerOrderStatus.Finished, CommonOrderStatus.Finished },
            { GateIo.Net.Enums.FuturesTriggerOrderStatus.Inactive, CommonOrderStatus.Inactive },
            { GateIo.Net.Enums.FuturesTriggerOrderStatus.Invalid, CommonOrderStatus.Invalid }
        };

        // For trigger types named Close*Order the result is a Market variant. For Close*Position
        // and Reduce*Position types it is a Limit variant. With a Long type, true gives TakeProfit
        // and false gives StopLoss, and a Short type reverses that. For example,
        // (CloseShortPosition, true) gives StopLossLimit. A null type gives Undefined for either
        // bool.
        GateTriggerOrderTypeMap = new Dictionary<(GateIo.Net.Enums.TriggerOrderType?, bool), CommonOrderType>
        {
            { (GateIo.Net.Enums.TriggerOrderType.CloseLongOrder, true), CommonOrderType.TakeProfitMarket },
            { (GateIo.Net.Enums.TriggerOrderType.CloseLongOrder, false), CommonOrderType.StopLossMarket },
            { (GateIo.Net.Enums.TriggerOrderType.CloseShortOrder, true), CommonOrderType.StopLossMarket },
            { (GateIo.Net.Enums.TriggerOrderType.CloseShortOrder, false), CommonOrderType.TakeProfitMarket },
            { (GateIo.Net.Enums.TriggerOrderType.CloseLongPosition, true), CommonOrderType.TakeProfitLimit },
            { (GateIo.Net.Enums.TriggerOrderType.CloseLongPosition, false), CommonOrderType.StopLossLimit },
            { (GateIo.Net.Enums.TriggerOrderType.CloseShortPosition, true), CommonOrderType.StopLossLimit },
            { (GateIo.Net.Enums.TriggerOrderType.CloseShortPosition, false), CommonOrderType.TakeProfitLimit },
            { (GateIo.Net.Enums.TriggerOrderType.ReduceLongPosition, true), CommonOrderType.TakeProfitLimit },
            { (GateIo.Net.Enums.TriggerOrderType.ReduceLongPosition, false), CommonOrderType.StopLossLimit },
            { (GateIo.Net.Enums.TriggerOrderType.ReduceShortPosition, true), CommonOrderType.StopLossLimit },
            { (GateIo.Net.Enums.TriggerOrderType.ReduceShortPosition, false), CommonOrderType.TakeProfitLimit },
            { (null, true), CommonOrderType.Undefined },
            { (null, false), CommonOrderType.Undefined }
        };

        // Maps a position mode, not a side. Single gives Both, DualLong gives Long and DualShort
        // gives Short.
        GatePositionModeMap = new Dictionary<GateIo.Net.Enums.PositionMode, CommonPositionSide>
        {
            { GateIo.Net.Enums.PositionMode.Single, CommonPositionSide.Both },
            { GateIo.Net.Enums.PositionMode.DualLong, CommonPositionSide.Long },
            { GateIo.Net.Enums.PositionMode.DualShort, CommonPositionSide.Short }
        };

        // Ten finish types, Expired among them, collapse to Cancelled. So Cancelled here does not
        // mean a user cancel, and Expired does not survive as it does in the trigger tables.
        // Succeeded and AutoDeleveraged both give Done, Liquidated gives Liquidation, and New and
        // Open give Created and Active.
        GateOrderFinishTypeMap = new Dictionary<GateIo.Net.Enums.OrderFinishType, CommonOrderStatus>
        {
            { GateIo.Net.Enums.OrderFinishType.New, CommonOrderStatus.Created },
            { GateIo.Net.Enums.OrderFinishType.Open, CommonOrderStatus.Active },
            { GateIo.Net.Enums.OrderFinishType.Filled, CommonOrderStatus.Filled },
            { GateIo.Net.Enums.OrderFinishType.Canceled, CommonOrderStatus.Cancelled },
            { GateIo.Net.Enums.OrderFinishType.Ioc, CommonOrderStatus.Cancelled },
            { GateIo.Net.Enums.OrderFinishType.PositionClosed, CommonOrderStatus.Cancelled },
            { GateIo.Net.Enums.OrderFinishType.Liquidated, CommonOrderStatus.Liquidation },
            { GateIo.Net.Enums.OrderFinishType.AutoDeleveraged, CommonOrderStatus.Done },
            { GateIo.Net.Enums.OrderFinishType.ReduceOut, CommonOrderStatus.Cancelled },
            { GateIo.Net.Enums.OrderFinishType.Succeeded, CommonOrderStatus.Done },
            { GateIo.Net.Enums.OrderFinishType.Stp, CommonOrderStatus.Cancelled },
            { GateIo.Net.Enums.OrderFinishType.ReduceOnly, CommonOrderStatus.Cancelled },
            { GateIo.Net.Enums.OrderFinishType.Failed, CommonOrderStatus.Cancelled },
            { GateIo.Net.Enums.OrderFinishType.Expired, CommonOrderStatus.Cancelled },
            { GateIo.Net.Enums.OrderFinishType.Poc, CommonOrderStatus.Cancelled },
            { GateIo.Net.Enums.OrderFinishType.PriceProtectCancelled, CommonOrderStatus.Cancelled }
        };

        // Futures gives Contract here, where MarketAccountTypeMap gives Futures for the same key.
        GateAccountTypeMap = new Dictionary<MarketType, CommonAccountType>
        {
            { MarketType.Spot, CommonAccountType.Spot },
            { MarketType.Futures, CommonAccountType.Contract }
        };

        // TransferBoard gives PendingTrading and PreOnline gives PreOpen. Offline, Fuse, Suspended
        // and Delisted all collapse to NotTrading.
        HtxSymbolStatusMap = new Dictionary<HTX.Net.Enums.SymbolStatus, CommonSymbolStatus>
        {
            { HTX.Net.Enums.SymbolStatus.Online, CommonSymbolStatus.Trading },
            { HTX.Net.Enums.SymbolStatus.PreOnline, CommonSymbolStatus.PreOpen },
            { HTX.Net.Enums.SymbolStatus.TransferBoard, CommonSymbolStatus.PendingTrading },
            { HTX.Net.Enums.SymbolStatus.Offline, CommonSymbolStatus.NotTrading },
            { HTX.Net.Enums.SymbolStatus.Fuse, CommonSymbolStatus.NotTrading },
            { HTX.Net.Enums.SymbolStatus.Suspended, CommonSymbolStatus.NotTrading },
            { HTX.Net.Enums.SymbolStatus.Delisted, CommonSymbolStatus.NotTrading }
        };

        // Delisting is the only entry in any table here that produces Limited. Suspension,
        // Suspending and Delisted give NotTrading, and Delivering keeps its own value.
        HtxContractStatusMap = new Dictionary<HTX.Net.Enums.ContractStatus, CommonSymbolStatus>
        {
            { HTX.Net.Enums.ContractStatus.Delisting, CommonSymbolStatus.Limited },
            { HTX.Net.Enums.ContractStatus.Listing, CommonSymbolStatus.Trading },
            { HTX.Net.Enums.ContractStatus.PendingListing, CommonSymbolStatus.PendingTrading },
            { HTX.Net.Enums.ContractStatus.Suspension, CommonSymbolStatus.NotTrading },
            { HTX.Net.Enums.ContractStatus.Suspending, CommonSymbolStatus.NotTrading },
            { HTX.Net.Enums.ContractStatus.Delivering, CommonSymbolStatus.Delivering },
            { HTX.Net.Enums.ContractStatus.Delisted, CommonSymbolStatus.NotTrading }
        };

        // Warning gives Trading, the same as Active, so the warning state is not visible in the
        // common value.
        UpbitSymbolStatusMap = new Dictionary<Upbit.Net.Enums.SymbolStatus, CommonSymbolStatus>
        {
            { Upbit.Net.Enums.SymbolStatus.Active, CommonSymbolStatus.Trading },
            { Upbit.Net.Enums.SymbolStatus.Preview, CommonSymbolStatus.PreOpen },
            { Upbit.Net.Enums.SymbolStatus.Warning, CommonSymbolStatus.Trading },
            { Upbit.Net.Enums.SymbolStatus.Delisted, CommonSymbolStatus.NotTrading }
        };

        // Four entries. Offline and Delisted both give NotTrading.
        BingXSymbolStatusMap = new Dictionary<BingX.Net.Enums.SymbolStatus, CommonSymbolStatus>
        {
            { BingX.Net.Enums.SymbolStatus.Online, CommonSymbolStatus.Trading },
            { BingX.Net.Enums.SymbolStatus.PreOpen, CommonSymbolStatus.PreOpen },
            { BingX.Net.Enums.SymbolStatus.Offline, CommonSymbolStatus.NotTrading },
            { BingX.Net.Enums.SymbolStatus.Delisted, CommonSymbolStatus.NotTrading }
        };

        // Keys 0, 10 and 25 give NotTrading, 1 gives Trading and 6 gives PreOpen. Any other
        // integer finds no entry.
        NumericSymbolStatusMap = new Dictionary<int, CommonSymbolStatus>
        {
            { 1, CommonSymbolStatus.Trading },
            { 25, CommonSymbolStatus.NotTrading },
            { 0, CommonSymbolStatus.NotTrading },
            { 6, CommonSymbolStatus.PreOpen },
            { 10, CommonSymbolStatus.NotTrading }
        };

        // The same rows as BinanceSymbolStatusMap, plus Delisted mapped to NotTrading. Six Aster
        // statuses therefore yield NotTrading.
        AsterSymbolStatusMap = new Dictionary<Aster.Net.Enums.SymbolStatus, CommonSymbolStatus>
        {
            { Aster.Net.Enums.SymbolStatus.PreTrading, CommonSymbolStatus.PreTrading },
            { Aster.Net.Enums.SymbolStatus.PendingTrading, CommonSymbolStatus.PendingTrading },
            { Aster.Net.Enums.SymbolStatus.Trading, CommonSymbolStatus.Trading },
            { Aster.Net.Enums.SymbolStatus.PostTrading, CommonSymbolStatus.NotTrading },
            { Aster.Net.Enums.SymbolStatus.EndOfDay, CommonSymbolStatus.NotTrading },
            { Aster.Net.Enums.SymbolStatus.Halt, CommonSymbolStatus.NotTrading },
            { Aster.Net.Enums.SymbolStatus.AuctionMatch, CommonSymbolStatus.AuctionMatch },
            { Aster.Net.Enums.SymbolStatus.Break, CommonSymbolStatus.NotTrading },
            { Aster.Net.Enums.SymbolStatus.Close, CommonSymbolStatus.NotTrading },
            { Aster.Net.Enums.SymbolStatus.PreDelivering, CommonSymbolStatus.PreDelivering },
            { Aster.Net.Enums.SymbolStatus.Delivering, CommonSymbolStatus.Delivering },
            { Aster.Net.Enums.SymbolStatus.PreSettle, CommonSymbolStatus.PreSettle },
            { Aster.Net.Enums.SymbolStatus.Settling, CommonSymbolStatus.Settling },
            { Aster.Net.Enums.SymbolStatus.Delisted, CommonSymbolStatus.NotTrading }
        };

        // Follows the Binance order status table without PendingNew, PendingCancel and
        // ExpiredInMatch. New gives Active, and Insurance and Adl both give Liquidation.
        AsterOrderStatusMap = new Dictionary<Aster.Net.Enums.OrderStatus, CommonOrderStatus>
        {
            { Aster.Net.Enums.OrderStatus.New, CommonOrderStatus.Active },
            { Aster.Net.Enums.OrderStatus.PartiallyFilled, CommonOrderStatus.PartiallyFilled },
            { Aster.Net.Enums.OrderStatus.Filled, CommonOrderStatus.Filled },
            { Aster.Net.Enums.OrderStatus.Canceled, CommonOrderStatus.Cancelled },
            { Aster.Net.Enums.OrderStatus.Rejected, CommonOrderStatus.Rejected },
            { Aster.Net.Enums.OrderStatus.Expired, CommonOrderStatus.Expired },
            { Aster.Net.Enums.OrderStatus.Insurance, CommonOrderStatus.Liquidation },
            { Aster.Net.Enums.OrderStatus.Adl, CommonOrderStatus.Liquidation }
        };

        // Row for row the same mapping as BinanceFuturesOrderTypeMap, including Stop and
        // TakeProfit both giving StopLimit.
        AsterOrderTypeMap = new Dictionary<Aster.Net.Enums.OrderType, CommonOrderType>
        {
            { Aster.Net.Enums.OrderType.Limit, CommonOrderType.Limit },
            { Aster.Net.Enums.OrderType.Market, CommonOrderType.Market },
            { Aster.Net.Enums.OrderType.StopMarket, CommonOrderType.StopLossMarket },
            { Aster.Net.Enums.OrderType.Stop, CommonOrderType.StopLimit },
            { Aster.Net.Enums.OrderType.TakeProfitMarket, CommonOrderType.TakeProfitMarket },
            { Aster.Net.Enums.OrderType.TakeProfit, CommonOrderType.StopLimit },
            { Aster.Net.Enums.OrderType.TrailingStopMarket, CommonOrderType.TrailingStopMarket },
            { Aster.Net.Enums.OrderType.Liquidation, CommonOrderType.Liquidation }
        };

        // Three entries matched by name.
        AsterPositionSideMap = new Dictionary<Aster.Net.Enums.PositionSide, CommonPositionSide>
        {
            { Aster.Net.Enums.PositionSide.Long, CommonPositionSide.Long },
            { Aster.Net.Enums.PositionSide.Short, CommonPositionSide.Short },
            { Aster.Net.Enums.PositionSide.Both, CommonPositionSide.Both }
        };

        // Two entries matched by name.
        AsterMarginTypeMap = new Dictionary<Aster.Net.Enums.MarginType, CommonMarginType>
        {
            { Aster.Net.Enums.MarginType.Cross, CommonMarginType.Cross },
            { Aster.Net.Enums.MarginType.Isolated, CommonMarginType.Isolated }
        };

        // Many rejection reasons all give Rejected and many cancellation reasons give Cancelled,
        // so the specific reason is lost. LiquidatedCanceled gives Liquidation instead of
        // Cancelled. WaitingForFill gives Created and WaitingForTrigger gives Untriggered.
        HyperLiquidOrderStatusMap = new Dictionary<HyperLiquid.Net.Enums.OrderStatus, CommonOrderStatus>
        {
            { HyperLiquid.Net.Enums.OrderStatus.Open, CommonOrderStatus.Active },
            { HyperLiquid.Net.Enums.OrderStatus.Filled, CommonOrderStatus.Filled },
            { HyperLiquid.Net.Enums.OrderStatus.Canceled, CommonOrderStatus.Cancelled },
            { HyperLiquid.Net.Enums.OrderStatus.Triggered, CommonOrderStatus.Triggered },
            { HyperLiquid.Net.Enums.OrderStatus.Rejected, CommonOrderStatus.Rejected },
            { HyperLiquid.Net.Enums.OrderStatus.MarginCanceled, CommonOrderStatus.Cancelled },
            { HyperLiquid.Net.Enums.OrderStatus.TickRejected, CommonOrderStatus.Rejected },
            { HyperLiquid.Net.Enums.OrderStatus.MinTradeNotionalRejected, CommonOrderStatus.Rejected },
            { HyperLiquid.Net.Enums.OrderStatus.PerpMarginRejected, CommonOrderStatus.Rejected },
            { HyperLiquid.Net.Enums.OrderStatus.ReduceOnlyRejected, CommonOrderStatus.Rejected },
            { HyperLiquid.Net.Enums.OrderStatus.BadAloPriceRejected, CommonOrderStatus.Rejected },
            { HyperLiquid.Net.Enums.OrderStatus.IocCanceled, CommonOrderStatus.Cancelled },
            { HyperLiquid.Net.Enums.OrderStatus.BadTriggerPriceRejected, CommonOrderStatus.Rejected },
            { HyperLiquid.Net.Enums.OrderStatus.MarketOrderNoLiquidityRejected, CommonOrderStatus.Rejected },
            { HyperLiquid.Net.Enums.OrderStatus.PositionIncreaseAtOpenInterestCapRejected, CommonOrderStatus.Rejected },
            { HyperLiquid.Net.Enums.OrderStatus.PositionFlipAtOpenInterestCapRejected, CommonOrderStatus.Rejected },
            { HyperLiquid.Net.Enums.OrderStatus.TooAggressiveAtOpenInterestCapRejected, CommonOrderStatus.Rejected },
            { HyperLiquid.Net.Enums.OrderStatus.VaultWithdrawalCanceled, CommonOrderStatus.Cancelled },
            { HyperLiquid.Net.Enums.OrderStatus.OpenInterestCapCanceled, CommonOrderStatus.Cancelled },
            { HyperLiquid.Net.Enums.OrderStatus.SelfTradeCanceled, CommonOrderStatus.Cancelled },
            { HyperLiquid.Net.Enums.OrderStatus.ReduceOnlyCanceled, CommonOrderStatus.Cancelled },
            { HyperLiquid.Net.Enums.OrderStatus.LiquidatedCanceled, CommonOrderStatus.Liquidation },
            { HyperLiquid.Net.Enums.OrderStatus.SiblingFilledCanceled, CommonOrderStatus.Cancelled },
            { HyperLiquid.Net.Enums.OrderStatus.OpenInterestIncreaseRejected, CommonOrderStatus.Rejected },
            { HyperLiquid.Net.Enums.OrderStatus.InsufficientSpotBalanceRejected, CommonOrderStatus.Rejected },
            { HyperLiquid.Net.Enums.OrderStatus.OracleRejected, CommonOrderStatus.Rejected },
            { HyperLiquid.Net.Enums.OrderStatus.PerpMaxPositionRejected, CommonOrderStatus.Rejected },
            { HyperLiquid.Net.Enums.OrderStatus.InsufficientMarginRejected, CommonOrderStatus.Rejected },
            { HyperLiquid.Net.Enums.OrderStatus.WaitingForFill, CommonOrderStatus.Created },
            { HyperLiquid.Net.Enums.OrderStatus.WaitingForTrigger, CommonOrderStatus.Untriggered }
        };

        // Only Trading and PreTrade have entries, with PreTrade giving PreTrading.
        BitMartSymbolStatusMap = new Dictionary<BitMart.Net.Enums.SymbolStatus, CommonSymbolStatus>
        {
            { BitMart.Net.Enums.SymbolStatus.Trading, CommonSymbolStatus.Trading },
            { BitMart.Net.Enums.SymbolStatus.PreTrade, CommonSymbolStatus.PreTrading }
        };

        // Contract statuses use a separate enum. Only Trading and Delisted have entries.
        BitMartContractStatusMap = new Dictionary<BitMart.Net.Enums.ContractStatus, CommonSymbolStatus>
        {
            { BitMart.Net.Enums.ContractStatus.Trading, CommonSymbolStatus.Trading },
            { BitMart.Net.Enums.ContractStatus.Delisted, CommonSymbolStatus.NotTrading }
        };

        // PostOnly, LimitOnly and ReduceOnly all give Trading, yet CancelOnly gives NotTrading.
        // WorkInProgress gives PreTrading, and Maintenance and Delisted give NotTrading.
        KrakenSymbolStatusMap = new Dictionary<Kraken.Net.Enums.SymbolStatus, CommonSymbolStatus>
        {
            { Kraken.Net.Enums.SymbolStatus.Online, CommonSymbolStatus.Trading },
            { Kraken.Net.Enums.SymbolStatus.CancelOnly, CommonSymbolStatus.NotTrading },
            { Kraken.Net.Enums.SymbolStatus.PostOnly, CommonSymbolStatus.Trading },
            { Kraken.Net.Enums.SymbolStatus.LimitOnly, CommonSymbolStatus.Trading },
            { Kraken.Net.Enums.SymbolStatus.ReduceOnly, CommonSymbolStatus.Trading },
            { Kraken.Net.Enums.SymbolStatus.Delisted, CommonSymbolStatus.NotTrading },
            { Kraken.Net.Enums.SymbolStatus.Maintenance, CommonSymbolStatus.NotTrading },
            { Kraken.Net.Enums.SymbolStatus.WorkInProgress, CommonSymbolStatus.PreTrading }
        };

        // Two entries. Live gives Trading and Suspend gives NotTrading.
        BloFinSymbolStatusMap = new Dictionary<BloFin.Net.Enums.SymbolStatus, CommonSymbolStatus>
        {
            { BloFin.Net.Enums.SymbolStatus.Live, CommonSymbolStatus.Trading },
            { BloFin.Net.Enums.SymbolStatus.Suspend, CommonSymbolStatus.NotTrading }
        };

        // Four entries that follow the same shape as OkxOrderStatusMap, with Live giving Active.
        BloFinOrderStatusMap = new Dictionary<BloFin.Net.Enums.OrderStatus, CommonOrderStatus>
        {
            { BloFin.Net.Enums.OrderStatus.Live, CommonOrderStatus.Active },
            { BloFin.Net.Enums.OrderStatus.PartiallyFilled, CommonOrderStatus.PartiallyFilled },
            { BloFin.Net.Enums.OrderStatus.Filled, CommonOrderStatus.Filled },
            { BloFin.Net.Enums.OrderStatus.Canceled, CommonOrderStatus.Cancelled }
        };

        // Effective gives Triggered here, where OkxAlgoOrderStateMap maps its Effective to Filled.
        // Failed gives Failed.
        BloFinTpSlOrderStatusMap = new Dictionary<BloFin.Net.Enums.TpSlOrderStatus, CommonOrderStatus>
        {
            { BloFin.Net.Enums.TpSlOrderStatus.Live, CommonOrderStatus.Active },
            { BloFin.Net.Enums.TpSlOrderStatus.Effective, CommonOrderStatus.Triggered },
            { BloFin.Net.Enums.TpSlOrderStatus.Canceled, CommonOrderStatus.Cancelled },
            { BloFin.Net.Enums.TpSlOrderStatus.Failed, CommonOrderStatus.Failed }
        };

        // PostOnly, FillOrKill and ImmediateOrCancel give the same common order types that
        // OkxOrderTypeMap produces for those names.
        BloFinOrderTypeMap = new Dictionary<BloFin.Net.Enums.OrderType, CommonOrderType>
        {
            { BloFin.Net.Enums.OrderType.Market, CommonOrderType.Market },
            { BloFin.Net.Enums.OrderType.Limit, CommonOrderType.Limit },
            { BloFin.Net.Enums.OrderType.PostOnly, CommonOrderType.PostOnly },
            { BloFin.Net.Enums.OrderType.FillOrKill, CommonOrderType.FillOrKill },
            { BloFin.Net.Enums.OrderType.ImmediateOrCancel, CommonOrderType.ImmediateOrCancel }
        };

        // Net gives Both, matching the OKX position side table.
        BloFinPositionSideMap = new Dictionary<BloFin.Net.Enums.PositionSide, CommonPositionSide>
        {
            { BloFin.Net.Enums.PositionSide.Long, CommonPositionSide.Long },
            { BloFin.Net.Enums.PositionSide.Short, CommonPositionSide.Short },
            { BloFin.Net.Enums.PositionSide.Net, CommonPositionSide.Both }
        };

        // Two entries matched by name.
        BloFinMarginModeMap = new Dictionary<BloFin.Net.Enums.MarginMode, CommonMarginType>
        {
            { BloFin.Net.Enums.MarginMode.Isolated, CommonMarginType.Isolated },
            { BloFin.Net.Enums.MarginMode.Cross, CommonMarginType.Cross }
        };
    }
}
