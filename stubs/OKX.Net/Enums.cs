// Stand-in for OKX.Net (not served here): the OKX enums with the members the project uses. KlineInterval carries its length in
// seconds, which the stand-in clients turn into the candle length of the stand-in exchange.
namespace OKX.Net.Enums
{
    public enum InstrumentType
    {
        Spot,
        Margin,
        Swap,
        Futures,
        Option
    }

    public enum InstrumentState
    {
        Live,
        Suspend,
        PreOpen,
        Preopen = PreOpen,
        Settlement,
        Expired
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
        TwelveHours = 43200,
        OneDay = 86400,
        OneWeek = 604800,
        OneMonth = 2592000
    }

    public enum OrderSide
    {
        Buy,
        Sell
    }

    public enum OrderType
    {
        Market,
        Limit,
        PostOnly,
        FillOrKill,
        ImmediateOrCancel,
        OptimalLimitOrder,
        MarketMakerProtection,
        MarketMakerProtectionAndPostOnly,
        Elp
    }

    public enum OrderStatus
    {
        New,
        Live,
        PartiallyFilled,
        Filled,
        Canceled,
        MovingInEffect,
        MovingInEffect2
    }

    public enum AlgoOrderType
    {
        Conditional
    }

    public enum AlgoOrderState
    {
        Live,
        Pause,
        PartiallyEffective,
        Effective,
        Canceled,
        OrderFailed
    }

    public enum AlgoPriceType
    {
        Last,
        Index,
        Mark
    }

    public enum MarginMode
    {
        Cross,
        Isolated
    }

    public enum PositionSide
    {
        Net,
        Long,
        Short
    }

    /// <summary>How a trade history request pages: by trade id or by time.</summary>
    public enum TradeHistoryPaginationType
    {
        TradeId,
        Timestamp
    }

    public enum TradeMode
    {
        Cash,
        Cross,
        Isolated
    }
}
