/*
 * Finds support and resistance levels from pivot highs and lows of chart candles, draws the
 * strongest on the plot canvas and passes them to AutoLevelsService as sync candidates. Render is
 * the entry point: it keeps a rolling candle cache per exchange, market and symbol, takes the
 * newest 5000 candles as a snapshot and decides whether to recompute. Recomputation runs GetLevels
 * and BuildSyncSet on a background task, and the results are posted back through the captured
 * SynchronizationContext into level fields replaced under a reader-writer lock. A Render call that
 * has levels then filters out broken, distant, weak or off-screen ones, draws up to 128 labelled
 * lines and ends by syncing the filtered set with the service.
 */
#nullable enable
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using JalbeDex.ApplicationCore.Configurations;
using JalbeDex.ApplicationCore.Localization.Enums;
using JalbeDex.ApplicationCore.Primitives.Enums.OrderBook;
using JalbeDex.ApplicationCore.Primitives.Enums.Chart;
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using JalbeDex.DataAccessLayer.SystemServices;
using JalbeDex.Presentation.Controls.Chart.ChartBase;
using JalbeDex.Presentation.Controls.Chart.Extensions;
using ScottPlot;
using SkiaSharp;
using static JalbeDex.Presentation.Controls.ExtensionMethods;

namespace JalbeDex.Presentation.Controls.Chart.Indicators;

/// <summary>
/// Линии авто-уровней
/// </summary>
public class AutoLevels : AbstractIndicator, IDisposable
{
    private readonly AppConfiguration _cfg;
    /// <summary>
    /// Background results are posted through this context, so the level fields are replaced there
    /// rather than on the worker thread.
    /// </summary>
    private readonly SynchronizationContext _syncContext;
    private readonly AutoLevelsService _autoLevelsService;

    /// <summary>
    /// Cache count, last candle as (time, open, high, low, close, volume), tolerance and
    /// min-touches setting recorded when the last calculation started; Render compares against them
    /// to decide whether to recompute.
    /// </summary>
    private int _lastCacheCount;
    private (DateTime, double, double, double, double, double) _lastInput;
    /// <summary>
    /// Set when a background calculation starts and cleared when it publishes, is cancelled or the
    /// cache is reseeded; written from several threads, hence volatile.
    /// </summary>
    private volatile bool _isCalculating;

    /// <summary>
    /// Only the newest 5000 cached candles are analysed, and a pivot needs 3 bars on each side to
    /// be confirmed.
    /// </summary>
    private const int MAX_CHART_CANDLES = 5000;
    private const int PIVOT_LEFT = 3;
    private const int PIVOT_RIGHT = 3;

    private const int MIN_TOUCH_DISTANCE_BARS = 1;
    private const int SECOND_BREAK_CONFIRM_CLOSES = 1;
    private const double SECOND_BREAK_RATIO = 0.3;
    private const double MIN_LEVEL_QUALITY = 0.3;

    private const int OUTLIER_LOOKBACK = 20;
    /// <summary>
    /// Caps on levels kept after deduplication and on lines drawn per frame.
    /// </summary>
    private const int MAX_ACTIVE_LEVELS = 468;
    private const int MAX_RENDER_LINES = 128;

    private const int BREAK_CONFIRM_CLOSES = 1;
    private const double SR_ATR_MULTIPLIER = 1.6d;
    private const double SR_PERCENT_BUFFER = 0.5d;

    private const double MIN_LEVEL_SCORE = 1;

    /// <summary>
    /// Break checks scan at most the last 300 candles; sync sends at most 64 candidates and resends
    /// an unchanged set no more often than every 350 ms.
    /// </summary>
    private const int BREAK_LOOKBACK_CANDLES = 300;
    private const int MAX_SYNC_CANDIDATES = 64;
    private const int SYNC_THROTTLE_MS = 350;
    private const GenericLevelType AUTO_LEVEL_GENERIC_TYPE = GenericLevelType.AutoLevel;

    /// <summary>
    /// Key and price step last sent to the service plus the last seen sync toggle; SyncSrLevels
    /// uses them to send an empty set under the old key when sync is turned off or the key changes.
    /// The toggle starts null so the first call always records it.
    /// </summary>
    private string? _syncedLevelKey;
    private decimal _syncedPriceStep;
    private bool? _syncEnabledState;
    /// <summary>
    /// TrimCache drops the oldest candles beyond this count.
    /// </summary>
    private const int MAX_CACHE_CANDLES = 20000;
    /// <summary>
    /// Tolerance produced by the last published calculation; zero until then, and Render then
    /// derives one from the snapshot.
    /// </summary>
    private double _cachedSrTolerance;
    /// <summary>
    /// Exchange|market|symbol of the cached candles; a different value reseeds the cache.
    /// </summary>
    private string? _cacheKey;
    private CurrencyPair? _currencyPair;

    private readonly SKPaint _linePaint;
    private readonly SKPaint _textPaint;
    private bool _levelsUpdatedRaised;

    /// <summary>
    /// Identifies the timeframe in sync keys by the rounded average candle spacing, e.g. one-minute
    /// candles give "AutoLevels:60"; it prefers the interval measured at seeding and falls back to
    /// the last snapshot.
    /// </summary>
    private string CommonGenericLevelKey =>
        $"AutoLevels:{Math.Round(_cacheAvgIntervalSecs > 0.0 ? _cacheAvgIntervalSecs : CalcAvgCandleIntervalSecs(_lastSnapshot))}";

    /// <summary>
    /// Событие, которое вызывается, когда уровни обновляются
    /// </summary>
    public event Action? LevelsUpdated;

    /// <summary>
    /// Cancelled and replaced by each new calculation so a superseded run does not publish its
    /// results.
    /// </summary>
    private CancellationTokenSource _calcCts = new();
    private Task _calcTask = Task.CompletedTask;
    /// <summary>
    /// Taken for writing when calculation results are published and when the cache is reseeded.
    /// </summary>
    private readonly ReaderWriterLockSlim _levelsLock = new();

