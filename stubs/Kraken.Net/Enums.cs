// Stand-in for Kraken.Net (not served here): the Kraken enums with the members the project names. Two spellings the project uses for
// one status are declared as aliases of it.
namespace Kraken.Net.Enums
{
    public enum OrderSide
    {
        Buy,
        Sell
    }

    public enum SymbolStatus
    {
        Online,
        CancelOnly,
        PostOnly,
        LimitOnly,
        ReduceOnly,
        Delisted,
        Maintenance,
        WorkInProgress,
        AuctionHalt,
        Glfdisabled,
        PostOnlyMaker,
        ReduceonlyMaker,
        PrelaunchTrading,
        Trading = Online,
        Reduceonly = ReduceOnly
    }

    public enum SymbolType
    {
        FlexibleFutures,
        FX
    }

    public enum TickType
    {
        Trade,
        Mark,
        Spot
    }

    public enum KlineInterval
    {
        OneMinute,
        FiveMinutes,
        FifteenMinutes,
        ThirtyMinutes,
        OneHour,
        FourHours,
        OneDay,
        OneWeek,
        FifteenDays
    }

    public enum FuturesKlineInterval
    {
        OneMinute,
        FiveMinutes,
        FifteenMinutes,
        ThirtyMinutes,
        OneHour,
        FourHours,
        TwelveHours,
        OneDay,
        OneWeek
    }
}
