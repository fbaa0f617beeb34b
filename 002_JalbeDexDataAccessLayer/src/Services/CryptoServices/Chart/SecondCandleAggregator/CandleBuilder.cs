/*
 * Accumulates one candle's open, high, low, close, volume and price-times-quantity turnover from
 * successive trades within a fixed Start and Span.
 */
using System;
using JalbeDex.ApplicationCore.Primitives.Models.Chart;

namespace JalbeDex.DataAccessLayer.Services.CryptoServices.Chart.SecondCandleAggregator;

public sealed class CandleBuilder
{
    public DateTime Start { get; }
    public TimeSpan Span { get; }
    public double Open { get; private set; }
    public double High { get; private set; }
    public double Low { get; private set; }
    public double Close { get; private set; }
    public double Volume { get; private set; }
    public double QuoteTurnover { get; private set; }
    private bool _hasTrade;

    public CandleBuilder(DateTime start, TimeSpan span)
    {
        Start = start;
        Span = span;
    }

    public void Apply(decimal px, decimal qty, DateTime tradeTimeUtc)
    {
        var p = (double)px; var q = (double)qty;

        // The first trade sets all four prices at once; later trades widen High and Low, overwrite
        // Close, and add to Volume and QuoteTurnover.
        if (!_hasTrade)
        {
            Open = High = Low = Close = p;
            Volume = q;
            QuoteTurnover = p * q;
            _hasTrade = true;
            return;
        }

        if (p > High) High = p;
        if (p < Low) Low = p;
        Close = p;
        Volume += q;
        QuoteTurnover += p * q;
    }
}