    private DateTime _lastCacheTime = DateTime.MinValue;
    private double _lastAtr = -1;
    private int _lastMinTouches = -1;
    /// <summary>
    /// Holds GetLevels output; _refinedLevels holds the same levels minus broken ones, sorted by
    /// score, and is preferred whenever it is non-empty.
    /// </summary>
    private List<AutoLevel> _rawLevels = new();
    private DateTime _lastSyncTime = DateTime.MinValue;
    private string _lastSyncFingerprint = string.Empty;
    /// <summary>
    /// Rolling candle history, oldest first, kept across chart payloads so levels can use up to
    /// 20000 candles.
    /// </summary>
    private readonly List<VolumedOHLC> _cache = new();
    private readonly object _cacheLock = new();
    /// <summary>
    /// Average candle spacing measured at seeding, -1 when unknown; used to detect timeframe
    /// switches and to build the sync key.
    /// </summary>
    private double _cacheAvgIntervalSecs = -1.0;

    private volatile List<AutoLevel> _refinedLevels = new();
    private volatile List<AutoLevelsService.AutoSyncCandidate> _syncCandidates = new();
    private volatile string _syncFingerprint = string.Empty;
    /// <summary>
    /// When true, Render recomputes only once a displayable level has broken and hides broken
    /// levels; starts as true.
    /// </summary>
    private bool _filterBrokenLevels = true;
    private DateTime _levelsUpdatedAt = DateTime.MinValue;
    /// <summary>
    /// Candles handed to the last calculation; also the interval fallback for
    /// CommonGenericLevelKey.
    /// </summary>
    private List<VolumedOHLC> _lastSnapshot = new();

    /// <param name="cfg">Конфигурация</param>
    /// <param name="autoLevelsService">Сервис синхронизации авто-уровней</param>
    public AutoLevels(AppConfiguration cfg, AutoLevelsService autoLevelsService)
        : base(TranslationKey.AutoLevelsIndicator, IndicatorType.AutoLevels)
    {
        _cfg = cfg;
        _autoLevelsService = autoLevelsService;

        // Without a current context a plain SynchronizationContext is used, whose Post queues the
        // callback to the thread pool.
        _syncContext = System.Threading.SynchronizationContext.Current ?? new();

        _linePaint = new SKPaint
        {
            IsAntialias = true,
            StrokeWidth = 1
        };

        _textPaint = new SKPaint
        {
            IsAntialias = true,
        };
    }

    /// <inheritdoc />
    public override void Removed()
    {
        // No pair has been rendered yet, so there is nothing to clear.
        if (_currencyPair is null)
            return;

        _autoLevelsService.ClearAutoLevels(_currencyPair);
    }

