// Stand-in for HyperLiquid.Net (not served here): maps the stand-in exchange's records and the HyperLiquid enums and models onto each
// other.
using CryptoExchange.Net.StandIn;
using HyperLiquid.Net.Enums;
using HyperLiquid.Net.Objects.Models;

namespace HyperLiquid.Net.Objects
{
    internal static class HyperLiquidMap
    {
        public static StandInSide Side(OrderSide side) => side == OrderSide.Buy ? StandInSide.Buy : StandInSide.Sell;

        public static OrderSide Side(StandInSide side) => side == StandInSide.Buy ? OrderSide.Buy : OrderSide.Sell;

        public static StandInOrderType Type(OrderType type) => type switch
        {
            OrderType.Market => StandInOrderType.Market,
            OrderType.StopMarket => StandInOrderType.StopMarket,
            OrderType.StopLimit => StandInOrderType.StopLimit,
            OrderType.TakeProfitMarket => StandInOrderType.TakeProfitMarket,
            OrderType.TakeProfitLimit => StandInOrderType.TakeProfitLimit,
            _ => StandInOrderType.Limit
        };

        public static OrderType Type(StandInOrderType type) => type switch
        {
            StandInOrderType.Market or StandInOrderType.TrailingStopMarket => OrderType.Market,
            StandInOrderType.StopMarket => OrderType.StopMarket,
            StandInOrderType.StopLimit => OrderType.StopLimit,
            StandInOrderType.TakeProfitMarket => OrderType.TakeProfitMarket,
            StandInOrderType.TakeProfitLimit => OrderType.TakeProfitLimit,
            _ => OrderType.Limit
        };

        public static bool IsTrigger(StandInOrderType type)
            => type is StandInOrderType.StopMarket or StandInOrderType.StopLimit or StandInOrderType.TakeProfitMarket or StandInOrderType.TakeProfitLimit;

        /// <summary>Time in force of the order in the stand-in exchange; a trigger order rests until triggered whatever it asks for.</summary>
        public static StandInTimeInForce TimeInForce(TimeInForce? timeInForce, OrderType type) => type switch
        {
            OrderType.StopMarket or OrderType.StopLimit or OrderType.TakeProfitMarket or OrderType.TakeProfitLimit => StandInTimeInForce.GoodTillCanceled,
            _ => timeInForce switch
            {
                Enums.TimeInForce.ImmediateOrCancel => StandInTimeInForce.ImmediateOrCancel,
                Enums.TimeInForce.PostOnly => StandInTimeInForce.PostOnly,
                _ => StandInTimeInForce.GoodTillCanceled
            }
        };

        public static OrderStatus Status(StandInOrder order) => order.Status switch
        {
            StandInOrderStatus.Filled => OrderStatus.Filled,
            StandInOrderStatus.Canceled => OrderStatus.Canceled,
            StandInOrderStatus.Rejected => OrderStatus.Rejected,
            StandInOrderStatus.Expired => OrderStatus.IocCanceled,
            _ => order.Triggered && IsTrigger(order.Type) ? OrderStatus.Triggered : OrderStatus.Open
        };

        public static HyperLiquidOpenOrder OpenOrder(StandInOrder o, SymbolType symbolType) => new()
        {
            OrderId = o.Id,
            Symbol = o.Symbol,
            SymbolType = symbolType,
            OrderSide = Side(o.Side),
            Price = o.Price ?? 0,
            Quantity = o.Quantity,
            QuantityRemaining = o.Quantity - o.QuantityFilled,
            Timestamp = o.CreateTime
        };

        public static HyperLiquidOrder Order(StandInOrder o, SymbolType symbolType) => new()
        {
            OrderId = o.Id,
            Symbol = o.Symbol,
            SymbolType = symbolType,
            OrderSide = Side(o.Side),
            OrderType = Type(o.Type),
            Price = o.Status == StandInOrderStatus.Filled ? o.AveragePrice : o.Price ?? 0,
            Quantity = o.Quantity,
            QuantityRemaining = o.Quantity - o.QuantityFilled,
            Timestamp = o.CreateTime,
            ReduceOnly = o.ReduceOnly,
            IsTrigger = IsTrigger(o.Type),
            IsPositionTpSl = IsTrigger(o.Type) && o.ReduceOnly,
            TriggerPrice = o.StopPrice
        };

        public static HyperLiquidOrderResult Result(StandInOrder o) => new()
        {
            OrderId = o.Id,
            Status = Status(o),
            FilledQuantity = o.QuantityFilled,
            AveragePrice = o.QuantityFilled > 0 ? o.AveragePrice : null
        };

