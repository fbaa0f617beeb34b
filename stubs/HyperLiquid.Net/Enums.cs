// Stand-in for HyperLiquid.Net (not served here): the HyperLiquid enums with the members the project names.
namespace HyperLiquid.Net.Enums
{
    public enum OrderSide
    {
        Buy,
        Sell
    }

    public enum OrderType
    {
        Limit,
        Market,
        StopLimit,
        StopMarket,
        TakeProfitLimit,
        TakeProfitMarket
    }

    public enum TimeInForce
    {
        GoodTillCanceled,
        ImmediateOrCancel,
        PostOnly
    }

    public enum TpSlType
    {
        TakeProfit,
        StopLoss
    }

    public enum MarginType
    {
        Cross,
        Isolated
    }

    public enum SymbolType
    {
        Spot,
        Futures
    }

    public enum OrderStatus
    {
        Open,
        Filled,
        Canceled,
        Triggered,
        Rejected,
        WaitingForFill,
        WaitingForTrigger,
        MarginCanceled,
        VaultWithdrawalCanceled,
        OpenInterestCapCanceled,
        SelfTradeCanceled,
        ReduceOnlyCanceled,
        SiblingFilledCanceled,
        DelistedCanceled,
        LiquidatedCanceled,
        LiquidationCanceled,
        ScheduledCancel,
        IocCanceled,
        TickRejected,
        MinTradeNtlRejected,
        MinTradeNotionalRejected,
        PerpMarginRejected,
        PerpMaxPositionRejected,
        ReduceOnlyRejected,
        BadAloPxRejected,
        BadAloPriceRejected,
        IocCancelRejected,
        BadTriggerPxRejected,
        BadTriggerPriceRejected,
        MarketOrderNoLiquidityRejected,
        PositionIncreaseAtOpenInterestCapRejected,
        PositionFlipAtOpenInterestCapRejected,
        TooAggressiveAtOpenInterestCapRejected,
        OpenInterestIncreaseRejected,
        InsufficientSpotBalanceRejected,
        InsufficientMarginRejected,
        OracleRejected
    }

    public enum KlineInterval
    {
        OneMinute,
        ThreeMinutes,
        FiveMinutes,
        FifteenMinutes,
        ThirtyMinutes,
        OneHour,
        TwoHours,
        FourHours,
        EightHours,
        TwelveHours,
        OneDay,
        ThreeDays,
        OneWeek,
        OneMonth
    }
}
