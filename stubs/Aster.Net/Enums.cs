// Stand-in for Aster.Net (not served here): the Aster enums with the members the project names (and those the stand-in exchange
// answers with).
namespace Aster.Net.Enums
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
        Stop,
        StopMarket,
        TakeProfit,
        TakeProfitMarket,
        TrailingStopMarket,
        Liquidation
    }

    public enum OrderStatus
    {
        New,
        PartiallyFilled,
        Filled,
        Canceled,
        Rejected,
        Expired,
        Insurance,
        Adl,
        TriggerFailed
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

    public enum MarginType
    {
        Cross,
        Isolated
    }

    public enum TimeInForce
    {
        GoodTillCanceled,
        ImmediateOrCancel,
        FillOrKill,
        Hidden
    }

    public enum WorkingType
    {
        Mark,
        Contract
    }

    public enum ContractType
    {
        Perpetual
    }

    public enum AccountUpdateReason
    {
        Deposit,
        Withdraw,
        Order,
        FundingFee,
        MarginTypeChange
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
        Closed,
        PreDelivering,
        Delivering,
        PreSettle,
        Settling,
        Delisted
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
        SixHours,
        EightHours,
        TwelveHours,
        OneDay,
        ThreeDays,
        OneWeek,
        OneMonth
    }
}
