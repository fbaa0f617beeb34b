/*
 * Builds fixed-interval OHLCV candles from single trades and pushes them to one emitter callback.
 * OnTrade puts each trade into its interval slot via StartOf and starts a new CandleBuilder when
 * the slot moves forward. The repeating timer and every trade call TryEmitAggregatedIfDue, which
 * re-sends the in-progress candle at most once per throttle window and rolls to a new slot by the
 * given time even when no trade arrived. All mutable state is guarded by _gate, and the emitter is
 * always invoked after the lock is released. Nothing is emitted until SetEmitter is called, and
 * SeedLastClose lets an empty slot open at a known price.
 */
using JalbeDex.ApplicationCore.Primitives.Interfaces.Chart;
using JalbeDex.ApplicationCore.Primitives.Models.Chart;

namespace JalbeDex.DataAccessLayer.Services.CryptoServices.Chart.SecondCandleAggregator;
public sealed class Aggregator : ISecondCandleAggregator, IDisposable
{
    public TimeSpan Interval { get => _interval; }

    private readonly object _gate = new();
    private readonly TimeSpan _interval;
    private DateTime _currentStart = DateTime.MinValue;
    private DateTime _lastEmitWall = DateTime.MinValue;
    private CandleBuilder? _builder;
    private Action<VolumedOHLC>? _emit;
    private readonly System.Timers.Timer _tick;
    private readonly System.Timers.ElapsedEventHandler _onTick;
    /// <summary>
    /// Last known price; each new slot is seeded from it so a candle opens at the prior close even
    /// before any trade lands in it.
    /// </summary>
    private double? _lastClose;
    private readonly TimeSpan _emitThrottle;
    private readonly double _tickMs;

    public Aggregator(TimeSpan interval, TimeSpan? emitThrottle = null, double tickMs = 100)
    {
        // A zero or negative interval is rejected because StartOf divides by interval.Ticks.
        if (interval <= TimeSpan.Zero)
            throw new ArgumentOutOfRangeException(nameof(interval));

        _interval = interval;
        _emitThrottle = emitThrottle ?? TimeSpan.FromMilliseconds(100);
        _tickMs = tickMs;
        _onTick = OnTimerTick;
        // System.Timers.Timer raises Elapsed on thread-pool threads, so ticks can run at the same
        // time as OnTrade; _gate serializes access to the shared fields.
        _tick = new System.Timers.Timer(_tickMs) { AutoReset = true };
        _tick.Elapsed += _onTick;
        _tick.Enabled = true;
    }

    public void SetEmitter(Action<VolumedOHLC> emit) => _emit = emit;

    public void SeedLastClose(double price)
    {
        lock (_gate)
            _lastClose = price;
    }

    public void OnTrade(DateTime tradeTimeUtc, decimal price, decimal quantity)
    {
        // stays fast; no timers here
        if (tradeTimeUtc.Kind != DateTimeKind.Utc)
            tradeTimeUtc = DateTime.SpecifyKind(tradeTimeUtc, DateTimeKind.Utc);

        var slot = StartOf(tradeTimeUtc, _interval);
        Action<VolumedOHLC>? emit = null;
        VolumedOHLC completed = default;
        bool completedRoll = false;

        lock (_gate)
        {
            // Only a later slot starts a new builder; a trade whose slot equals or precedes the
            // current start is folded into the current builder.
            if (_builder is null || slot > _currentStart)
            {
                if (_builder is not null && Flush(_builder, out var done))
                {
                    emit = _emit;
                    completed = done;
                    completedRoll = true;
                }

                _currentStart = slot;
                _builder = new CandleBuilder(_currentStart, _interval);
                if (_lastClose.HasValue)
                    SeedFromPrice(_builder, _lastClose.Value);
            }

            _builder.Apply(price, quantity, tradeTimeUtc);
            _lastClose = _builder.Close;
        }

        // The completed candle is emitted outside the lock so the callback never runs while _gate
        // is held.
        if (completedRoll && emit is not null)
            emit(completed);

        TryEmitAggregatedIfDue(tradeTimeUtc);
    }