    /// <inheritdoc/>
    public override void Render(ScottPlot.RenderPack rp, List<VolumedOHLC> ohlc, ChartPalette palette, ScottPlot.IAxes axes, CurrencyPair currencyPair, List<VolumedOHLC> last24hCache)
    {
        if (ohlc is null || ohlc.Count == 0)
            return;

        // Paint colours and text size follow the palette on each frame; per-level alpha is applied
        // later in the draw loop.
        _linePaint.Color = palette.PaintLine.Color;
        _textPaint.Color = palette.PaintText.Color;
        _textPaint.TextSize = palette.PaintText.TextSize;

        if (_currencyPair != currencyPair)
        {
            // The default placeholder pair is skipped, so its levels are never cleared through the
            // service.
            if (_currencyPair is not null && _currencyPair != CurrencyPairDefaults.Instance)
                Removed();

            _currencyPair = currencyPair;
        }

        // The cache is tied to exchange, market and display symbol; any change discards history
        // and in-flight calculations via SeedCacheFromBot.
        var newKey = $"{currencyPair.ExchangeType}|{currencyPair.MarketType}|{currencyPair.DisplaySymbol}";
        if (_cacheKey != newKey)
        {
            _cacheKey = newKey;

            SeedCacheFromBot(ohlc);
        }
        else
        {
            // Same instrument: merge the incoming candles into the existing cache instead of
            // replacing it.
            AppendNewTrades(ohlc);
        }

        if (_cache.Count == 0)
            return;

        var take = MAX_CHART_CANDLES;

        // Copies the newest 5000 candles so the background task works on a list the cache updates
        // do not touch.
        var ohlcSnapshot = _cache.Count <= take
            ? new List<VolumedOHLC>(_cache)
            : _cache.GetRange(_cache.Count - take, take);

        var lastCandle = ohlcSnapshot[^1];
        // atrLast holds the relative tolerance from CalcSrTolerance, a fraction of price such as
        // 0.002, and is what Calculate receives as tolerancePercent.
        var atrLast = CalcSrTolerance(ohlcSnapshot);
        // Dirty when the cache grew or shrank, its first candle's TimeSpan differs from the
        // chart's, or its last candle time moved since the last calculation.
        var cacheMissOrDirty = _lastCacheCount != _cache.Count
            || _cache[0].TimeSpan != ohlc[0].TimeSpan
            || (_lastCacheCount > 0 && _lastCacheTime != _cache[^1].DateTime);
        var inputTuple = (lastCandle.DateTime, lastCandle.Open, lastCandle.High, lastCandle.Low, lastCandle.Close, lastCandle.Volume);

        // Because && binds tighter than ||, this is true on the first run or when the last candle
        // has the same time as before but any OHLCV value changed.
        var inputChanged = _lastInput.Item1 == default
            || _lastInput.Item1 == inputTuple.DateTime
            && (!AreClose(_lastInput.Item2, inputTuple.Open)
                || !AreClose(_lastInput.Item3, inputTuple.High)
                || !AreClose(_lastInput.Item4, inputTuple.Low)
                || !AreClose(_lastInput.Item5, inputTuple.Close)
                || !AreClose(_lastInput.Item6, inputTuple.Volume));

        var touchesChanged = _lastMinTouches != _cfg.ChartGenericConfiguration.AutoLevelsMinTouches;
        var atrDiffers = !AreClose(_lastAtr, atrLast);

        var noRawLevels = _rawLevels is null || _rawLevels.Count == 0;

        // Levels seen so far, refined when available, used only to test whether one of them has
        // broken.
        var base0 = _refinedLevels is { Count: > 0 } ? _refinedLevels : _rawLevels;
        var rawLevels0 = base0 ?? new();

        // Example: average close 100, tolerance 0.001 gives 0.1, ATR 2 times 0.3 gives 0.6, so 0.6
        // is used.
        var srTolerance = _cachedSrTolerance > 0.0 ? _cachedSrTolerance : ComputeSrTolerance(ohlcSnapshot, atrLast, 0.3);

        var hasBrokenLevel = false;
        if (!noRawLevels && _filterBrokenLevels && rawLevels0.Count > 0)
            hasBrokenLevel = ContainsLevelInList(rawLevels0, ohlcSnapshot, srTolerance);

        // Recalculate when there are no levels yet; otherwise the broken-level flag selects which
        // trigger counts.
        if (noRawLevels || (_filterBrokenLevels
                ? hasBrokenLevel
                : cacheMissOrDirty || inputChanged || touchesChanged || atrDiffers))
        {
            // A running calculation is not interrupted; this frame keeps drawing the previous
            // levels and the trigger is retested next frame.
            if (!_isCalculating)
            {
                // The bookkeeping is updated at start, not on completion, so the same trigger does
                // not restart the run on following frames.
                _lastSnapshot = ohlcSnapshot;
                Calculate(_lastSnapshot, atrLast);
                _lastCacheCount = _cache.Count;

                _lastCacheTime = _cache[^1].DateTime;
                _lastInput = inputTuple;
                _lastAtr = atrLast;
                _lastMinTouches = _cfg.ChartGenericConfiguration.AutoLevelsMinTouches;
            }
        }

        // Re-read after a possible Calculate call, since published results replace these lists
        // wholesale.
        var base1 = _refinedLevels is { Count: > 0 } ? _refinedLevels : _rawLevels;
        var displayLevels1 = base1 ?? new();

        srTolerance = _cachedSrTolerance > 0.0 ? _cachedSrTolerance : ComputeSrTolerance(ohlcSnapshot, atrLast, 0.3);

        if (_filterBrokenLevels && displayLevels1.Count > 0)
        {
            // Uses the same break parameters as BuildSyncSet and ContainsLevelInList: one breaking
            // close, 1.6x tolerance for a wide break, half the candle range or one tolerance for a
            // wick break.
            displayLevels1 = displayLevels1
                .Where(x => !HasMeaningfulBrokenLevel(x, ohlcSnapshot, srTolerance, 1, 1.6, 0.5, 1d))
                .ToList();
        }

        if (_cfg.ChartGenericConfiguration.AutoLevelsDistanceFilterEnabled && displayLevels1.Count > 0)
        {
            var lastClose = Math.Abs(ohlcSnapshot[^1].Close);
            if (lastClose > 1e-12)
            {
                // Example: 5 percent with last close 100 keeps only levels priced from 95 to 105.
                var maxDistFrac = Math.Max(0.0, _cfg.ChartGenericConfiguration.AutoLevelsDistanceFilterPercent) / 100.0;
                displayLevels1 = displayLevels1.Where(x => Math.Abs(x.Price - ohlcSnapshot[^1].Close) / lastClose <= maxDistFrac).ToList();
            }
        }

        if (displayLevels1.Count > 0)
        {
            var dataRect = axes.DataRect;
            var drawRect = new SKRect(dataRect.Left, dataRect.Top, dataRect.Right, dataRect.Bottom);
            var drawn = 0;

            rp.Canvas.Save();
            // Lines and labels are clipped to the data area so they cannot spill onto the axes.
            rp.Canvas.ClipRect(drawRect, SKClipOperation.Intersect, true);

            foreach (var level in displayLevels1)
            {
                // The touches, age and 0.58 score thresholds match BuildAutoLevelSyncCandidates
                // and ContainsLevelInList, so drawn levels and synced levels agree.
                if (level.Touches < _cfg.ChartGenericConfiguration.AutoLevelsMinTouches)
                    continue;

                if (level.Price < axes.YAxis.Range.Min || level.Price > axes.YAxis.Range.Max)
                    continue;

                if (level.Age > 1)
                    continue;

                if (level.Score < 0.58)
                    continue;

                // Width grows from 0.2 for score 0 to 1.7 for score 1; e.g. score 0.6 gives 1.1.
                _linePaint.StrokeWidth = (float)(0.2 + (Math.Clamp(level.Score, 0.0, 1.0) * 1.5));

                var ageDays = (float)(DateTime.UtcNow - level.EndTime).TotalDays;
                // Fades by 80 per day since the last touch and by 0.85 per Age step, clamped to
                // 40..255; e.g. 0.5 days and Age 0 give 215, 1 day and Age 1 give 148.
                var alpha = (byte)Math.Clamp((int)((byte)Math.Max(20f, 255f - ageDays * 80f) * Math.Pow(0.85, level.Age)), 40, 255);
                _linePaint.Color = palette.PaintAutoLevelLine.Color.WithAlpha(alpha);
                _textPaint.Color = palette.PaintText.Color.WithAlpha(alpha);

                var y = axes.GetSkPoint(new Coordinates(0, level.Price)).Y;
                var left = drawRect.Left;
                // The line begins at the first touch time, or at the left edge of the data area if
                // that is off-screen to the left.
                var x1 = Math.Max(left, axes.GetSkPoint(new Coordinates(level.StartTime.ToOADate(), level.Price)).X);
                var right = drawRect.Right;

                rp.Canvas.DrawLine(x1, y, right, y, _linePaint);

                var textParts = new List<string>();

                if (_cfg.ChartGenericConfiguration.AutoLevelsShowPriceText)
                    textParts.Add($"{FormatPrice(level.Price)}");

                if (_cfg.ChartGenericConfiguration.AutoLevelsShowTouchesText)
                    textParts.Add($"{L.AutoLevelsTouchesText}: {level.Touches}");

                if (_cfg.ChartGenericConfiguration.AutoLevelsShowVolumeText)
                    textParts.Add($"V:{FormatNotional(level.Volume * level.Price)}$");

                if (textParts.Count > 0)
                {
                    var text = string.Join(" • ", textParts);
                    var textWidth = _textPaint.MeasureText(text);

                    // The label sits 4 px right of the line start but is pulled left so it still
                    // ends 2 px inside the right edge.
                    var tx = Math.Min(right - textWidth - 2, x1 + 4);
                    // Support labels go below the line and resistance labels above it.
                    var ty = level.Type == AutoLevelType.Support
                        ? y + _textPaint.TextSize + 2
                        : y - 6;

                    rp.Canvas.DrawText(text, tx, ty, _textPaint);
                }

                // Only lines actually drawn count toward the 128 cap; skipped levels do not.
                if (++drawn >= MAX_RENDER_LINES)
                    break;
            }

            rp.Canvas.Restore();
        }

        // Sync uses the broken- and distance-filtered list, not only the lines visible on screen.
        SyncSrLevels(_cfg.ChartGenericConfiguration.AutoLevelsSyncWithOrderbook, currencyPair, srTolerance, displayLevels1);
    }

