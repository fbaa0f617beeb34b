// Stand-in for Binance.Net (not served here): the Binance enums with the members the project uses.
namespace Binance.Net.Enums
{
    public enum OrderSide
    {
        Buy,
        Sell
    }

    public enum SpotOrderType
    {
        Limit,
        Market,
        LimitMaker,
        StopLoss,
        StopLossLimit,
        StopLossMarket,
        TakeProfit,
        TakeProfitLimit,
        TakeProfitMarket,
        LimitMakerLimitWithLossLimit,
        LimitMakerStopLossLimit,
        LimitMakerTakeProfitLimit
    }

    public enum FuturesOrderType
    {
        Limit,
        Market,
        Stop,
        StopMarket,
        TakeProfit,
        TakeProfitMarket,
        TrailingStopMarket,
        Liquidation
    }

    public enum ConditionalOrderType
    {
        Stop,
        StopMarket,
        TakeProfit,
        TakeProfitMarket,
        TrailingStopMarket
    }

    public enum OrderStatus
    {
        PendingNew,
        New,
        PartiallyFilled,
        Filled,
        Canceled,
        PendingCancel,
        Rejected,
        Expired,
        Insurance,
        Adl,
        ExpiredInMatch
    }

    public enum AlgoOrderStatus
    {
        New,
        Triggering,
        Triggered,
        Finished,
        Canceled,
        Rejected,
        Expired
    }

    public enum ExecutionType
    {
        New,
        Canceled,
        Rejected,
        Trade,
        Expired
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
        FillOrKill,
        GoodTillExpiredOrCanceled
    }

    public enum WorkingType
    {
        Mark,
        Contract
    }

    public enum FuturesMarginType
    {
        Isolated,
        Cross
    }

    public enum ContractType
    {
        Unknown,
        Perpetual,
        CurrentQuarter,
        NextQuarter
    }

    public enum SymbolStatus
    {
        PreTrading,
        PendingTrading,
        Trading,
        PostTrading,
        EndOfDay,
        Halt,
        AuctionMatch,
        Break,
        Close,
        PreDelivering,
        Delivering,
        PreSettle,
        Settling
    }

    /// <summary>Why an account update was sent.</summary>
    public enum AccountUpdateReason
    {
        Deposit,
        Order
    }

    /// <summary>Candle intervals; the value is the length in seconds.</summary>
    public enum KlineInterval
    {
        OneSecond = 1,
        OneMinute = 60,
        ThreeMinutes = 180,
        FiveMinutes = 300,
        FifteenMinutes = 900,
        ThirtyMinutes = 1800,
        OneHour = 3600,
        TwoHour = 7200,
        FourHour = 14400,
        SixHour = 21600,
        EightHour = 28800,
        TwelveHour = 43200,
        OneDay = 86400,
        ThreeDay = 259200,
        OneWeek = 604800,
        OneMonth = 2592000
    }

    /// <summary>Statistics periods; the value is the length in seconds.</summary>
    public enum PeriodInterval
    {
        FiveMinutes = 300,
        FifteenMinutes = 900,
        ThirtyMinutes = 1800,
        OneHour = 3600,
        TwoHour = 7200,
        FourHour = 14400,
        SixHour = 21600,
        TwelveHour = 43200,
        OneDay = 86400
    }
}
