// Stand-in for BloFin.Net (not served here): the BloFin enums with the members the project names. Two spellings the project uses for
// one value are declared as aliases of it.
namespace BloFin.Net.Enums
{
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
        FOK = FillOrKill,
        IOC = ImmediateOrCancel
    }

    public enum OrderStatus
    {
        Live,
        PartiallyFilled,
        Filled,
        Canceled
    }

    public enum TpSlOrderStatus
    {
        Live,
        Effective,
        Canceled,
        Failed,
        Cancelled = Canceled,
        OrderFailed = Failed
    }

    public enum PositionSide
    {
        Net,
        Long,
        Short
    }

    public enum MarginMode
    {
        Cross,
        Isolated
    }

    public enum ContractType
    {
        Linear,
        Inverse
    }

    public enum SymbolStatus
    {
        Live,
        Suspend,
        Preopen,
        Frozen,
        Test
    }

    public enum TriggerPriceType
    {
        Last,
        Index,
        Mark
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
