/*
 * Turns trade ticks into evenly spaced candles. ConvertToTimeSpan parses an interval string, and
 * Floor snaps each trade time to the start of its bucket. AggregateTradesToKlines groups the
 * trades into per-bucket builders, then fills empty buckets so the output has no gaps.
 */
using JalbeDex.ApplicationCore.Primitives.Models;
using JalbeDex.DataAccessLayer.Services.CryptoServices.Chart.Base;

namespace JalbeDex.DataAccessLayer.Services.CryptoServices.Chart;

public static class ChartServiceUtilities
{
    /// <summary>
    /// Case-insensitive, so lookups match interval names in any letter case.
    /// </summary>
    public static readonly HashSet<string> SecondIntervals = new(StringComparer.OrdinalIgnoreCase)
    {
        KlineInterval.OneSecond.ToString(), KlineInterval.FiveSeconds.ToString(),
        KlineInterval.FifteenSeconds.ToString(), KlineInterval.ThirtySeconds.ToString(),
        KlineInterval.FourtyFiveSeconds.ToString()
    };

    public static readonly HashSet<string> ExcludedTimeRemainingIntervals = new(StringComparer.OrdinalIgnoreCase)
    {
        KlineInterval.OneSecond.ToString(), KlineInterval.FiveSeconds.ToString(),
        KlineInterval.FifteenSeconds.ToString()
    };

    /// <summary>
    /// Integer division of ticks drops the remainder, so 12:00:07.3 with a 5 s step gives 12:00:05,
    /// and the result is always marked UTC; a zero step throws DivideByZeroException.
    /// </summary>
    public static DateTime Floor(DateTime ts, TimeSpan step) =>
        new(ts.Ticks / step.Ticks * step.Ticks, DateTimeKind.Utc);

    /// <summary>
    /// The last character is the unit and the rest is parsed as an integer: "15m" is 15 minutes,
    /// "1M" is 30 days, and an unknown letter falls back to minutes. An empty string or a
    /// non-numeric prefix throws.
    /// </summary>
    public static TimeSpan ConvertToTimeSpan(string interval)
    {
        string numberPart = interval[..^1];
        char suffix = interval[^1];
        int value = int.Parse(numberPart);

        return suffix switch
        {
            's' => TimeSpan.FromSeconds(value),
            'm' => TimeSpan.FromMinutes(value),
            'h' => TimeSpan.FromHours(value),
            'd' => TimeSpan.FromDays(value),
            'w' => TimeSpan.FromDays(value * 7),
            'M' => TimeSpan.FromDays(30 * value),
            _ => TimeSpan.FromMinutes(value)
        };
    }

    /// <summary>
    /// Runs as a lazy iterator, so nothing happens until the result is enumerated. It then yields
    /// one tuple per interval, in time order, from the first occupied bucket to the last.
    /// </summary>
    public static IEnumerable<(DateTime Timestamp, TimeSpan Span, double Open, double High,
        double Low, double Close, double Volume, double QuoteTurnover)> AggregateTradesToKlines(
        IEnumerable<AggTradeCandle> trades, TimeSpan interval)
    {
        // Sort input trades
        var parsedTrades = trades
            .OrderBy(t => t.TradeTime)
            .ToList();

        // Also keeps First and Last below from throwing on an empty dictionary.
        if (parsedTrades.Count == 0)
            yield break;

        // Sorted dictionary to maintain chronological candle builds
        var candleBuilders = new SortedDictionary<DateTime, SecondCandleAggregator.CandleBuilder>();

        // Aggregate each trade into its respective time-floor builder
        foreach (var trade in parsedTrades)
        {
            var tradeTimeUtc = DateTime.SpecifyKind(trade.TradeTime, DateTimeKind.Utc);
            var tradeTimeFloored = Floor(tradeTimeUtc, interval);

            // Get existing candle builder or create a new one at this interval mark
            if (!candleBuilders.TryGetValue(tradeTimeFloored, out var builder))
            {
                builder = new SecondCandleAggregator.CandleBuilder(tradeTimeFloored, interval);
                candleBuilders[tradeTimeFloored] = builder;
            }

            // Apply trade using the original tick time tradeTimeUtc
            builder.Apply((decimal)trade.Price, (decimal)trade.Qty, tradeTimeUtc);
        }

        // Backfill missing gap candles
        var firstTimestamp = candleBuilders.Keys.First();
        var lastTimestamp = candleBuilders.Keys.Last();

        double lastClose = (double)candleBuilders[firstTimestamp].Close;
        DateTime currentFill = firstTimestamp;

        // Every key is a multiple of the interval in ticks, so stepping from the first key lands
        // exactly on each filled bucket and on each empty one between them.
        while (currentFill <= lastTimestamp)
        {
            // An empty bucket gets a builder fed the previous close with zero quantity. For
            // example, buckets at :00 and :10 with a 5 s interval produce a filler candle at :05.
            if (!candleBuilders.TryGetValue(currentFill, out var existing))
            {
                // Zero volume gap fill candle
                var gapBuilder = new SecondCandleAggregator.CandleBuilder(currentFill, interval);
                // Pass 0 volume and 0 turnover updates to ensure clean gap state
                gapBuilder.Apply((decimal)lastClose, 0m, currentFill);
                existing = gapBuilder;
            }

            // Carries this candle's close forward as the price for the next gap.
            lastClose = (double)existing.Close;

            yield return (existing.Start, existing.Span, existing.Open, existing.High, existing.Low, 
                         existing.Close, existing.Volume, existing.QuoteTurnover);

            currentFill += interval;
        }
    }
}
