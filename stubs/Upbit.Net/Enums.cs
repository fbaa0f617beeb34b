// Stand-in for Upbit.Net (not served here): the Upbit enums with the members the project names.
namespace Upbit.Net.Enums
{
    public enum OrderSide
    {
        Buy,
        Sell
    }

    public enum SymbolStatus
    {
        Preview,
        Active,
        Live,
        Warning,
        Unlisted,
        Delisted,
        Expired
    }

    public enum KlineInterval
    {
        OneSecond,
        OneMinute,
        ThreeMinutes,
        FiveMinutes,
        FifteenMinutes,
        ThirtyMinutes,
        OneHour,
        FourHours,
        OneDay,
        OneWeek,
        OneMonth
    }
}