    /// <summary>
    /// The scale is floored at 1, so below magnitude 1 this is an absolute 1e-9 test; e.g. 1000 and
    /// 1000.0000005 match because 5e-7 is at most 1e-6.
    /// </summary>
    private static bool AreClose(double a, double b, double epsRel = 1e-9)
    {
        var diff = Math.Abs(a - b);
        var scale = Math.Max(1.0, Math.Max(Math.Abs(a), Math.Abs(b)));
        return diff <= scale * epsRel;
    }

    /// <summary>
    /// Half of the median (high-low)/close across the candles, clamped to 0.0001..0.003; e.g. a
    /// median range of 0.4 percent gives 0.002. With fewer than 20 candles it returns 0.0005.
    /// </summary>
    private static double CalcSrTolerance(IReadOnlyList<VolumedOHLC> candles)
    {
        if (candles == null || candles.Count < 20)
            return 5.0 * 1e-4;


        var relRange = new double[candles.Count];
        for (int i = 0; i < candles.Count; i++)
        {
            var c = candles[i];
            var denom = Math.Max(1e-12, Math.Abs(c.Close));
            var rr = Math.Max(0.0, (c.High - c.Low) / denom);
            relRange[i] = rr;
        }

        Array.Sort(relRange);
        var median = relRange[relRange.Length / 2];


        return Math.Clamp(median * 0.5, 1e-4, 3e-3); // 0.0001..0.003 (0.01.. 0.3%)
    }

    /// <summary>
    /// Scales to B, M or K with two decimals in invariant culture; e.g. 2,500,000 becomes "2.50M".
    /// </summary>
    private string FormatNotional(double price)
    {
        var abs = Math.Abs(price);

        if (abs >= 1_000_000_000)
            return (price / 1_000_000_000).ToString("N2", CultureInfo.InvariantCulture) + "B";

        if (abs >= 1_000_000)
            return (price / 1_000_000).ToString("N2", CultureInfo.InvariantCulture) + "M";

        if (abs >= 1_000)
            return (price / 1_000).ToString("N2", CultureInfo.InvariantCulture) + "K";

        return price.ToString("N2", CultureInfo.InvariantCulture);
    }


    /// <summary>
    /// Starts a background run of GetLevels and BuildSyncSet on a copy of the candles, checking the
    /// token between stages; results are applied on the captured context only if the run was not
    /// cancelled meanwhile.
    /// </summary>
    private void Calculate(List<VolumedOHLC> ohlc, double tolerancePercent)
    {
        try
        {
            // Signals any running calculation to stop before its source is disposed and replaced;
            // exceptions from Cancel are swallowed.
            _calcCts.Cancel();
        }
        catch
        {
        }

        _calcCts.Dispose();

        _isCalculating = true;

        _calcCts = new CancellationTokenSource();

        var ct = _calcCts.Token;

        _calcTask = Task.Run(() =>
        {
            var rawLevels = GetLevels(ohlc, tolerancePercent, ct);

            if (ct.IsCancellationRequested)
            {
                _isCalculating = false;
                return;
            }

            var (srTolerance, refinedLevels, syncCandidates, syncFingerprint) = BuildSyncSet(ohlc, rawLevels, tolerancePercent);

            if (ct.IsCancellationRequested)
            {
                _isCalculating = false;
                return;
            }

            // Publishing happens on the captured context so _rawLevels and the other plain fields
            // are replaced there, under the write lock.
            _syncContext.Post(_ =>
            {
                if (ct.IsCancellationRequested)
                    return;

                _levelsLock.EnterWriteLock();

                try
                {
                    _rawLevels = rawLevels;
                    _cachedSrTolerance = srTolerance;

                    _refinedLevels = refinedLevels;
                    _syncCandidates = syncCandidates;
                    _syncFingerprint = syncFingerprint;
                    _levelsUpdatedAt = DateTime.UtcNow;
                }
                finally
                {
                    _levelsLock.ExitWriteLock();
                }

                _isCalculating = false;

                // LevelsUpdated fires once per cache seed; SeedCacheFromBot resets the flag so the
                // next first result raises it again.
                if (!_levelsUpdatedRaised)
                {
                    LevelsUpdated?.Invoke();
                    _levelsUpdatedRaised = true;
                }
            }, null);

        }, ct);
    }

