// Stand-in for CryptoCom.Net (not served here): the Crypto.com enums with the members the project names.
namespace CryptoCom.Net.Enums
{
    public enum OrderSide
    {
        Buy,
        Sell
    }

    public enum SymbolType
    {
        Spot,
        Perpetual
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
        TwelveHours,
        OneDay,
        SevenDays,
        FourteenDays,
        OneMonth
    }
}
