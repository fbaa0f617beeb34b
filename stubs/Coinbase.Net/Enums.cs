// Stand-in for Coinbase.Net (not served here): the Coinbase enums with the members the project names.
namespace Coinbase.Net.Enums
{
    public enum OrderSide
    {
        Buy,
        Sell
    }

    public enum SymbolStatus
    {
        Online,
        Offline,
        Internal,
        Disabled,
        Delisted
    }

    /// <summary>Kline intervals of the REST API.</summary>
    public enum KlineInterval
    {
        OneMinute,
        FiveMinutes,
        FifteenMinutes,
        ThirtyMinutes,
        OneHour,
        TwoHour,
        SixHour,
        OneDay
    }

    /// <summary>Candle intervals as the exchange names them.</summary>
    public enum CandlestickInterval
    {
        OneMinute,
        FiveMinutes,
        FifteenMinutes,
        ThirtyMinutes,
        OneHour,
        TwoHours,
        SixHours,
        OneDay
    }
}
