// Stand-in for BitMart.Net (not served here): the BitMart enums with the members the project names.
namespace BitMart.Net.Enums
{
    public enum OrderSide
    {
        Buy,
        Sell
    }

    public enum SymbolStatus
    {
        Trading,
        PreTrade,
        Suspended,
        Delisted
    }

    public enum ContractStatus
    {
        Waiting,
        Trading,
        Settling,
        Suspended,
        Closed,
        Delisted
    }

    public enum ContractType
    {
        Perpetual,
        Futures
    }

    public enum KlineInterval
    {
        OneMinute,
        FiveMinutes,
        FifteenMinutes,
        ThirtyMinutes,
        OneHour,
        TwoHours,
        FourHours,
        OneDay,
        OneWeek,
        OneMonth
    }

    public enum KlineStreamInterval
    {
        OneMinute,
        FiveMinutes,
        FifteenMinutes,
        ThirtyMinutes,
        OneHour,
        TwoHours,
        FourHours,
        OneDay,
        OneWeek,
        OneMonth
    }

    public enum FuturesKlineInterval
    {
        OneMinute,
        FiveMinutes,
        FifteenMinutes,
        ThirtyMinutes,
        OneHour,
        TwoHours,
        FourHours,
        OneDay,
        OneWeek
    }

    public enum FuturesStreamKlineInterval
    {
        OneMinute,
        FiveMinutes,
        FifteenMinutes,
        ThirtyMinutes,
        OneHour,
        TwoHours,
        FourHours,
        OneDay,
        OneWeek
    }
}
