// Stand-in for BloFin.Net (not served here): maps the stand-in exchange's records onto the BloFin models, and keeps which stand-in
// orders are BloFin trigger orders or TP/SL orders (a TP/SL order with both legs is two stand-in orders; when one fills the other is
// cancelled).
using System.Collections.Concurrent;
using BloFin.Net.Enums;
using BloFin.Net.Objects.Models;
using CryptoExchange.Net.Objects;
using CryptoExchange.Net.Objects.Errors;
using CryptoExchange.Net.StandIn;

namespace BloFin.Net.Objects
{
    internal enum BloFinOrderKind
    {
        Trigger,
        TpSl
    }

    /// <summary>
    /// A trigger or TP/SL leg: its kind, the TP/SL group it belongs to (null: its own order id, the id the caller sees) and whether it is
    /// the TP leg. Legs are known by the client order id they are placed with, so the first update of a placed leg is already told apart.
    /// </summary>
    internal sealed record BloFinAlgoLeg(BloFinOrderKind Kind, long? Group, bool TakeProfit, PositionSide PositionSide);

    internal static class BloFinAlgoOrders
    {
        private static readonly ConcurrentDictionary<string, BloFinAlgoLeg> _legs = new();
        private static readonly ConcurrentDictionary<StandInMarket, bool> _watched = new();

        /// <summary>Registers a leg about to be placed and returns the client order id to place it with.</summary>
        public static string Add(StandInMarket market, BloFinAlgoLeg leg)
        {
            if (_watched.TryAdd(market, true))
                market.OnOrder(o =>
                {
                    if (o.Status == StandInOrderStatus.Filled && Leg(o) is { Kind: BloFinOrderKind.TpSl } filled)
                        foreach (var sibling in market.OpenOrders(o.Symbol).Where(s => s.Id != o.Id && Group(s) == Group(o)))
                            market.CancelOrder(sibling.Symbol, sibling.Id);
                });
            var clientOrderId = $"blofin-{leg.Kind}-{Guid.NewGuid():N}";
            _legs[clientOrderId] = leg;
            return clientOrderId;
        }

        public static BloFinAlgoLeg? Leg(StandInOrder order) => order.ClientOrderId != null && _legs.TryGetValue(order.ClientOrderId, out var leg) ? leg : null;

        /// <summary>The id the caller knows the order by: the TP/SL group's for a TP/SL leg, else the order's own.</summary>
        public static long Group(StandInOrder order) => Leg(order)?.Group ?? order.Id;

        public static IEnumerable<StandInOrder> TpSlGroup(StandInMarket market, long group)
            => market.Orders().Where(o => Leg(o) is { Kind: BloFinOrderKind.TpSl } && Group(o) == group);
    }

    internal static class BloFinMap
    {
        public static StandInSide Side(OrderSide side) => side == OrderSide.Buy ? StandInSide.Buy : StandInSide.Sell;

        public static OrderSide Side(StandInSide side) => side == StandInSide.Buy ? OrderSide.Buy : OrderSide.Sell;

        public static string? PositionSide(PositionSide? side) => side is null or Enums.PositionSide.Net ? null : side.ToString();

        public static PositionSide PositionSide(string? side)
            => Enum.TryParse<PositionSide>(side, true, out var parsed) ? parsed : Enums.PositionSide.Net;

        public static OrderStatus Status(StandInOrderStatus status) => status switch
        {
            StandInOrderStatus.New => OrderStatus.Live,
            StandInOrderStatus.PartiallyFilled => OrderStatus.PartiallyFilled,
            StandInOrderStatus.Filled => OrderStatus.Filled,
            _ => OrderStatus.Canceled
        };

        public static TpSlOrderStatus AlgoStatus(StandInOrder order) => order.Status switch
        {
            StandInOrderStatus.Filled => TpSlOrderStatus.Effective,
            StandInOrderStatus.Rejected => TpSlOrderStatus.Failed,
            StandInOrderStatus.Canceled or StandInOrderStatus.Expired => TpSlOrderStatus.Canceled,
            _ => order.Triggered ? TpSlOrderStatus.Effective : TpSlOrderStatus.Live
        };

