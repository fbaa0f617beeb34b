namespace JalbeDex.DataAccessLayer;

// Interval codes as the chart passes them (Interval.Value): "1m" is one minute, "1M" one month.

public static class ChartTimeIntervals
{
    /// <summary>
    /// "1m" and "1M" differ only in case, so comparisons on these codes must be ordinal and case
    /// sensitive.
    /// </summary>
    public const string OneMinute = "1m";
    public const string ThreeMinutes = "3m";
    public const string FiveMinutes = "5m";
    public const string FifteenMinutes = "15m";
    public const string ThirtyMinutes = "30m";
    public const string OneHour = "1h";
    public const string TwoHours = "2h";
    public const string FourHours = "4h";
    public const string SixHours = "6h";
    public const string EightHours = "8h";
    public const string TwelveHours = "12h";
    public const string OneDay = "1d";
    public const string OneWeek = "1w";
    public const string OneMonth = "1M";
}

/// <summary>
/// These are aliases for the shared codes, but there is no eight-hour entry, so this set has one
/// value fewer than ChartTimeIntervals.
/// </summary>
public static class JalbeDexConst
{
    public static class Interval
    {
        public const string m1 = ChartTimeIntervals.OneMinute;
        public const string m3 = ChartTimeIntervals.ThreeMinutes;
        public const string m5 = ChartTimeIntervals.FiveMinutes;
        public const string m15 = ChartTimeIntervals.FifteenMinutes;
        public const string m30 = ChartTimeIntervals.ThirtyMinutes;
        public const string h1 = ChartTimeIntervals.OneHour;
        public const string h2 = ChartTimeIntervals.TwoHours;
        public const string h4 = ChartTimeIntervals.FourHours;
        public const string h6 = ChartTimeIntervals.SixHours;
        public const string h12 = ChartTimeIntervals.TwelveHours;
        public const string d1 = ChartTimeIntervals.OneDay;
        public const string w1 = ChartTimeIntervals.OneWeek;
        public const string M1 = ChartTimeIntervals.OneMonth;
    }
}

/// <summary>
/// Week2 is the only code here not taken from ChartTimeIntervals, and the three-minute, six-hour
/// and eight-hour codes are absent.
/// </summary>
public static class SupportedKlineIntervals
{
    public const string Min1 = ChartTimeIntervals.OneMinute;
    public const string Min5 = ChartTimeIntervals.FiveMinutes;
    public const string Min15 = ChartTimeIntervals.FifteenMinutes;
    public const string Min30 = ChartTimeIntervals.ThirtyMinutes;
    public const string Hour1 = ChartTimeIntervals.OneHour;
    public const string Hour2 = ChartTimeIntervals.TwoHours;
    public const string Hour4 = ChartTimeIntervals.FourHours;
    public const string Hour12 = ChartTimeIntervals.TwelveHours;
    /// <summary>
    /// Hour24 maps to the one-day code "1d", never to a "24h" code.
    /// </summary>
    public const string Hour24 = ChartTimeIntervals.OneDay;
    public const string Week1 = ChartTimeIntervals.OneWeek;
    public const string Week2 = "2w";
    public const string Month1 = ChartTimeIntervals.OneMonth;
}

/// <summary>
/// Interval1s is the only sub-minute code, and Interval60m carries the one-hour code "1h", not
/// "60m".
/// </summary>
public static class ChartConstants
{
    public const string Interval1s = "1s";
    public const string Interval1m = ChartTimeIntervals.OneMinute;
    public const string Interval3m = ChartTimeIntervals.ThreeMinutes;
    public const string Interval5m = ChartTimeIntervals.FiveMinutes;
    public const string Interval15m = ChartTimeIntervals.FifteenMinutes;
    public const string Interval30m = ChartTimeIntervals.ThirtyMinutes;
    public const string Interval60m = ChartTimeIntervals.OneHour;
    public const string Interval4h = ChartTimeIntervals.FourHours;
    public const string Interval1d = ChartTimeIntervals.OneDay;
    public const string Interval1w = ChartTimeIntervals.OneWeek;
    public const string Interval1M = ChartTimeIntervals.OneMonth;
}
