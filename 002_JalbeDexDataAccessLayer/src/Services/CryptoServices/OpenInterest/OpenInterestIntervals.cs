/*
 * Validates and normalizes open-interest interval strings, gives their durations and maps them to
 * Binance periods. Every public method runs its input through Normalize, so an unknown interval
 * throws instead of passing through. FloorToInterval turns a timestamp into its UTC bucket start.
 * WithBucket uses it to set a point's bucket.
 */
using Binance.Net.Enums;
using JalbeDex.ApplicationCore.Primitives.Models.OpenInterest;

namespace JalbeDex.DataAccessLayer.Services.CryptoServices.OpenInterest;

static class OpenInterestIntervals
{
    public const string Min1 = "1m";

    /// <summary>
    /// Trims and lowercases the input, so " 1H " becomes "1h". Throws ArgumentException for null or
    /// whitespace and ArgumentOutOfRangeException for any key outside the ten listed.
    /// </summary>
    public static string Normalize(string interval)
    {
        if (string.IsNullOrWhiteSpace(interval))
        {
            throw new ArgumentException("Open interest interval is required.", nameof(interval));
        }

        interval = interval.Trim().ToLowerInvariant();
        if (!_intervals.ContainsKey(interval))
        {
            throw new ArgumentOutOfRangeException(nameof(interval), interval, "Expected one of: 1m, 5m, 15m, 30m, 1h, 2h, 4h, 6h, 12h, 1d.");
        }

        return interval;
    }

    /// <summary>
    /// Throws for an invalid interval rather than returning false, because Normalize runs first.
    /// </summary>
    public static bool SupportsBinancePeriod(string interval) => _binancePeriods.ContainsKey(Normalize(interval));
    public static TimeSpan GetDuration(string interval) => _intervals[Normalize(interval)];

    /// <summary>
    /// Throws NotSupportedException for 1m, the only valid interval with no Binance period.
    /// </summary>
    public static PeriodInterval ToBinancePeriod(string interval)
    {
        interval = Normalize(interval);
        if (!_binancePeriods.TryGetValue(interval, out var period))
        {
            throw new NotSupportedException($"Binance open interest does not support the '{interval}' gateway bucket.");
        }

        return period;
    }

    /// <summary>
    /// Non-UTC input is converted with ToUniversalTime first. Flooring uses whole ticks counted
    /// from DateTime.MinValue, so 10:37 at 15m gives 10:30 and 1d gives UTC midnight.
    /// </summary>
    public static DateTime FloorToInterval(DateTime timestampUtc, string interval)
    {
        var duration = GetDuration(interval);
        var utc = timestampUtc.Kind == DateTimeKind.Utc ? timestampUtc : timestampUtc.ToUniversalTime();
        var ticks = duration.Ticks;
        return new DateTime(utc.Ticks - (utc.Ticks % ticks), DateTimeKind.Utc);
    }

    /// <summary>
    /// Returns a copy of the point with its bucket recomputed from TimestampUtc for the given
    /// interval.
    /// </summary>
    public static OpenInterestPoint WithBucket(OpenInterestPoint point, string interval)
    {
        var normalized = Normalize(interval);
        return point with { BucketTimestampUtc = FloorToInterval(point.TimestampUtc, normalized) };
    }

    static readonly IReadOnlyDictionary<string, TimeSpan> _intervals = new Dictionary<string, TimeSpan>(StringComparer.OrdinalIgnoreCase)
    {
        ["1m"] = TimeSpan.FromMinutes(1),
        ["5m"] = TimeSpan.FromMinutes(5),
        ["15m"] = TimeSpan.FromMinutes(15),
        ["30m"] = TimeSpan.FromMinutes(30),
        ["1h"] = TimeSpan.FromHours(1),
        ["2h"] = TimeSpan.FromHours(2),
        ["4h"] = TimeSpan.FromHours(4),
        ["6h"] = TimeSpan.FromHours(6),
        ["12h"] = TimeSpan.FromHours(12),
        ["1d"] = TimeSpan.FromDays(1)
    };

    /// <summary>
    /// Binance periods keyed by the same interval strings; 1m is the only interval without an
    /// entry.
    /// </summary>
    static readonly IReadOnlyDictionary<string, PeriodInterval> _binancePeriods = new Dictionary<string, PeriodInterval>(StringComparer.OrdinalIgnoreCase)
    {
        ["5m"] = PeriodInterval.FiveMinutes,
        ["15m"] = PeriodInterval.FifteenMinutes,
        ["30m"] = PeriodInterval.ThirtyMinutes,
        ["1h"] = PeriodInterval.OneHour,
        ["2h"] = PeriodInterval.TwoHour,
        ["4h"] = PeriodInterval.FourHour,
        ["6h"] = PeriodInterval.SixHour,
        ["12h"] = PeriodInterval.TwelveHour,
        ["1d"] = PeriodInterval.OneDay
    };
}
