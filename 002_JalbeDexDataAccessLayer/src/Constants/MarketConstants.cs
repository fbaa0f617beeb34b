namespace JalbeDex.DataAccessLayer;

/// <summary>
/// Constants the 002 files read as Constants.X. Partial: the trading sub-services add their own nested tables beside these.
/// </summary>
public static partial class Constants
{
    public static class Currency
    {
        public const string Usdt = "USDT";
        public const string Bnb = "BNB";
        public const string Bx = "BX";
    }

    public static class ChartIntervals
    {
        public const string OneMinute = ChartTimeIntervals.OneMinute;
        public const string ThreeMinutes = ChartTimeIntervals.ThreeMinutes;
        public const string FiveMinutes = ChartTimeIntervals.FiveMinutes;
        public const string FifteenMinutes = ChartTimeIntervals.FifteenMinutes;
        public const string ThirtyMinutes = ChartTimeIntervals.ThirtyMinutes;
        public const string OneHour = ChartTimeIntervals.OneHour;
        public const string TwoHours = ChartTimeIntervals.TwoHours;
        public const string FourHours = ChartTimeIntervals.FourHours;
        public const string SixHours = ChartTimeIntervals.SixHours;
        public const string EightHours = ChartTimeIntervals.EightHours;
        public const string TwelveHours = ChartTimeIntervals.TwelveHours;
        public const string OneDay = ChartTimeIntervals.OneDay;
        public const string OneWeek = ChartTimeIntervals.OneWeek;
    }
}

/// <summary>Bitget and BitMart fee assets and their main stable coin.</summary>
public static class Consts
{
    public const string MainStableCoin = "USDT";
    public const string BgbAssetType = "BGB";
    public const string BmxAssetType = "BMX";
}

public static class MainStableCoins
{
    public const string USDT = "USDT";
}

public static class MarketConstants
{
    /// <summary>Between base and quote asset in a composed symbol.</summary>
    public const string Separator = "/";
}

/// <summary>OKX paths of the product server's heatmap route.</summary>
public static class ApiUrl
{
    public static class OKX_COMMON
    {
        public const string URL = "api/Heatmap";
        public const string PAIR = "Pair";
        public const string TIME_FORMAT = "yyyy-MM-ddTHH:mm:ss.fffZ";
    }
}

/// <summary>Referral codes and broker ids belong to outside accounts: they stay empty.</summary>
public static class EncodingConstants
{
    public const string BinanceRefCode = "";
    public const string BinanceFuturesRefCode = "";
    public const string BybitRefCode = "";
    public const string OkxRefCode = "";
    public const string KucoinRefCode = "";
    public const string OkxPrefix = "-";
    public const string CodeChars = "abcdefghijklmnopqrstuvwxyz0123456789";
}

public static class CryptoExchangeConsts
{
    public const string BLOFIN_BROKER_CODE = "";
}

public static class CommonExchangeProxyFailureReasons
{
    public const string NoProxy = "no proxy";
}
