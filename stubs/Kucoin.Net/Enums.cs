// Stand-in for Kucoin.Net (not served here): the KuCoin enums with the members the project uses. Names the project uses for the same
// meaning (LimitStop/StopLimit, MarketStop/StopMarket, Up/GreaterThanOrEqual, Down/LessThanOrEqual) are one value. Interval enums
// carry their length in seconds.
namespace Kucoin.Net.Enums
{
    public enum OrderSide
    {
        Buy,
        Sell
    }

    public enum NewOrderType
    {
        Limit,
        Market
    }

    public enum OrderType
    {
        Limit,
        Market,
        Stop,
        StopLimit,
        LimitStop = StopLimit,
        StopMarket,
        MarketStop = StopMarket
    }

    /// <summary>Open (Active) or finished (Done).</summary>
    public enum OrderStatus
    {
        Active,
        Done
    }

    /// <summary>Where an order stands in its order updates.</summary>
    public enum ExtendedOrderStatus
    {
        New,
        Open,
        Match,
        Active,
        Done,
        Pending,
        Pass
    }

    public enum StopCondition
    {
        None,
        GreaterThanOrEqual,
        Up = GreaterThanOrEqual,
        LessThanOrEqual,
        Down = LessThanOrEqual
    }

    /// <summary>Whether a stop order fires on the price rising (Up) or falling (Down) to the stop price.</summary>
    public enum StopType
    {
        Up,
        Down
    }

    public enum StopPriceType
    {
        TradePrice,
        MarkPrice,
        IndexPrice
    }

    public enum StopOrderEvent
    {
        Open,
        Placed,
        Triggered,
        Execute,
        Done,
        Canceled,
        TriggerFailed
    }

    public enum FeeType
    {
        Maker,
        Taker
    }

    public enum FuturesMarginMode
    {
        Cross,
        Isolated
    }

    public enum PositionSide
    {
        Both,
        Long,
        Short
    }

    public enum TimeInForce
    {
        GoodTillCanceled,
        ImmediateOrCancel,
        FillOrKill
    }

    public enum TradeType
    {
        SpotTrade,
        MarginTrade
    }

    public enum AccountType
    {
        Main,
        Trade,
        Margin
    }

    public enum KlineInterval
    {
        OneMinute = 60,
        ThreeMinutes = 180,
        FiveMinutes = 300,
        FifteenMinutes = 900,
        ThirtyMinutes = 1800,
        OneHour = 3600,
        TwoHours = 7200,
        FourHours = 14400,
        SixHours = 21600,
        EightHours = 28800,
        TwelveHours = 43200,
        OneDay = 86400,
        OneWeek = 604800
    }

    public enum FuturesKlineInterval
    {
        OneMinute = 60,
        FiveMinutes = 300,
        FifteenMinutes = 900,
        ThirtyMinutes = 1800,
        OneHour = 3600,
        TwoHours = 7200,
        FourHours = 14400,
        EightHours = 28800,
        TwelveHours = 43200,
        OneDay = 86400,
        OneWeek = 604800
    }
}
