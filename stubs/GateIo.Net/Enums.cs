// Stand-in for GateIo.Net (not served here): the Gate.io enums with the members the project uses. Names the project uses for the
// same meaning (GoodTillCancel/GoodTillCanceled, EqualOrHigher/GreaterThanOrEqual, ...) are one value. KlineInterval carries its
// length in seconds.
namespace GateIo.Net.Enums
{
    public enum OrderSide
    {
        NotSet,
        Buy,
        Sell
    }

    /// <summary>Which side of the position a futures order closes.</summary>
    public enum CloseSide
    {
        Buy,
        Sell,
        CloseLong,
        CloseShort
    }

    public enum ContractType
    {
        Spot,
        UsdtFutures,
        UsdTMargin
    }

    public enum SpotAccountType
    {
        Spot,
        Margin,
        CrossMargin,
        Unified
    }

    public enum NewOrderType
    {
        Limit,
        Market,
        StopLimit,
        StopMarket
    }

    public enum SpotOrderType
    {
        Limit,
        Market
    }

    public enum FuturesOrderType
    {
        Limit,
        Market
    }

    public enum OrderType
    {
        Limit,
        Market,
        LimitRepay,
        MarketRepay,
        LimitBorrow,
        MarketBorrow,
        LimitBorrowRepay
    }

    public enum OrderStatus
    {
        Open,
        Closed,
        Canceled,
        Cancelled = Canceled,
        Finished,
        Done,
        Confirmed,
        Queuing
    }

    public enum OrderFinishType
    {
        New,
        Open,
        Filled,
        Canceled,
        ImmediateOrCancel,
        Ioc = ImmediateOrCancel,
        PostOnlyCancel,
        Poc = PostOnlyCancel,
        SelfTradePrevention,
        Stp = SelfTradePrevention,
        FillOrKill,
        DepthNotEnough,
        LiquidateCanceled,
        TraderNotEnough,
        MarginNotEnough,
        Small,
        Liquidated,
        AutoDeleveraged,
        PositionClosed,
        ReduceOnly,
        ReduceOut,
        Succeeded,
        Failed,
        Expired,
        PriceProtectCancelled,
        Unknown
    }

    public enum TimeInForce
    {
        GoodTillCancel,
        GoodTillCanceled = GoodTillCancel,
        ImmediateOrCancel,
        PendingOrCancel,
        FillOrKill
    }

    public enum TriggerType
    {
        GreaterThanOrEqual,
        EqualOrHigher = GreaterThanOrEqual,
        LessThanOrEqual,
        EqualOrLower = LessThanOrEqual
    }

    public enum PriceType
    {
        LastPrice,
        MarkPrice,
        IndexPrice
    }

    public enum TriggerOrderStatus
    {
        Open,
        Canceled,
        Cancelled = Canceled,
        Finished,
        Failed,
        Expired
    }

    public enum FuturesTriggerOrderStatus
    {
        Open,
        Finished,
        Inactive,
        Invalid,
        Canceled,
        Failed
    }

    public enum TriggerOrderType
    {
        ClosePositionByProfit,
        ClosePositionByStopLoss,
        CloseLongOrder,
        CloseShortOrder,
        CloseLongPosition,
        CloseShortPosition,
        ReduceLongPosition,
        ReduceShortPosition
    }

    /// <summary>Single (one-way) or the long/short side of a dual-mode position.</summary>
    public enum PositionMode
    {
        Single,
        Both = Single,
        DualLong,
        Long = DualLong,
        DualShort,
        Short = DualShort
    }

    public enum PositionSide
    {
        Short,
        Long
    }

    public enum SymbolStatus
    {
        Tradable,
        Untradable,
        Buyable,
        Sellable,
        Trading,
        NotTrading
    }

    public enum KlineInterval
    {
        TenSeconds = 10,
        OneMinute = 60,
        FiveMinutes = 300,
        FifteenMinutes = 900,
        ThirtyMinutes = 1800,
        OneHour = 3600,
        FourHours = 14400,
        EightHours = 28800,
        OneDay = 86400
    }
}
