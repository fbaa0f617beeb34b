// Stand-in for Binance.Net (not served here): maps the stand-in exchange's records onto Binance enums and models.
using Binance.Net.Enums;
using Binance.Net.Objects.Models.Futures;
using Binance.Net.Objects.Models.Spot;
using CryptoExchange.Net.StandIn;

namespace Binance.Net
{
    internal static class BinanceMap
    {
        public const string Exchange = "Binance";
        public const string SpotMarket = "Spot";
        public const string UsdFuturesMarket = "UsdFutures";

        public static StandInMarket Spot => StandInExchange.Get(Exchange).Market(SpotMarket);
        public static StandInMarket UsdFutures => StandInExchange.Get(Exchange).Market(UsdFuturesMarket);

        public static StandInSide Side(OrderSide side) => side == OrderSide.Buy ? StandInSide.Buy : StandInSide.Sell;
        public static OrderSide Side(StandInSide side) => side == StandInSide.Buy ? OrderSide.Buy : OrderSide.Sell;

        public static string? PositionSide(PositionSide? side) => side is null or Enums.PositionSide.Both ? null : side.ToString();
        public static PositionSide PositionSide(string? side) => side == null ? Enums.PositionSide.Both : Enum.Parse<PositionSide>(side);

        public static StandInTimeInForce TimeInForce(TimeInForce? timeInForce) => timeInForce switch
        {
            Enums.TimeInForce.ImmediateOrCancel => StandInTimeInForce.ImmediateOrCancel,
            Enums.TimeInForce.FillOrKill => StandInTimeInForce.FillOrKill,
            _ => StandInTimeInForce.GoodTillCanceled
        };

        public static TimeInForce TimeInForce(StandInTimeInForce timeInForce) => timeInForce switch
        {
            StandInTimeInForce.ImmediateOrCancel => Enums.TimeInForce.ImmediateOrCancel,
            StandInTimeInForce.FillOrKill => Enums.TimeInForce.FillOrKill,
            _ => Enums.TimeInForce.GoodTillCanceled
        };

        public static (StandInOrderType Type, StandInTimeInForce? TimeInForce) Type(SpotOrderType type) => type switch
        {
            SpotOrderType.Market => (StandInOrderType.Market, null),
            SpotOrderType.Limit => (StandInOrderType.Limit, null),
            SpotOrderType.StopLoss or SpotOrderType.StopLossMarket => (StandInOrderType.StopMarket, null),
            SpotOrderType.StopLossLimit => (StandInOrderType.StopLimit, null),
            SpotOrderType.TakeProfit or SpotOrderType.TakeProfitMarket => (StandInOrderType.TakeProfitMarket, null),
            SpotOrderType.TakeProfitLimit => (StandInOrderType.TakeProfitLimit, null),
            _ => (StandInOrderType.Limit, StandInTimeInForce.PostOnly)
        };

        public static StandInOrderType Type(FuturesOrderType type) => type switch
        {
            FuturesOrderType.Market => StandInOrderType.Market,
            FuturesOrderType.Stop => StandInOrderType.StopLimit,
            FuturesOrderType.StopMarket => StandInOrderType.StopMarket,
            FuturesOrderType.TakeProfit => StandInOrderType.TakeProfitLimit,
            FuturesOrderType.TakeProfitMarket => StandInOrderType.TakeProfitMarket,
            FuturesOrderType.TrailingStopMarket => StandInOrderType.TrailingStopMarket,
            _ => StandInOrderType.Limit
        };

        public static SpotOrderType SpotType(StandInOrder order) => Enum.TryParse<SpotOrderType>(order.Kind, out var type) ? type
            : order.Type switch
            {
                StandInOrderType.Market => SpotOrderType.Market,
                StandInOrderType.StopMarket => SpotOrderType.StopLoss,
                StandInOrderType.StopLimit => SpotOrderType.StopLossLimit,
                StandInOrderType.TakeProfitMarket => SpotOrderType.TakeProfit,
                StandInOrderType.TakeProfitLimit => SpotOrderType.TakeProfitLimit,
                _ => SpotOrderType.Limit
            };

