namespace JalbeDex.Presentation.Controls.OrderBook;

/// <summary>
/// Texts and formats of the order book renderers and processor.
/// </summary>
internal static class LocalizationStrings
{
    /// <summary>Shown in place of the biggest quantity when no row holds one.</summary>
    public static string NRMP_TableEntry => "-";
    /// <summary>The ruler's text while a side of the book is not known yet.</summary>
    public static string CommonWpfPlot_TextPoorness => "-";
    public static string CommonWpfPlot_TextPercent => "%";

    internal static class Formats
    {
        public static string FundingRateFormat => "0.####";
    }

    internal static class Symbols
    {
        public static string Percent => "%";
    }

    internal static class TimeParts
    {
        public static string ClockNumberFormat => "00";
        public static string ClockSeparator => ":";
        public static string DayShort => "d";
        public static string HourShort => "h";
        public static string MinuteShort => "m";
    }
}