    /// <summary>
    /// Finds fractal pivots, buckets them by price, turns each bucket into a scored level from its
    /// recent qualifying touches, then keeps the highest-scoring levels that are not
    /// near-duplicates. Returns an empty list for fewer than 50 candles or on cancellation.
    /// </summary>
    private List<AutoLevel> GetLevels(IReadOnlyList<VolumedOHLC> ohlc, double tolerancePercent, CancellationToken ct)
    {
        if (ohlc.Count < 50)
            return new();

        var minTouches = Math.Max(1, _cfg.ChartGenericConfiguration.AutoLevelsMinTouches);
        var atr = CalcAtr(ohlc, 14);
        var avgClose = ohlc.Average(c => c.Close);

        // Bucket width is the larger of a price fraction and 0.3 ATR; e.g. average close 100,
        // tolerance 0.002 and ATR 1.5 give max(0.2, 0.45) = 0.45.
        var cluster = Math.Max(avgClose * tolerancePercent, atr * 0.3);

        var volume = ohlc.Select(c => c.Volume).ToArray();
        // Rolling volume average over 20 candles, used to rate how unusual a touch candle's volume
        // was.
        var volumeMa = Ema(volume, 20);

        var pivots = DetectFractalPivots(ohlc, PIVOT_LEFT, PIVOT_RIGHT);

        var highPivots = pivots.Where(p => p.Type).OrderBy(p => p.Index).ToList();
        var lowPivots = pivots.Where(p => p.Type is false).OrderBy(p => p.Index).ToList();

        // bucket = (type, price)
        var highBuckets = new Dictionary<long, SRBucket>();
        var lowBuckets = new Dictionary<long, SRBucket>();

        foreach (var p in pivots)
        {
            if (ct.IsCancellationRequested)
                return new();

            // Example: price 100.3 with width 0.45 gives bucket 223; pivots from about 100.13 to
            // 100.57 share it.
            var bucketKey = (long)Math.Round(p.Price / cluster);

            var map = p.Type ? highBuckets : lowBuckets;

            if (!map.TryGetValue(bucketKey, out var m))
            {
                m = new SRBucket
                {
                    Type = p.Type,
                    Price = p.Price,
                    StartTime = ohlc[p.Index].DateTime,
                    EndTime = ohlc[p.Index].DateTime,
                    Indexes = new List<int> { p.Index },
                    Volume = ohlc[p.Index].Volume
                };
            }
            else
            {
                // A high bucket keeps its highest pivot price and a low bucket its lowest.
                m.Price = p.Type ? Math.Max(m.Price, p.Price) : Math.Min(m.Price, p.Price);
                m.EndTime = ohlc[p.Index].DateTime;
                m.Indexes.Add(p.Index);
                m.Volume += ohlc[p.Index].Volume;
            }

            // SRBucket is a struct, so the modified copy must be written back into the map.
            map[bucketKey] = m;
        }

        var levels = new List<AutoLevel>();

        AddSR(highBuckets, true);
        AddSR(lowBuckets, false);

        if (levels.Count == 0)
            return new();

        levels = levels.OrderByDescending(x => x.Score).ToList();

        var result = new List<AutoLevel>();

        foreach (var level in levels)
        {
            if (ct.IsCancellationRequested)
                return new();

            // Levels arrive sorted by score, so of two close levels the stronger one is kept;
            // closeness is either within tolerancePercent of the higher price or within 0.6 of the
            // bucket width.
            var isDuplicate = result.Any(x =>
                Math.Abs(x.Price - level.Price) <= Math.Max(x.Price, level.Price) * tolerancePercent
                || Math.Abs(x.Price - level.Price) <= cluster * 0.6);

            if (isDuplicate)
                continue;

            result.Add(level);

            if (result.Count >= MAX_ACTIVE_LEVELS)
                break;
        }

        return result;

        // Turns each bucket into a level: only same-side pivots after the most recent pivot beyond
        // the band count as touches, and a touch must show a close or wick reaction of at least
        // 0.3 ATR.
        void AddSR(Dictionary<long, SRBucket> buckets, bool isResist)
        {
            foreach (var (_, bucket) in buckets)
            {
                if (ct.IsCancellationRequested)
                    return;

                var price = bucket.Price;
                var lastBreakIdx = -1;

                // The last break is the latest high pivot above the band for resistance, or low
                // pivot below it for support; touches before it are ignored.
                if (isResist)
                {
                    foreach (var p in highPivots)
                    {
                        if (p.Price > price + cluster)
                            lastBreakIdx = Math.Max(lastBreakIdx, p.Index);
                    }
                }
                else
                {
                    foreach (var p in lowPivots)
                    {
                        if (p.Price < price - cluster)
                            lastBreakIdx = Math.Max(lastBreakIdx, p.Index);
                    }
                }

                var source = isResist ? highPivots : lowPivots;
                var touches = new List<int>();
                var maxReaction = 0.0;
                var maxVolumeRatio = 0.0;
                var lastTouch = -10000;

                foreach (var p in source)
                {
                    if (p.Index <= lastBreakIdx)
                        continue;
                    if (Math.Abs(p.Price - price) > cluster)
                        continue;
                    if (p.Index - lastTouch < MIN_TOUCH_DISTANCE_BARS)
                        continue;

                    var c = ohlc[p.Index];
                    // closeDistance is how far the close stayed on the level's own side; wick is
                    // the upper shadow for resistance or the lower shadow for support.
                    var closeDistance = isResist ? price - c.Close : c.Close - price;
                    var wick = isResist
                        ? c.High - Math.Max(c.Open, c.Close)
                        : Math.Min(c.Open, c.Close) - c.Low;

                    var closeReaction = closeDistance / Math.Max(1e-12, atr);
                    var wickReaction = wick / Math.Max(1e-12, atr);

                    // Example: ATR 2, resistance 100, close 99.2 gives closeReaction 0.4, which
                    // qualifies even with a small wick.
                    if (closeReaction < MIN_LEVEL_QUALITY && wickReaction < MIN_LEVEL_QUALITY)
                        continue;

                    touches.Add(p.Index);
                    lastTouch = p.Index;

                    // The index is clamped to the volume array length; a zero average leaves the
                    // ratio unchanged.
                    var avgVolume = volumeMa[Math.Min(p.Index, volumeMa.Length - 1)];
                    if (avgVolume > 0)
                        maxVolumeRatio = Math.Max(maxVolumeRatio, c.Volume / avgVolume);

                    maxReaction = Math.Max(maxReaction, Math.Max(closeReaction, wickReaction));
                }

                // A level needs at least the configured touches, with a minimum of one.
                if (touches.Count < minTouches)
                    continue;

                touches.Sort();
                var firstIdx = touches.First();
                var lastIdx = touches.Last();
                var startTime = ohlc[firstIdx].DateTime;
                var endTime = ohlc[lastIdx].DateTime;

                // Counts same-side pivots beyond the band after the first touch; more than one
                // drops the level, otherwise the count becomes the level's Age.
                var breaks = 0;

                if (isResist)
                {
                    foreach (var p in highPivots)
                    {
                        if (p.Index > firstIdx && p.Price > price + cluster)
                            breaks++;
                    }
                }
                else
                {
                    foreach (var p in lowPivots)
                    {
                        if (p.Index > firstIdx && p.Price < price - cluster)
                            breaks++;
                    }
                }

                if (breaks > 1)
                    continue;

                // Example: min touches 2 with 4 touches gives 0.5, reaction 0.9 ATR gives 0.75,
                // volume ratio 1.5 gives 0.5, a touch today gives recency 1; score is
                // 0.2+0.225+0.1+0.1 = 0.625.
                var touchScore = Math.Clamp((touches.Count - _cfg.ChartGenericConfiguration.AutoLevelsMinTouches) / 4d, 0.0, 1.0);
                var reactionScore = Math.Clamp(maxReaction / 1.2, 0.0, 1.0);
                var volumeScore = Math.Clamp(maxVolumeRatio / 3d, 0.0, 1.0);
                var recencyScore = Math.Exp(-(DateTime.UtcNow - endTime).TotalDays / 10d);
                var score = 0.4 * touchScore + 0.3 * reactionScore + 0.2 * volumeScore + 0.1 * recencyScore;

                // The drawn price is the extreme high or low among the touch candles, not the
                // bucket price.
                var levelPrice = isResist
                    ? touches.Max(i => ohlc[i].High)
                    : touches.Min(i => ohlc[i].Low);

                levels.Add(new AutoLevel(
                    price: levelPrice,
                    touches: touches.Count,
                    volume: bucket.Volume,
                    type: isResist ? AutoLevelType.Resistance : AutoLevelType.Support,
                    startTime: startTime,
                    endTime: endTime,
                    age: breaks,
                    score: score));
            }
        }
    }

