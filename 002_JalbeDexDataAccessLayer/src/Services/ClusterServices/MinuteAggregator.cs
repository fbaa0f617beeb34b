/*
 * Collects trades into per-price volume buckets for one minute and writes each finished minute to
 * a cluster file. There are two independent pipelines: historical trades feed _histAgg and the .h
 * writer, live trades feed _curAgg and the .c writer, each under its own lock. A bucket stays in
 * memory until a trade from a different minute arrives; then its rows are sorted by scaled price,
 * appended, and the dictionary is cleared. Flushed data is read back through MinuteRowFileReader,
 * while GetCurrentOnFly copies the live minute still in memory. Clearing and disposal take both
 * locks, live first, then historical.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using JalbeDex.ApplicationCore.Helpers;
using JalbeDex.ApplicationCore.Primitives.Interfaces.Cluster;
using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using JalbeDex.ApplicationCore.Primitives.Records;
using JalbeDex.DataAccessLayer.MarketLayer.ClusterFiles;

namespace JalbeDex.DataAccessLayer.Services.ClusterServices;

public static class MinuteAggregatorUtils
{
    /// <summary>
    /// Floors a millisecond timestamp to its minute: 125000 gives 120000. For negative input %
    /// yields a negative remainder, so the result moves toward zero.
    /// </summary>
    public static long GetRoundedMinute(long tsMsUtc) => tsMsUtc - (tsMsUtc % 60000);
    /// <summary>
    /// Multiplies by 10 until the value has no fraction, at most 18 times, and returns 10 to that
    /// power. Example: 0.005 takes three steps (0.05, 0.5, 5), giving 1000.
    /// </summary>
    public static int GetPriceScale(decimal minPrice)
    {
        if (minPrice <= 0m) throw new ArgumentException("minPrice must be > 0");
        int power = 0;
        decimal val = minPrice;
        while (val != Math.Round(val) && power < 18) { val *= 10m; ++power; }
        return (int)Math.Pow(10, power);
    }
    /// <summary>
    /// Prices become integer tick counts: with scale 1000, 12.3456 becomes 12345.6, rounded to
    /// 12346, so finer prices merge into neighbouring levels.
    /// </summary>
    public static int ScalePrice(decimal price, int priceScale) => (int)Math.Round(price * priceScale, MidpointRounding.AwayFromZero);
    /// <summary>
    /// Inverse of ScalePrice, exact only for prices already on the scale's grid.
    /// </summary>
    public static decimal RestorePrice(int storedPrice, int priceScale) => (decimal)storedPrice / priceScale;
}

public sealed class MinuteAggregator : IMinuteAggregator
{
    private readonly ClusterFileWriter _histWriter, _curWriter;

    private long _curMin;
    private long _histMin;
    private readonly string _histSymbol;
    private readonly string _curSymbol;
    private bool _disposed;

    private readonly int _priceScale;
    public int PriceScale => _priceScale;

    Action<long, long>? _onWrittenRange;
    public Action<long, long>? OnWrittenRange { get => _onWrittenRange; set => _onWrittenRange = value; }

    // Критично: dictionary {Price -> (Bid, Ask, LastTs, FirstTs)}
    private readonly Dictionary<int, (double bid, double ask, long last, long first)> _histAgg = new(4096);
    private readonly Dictionary<int, (double bid, double ask, long last, long first)> _curAgg = new(4096);
    /// <summary>
    /// Separate locks let historical and live feeds update at the same time; methods needing both
    /// take _curLock before _histLock.
    /// </summary>
    private readonly Lock _histLock = new();
    private readonly Lock _curLock = new();

    public MinuteAggregator(CurrencyPair currencyPair, int priceScale)
    {
        _priceScale = priceScale;

        // The name joins display symbol, exchange type and the first character of the market type
        // name, with .h for history and .c for live data; the read methods open files under these
        // same names.
        _histSymbol = $"{currencyPair.DisplaySymbol}{currencyPair.ExchangeType}{currencyPair.MarketType.ToString()[0]}.h";
        _curSymbol = $"{currencyPair.DisplaySymbol}{currencyPair.ExchangeType}{currencyPair.MarketType.ToString()[0]}.c";
        
        // Both writers open their files here, so constructing an aggregator creates or reopens
        // both files.
        _histWriter = new ClusterFileWriter(_histSymbol, priceScale);
        _curWriter = new ClusterFileWriter(_curSymbol, priceScale);

        // -1 marks that no minute has started; the first trade adopts its own minute instead of
        // flushing.
        _curMin = -1;
        _histMin = -1;
    }

    public void OnHistoricalTrade(bool isAsk, decimal price, double volume, long tsMsUtc)
    {
        // The unlocked check is a quick exit; it is repeated under the lock because Dispose may
        // finish in between.
        if (_disposed) return;

        long roundedMinute = MinuteAggregatorUtils.GetRoundedMinute(tsMsUtc);
        int scaledPrice = MinuteAggregatorUtils.ScalePrice(price, _priceScale);

        using (_histLock.EnterScope())
        {
            if (_disposed) return;

            // A trade from any other minute, earlier or later, closes the open bucket, so an
            // out-of-order trade starts a new bucket rather than joining an older one.
            if (_histMin == -1) _histMin = roundedMinute;
            else if (roundedMinute != _histMin) Flush(roundedMinute);

            // The returned reference points into the dictionary, so the updates below change the
            // stored tuple in place; a new price starts as all zeros.
            ref var val = ref CollectionsMarshal.GetValueRefOrAddDefault(_histAgg, scaledPrice, out _);

            if (isAsk) val.ask += volume;
            else val.bid += volume;

            // A first time of 0 marks a new entry, so the first trade sets it; later trades can
            // only lower it.
            if (val.first == 0 || tsMsUtc < val.first) val.first = tsMsUtc;
            if (tsMsUtc > val.last) val.last = tsMsUtc;
        }
    }


    /// <summary>
    /// Same bucketing as OnHistoricalTrade, applied to the live dictionary and writer under
    /// _curLock.
    /// </summary>
    public void OnTrade(bool isAsk, decimal price, double volume, long tsMsUtc)
    {
        if (_disposed) return;

        long roundedMinute = MinuteAggregatorUtils.GetRoundedMinute(tsMsUtc);
        int scaledPrice = MinuteAggregatorUtils.ScalePrice(price, _priceScale);

        using (_curLock.EnterScope())
        {
            if (_disposed) return;

            if (_curMin == -1) _curMin = roundedMinute;
            else if (roundedMinute != _curMin) Flush_(roundedMinute);

            ref var val = ref CollectionsMarshal.GetValueRefOrAddDefault(_curAgg, scaledPrice, out _);
            
            if (isAsk) val.ask += volume;
            else val.bid += volume;

            if (val.first == 0 || tsMsUtc < val.first) val.first = tsMsUtc;
            if (tsMsUtc > val.last) val.last = tsMsUtc;
        }
    }

    /// <summary>
    /// Runs with _histLock held. Writes one row per price for the minute in _histMin, then moves to
    /// the new minute; with an empty dictionary only the minute changes. Example: trades at
    /// 12:00:10 and 12:00:50, then one at 12:01:05, write the 12:00 rows and open 12:01.
    /// </summary>
    private void Flush(long newVal)
    {
        if (_histAgg.Count > 0)
        {
            // Сортируем аггрегированный слепок по Цене именно перед записью в файл!
            var buffer = new MinuteRow[_histAgg.Count];
            int i = 0;
            foreach (var kvp in _histAgg)
            {
                buffer[i++] = new MinuteRow 
                { 
                    MinuteTsMs = _histMin, 
                    LastTsMs = kvp.Value.last,
                    FirstTsMs = kvp.Value.first,
                    Price = kvp.Key,
                    BidVol = kvp.Value.bid, 
                    AskVol = kvp.Value.ask
                };
            }
            // Dictionary order is unspecified, so sorting stores each minute's rows in ascending
            // price.
            Array.Sort(buffer, (a, b) => a.Price.CompareTo(b.Price)); 
            _histWriter.AppendRows(buffer);
            // Clearing runs only after AppendRows returns; if the write throws, the bucket and
            // _histMin stay as they were.
            _histAgg.Clear();
        }
        _histMin = newVal;
    }

    /// <summary>
    /// Live counterpart of Flush, run with _curLock held.
    /// </summary>
    private void Flush_(long newVal)
    {
        if (_curAgg.Count > 0)
        {
            var buffer = new MinuteRow[_curAgg.Count];
            int i = 0;
            foreach (var kvp in _curAgg)
            {
                buffer[i++] = new MinuteRow 
                { 
                    MinuteTsMs = _curMin, 
                    LastTsMs = kvp.Value.last,
                    FirstTsMs = kvp.Value.first,
                    Price = kvp.Key, 
                    BidVol = kvp.Value.bid, 
                    AskVol = kvp.Value.ask
                };
            }
            Array.Sort(buffer, (a, b) => a.Price.CompareTo(b.Price)); 
            _curWriter.AppendRows(buffer);
            _curAgg.Clear();
        }
        _curMin = newVal;
    }

    /// <summary>
    /// Reads the .h file, so only flushed minutes appear, not the bucket still in memory.
    /// </summary>
    public IEnumerable<MinuteRow> ReadRangeHistoryInversed(long fromTsMs, long toTsMs, SimpleCancel cancel)
    {
        if (_disposed) return Array.Empty<MinuteRow>();
        return MinuteRowFileReader.ReadRange(_histSymbol, fromTsMs, toTsMs, cancel);
    }

    public IEnumerable<MinuteRow> ReadCurrent(SimpleCancel cancel)
    {
        if (_disposed) return Array.Empty<MinuteRow>();
        return MinuteRowFileReader.ReadAll(_curSymbol, cancel);
    }

    /// <summary>
    /// Copies the open live minute under _curLock so later trades cannot change the result. Unlike
    /// a flush, rows come unsorted, and cancellation returns an empty array rather than a partial
    /// one.
    /// </summary>
    public IEnumerable<MinuteRow> GetCurrentOnFly(SimpleCancel cancel)
    {
        if (_disposed) return Array.Empty<MinuteRow>();
        using var _ = _curLock.EnterScope();
        if (_curAgg.Count > 0)
        {
            if (cancel.IsCanceled) return Array.Empty<MinuteRow>();
            var tmp = new MinuteRow[_curAgg.Count];
            int i = 0;
            foreach (var kvp in _curAgg)
            {
                if (cancel.IsCanceled) return Array.Empty<MinuteRow>();
                tmp[i++] = new MinuteRow 
                { 
                    MinuteTsMs = _curMin, 
                    LastTsMs = kvp.Value.last,
                    FirstTsMs = kvp.Value.first,
                    Price = kvp.Key, 
                    BidVol = kvp.Value.bid, 
                    AskVol = kvp.Value.ask
                };
            }
            return tmp;
        }
        return [];
    }

    public void ClearCurrentAndHistory()
    {
        if (_disposed) return;
        using var _ = _curLock.EnterScope();
        using var __ = _histLock.EnterScope();
        if (_disposed) return;

        // Truncation happens while both locks are held, so no trade can append between cutting the
        // files and resetting the buckets.
        _histWriter.TruncateBodyKeepingHeader();
        _curWriter.TruncateBodyKeepingHeader();
        _curAgg.Clear();
        _curMin = -1;
        _histAgg.Clear();
        _histMin = -1;
    }

    public void Dispose()
    {
        if (_disposed) return;
        using var _ = _curLock.EnterScope();
        using var __ = _histLock.EnterScope();

        if (_disposed) return;

        // Unflushed buckets are cleared, not written, so the minute in progress is dropped.
        // _disposed is set before the locks are released, so trades waiting on a lock return once
        // they get it.
        _histWriter.Dispose();
        _histAgg.Clear();
        _histMin = -1;
        
        _curWriter.Dispose();
        _curAgg.Clear();
        _curMin = -1;

        _disposed = true;
        GC.SuppressFinalize(this);
    }
}