        public static FuturesOrderType FuturesType(StandInOrder order) => Enum.TryParse<FuturesOrderType>(order.Kind, out var type) ? type
            : order.Type switch
            {
                StandInOrderType.Market => FuturesOrderType.Market,
                StandInOrderType.StopMarket => FuturesOrderType.StopMarket,
                StandInOrderType.StopLimit => FuturesOrderType.Stop,
                StandInOrderType.TakeProfitMarket => FuturesOrderType.TakeProfitMarket,
                StandInOrderType.TakeProfitLimit => FuturesOrderType.TakeProfit,
                StandInOrderType.TrailingStopMarket => FuturesOrderType.TrailingStopMarket,
                _ => FuturesOrderType.Limit
            };

        public static OrderStatus Status(StandInOrderStatus status) => status switch
        {
            StandInOrderStatus.PartiallyFilled => OrderStatus.PartiallyFilled,
            StandInOrderStatus.Filled => OrderStatus.Filled,
            StandInOrderStatus.Canceled => OrderStatus.Canceled,
            StandInOrderStatus.Rejected => OrderStatus.Rejected,
            StandInOrderStatus.Expired => OrderStatus.Expired,
            _ => OrderStatus.New
        };

        public static AlgoOrderStatus AlgoStatus(StandInOrderStatus status) => status switch
        {
            StandInOrderStatus.PartiallyFilled => AlgoOrderStatus.Triggered,
            StandInOrderStatus.Filled => AlgoOrderStatus.Finished,
            StandInOrderStatus.Canceled => AlgoOrderStatus.Canceled,
            StandInOrderStatus.Rejected => AlgoOrderStatus.Rejected,
            StandInOrderStatus.Expired => AlgoOrderStatus.Expired,
            _ => AlgoOrderStatus.New
        };

        public static ExecutionType Execution(StandInOrder order) => order.LastFill != null ? ExecutionType.Trade : order.Status switch
        {
            StandInOrderStatus.Canceled => ExecutionType.Canceled,
            StandInOrderStatus.Rejected => ExecutionType.Rejected,
            StandInOrderStatus.Expired => ExecutionType.Expired,
            _ => ExecutionType.New
        };

        public static SymbolStatus Status(StandInInstrument instrument) => instrument.Trading ? SymbolStatus.Trading : SymbolStatus.Break;

        public static TimeSpan Interval(KlineInterval interval) => TimeSpan.FromSeconds((int)interval);

        public static BinanceSymbolPriceFilter PriceFilter(StandInInstrument i) => new() { TickSize = i.TickSize };
        public static BinanceSymbolLotSizeFilter LotSizeFilter(StandInInstrument i) => new() { MinQuantity = i.MinQuantity, MaxQuantity = i.MaxQuantity, StepSize = i.StepSize };
        public static BinanceSymbolMarketLotSizeFilter MarketLotSizeFilter(StandInInstrument i) => new() { MinQuantity = i.MinQuantity, MaxQuantity = i.MaxQuantity, StepSize = i.StepSize };
        public static BinanceSymbolMinNotionalFilter MinNotionalFilter(StandInInstrument i) => new() { MinNotional = i.MinNotional };

        public static Binance24HPrice Ticker(StandInTicker t) => new()
        {
            Symbol = t.Symbol,
            LastPrice = t.LastPrice,
            OpenPrice = t.OpenPrice,
            HighPrice = t.HighPrice,
            LowPrice = t.LowPrice,
            PriceChange = t.PriceChange,
            PriceChangePercent = t.PriceChangePercent,
            Volume = t.Volume,
            QuoteVolume = t.QuoteVolume,
            BestBidPrice = t.BestBid?.Price ?? 0,
            BestAskPrice = t.BestAsk?.Price ?? 0,
            CloseTime = t.Time
        };