        public static HyperLiquidKline Kline(StandInKline k) => new()
        {
            Symbol = k.Symbol,
            OpenTime = k.OpenTime,
            CloseTime = k.CloseTime,
            OpenPrice = k.OpenPrice,
            HighPrice = k.HighPrice,
            LowPrice = k.LowPrice,
            ClosePrice = k.ClosePrice,
            Volume = k.Volume,
            TradeCount = k.TradeCount
        };

        public static HyperLiquidTrade Trade(StandInTrade t) => new()
        {
            TradeId = t.Id,
            Symbol = t.Symbol,
            Side = Side(t.TakerSide),
            Price = t.Price,
            Quantity = t.Quantity,
            Timestamp = t.Time
        };

        public static T Ticker<T>(StandInTicker t) where T : HyperLiquidTicker, new() => new()
        {
            // The mark price here is the last trade price; HyperLiquid derives its mark price
            // separately from the last trade.
            Symbol = t.Symbol,
            MarkPrice = t.LastPrice,
            MidPrice = t.BestBid != null && t.BestAsk != null ? (t.BestBid.Price + t.BestAsk.Price) / 2 : t.LastPrice,
            PreviousDayPrice = t.OpenPrice,
            BaseVolume = t.Volume,
            NotionalVolume = t.QuoteVolume,
            DayPriceChange = t.PriceChange,
            PriceChange24H = t.PriceChangePercent,
            HighPrice24H = t.HighPrice,
            LowPrice24H = t.LowPrice,
            Volume24H = t.Volume,
            UsdVolume24H = t.QuoteVolume
        };

        /// <summary>
        /// In this stub, a month is a fixed 30 days and an unlisted interval falls back to one
        /// minute; HyperLiquid's monthly candles follow calendar months.
        /// </summary>
        public static TimeSpan Interval(KlineInterval interval) => interval switch
        {
            KlineInterval.ThreeMinutes => TimeSpan.FromMinutes(3),
            KlineInterval.FiveMinutes => TimeSpan.FromMinutes(5),
            KlineInterval.FifteenMinutes => TimeSpan.FromMinutes(15),
            KlineInterval.ThirtyMinutes => TimeSpan.FromMinutes(30),
            KlineInterval.OneHour => TimeSpan.FromHours(1),
            KlineInterval.TwoHours => TimeSpan.FromHours(2),
            KlineInterval.FourHours => TimeSpan.FromHours(4),
            KlineInterval.EightHours => TimeSpan.FromHours(8),
            KlineInterval.TwelveHours => TimeSpan.FromHours(12),
            KlineInterval.OneDay => TimeSpan.FromDays(1),
            KlineInterval.ThreeDays => TimeSpan.FromDays(3),
            KlineInterval.OneWeek => TimeSpan.FromDays(7),
            KlineInterval.OneMonth => TimeSpan.FromDays(30),
            _ => TimeSpan.FromMinutes(1)
        };

        /// <summary>The futures account as it stands: margin over the market's balances and every open position.</summary>
        public static HyperLiquidPositionUpdateData Account(StandInMarket futures)
        {
            var positions = futures.Positions();
            var raw = futures.Balances.Sum(b => b.Total);
            var marginUsed = positions.Sum(p => Math.Abs(p.Quantity) * p.EntryPrice / Math.Max(p.Leverage, 1));
            // In this stub, every position is reported as cross margin, with margin used taken as
            // |quantity| × entry price / leverage (2 at 100 with leverage 5 uses 40); HyperLiquid
            // also reports isolated positions and their own margin.
            return new HyperLiquidPositionUpdateData
            {
                MarginSummary = new HyperLiquidMarginSummary
                {
                    TotalRawUsd = raw,
                    AccountValue = raw + positions.Sum(p => p.UnrealizedPnl),
                    TotalMarginUsed = marginUsed
                },
                Withdrawable = Math.Max(raw + Math.Min(positions.Sum(p => p.UnrealizedPnl), 0) - marginUsed, 0),
                AssetPositions = positions.Select(p => new HyperLiquidPosition
                {
                    Position = new HyperLiquidPositionInfo
                    {
                        Symbol = p.Symbol,
                        PositionQuantity = p.Quantity,
                        AverageEntryPrice = p.EntryPrice,
                        UnrealizedPnl = p.UnrealizedPnl,
                        Leverage = new HyperLiquidLeverage { Value = p.Leverage, MarginType = MarginType.Cross }
                    }
                }).ToArray()
            };
        }

        public static HyperLiquidBalance[] Balances(StandInMarket spot)
            => spot.Balances.Select(b => new HyperLiquidBalance { Asset = b.Asset, Total = b.Total, Hold = b.Total - b.Available }).ToArray();

    }
}