        public static OrderType Type(StandInOrder order) => order.Type switch
        {
            StandInOrderType.Market or StandInOrderType.StopMarket or StandInOrderType.TakeProfitMarket => OrderType.Market,
            _ => order.TimeInForce switch
            {
                StandInTimeInForce.PostOnly => OrderType.PostOnly,
                StandInTimeInForce.ImmediateOrCancel => OrderType.ImmediateOrCancel,
                StandInTimeInForce.FillOrKill => OrderType.FillOrKill,
                _ => OrderType.Limit
            }
        };

        /// <summary>
        /// The margin mode is always Cross in this stub, unlike the library, which reports the mode
        /// the exchange returns.
        /// </summary>
        public static BloFinOrder Order(StandInOrder o) => new()
        {
            OrderId = o.Id.ToString(),
            ClientOrderId = o.ClientOrderId,
            Symbol = o.Symbol,
            Side = Side(o.Side),
            OrderType = Type(o),
            Status = Status(o.Status),
            PositionSide = PositionSide(o.PositionSide),
            MarginMode = MarginMode.Cross,
            Price = o.Price,
            AveragePrice = o.QuantityFilled > 0 ? o.AveragePrice : null,
            Quantity = o.Quantity,
            QuantityFilled = o.QuantityFilled,
            Fee = o.LastFill?.Fee ?? 0,
            ReduceOnly = o.ReduceOnly,
            CreateTime = o.CreateTime,
            UpdateTime = o.UpdateTime
        };

        /// <summary>The regular order a triggered trigger or TP/SL order placed, known by its first fill: new, or as it stands.</summary>
        public static BloFinOrder Placed(StandInOrder o, StandInFill first, bool live = false)
        {
            var order = Order(o);
            order.OrderId = first.Id.ToString();
            order.ClientOrderId = null;
            order.CreateTime = first.Time;
            if (live)
                (order.Status, order.QuantityFilled, order.AveragePrice, order.Fee, order.UpdateTime) = (OrderStatus.Live, 0, null, 0, first.Time);
            return order;
        }

        public static BloFinAlgoOrder AlgoOrder(StandInOrder o) => new()
        {
            OrderId = o.Id.ToString(),
            Symbol = o.Symbol,
            Side = Side(o.Side),
            Status = AlgoStatus(o),
            Quantity = o.Quantity,
            TriggerPrice = o.StopPrice,
            OrderPrice = o.Price
        };

        /// <summary>A TP/SL order from its open legs (the first leg's id is the order's id).</summary>
        public static BloFinTpSlOrder TpSlOrder(long group, IReadOnlyList<StandInOrder> legs)
        {
            var tp = legs.FirstOrDefault(l => BloFinAlgoOrders.Leg(l)?.TakeProfit == true);
            var sl = legs.FirstOrDefault(l => BloFinAlgoOrders.Leg(l)?.TakeProfit == false);
            var first = legs[0];
            return new BloFinTpSlOrder
            {
                OrderId = group.ToString(),
                Symbol = first.Symbol,
                Side = Side(first.Side),
                PositionSide = BloFinAlgoOrders.Leg(first)!.PositionSide,
                Status = AlgoStatus(first),
                Quantity = first.Quantity,
                ReduceOnly = first.ReduceOnly,
                TpTriggerPrice = tp?.StopPrice,
                TpOrderPrice = tp?.Price,
                SlTriggerPrice = sl?.StopPrice,
                SlOrderPrice = sl?.Price
            };
        }