    private void TryEmitAggregatedIfDue(DateTime nowUtc)
    {
        if (nowUtc.Kind != DateTimeKind.Utc)
            nowUtc = DateTime.SpecifyKind(nowUtc, DateTimeKind.Utc);
        Action<VolumedOHLC>? emit = null;
        // At most two candles go out per call: the one just completed and the freshly started one.
        Span<VolumedOHLC> emitted = stackalloc VolumedOHLC[2];
        int emittedCount = 0;
        lock (_gate)
        {
            emit = _emit;
            if (emit is null)
                return;

            if (_builder is null && !_lastClose.HasValue)
                return;

            // With no builder but a known last close, a slot is opened at nowUtc and seeded at
            // that price, for example after the public Flush has cleared the builder.
            if (_builder is null)
            {
                // start a fresh slot as soon as we have a reference price
                _currentStart = StartOf(nowUtc, _interval);
                _builder = new CandleBuilder(_currentStart, _interval);
                SeedFromPrice(_builder, _lastClose!.Value);
            }

            // The throttle is checked before the slot-end test, so a rollover is also acted on
            // only once the throttle window has passed.
            if (nowUtc - _lastEmitWall < _emitThrottle)
                return;

            var currentEnd = _currentStart + _interval;
            if (nowUtc >= currentEnd)
            {
                if (Flush(_builder, out var completed))
                    emitted[emittedCount++] = completed;

                _currentStart = StartOf(nowUtc, _interval);
                _builder = new CandleBuilder(_currentStart, _interval);
                if (_lastClose.HasValue)
                    SeedFromPrice(_builder, _lastClose.Value);

                _lastEmitWall = nowUtc;
                // The new slot is sent at once, seeded at the previous close with zero volume.
                if (Flush(_builder, out var started))
                    emitted[emittedCount++] = started;
            }
            else
            {
                // Inside the slot, the in-progress candle is re-sent as a heartbeat, at most once
                // per throttle window.
                if (Flush(_builder, out var heartbeat))
                    emitted[emittedCount++] = heartbeat;
                _lastEmitWall = nowUtc;
            }
        }

        if (emit is null || emittedCount == 0)
            return;

        for (int i = 0; i < emittedCount; i++)
            emit(emitted[i]);
    }

    private static void SeedFromPrice(CandleBuilder builder, double price)
    {
        // Applied with zero quantity at the slot start, so open, high, low and close all become
        // the price and volume stays 0.
        builder.Apply((decimal)price, qty: 0m, tradeTimeUtc: builder.Start);
    }

    private static bool Flush(CandleBuilder builder, out VolumedOHLC candle)
    {
        // A builder whose prices and volume are all zero counts as empty and yields no candle.
        if (
            builder.Volume == 0 && 
            builder.Open == 0 &&
            builder.High == 0 && 
            builder.Low == 0 && 
            builder.Close == 0)
        {
            candle = default;
            return false;
        }

        candle = new VolumedOHLC(
            open: builder.Open,
            high: builder.High,
            low: builder.Low,
            close: builder.Close,
            start: builder.Start,
            span: builder.Span,
            volume: builder.Volume);
        return true;
    }

    public void Flush(DateTime nowUtc)
    {
        if (nowUtc.Kind != DateTimeKind.Utc)
            nowUtc = DateTime.SpecifyKind(nowUtc, DateTimeKind.Utc);
        Action<VolumedOHLC>? emit = null;
        bool completed = false;
        VolumedOHLC candle = default;

        lock (_gate)
        {
            // Without a builder or an emitter, nothing is sent and the builder is left as it is.
            if (_builder is null || _emit is null)
                return;

            if (Flush(_builder, out candle))
            {
                emit = _emit;
                completed = true;
            }

            // Clearing the builder lets the next TryEmitAggregatedIfDue open a fresh slot from
            // _lastClose.
            _builder = null; // new builder will start on next tick
        }

        if (completed && emit is not null)
            emit(candle);
    }


    public void Dispose()
    {
        // The handler is detached before stopping so a pending tick does not reach
        // TryEmitAggregatedIfDue through it.
        _tick.Elapsed -= _onTick;
        _tick.Stop();
        _tick.Dispose();
    }

    private static DateTime StartOf(DateTime ts, TimeSpan interval)
    {
        // Truncates to a multiple of the interval: with 1 s (10,000,000 ticks), 12,345,678,901
        // ticks becomes 12,340,000,000.
        var ticks = ts.Ticks / interval.Ticks * interval.Ticks;
        return new DateTime(ticks, DateTimeKind.Utc);
    }

    private void OnTimerTick(object? sender, System.Timers.ElapsedEventArgs e)
    {
        TryEmitAggregatedIfDue(DateTime.UtcNow);
    }
}
