namespace JalbeDex.ApplicationCore.Primitives.IntervalConverter;

/// <summary>
/// Second-based chart interval codes, as Interval.Value holds them ("1s" … "45s").
/// </summary>
internal static class KlineInterval
{
    public const string OneSecond = "1s";
    public const string FiveSeconds = "5s";
    public const string FifteenSeconds = "15s";
    public const string ThirtySeconds = "30s";
    public const string FourtyFiveSeconds = "45s";
}