        public static BloFinAlgoOrderUpdate AlgoUpdate(StandInOrder o, BloFinAlgoLeg leg) => new()
        {
            AlgoOrderId = leg.Kind == BloFinOrderKind.Trigger ? o.Id.ToString() : null,
            TpslOrderId = leg.Kind == BloFinOrderKind.TpSl ? BloFinAlgoOrders.Group(o).ToString() : null,
            Symbol = o.Symbol,
            Side = Side(o.Side),
            Status = AlgoStatus(o),
            Quantity = o.Quantity,
            ReduceOnly = o.ReduceOnly,
            TriggerPrice = leg.Kind == BloFinOrderKind.Trigger ? o.StopPrice?.ToString(System.Globalization.CultureInfo.InvariantCulture) : null,
            TpTriggerPrice = leg.Kind == BloFinOrderKind.TpSl && leg.TakeProfit ? o.StopPrice : null,
            SlTriggerPrice = leg.Kind == BloFinOrderKind.TpSl && !leg.TakeProfit ? o.StopPrice : null
        };

        /// <summary>
        /// The margin mode is always Cross in this stub, unlike the library, which reports the mode
        /// the exchange returns.
        /// </summary>
        public static BloFinPosition Position(StandInPosition p) => new()
        {
            Symbol = p.Symbol,
            PositionSide = PositionSide(p.PositionSide),
            PositionSize = p.Quantity,
            AveragePrice = p.EntryPrice,
            MarkPrice = p.MarkPrice,
            UnrealizedPnl = p.UnrealizedPnl,
            Leverage = p.Leverage,
            MarginMode = MarginMode.Cross
        };

        public static BloFinFuturesBalances Balances(StandInMarket market)
        {
            var positions = market.Positions();
            var details = market.Balances.Select(b => new BloFinFuturesBalance
            {
                Asset = b.Asset,
                Balance = b.Total,
                Available = b.Available,
                UnrealizedPnl = positions.Where(p => string.Equals(p.MarginAsset, b.Asset, StringComparison.OrdinalIgnoreCase)).Sum(p => p.UnrealizedPnl)
            }).ToArray();
            return new BloFinFuturesBalances { TotalEquity = details.Sum(d => d.Balance + (d.UnrealizedPnl ?? 0)), Details = details };
        }

        public static BloFinKline Kline(StandInKline k) => new()
        {
            OpenTime = k.OpenTime, OpenPrice = k.OpenPrice, HighPrice = k.HighPrice, LowPrice = k.LowPrice, ClosePrice = k.ClosePrice,
            Volume = k.Volume, QuoteVolume = k.QuoteVolume
        };

        public static BloFinTrade Trade(StandInTrade t) => new()
        {
            TradeId = t.Id.ToString(), Symbol = t.Symbol, Side = Side(t.TakerSide), Price = t.Price, Quantity = t.Quantity, Timestamp = t.Time
        };

        public static TimeSpan Interval(KlineInterval interval) => interval switch
        {
            KlineInterval.ThreeMinutes => TimeSpan.FromMinutes(3),
            KlineInterval.FiveMinutes => TimeSpan.FromMinutes(5),
            KlineInterval.FifteenMinutes => TimeSpan.FromMinutes(15),
            KlineInterval.ThirtyMinutes => TimeSpan.FromMinutes(30),
            KlineInterval.OneHour => TimeSpan.FromHours(1),
            KlineInterval.TwoHours => TimeSpan.FromHours(2),
            KlineInterval.FourHours => TimeSpan.FromHours(4),
            KlineInterval.SixHours => TimeSpan.FromHours(6),
            KlineInterval.EightHours => TimeSpan.FromHours(8),
            KlineInterval.TwelveHours => TimeSpan.FromHours(12),
            KlineInterval.OneDay => TimeSpan.FromDays(1),
            KlineInterval.ThreeDays => TimeSpan.FromDays(3),
            KlineInterval.OneWeek => TimeSpan.FromDays(7),
            KlineInterval.OneMonth => TimeSpan.FromDays(30),
            _ => TimeSpan.FromMinutes(1)
        };

        public static Error UnknownOrder(string id) => new ServerError(-1, new ErrorInfo(ErrorType.UnknownOrder, false, $"Order {id} does not exist"));

    }
}