        public static BinanceKline Kline(StandInKline k) => new()
        {
            OpenTime = k.OpenTime,
            OpenPrice = k.OpenPrice,
            HighPrice = k.HighPrice,
            LowPrice = k.LowPrice,
            ClosePrice = k.ClosePrice,
            Volume = k.Volume,
            CloseTime = k.CloseTime,
            QuoteVolume = k.QuoteVolume,
            TradeCount = k.TradeCount
        };

        public static BinanceAggregatedTrade AggregatedTrade(StandInTrade t) => new()
        {
            Id = t.Id,
            Price = t.Price,
            Quantity = t.Quantity,
            TradeTime = t.Time,
            BuyerIsMaker = t.TakerSide == StandInSide.Sell
        };

        public static T SpotOrder<T>(StandInOrder o) where T : BinanceOrderBase, new() => new()
        {
            Id = o.Id,
            Symbol = o.Symbol,
            ClientOrderId = o.ClientOrderId ?? string.Empty,
            Price = o.Price ?? 0,
            Quantity = o.Quantity,
            QuantityFilled = o.QuantityFilled,
            QuoteQuantityFilled = o.QuoteQuantityFilled,
            StopPrice = o.StopPrice,
            Status = Status(o.Status),
            TimeInForce = TimeInForce(o.TimeInForce),
            Type = SpotType(o),
            Side = Side(o.Side),
            CreateTime = o.CreateTime
        };

        /// <summary>
        /// Working type is never set and keeps its enum default, while Binance reports whether a
        /// stop triggers on mark or contract price.
        /// </summary>
        public static BinanceUsdFuturesOrder FuturesOrder(StandInOrder o) => new()
        {
            Id = o.Id,
            Symbol = o.Symbol,
            ClientOrderId = o.ClientOrderId ?? string.Empty,
            Price = o.Price ?? 0,
            AveragePrice = o.AveragePrice,
            Quantity = o.Quantity,
            QuantityFilled = o.QuantityFilled,
            StopPrice = o.StopPrice,
            ActivatePrice = o.ActivationPrice,
            CallbackRate = o.CallbackRate,
            ReduceOnly = o.ReduceOnly,
            ClosePosition = o.ClosePosition,
            Side = Side(o.Side),
            PositionSide = PositionSide(o.PositionSide),
            Status = Status(o.Status),
            Type = FuturesType(o),
            TimeInForce = TimeInForce(o.TimeInForce),
            CreateTime = o.CreateTime,
            UpdateTime = o.UpdateTime
        };

        public static BinanceFuturesConditionalOrder ConditionalOrder(StandInOrder o) => new()
        {
            Id = o.Id,
            Symbol = o.Symbol,
            ClientOrderId = o.ClientOrderId,
            Price = o.Price ?? 0,
            Quantity = o.Quantity,
            TriggerPrice = o.StopPrice,
            ActivatePrice = o.ActivationPrice,
            CallbackRate = o.CallbackRate,
            ReduceOnly = o.ReduceOnly,
            ClosePosition = o.ClosePosition,
            Side = Side(o.Side),
            PositionSide = PositionSide(o.PositionSide),
            Status = AlgoStatus(o.Status),
            Type = FuturesType(o),
            TimeInForce = TimeInForce(o.TimeInForce),
            CreateTime = o.CreateTime,
            UpdateTime = o.UpdateTime
        };

        /// <summary>
        /// Margin type is always reported as cross here, while Binance reports isolated positions
        /// as isolated. Liquidation price is never filled, so it stays zero.
        /// </summary>
        public static BinancePositionDetailsUsdt Position(StandInPosition p) => new()
        {
            Symbol = p.Symbol,
            PositionSide = PositionSide(p.PositionSide),
            Quantity = p.Quantity,
            EntryPrice = p.EntryPrice,
            MarkPrice = p.MarkPrice,
            UnrealizedPnl = p.UnrealizedPnl,
            Leverage = p.Leverage,
            MarginType = FuturesMarginType.Cross,
            UpdateTime = p.UpdateTime
        };
    }
}