    /// <summary>
    /// Removes levels that have broken since their last touch, orders the rest by score and derives
    /// sync candidates and a fingerprint from their keys; the returned tolerance becomes
    /// _cachedSrTolerance.
    /// </summary>
    private (double atr, List<AutoLevel> levels, List<AutoLevelsService.AutoSyncCandidate> syncCandidates, string fingerprint) BuildSyncSet(
        List<VolumedOHLC> ohlc,
        List<AutoLevel> rawLevels,
        double tolerancePercent)
    {
        // Same formula Render uses as a fallback, so tolerances match before and after a result is
        // published.
        var atrForFilter = ComputeSrTolerance(ohlc, tolerancePercent, 0.3);

        var levels = rawLevels
            .Where(x => !HasMeaningfulBrokenLevel(x, ohlc, atrForFilter, 1, 1.6, 0.5, 1d))
            .OrderByDescending(x => x.Score)
            .ToList();

        var syncCandidates = BuildAutoLevelSyncCandidates(levels, atrForFilter);

        // Fingerprint считаем по уже очищенным кандидатам, чтобы не дергать sync-цикл
        // на флуктуациях (например, score), которые в синк не попадают.
        var syncFingerprint = string.Join("|", syncCandidates.Select(x => x.Key));
        return (atrForFilter, levels, syncCandidates, syncFingerprint);
    }

    
    /// <summary>
    /// Wilder-style average true range: the first period true ranges (from candle 1) are averaged,
    /// then each later range is blended as (atr*(period-1)+tr)/period. Returns 0 when there are
    /// fewer than period+2 candles, otherwise at least 1e-12.
    /// </summary>
    private static double CalcAtr(IReadOnlyList<VolumedOHLC> candles, int period)
    {
        if (candles.Count < period + 2)
            return 0;

        double atr = 0;
        for (var i = 1; i <= period; i++)
        {
            var high = candles[i].High;
            var low = candles[i].Low;
            var prevClose = GetPrevCloseSafe(i, candles);
            var tr = Math.Max(high - low, Math.Max(Math.Abs(high - prevClose), Math.Abs(low - prevClose)));
            atr += tr;
        }

        atr /= period;
        var alpha = 1.0 / period;

        for (var i = period + 1; i < candles.Count; i++)
        {
            var high = candles[i].High;
            var low = candles[i].Low;
            var prevClose = GetPrevCloseSafe(i, candles);
            var tr = Math.Max(high - low, Math.Max(Math.Abs(high - prevClose), Math.Abs(low - prevClose)));
            atr = (atr * (period - 1) + tr) * alpha;
        }

        return Math.Max(1e-12, atr);
    }

    /// <summary>
    /// The first candle has no predecessor, so its own close stands in for the previous one.
    /// </summary>
    private static double GetPrevCloseSafe(int idx, IReadOnlyList<VolumedOHLC> candles)
    {
        if (idx <= 0)
            return candles[idx].Close;

        return candles[idx - 1].Close;
    }

    /// <summary>
    /// Computes a running mean over the last period values with a sliding sum, not an exponential
    /// weighting; period 1 or less returns a copy.
    /// </summary>
    private static double[] Ema(double[] values, int period)
    {
        var n = values.Length;
        var result = new double[n];

        if (period <= 1)
        {
            Array.Copy(values, result, n);
            return result;
        }

        var sum = 0.0;
        for (var i = 0; i < n; i++)
        {
            sum += values[i];
            if (i >= period)
                sum -= values[i - period];

            // Before the first full window, every entry carries values[0]; e.g. with period 20,
            // entries 0..18 equal the first volume.
            result[i] = i >= period - 1
                ? sum / period
                : (i > 0 ? result[i - 1] : values[0]); // до SMA просто берем i-1
        }

        return result;
    }

    /// <summary>
    /// A candle is a high pivot when its high exceeds the left neighbours' and is not below the
    /// right neighbours', and likewise for lows; one candle can be both. Ties on the left
    /// disqualify, ties on the right do not, so among equal highs the earliest qualifies. The last
    /// right candles are never tested.
    /// </summary>
    private static List<Pivot> DetectFractalPivots(
        IReadOnlyList<VolumedOHLC> candles,
        int left,
        int right)
    {
        var res = new List<Pivot>();

        var n = candles.Count;
        var L = Math.Max(left, 1);
        var end = n - Math.Max(right, 1); // "подтверждённое" окно

        for (var i = L; i < end; i++)
        {
            var high = true;
            var low = true;

            var ch = candles[i].High;
            var cl = candles[i].Low;

            for (var k = 1; k <= left; k++)
            {
                if (candles[i - k].High >= ch)
                    high = false;
                if (candles[i - k].Low <= cl)
                    low = false;
            }

            for (var k = 1; k <= right; k++)
            {
                if (candles[i + k].High > ch)
                    high = false;
                if (candles[i + k].Low < cl)
                    low = false;
            }

            if (high)
                res.Add(new Pivot(i, ch, true));
            if (low)
                res.Add(new Pivot(i, cl, false));
        }

        return res;
    }

    /// <summary>
    /// Mean spacing of up to the last 50 candle gaps in seconds, at least 1; returns -1 for fewer
    /// than 3 candles.
    /// </summary>
    private static double CalcAvgCandleIntervalSecs(IReadOnlyList<VolumedOHLC> candles)
    {
        if (candles is null || candles.Count < 3)
            return -1.0;

        var sample = Math.Min(50, candles.Count - 1);
        double total = 0.0;
        var start = candles.Count - sample;

        for (var i = start; i < candles.Count; i++)
            total += (candles[i].DateTime - candles[i - 1].DateTime).TotalSeconds;

        var avg = total / sample;
        return Math.Max(1.0, avg);
    }

