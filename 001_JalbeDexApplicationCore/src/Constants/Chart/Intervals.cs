namespace JalbeDex.ApplicationCore.Constants.Chart;

/// <summary>
/// Interval codes, as held by <c>Interval.Value</c>.
/// </summary>
public static class Intervals
{
    /// <summary>
    /// Each code is a count followed by a unit letter: m minutes, h hours, d days, w weeks.
    /// </summary>
    public const string Min1 = "1m";
    public const string Min5 = "5m";
    public const string Min15 = "15m";
    public const string Min30 = "30m";
    public const string Hour1 = "1h";
    public const string Hour4 = "4h";
    public const string Day1 = "1d";
    public const string Week1 = "1w";
}
