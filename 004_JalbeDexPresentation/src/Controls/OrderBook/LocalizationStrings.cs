namespace JalbeDex.Presentation.Controls.OrderBook;

/// <summary>
/// String table of the order book renderers and processor. Its texts are held nowhere in the
/// sources, so each member is declared with no text behind it.
/// </summary>
internal static class LocalizationStrings
{
    public static string NRMP_TableEntry => string.Empty;
    public static string CommonWpfPlot_TextPoorness => string.Empty;
    public static string CommonWpfPlot_TextPercent => string.Empty;

    internal static class Formats
    {
        public static string FundingRateFormat => string.Empty;
    }

    internal static class Symbols
    {
        public static string Percent => string.Empty;
    }

    internal static class TimeParts
    {
        public static string ClockNumberFormat => string.Empty;
        public static string ClockSeparator => string.Empty;
        public static string DayShort => string.Empty;
        public static string HourShort => string.Empty;
        public static string MinuteShort => string.Empty;
    }
}
