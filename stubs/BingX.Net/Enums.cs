// Stand-in for BingX.Net (not served here): the BingX enums with the members the project names.
namespace BingX.Net.Enums
{
    public enum SymbolStatus
    {
        Offline,
        Online,
        PreOpen,
        Pause,
        Delisted,
        NotOnline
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
