// Stand-in for Aster.Net (not served here): maps the stand-in exchange's records and the Aster enums onto each other, and keeps the
// listen keys the user data streams are opened with.
using System.Collections.Concurrent;
using Aster.Net.Enums;
using CryptoExchange.Net.StandIn;

namespace Aster.Net.Objects
{
    internal static class AsterMap
    {
        public static StandInSide Side(OrderSide side) => side == OrderSide.Buy ? StandInSide.Buy : StandInSide.Sell;

        public static OrderSide Side(StandInSide side) => side == StandInSide.Buy ? OrderSide.Buy : OrderSide.Sell;

        public static StandInOrderType Type(OrderType type) => type switch
        {
            OrderType.Market => StandInOrderType.Market,
            OrderType.Stop => StandInOrderType.StopLimit,
            OrderType.StopMarket => StandInOrderType.StopMarket,
            OrderType.TakeProfit => StandInOrderType.TakeProfitLimit,
            OrderType.TakeProfitMarket => StandInOrderType.TakeProfitMarket,
            OrderType.TrailingStopMarket => StandInOrderType.TrailingStopMarket,
            _ => StandInOrderType.Limit
        };

        public static OrderType Type(StandInOrderType type) => type switch
        {
            StandInOrderType.Market => OrderType.Market,
            StandInOrderType.StopLimit => OrderType.Stop,
            StandInOrderType.StopMarket => OrderType.StopMarket,
            StandInOrderType.TakeProfitLimit => OrderType.TakeProfit,
            StandInOrderType.TakeProfitMarket => OrderType.TakeProfitMarket,
            StandInOrderType.TrailingStopMarket => OrderType.TrailingStopMarket,
            _ => OrderType.Limit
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

        public static ExecutionType Execution(StandInOrder order) => order.Status switch
        {
            StandInOrderStatus.Canceled => ExecutionType.Canceled,
            StandInOrderStatus.Rejected => ExecutionType.Rejected,
            StandInOrderStatus.Expired => ExecutionType.Expired,
            _ => order.LastFill != null ? ExecutionType.Trade : ExecutionType.New
        };

        public static StandInTimeInForce TimeInForce(TimeInForce? timeInForce) => timeInForce switch
        {
            Enums.TimeInForce.ImmediateOrCancel => StandInTimeInForce.ImmediateOrCancel,
            Enums.TimeInForce.FillOrKill => StandInTimeInForce.FillOrKill,
            _ => StandInTimeInForce.GoodTillCanceled
        };

        public static string? PositionSide(PositionSide? side) => side is null or Enums.PositionSide.Both ? null : side.ToString();

        public static PositionSide PositionSide(string? side)
            => Enum.TryParse<PositionSide>(side, true, out var parsed) ? parsed : Enums.PositionSide.Both;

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

    }

    /// <summary>The listen keys handed out per market; a user data stream opens only with a key of its market.</summary>
    internal static class AsterListenKeys
    {
        /// <summary>
        /// Keys are never removed here, so a key stays valid for the life of the process; on the
        /// exchange a key lapses unless it is kept alive.
        /// </summary>
        private static readonly ConcurrentDictionary<string, StandInMarket> _keys = new();

        public static string Start(StandInMarket market)
        {
            var key = Guid.NewGuid().ToString("N");
            _keys[key] = market;
            return key;
        }

        public static bool IsValid(StandInMarket market, string? key) => key != null && _keys.TryGetValue(key, out var owner) && owner == market;
    }
}