    private void TrimCache()
    {
        if (_cache.Count > MAX_CACHE_CANDLES)
            _cache.RemoveRange(0, _cache.Count - MAX_CACHE_CANDLES);
    }

    /// <summary>
    /// Replaces the cache with the chart candles, cancels any running calculation and clears all
    /// published levels and sync state so stale levels from another instrument or timeframe are not
    /// drawn.
    /// </summary>
    private void SeedCacheFromBot(IReadOnlyList<VolumedOHLC> chartCandles)
    {
        _calcCts.Cancel();
        _isCalculating = false;

        _cache.Clear();
        _cache.AddRange(chartCandles);
        _cacheAvgIntervalSecs = CalcAvgCandleIntervalSecs(_cache);
        TrimCache();

        _levelsLock.EnterWriteLock();
        try
        {
            // Cleared in place while the other lists are replaced with new instances.
            _rawLevels.Clear();

            _refinedLevels = new();
            _syncCandidates = new();
            _syncFingerprint = string.Empty;
            _cachedSrTolerance = 0;
            _levelsUpdatedAt = DateTime.MinValue;
            _levelsUpdatedRaised = false;
        }
        finally
        {
            _levelsLock.ExitWriteLock();
        }
    }

    /// <summary>
    /// Returns true as soon as any level that would be displayed has broken; levels failing the
    /// display thresholds are ignored.
    /// </summary>
    private bool ContainsLevelInList(List<AutoLevel>? levels, IReadOnlyList<VolumedOHLC> candles, double tolerance)
    {
        if (levels is null || levels.Count == 0)
            return false;

        foreach (var level in levels)
        {
            if (level.Touches < _cfg.ChartGenericConfiguration.AutoLevelsMinTouches)
                continue;

            if (level.Age > 1)
                continue;

            if (level.Score < 0.58)
                continue;

            if (HasMeaningfulBrokenLevel(level, candles, tolerance, 1, 1.6, 0.5, 1d))
            {
                return true;
            }
        }

        return false;
    }

    private void AppendNewTrades(IReadOnlyList<VolumedOHLC> chartCandles)
    {
        if (chartCandles is not { Count: > 0 })
            return;

        // Spacing of the incoming candles, compared with the cached spacing to detect a timeframe
        // switch.
        var prevAvgInterval = CalcAvgCandleIntervalSecs(chartCandles);

        if (_cache.Count == 0)
        {
            SeedCacheFromBot(chartCandles);
            return;
        }

        // A spacing ratio above 1.4 means another timeframe, e.g. 300 s against 60 s gives 5, so
        // the cache is rebuilt.
        if (_cacheAvgIntervalSecs > 0 && prevAvgInterval > 0
            && (_cacheAvgIntervalSecs > prevAvgInterval ? _cacheAvgIntervalSecs / prevAvgInterval : prevAvgInterval / _cacheAvgIntervalSecs) > 1.4)
        {
            SeedCacheFromBot(chartCandles);
            return;
        }

        var lastCachedTime = _cache[^1].DateTime;

        // Searches from the end for the candle matching the cache's last time, usually the
        // still-forming candle.
        var splitByMatchingTime = -1;
        for (var i = chartCandles.Count - 1; i >= 0; i--)
        {
            if (chartCandles[i].DateTime == lastCachedTime)
            {
                splitByMatchingTime = i;
                break;
            }
        }

        if (splitByMatchingTime >= 0)
        {
            // The matching candle replaces the cached one so updates to the forming candle are
            // kept, then any newer candles are appended.
            _cache[^1] = chartCandles[splitByMatchingTime];

            for (var i = splitByMatchingTime + 1; i < chartCandles.Count; i++)
                _cache.Add(chartCandles[i]);

            TrimCache();

            return;
        }

        // No time match: append every candle newer than the cache end; if none is newer, the cache
        // stays as is.
        var startFrom = -1;

        for (var i = 0; i < chartCandles.Count; i++)
        {
            if (chartCandles[i].DateTime > lastCachedTime)
            {
                startFrom = i;
                break;
            }
        }

        if (startFrom >= 0)
        {
            for (var i = startFrom; i < chartCandles.Count; i++)
                _cache.Add(chartCandles[i]);

            TrimCache();

            return;
        }
    }

    /// <summary>
    /// The larger of a price fraction of the average close and a multiple of the 14-period ATR,
    /// floored at 1e-12.
    /// </summary>
    private static double ComputeSrTolerance(IReadOnlyList<VolumedOHLC> candles, double percent, double atrMultiplier)
    {
        var avgClose = candles.Average(c => c.Close);
        var atr = CalcAtr(candles, 14);
        return Math.Max(1e-12, Math.Max(avgClose * percent, atr * atrMultiplier));
    }

    /// <summary>
    /// Scans candles after the level's last touch, within the last 300, for a wide close beyond the
    /// level, a large wick through it, or closesCount consecutive closes past it. Example for
    /// resistance 100, tolerance 0.5: a close above 100.8 is wide, above 100.5 counts as a breaking
    /// close.
    /// </summary>
    private bool HasMeaningfulBrokenLevel(AutoLevel level, IReadOnlyList<VolumedOHLC> candles, double tolerance, int closesCount, double wideRatio, double rangeMultiplier, double toleranceMultiplier)
    {
        var breakCloseCount = 0;

        for (var i = Math.Max(0, candles.Count - BREAK_LOOKBACK_CANDLES); i < candles.Count; i++)
        {
            var candle = candles[i];
            if (candle.DateTime <= level.EndTime)
                continue;

            var range = Math.Max(1e-12, candle.High - candle.Low);
            var breakClose = level.Type == AutoLevelType.Resistance ? candle.Close > level.Price + tolerance : candle.Close < level.Price - tolerance;
            var breakWide = level.Type == AutoLevelType.Resistance
                ? candle.Close > level.Price + tolerance * wideRatio
                : candle.Close < level.Price - tolerance * wideRatio;

            var breakWick = level.Type == AutoLevelType.Resistance
                ? Math.Max(0.0, candle.High - level.Price)
                : Math.Max(0.0, level.Price - candle.Low);

            // The wick counts as a break when it reaches past the level by at least the larger of
            // tolerance times toleranceMultiplier and rangeMultiplier of the candle's range.
            var isBigBreakByLevelRange = breakWick >= Math.Max(tolerance * toleranceMultiplier, range * rangeMultiplier);

            if (breakWide || isBigBreakByLevelRange)
                return true;

            // A non-breaking close resets the run, so closesCount closes must be consecutive.
            if (breakClose)
            {
                breakCloseCount++;
                if (breakCloseCount >= closesCount)
                    return true;
            }
            else
            {
                breakCloseCount = 0;
            }
        }
        return false;
    }

