namespace f;

/// <summary>
/// Hidden string table that 004's files read; its members are declared with no text behind them.
/// </summary>
internal static class ua
{
    internal static string 걻() => string.Empty;
    internal static string 겖() => string.Empty;
    internal static string 겟겗() => string.Empty;
    internal static string 겟걀() => string.Empty;
    internal static string 겟건() => string.Empty;
    internal static string 겟걆() => string.Empty;
    internal static string 겟걪() => string.Empty;
    internal static string 걚걮() => string.Empty;
    internal static string 걚걎() => string.Empty;
    internal static string 걚걇() => string.Empty;
    internal static string 겟겎() => string.Empty;
    internal static string 겟겍() => string.Empty;
    internal static string 겟걔() => string.Empty;
    internal static string 겟걫() => string.Empty;
    internal static string 겟겏() => string.Empty;

    internal static class Common
    {
        internal static string OpenInterest => string.Empty;
        internal static string Loading => string.Empty;
    }

    internal static class Indicator
    {
        internal static string PaneOpenInterest => string.Empty;
        internal static string Error => string.Empty;
        internal static string UnknownError => string.Empty;
        internal static string TruncationSuffix => string.Empty;
    }

    internal static class OpenInterest
    {
        internal static string SuffixBillion => string.Empty;
        internal static string SuffixMillion => string.Empty;
        internal static string SuffixThousand => string.Empty;
        internal static string TimeframeM5 => string.Empty;
        internal static string TimeframeM15 => string.Empty;
        internal static string TimeframeM30 => string.Empty;
        internal static string TimeframeH1 => string.Empty;
        internal static string TimeframeH2 => string.Empty;
        internal static string TimeframeH4 => string.Empty;
        internal static string TimeframeH6 => string.Empty;
        internal static string TimeframeH12 => string.Empty;
        internal static string TimeframeD1 => string.Empty;
    }
}