    /// <summary>
    /// Converts the tolerance to a decimal price step with a floor of 0.000001.
    /// </summary>
    private decimal CandlePriceStep(double srTolerance)
    {
        return (decimal)Math.Max(0.000001, srTolerance);
    }

    /// <summary>
    /// Sends an empty candidate set for the given key with zero throttle.
    /// </summary>
    private void SyncOrderbookLevels(CurrencyPair currencyPair, string level, decimal price)
    {
        _autoLevelsService.SyncAutoLevels(currencyPair, level, Array.Empty<AutoLevelsService.AutoSyncCandidate>(), price, TimeSpan.Zero, 0.25m);
    }

    /// <summary>
    /// Applies the same display thresholds as Render and keys each candidate by timeframe, side and
    /// price bucket so small price drift keeps the same key; supports map to Buy and resistances to
    /// Sell, up to 64.
    /// </summary>
    private List<AutoLevelsService.AutoSyncCandidate> BuildAutoLevelSyncCandidates(List<AutoLevel> levels, double CandleClusterSpan)
    {
        var step = Math.Max(1e-12, CandleClusterSpan);
        var result = new List<AutoLevelsService.AutoSyncCandidate>();

        foreach (var level in levels)
        {
            if (level.Touches < _cfg.ChartGenericConfiguration.AutoLevelsMinTouches)
                continue;

            if (level.Age > 1)
                continue;

            if (level.Score < 0.58)
                continue;

            var side = level.Type == AutoLevelType.Support ? TradingOperationType.Buy : TradingOperationType.Sell;
            // Example: price 100.3 and step 0.45 give bucket 223 and a key such as
            // "AutoLevels:60|Sell|223".
            var levelBucket = (long)Math.Round(level.Price / step);
            var key = $"{CommonGenericLevelKey}|{side}|{levelBucket}";

            result.Add(new AutoLevelsService.AutoSyncCandidate(
                key,
                (decimal)level.Price,
                side,
                AUTO_LEVEL_GENERIC_TYPE,
                level.Score,
                level.EndTime));

            if (result.Count >= MAX_SYNC_CANDIDATES)
                break;
        }

        return result;
    }

    /// <summary>
    /// Handles the sync toggle, clears the previous key when the timeframe key changes, then sends
    /// the current candidates when their key set changed or 350 ms have passed.
    /// </summary>
    private void SyncSrLevels(bool enabled, CurrencyPair currencyPair, double srTolerance, List<AutoLevel> levels)
    {
        if (_syncEnabledState != enabled)
        {
            // Turning sync off sends an empty set under the last key and step so earlier
            // candidates are not left behind, and resets the fingerprint so re-enabling resends at
            // once.
            if (enabled is false)
            {
                var step = _syncedPriceStep > 0 ? _syncedPriceStep : CandlePriceStep(srTolerance);
                var level = _syncedLevelKey ?? CommonGenericLevelKey;
                SyncOrderbookLevels(currencyPair, level, step);

                _lastSyncFingerprint = string.Empty;
            }

            _syncEnabledState = enabled;
        }

        if (enabled is false)
            return;

        var srLevel = CommonGenericLevelKey;

        // A new timeframe key means the old key's candidates are replaced with an empty set before
        // the new ones are sent.
        if (_syncedLevelKey is not null && _syncedLevelKey != srLevel)
        {
            var oldStep = _syncedPriceStep > 0 ? _syncedPriceStep : CandlePriceStep(srTolerance);
            SyncOrderbookLevels(currencyPair, _syncedLevelKey, oldStep);
            _lastSyncFingerprint = string.Empty;
        }

        _syncedLevelKey = srLevel;
        _syncedPriceStep = CandlePriceStep(srTolerance);

        var candidates = BuildAutoLevelSyncCandidates(levels, srTolerance);
        var fingerprint = string.Join("|", candidates.Select(x => x.Key));
        var now = DateTime.UtcNow;

        // Identical key sets are still resent every 350 ms, carrying fresh prices and scores for
        // the same buckets.
        if (fingerprint != _lastSyncFingerprint || (now - _lastSyncTime).TotalMilliseconds >= SYNC_THROTTLE_MS)
        {
            _lastSyncFingerprint = fingerprint;
            _lastSyncTime = now;
            _autoLevelsService.SyncAutoLevels(currencyPair, CommonGenericLevelKey, candidates, _syncedPriceStep, TimeSpan.FromMilliseconds(SYNC_THROTTLE_MS), 0.25m);
        }
    }

    /// <summary>
    /// Stops any running calculation and releases the token source and lock.
    /// </summary>
    public void Dispose()
    {
        _calcCts.Cancel();
        _calcCts.Dispose();
        _levelsLock.Dispose();
    }

    /// <summary>
    /// Type is true for a high pivot and false for a low pivot.
    /// </summary>
    private readonly struct Pivot(int Index, double Price, bool Type)
    {
        public readonly int Index = Index;
        public readonly double Price = Price;
        public readonly bool Type = Type;
    }

    /// <summary>
    /// Immutable level: Touches counts qualifying pivots, Volume sums the bucket's pivot candle
    /// volumes, Age is the break count and Score lies in 0..1.
    /// </summary>
    private readonly struct AutoLevel(double price, int touches, double volume, AutoLevelType type, DateTime startTime, DateTime endTime, int age, double score)
    {
        public readonly double Price = price;
        public readonly int Touches = touches;
        public readonly double Volume = volume;
        public readonly AutoLevelType Type = type;
        public readonly DateTime StartTime = startTime;
        public readonly DateTime EndTime = endTime;
        public readonly int Age = age;
        public readonly double Score = score;
    }

    private enum AutoLevelType
    {
        Resistance = 0,
        Support = 1,
    }

    /// <summary>
    /// Mutable accumulator per price bucket; being a struct it must be stored back after each
    /// change, while Indexes is a shared list reference.
    /// </summary>
    private struct SRBucket
    {
        public bool Type;
        public double Price;
        public DateTime StartTime;
        public DateTime EndTime;
        public List<int> Indexes;
        public double Volume;
    }
}
