/*
 * Finds sloped resistance lines through falling highs and support lines through rising lows in a
 * candle series, and draws them on a chart. Render merges incoming candles into a cache of up to
 * 20,000 and copies the newest 5,000. It starts a background compute when the candles, touch
 * settings or median range differ from those recorded at the previous start. That task pairs swing
 * and pivot anchors into lines, then checks, scores and clusters them. The result is posted back
 * through the captured SynchronizationContext and drawn by later frames.
 */
using JalbeDex.ApplicationCore.Configurations;
using JalbeDex.ApplicationCore.Localization.Enums;
using JalbeDex.ApplicationCore.Primitives.Enums.Chart;
using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using JalbeDex.Presentation.Controls.Chart;
using JalbeDex.Presentation.Controls.Chart.Extensions;
using ScottPlot;
using SkiaSharp;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Coordinates = ScottPlot.Coordinates;

namespace JalbeDex.Presentation.Controls.Chart.Indicators;

/// <summary>
/// Auto-Trends indicator: finds and plots technical support/resistance trend lines
/// from anchor structure on the candle series.
///
/// Lifecycle:
/// - Render (UI thread): snapshots candles, decides whether the cached lines are stale and starts a background recompute if needed.
/// - Background: detects swings and pivots, builds/scores/clusters lines, publishes results via SynchronizationContext.
/// - Render: draws the cached candidates using current axes each frame.
/// </summary>
public class AutoTrends : AbstractIndicator, IDisposable
{
    #region Background computation

    /// <summary>
    /// Replaced on each recompute. Cancelling it stops the previous task from publishing, both
    /// before it posts and inside its posted callback.
    /// </summary>
    private CancellationTokenSource _computeCts = new();
    private readonly AppConfiguration _config;
    private readonly SynchronizationContext _syncContext;
    /// <summary>
    /// Set when a compute starts. Cleared when it publishes, when it is cancelled before posting,
    /// or when the source is replaced. While it is set Render starts no compute, but the recorded
    /// trigger values stay untouched, so changes seen meanwhile are picked up on a later frame.
    /// </summary>
    private volatile bool _computing;

    /// <summary>Volatile snapshot read by render, replaced under the write lock when a recompute finishes.</summary>
    private volatile List<TrendLineCandidate> _cachedCandidates = [];
    /// <summary>
    /// Taken for writing around each swap of _cachedCandidates. Render reads the volatile field
    /// without it, and a published list is never modified after the swap.
    /// </summary>
    private readonly ReaderWriterLockSlim _cacheLock = new();

    /// <summary>Last candle time and candle count seen at the last recompute.</summary>
    private DateTime _triggerLastCandle = DateTime.MinValue;
    /// <summary>
    /// Together with _triggerLastCandle, detects a changed candle set. Either the count differs, or
    /// the count is the same and the last time differs; the second case is how new candles show
    /// once trimming holds the count at 20,000.
    /// </summary>
    private int _triggerCandleCount;

    #endregion

    #region Constants

    /// <summary>
    /// Render passes at most this many of the newest cached candles to a compute, so every
    /// bar-count limit below counts bars within that window.
    /// </summary>
    private const int RecentCandlesWindow = 5_000;
    private const int PivotLeftBars = 3;
    private const int PivotRightBars = 3;
    /// <summary>
    /// A swing needs a counter-move of at least this many ATRs or MinMovePercent of the average
    /// close, whichever is larger.
    /// </summary>
    private const double MinSeparationAtr = 1.0;
    private const double MinMovePercent = 0.0025;
    /// <summary>
    /// A side with at least MinSwingAnchors swings uses them alone; otherwise prominent pivots top
    /// it up. Either way only the latest MaxSearchAnchors are paired into lines.
    /// </summary>
    private const int MaxSearchAnchors = 16;
    private const int MinSwingAnchors = 8;
    private const int ProminenceWindowBars = 25;
    private const double MinProminenceAtr = 0.8;
    /// <summary>
    /// MaxLinesPerDirection caps the lines kept per side after clustering, MaxCachedCandidates caps
    /// the merged result of both sides, and RenderLimit caps the lines drawn per frame.
    /// </summary>
    private const int MaxLinesPerDirection = 3;
    private const double MinPriorityScore = 0.35;
    private const int MaxCachedCandidates = 8;
    private const int RenderLimit = 8;
    /// <summary>
    /// Two anchors must be between PivotMinBarsApart and MaxSegmentLengthBars bars apart to form a
    /// line.
    /// </summary>
    private const int PivotMinBarsApart = 8;
    private const int MaxSegmentLengthBars = 2_500;
    private const int SequenceWindow = 8;
    /// <summary>
    /// With this at 1, the first close beyond the touch tolerance counts as a break in both break
    /// checks.
    /// </summary>
    private const int ConsecutiveClosesBeforeBreak = 1;
    /// <summary>
    /// A single candle breaks a line at once in either of two cases. Its close lies beyond
    /// StrongBreakToleranceFactor tolerances, or its wick reaches past the line by at least the
    /// larger of MinWickPenetrationAtr tolerances and WickPenetrationMinRangeFactor of its range.
    /// </summary>
    private const double StrongBreakToleranceFactor = 1.6;
    private const double WickPenetrationMinRangeFactor = 0.5;
    private const double MinWickPenetrationAtr = 1.0;
    private const int VolumeContextWindow = 20;
    /// <summary>
    /// Used as the ATR multiplier for the touch tolerance when the configured value is zero or
    /// negative.
    /// </summary>
    private const double DefaultTouchToleranceAtr = 0.35;
    /// <summary>
    /// A broken line is drawn only until this many minutes after its break time, measured against
    /// the current UTC time.
    /// </summary>
    private const double BrokenLineExpiryMinutes = 10.0;
    /// <summary>
    /// Between its anchors, a pivot lying beyond the line by more than this many touch tolerances
    /// discards the whole pair.
    /// </summary>
    private const double IntersectionNoCrossingAtrMultiplier = 2.0;
    /// <summary>
    /// Candles past this count are dropped from the front of the source cache.
    /// </summary>
    private const int MaxCachedSourceCandles = 20_000;

    #endregion

    #region Internal data structures

    private enum FractalDirection { Up = 0, Down = 1 }

    /// <summary>
    /// One finished line. Its endpoints come from candle times and prices, and its slope is in
    /// price per second. A breakthrough time of DateTime.MaxValue marks a line that is not broken.
    /// </summary>
    private readonly struct TrendLineCandidate(
        FractalDirection fractalDirection,
        DateTime startDateTime,
        double startPrice,
        DateTime endDateTime,
        double endPrice,
        double slope,
        int touches,
        double priorityScore,
        DateTime breakthroughDateTime
    )
    {
        public FractalDirection GetFractalDirection() => fractalDirection;
        public DateTime GetStartDateTime() => startDateTime;
        public double GetStartPrice() => startPrice;
        public DateTime GetEndDateTime() => endDateTime;
        public double GetEndPrice() => endPrice;

        /// <summary>Slope in price units per second.</summary>
        public double GetSlope() => slope;
        public int GetTouches() => touches;
        public double GetPriorityScore() => priorityScore;
        public DateTime GetBreakthroughDateTime() => breakthroughDateTime;

        /// <summary>Given a DateTime, project Y along the line.</summary>
        public double PriceAt(DateTime when)
        {
            // The line is extended linearly before its start and after its end. Example: start
            // price 100 at 10:00 with slope −0.001 per second gives 100 − 0.001 × 600 = 99.4 at
            // 10:10.
            return GetStartPrice() + GetSlope() * (when - GetStartDateTime()).TotalSeconds;
        }
    }

    /// <summary>
    /// Index is a position in the candle window given to the compute. Price is that candle's High
    /// for a high point or its Low for a low point.
    /// </summary>
    private readonly struct PivotPoint(int index, double price, bool isHigh)
    {
        public int GetIndex() => index;
        public double GetPrice() => price;
        public bool GetIsHigh() => isHigh;
    }

    #endregion

    #region State

    /// <summary>
    /// Built from exchange, market type and display symbol. A different key discards the cached
    /// candles and the published lines.
    /// </summary>
    private string? _currencyPairKey;
    private readonly List<VolumedOHLC> _cachedCandles = [];
    /// <summary>
    /// Average candle spacing in seconds of the cached source, or −1 when there were too few
    /// candles to estimate it. It is used to notice a timeframe switch.
    /// </summary>
    private double _cachedTimeframeSec = -1;
    private double _lastComputedMedianRange = -1;
    /// <summary>
    /// Values recorded when the last compute started. The default signature alone makes the first
    /// Render see a changed last candle and start a compute.
    /// </summary>
    private (DateTime DateTime, double Open, double High, double Low, double Close, double Volume) _lastComputedSignature;
    private int _lastComputedMinTouches = -1;
    private double _lastComputedTouchTolerance = -1;
    /// <summary>
    /// One paint is reused for every line, and Render sets its color, alpha and stroke width before
    /// each draw.
    /// </summary>
    private readonly SKPaint _lineRenderPaint;

    #endregion

    public AutoTrends(AppConfiguration cfg) : base(
        TranslationKey.AutoTrendsIndicator,
        IndicatorType.AutoTrends)
    {
        _config = cfg;
        // Results are posted back to the constructing thread's context. Without one, a plain
        // SynchronizationContext is used, whose Post queues the callback to the thread pool.
        _syncContext = SynchronizationContext.Current ?? new SynchronizationContext();
        _lineRenderPaint = new SKPaint
        {
            IsAntialias = true,
            StrokeWidth = 1f
        };
    }

    /// <summary>
    /// Runs each frame. It refreshes the source cache, decides whether to start a background
    /// compute, then draws whatever the last finished compute published. A frame can therefore show
    /// lines from an older candle set while a new compute runs.
    /// </summary>
    public override void Render(
        RenderPack rp,
        List<VolumedOHLC> ohlc,
        ChartBase.ChartPalette palette,
        IAxes axes,
        CurrencyPair currencyPair,
        List<VolumedOHLC> last24hCache)
    {
        if (ohlc == null || ohlc.Count == 0)
            return;

        _lineRenderPaint.Color = palette.PaintAutoTrendsLine.Color;

        #region Update source candle cache

        // Any change of exchange, market type or symbol reloads the cache instead of merging into
        // it.
        var currentKey = $"{currencyPair.ExchangeType}|{currencyPair.MarketType}|{currencyPair.DisplaySymbol}";
        if (_currencyPairKey != currentKey)
        {
            _currencyPairKey = currentKey;
            _ReplaceSourceCandles(ohlc);
        }
        else
        {
            _AppendMissingSourceCandles(ohlc);
        }

        if (_cachedCandles.Count == 0)
            return;

        #endregion

        #region Read current cached state

        var maxSourceCandlesToUse = RecentCandlesWindow;
        // Both branches produce a new list, so the background compute never sees later changes to
        // _cachedCandles.
        var candles = _cachedCandles.Count <= maxSourceCandlesToUse
            ? new List<VolumedOHLC>(_cachedCandles)
            : _cachedCandles.GetRange(_cachedCandles.Count - maxSourceCandlesToUse, maxSourceCandlesToUse);

        var lastCandle = candles[^1];
        // The median range feeds the touch tolerance, so a change in it is one of the recompute
        // triggers.
        var medianRange = _ComputeMedianCandleRange(candles);

        #region Trigger decision + invalidation

        // A different count means candles were added or the source was reloaded. The same count
        // with a different last time means the window slid forward after trimming.
        bool candleSetChanged;
        if (_triggerCandleCount == _cachedCandles.Count)
            candleSetChanged = _triggerCandleCount > 0 && _triggerLastCandle != _cachedCandles[^1].DateTime;
        else
            candleSetChanged = true;

        var signature = (lastCandle.DateTime, lastCandle.Open, lastCandle.High, lastCandle.Low, lastCandle.Close, lastCandle.Volume);
        // True on the first run, or when the last candle keeps its time but an OHLC or volume
        // value moved beyond _IsNear, as with a candle still forming. A new last time leaves this
        // false; candleSetChanged catches it instead.
        var lastCandleChanged = _lastComputedSignature.DateTime == default
                                || (_lastComputedSignature.DateTime == signature.DateTime
                                    && (!_IsNear(_lastComputedSignature.Open, signature.Open)
                                        || !_IsNear(_lastComputedSignature.High, signature.High)
                                        || !_IsNear(_lastComputedSignature.Low, signature.Low)
                                        || !_IsNear(_lastComputedSignature.Close, signature.Close)
                                        || !_IsNear(_lastComputedSignature.Volume, signature.Volume)));
        // Both the configured minimum touches and the touch tolerance in ATR shape the lines a
        // compute produces, so a change in either forces a recompute.
        var settingsChanged = _lastComputedMinTouches != _config.ChartGenericConfiguration.AutoTrendsMinTouches
                              || !_IsNear(_lastComputedTouchTolerance, _config.ChartGenericConfiguration.AutoTrendsTouchToleranceAtr);
        var rangeChanged = !_IsNear(_lastComputedMedianRange, medianRange);

        // An empty published list also counts as stale, so while no lines are found, a compute
        // starts on each frame that finds none running. The recorded values are updated only when
        // a compute actually starts.
        if ((_cachedCandidates.Count == 0 || candleSetChanged || lastCandleChanged || settingsChanged || rangeChanged) && !_computing)
        {
            _Invalidate(candles, medianRange);
            _triggerCandleCount = _cachedCandles.Count;
            _triggerLastCandle = _cachedCandles[^1].DateTime;
            _lastComputedSignature = signature;
            _lastComputedMedianRange = medianRange;
            _lastComputedMinTouches = _config.ChartGenericConfiguration.AutoTrendsMinTouches;
            _lastComputedTouchTolerance = _config.ChartGenericConfiguration.AutoTrendsTouchToleranceAtr;
        }

        #endregion

        #endregion

        #region Read cached result and render

        // The volatile reference is read once, so the loop works on one list even if a compute
        // publishes mid-frame.
        var candidates = _cachedCandidates;

        if (candidates.Count == 0)
            return;

        // Pixel-to-chart coordinate bounds
        var dataRect = axes.DataRect;
        // Drawing is clipped to the plot's data area, so lines extended to the last candle stay
        // inside the axes.
        var skClipRect = new SKRect(dataRect.Left, dataRect.Top, dataRect.Right, dataRect.Bottom);

        var lastDateTime = candles[^1].DateTime;
        var lastX = lastDateTime.ToOADate();
        var nowUtc = DateTime.UtcNow;

        var priceMin = axes.YAxis.Range.Min;
        var priceMax = axes.YAxis.Range.Max;

        // Distance filter: skip candidates too far from current price
        var lastPrice = Math.Abs(candles[^1].Close);
        // The filter is turned off when the last close is at or near zero, where a relative
        // distance has no meaning.
        var useDistanceFilter = _config.ChartGenericConfiguration.AutoTrendsDistanceFilterEnabled && lastPrice > 1e-12;
        // The setting is a percent: 5 becomes 0.05. A negative setting becomes 0, which skips
        // every line whose right end is not exactly at the last close.
        var maxDistanceFraction = useDistanceFilter
            ? Math.Max(0, _config.ChartGenericConfiguration.AutoTrendsDistanceFilterPercent) / 100.0
            : 0.0;

        var renderedCount = 0;
        rp.Canvas.Save();
        rp.Canvas.ClipRect(skClipRect, SKClipOperation.Intersect, true);

        foreach (var candidate in candidates)
        {
            // The configured minimum is used as it stands here, while the compute raises it to at
            // least 2, so a setting below 2 filters nothing.
            if (candidate.GetTouches() < _config.ChartGenericConfiguration.AutoTrendsMinTouches)
                continue;

            // Broken lines stay visible only for a short while
            var isBroken = candidate.GetBreakthroughDateTime() != DateTime.MaxValue;
            // Example: a line broken 12 minutes ago is skipped, while one broken 8 minutes ago is
            // drawn, dimmed further down.
            if (isBroken && (nowUtc - candidate.GetBreakthroughDateTime()).TotalMinutes > BrokenLineExpiryMinutes)
                continue;

            // Shift the line outward by the deepest penetration since its start
            var iLen = 0.0;
            // Finds the deepest excursion beyond the line from its start time on, across every
            // candle in the window. For a resistance line this is highs above it; for a support
            // line, lows below it.
            for (var i = 0; i < candles.Count; i++)
            {
                var candle = candles[i];
                if (candle.DateTime < candidate.GetStartDateTime())
                    continue;

                var linePrice = candidate.PriceAt(candle.DateTime);
                if (candidate.GetFractalDirection() == FractalDirection.Up)
                {
                    var d = candle.High - linePrice;
                    if (d > iLen) iLen = d;
                }
                else
                {
                    var d = linePrice - candle.Low;
                    if (d > iLen) iLen = d;
                }
            }

            // Both ends move outward by that depth, so the drawn line clears all price since its
            // start. Example: a resistance line at 100.0 with a later high of 100.4 is drawn 0.4
            // higher along its whole length.
            var sign = candidate.GetFractalDirection() == FractalDirection.Up ? 1.0 : -1.0;
            var projLeft = candidate.GetStartPrice() + sign * iLen;
            var projRight = candidate.PriceAt(lastDateTime) + sign * iLen;

            // Distance filter: skip if too far from current price
            if (useDistanceFilter)
            {
                // Example: last close 200, shifted right end 212 and a 5% filter give 12 / 200 =
                // 0.06 > 0.05, so the line is skipped.
                if (Math.Abs(projRight - candles[^1].Close) / lastPrice > maxDistanceFraction) continue;
            }

            // Viewport guard: skip if both projections are outside visible range
            if ((Math.Min(projLeft, projRight) > priceMax && Math.Max(projLeft, projRight) > priceMax) ||
                (Math.Min(projLeft, projRight) < priceMin && Math.Max(projLeft, projRight) < priceMin))
            {
                continue;
            }

            // Age and directional intensity
            var rawIntensity = Math.Clamp((candidate.GetPriorityScore() - 0.35) / Math.Max(0.01, 0.65), 0d, 1d);
            _lineRenderPaint.StrokeWidth = (float)(0.6 + rawIntensity * 2.6);
            var daysOld = (float)(nowUtc - candidate.GetEndDateTime()).TotalDays;
            // Age counts from the line's end anchor, and each day removes 30 from a base alpha
            // floored at 90. Example: intensity 0.5 and 2 days give 0.75 × 195 = 146.25; a broken
            // line scales this to about 80.
            var ageFactor = (0.5 + rawIntensity * 0.5) * Math.Clamp(255f - daysOld * 30f, 90f, 255f);
            if (isBroken)
                ageFactor *= 0.55;
            // The floor of 40 keeps old, weak or broken lines faintly visible.
            var alpha = (byte)Math.Clamp(
                ageFactor,
                40d, 255d);
            _lineRenderPaint.Color = palette.PaintAutoTrendsLine.Color.WithAlpha(alpha);

            // The left end sits at the start anchor's time and the right end at the last candle. A
            // line is thus extended past its end anchor up to current price.
            var startPixel = axes.GetSkPoint(new Coordinates(candidate.GetStartDateTime().ToOADate(), projLeft));
            var endPixel = axes.GetSkPoint(new Coordinates(lastX, projRight));

            rp.Canvas.DrawLine(startPixel.X, startPixel.Y, endPixel.X, endPixel.Y, _lineRenderPaint);
            renderedCount++;
            // Candidates are sorted by priority, so the cap keeps the highest-scored lines that
            // passed the filters.
            if (renderedCount >= RenderLimit)
                break;
        }

        // Matches the Save above and drops the clip for later drawing.
        rp.Canvas.Restore();

        #endregion
    }

    #region Helpers

    /// <summary>
    /// A relative comparison whose scale never drops below 1. Example: 1000 and 1000.000001 differ
    /// by 1e-6, which equals 1000 × 1e-9, so they count as near. 0.1 and 0.1000000005 are near
    /// because the scale is 1.
    /// </summary>
    private static bool _IsNear(double first, double second, double epsilon = 1e-9)
    {
        var diff = Math.Abs(first - second);
        var scale = Math.Max(1, Math.Max(Math.Abs(first), Math.Abs(second)));
        return diff <= scale * epsilon;
    }

    /// <summary>
    /// Takes each candle's range as a fraction of its close, then halves the median. The median
    /// index is Length / 2, the upper middle element for even counts. Example: a median range of
    /// 0.4% gives 0.002.
    /// </summary>
    private static double _ComputeMedianCandleRange(IReadOnlyList<VolumedOHLC> candles)
    {
        if (candles == null || candles.Count < VolumeContextWindow)
            return 0.0005; // safe default

        var ranges = new double[candles.Count];
        for (var i = 0; i < candles.Count; i++)
        {
            var c = candles[i];
            var denom = Math.Max(1e-12, Math.Abs(c.Close));
            ranges[i] = Math.Max(0, (c.High - c.Low) / denom);
        }

        Array.Sort(ranges);
        var median = ranges[ranges.Length / 2];

        // Clamp to sane percentage range: 0.01% to 0.3%
        return Math.Clamp(median * 0.5, 0.0001, 0.003);
    }

    /// <summary>
    /// Starts a background compute for the given window and median range. The lines already
    /// published stay in place until the new result is posted.
    /// </summary>
    private void _Invalidate(List<VolumedOHLC> candles, double medianRange)
    {
        // Launch async recompute — preserve last valid cache until available
        try
        {
            // Cancelling first means a task still running, or a post still queued, from the
            // previous compute finds its token cancelled and discards its result.
            _computeCts.Cancel();
        }
        catch { }
        _computeCts.Dispose();
        // Set before the task is queued, so a frame arriving meanwhile does not start another
        // compute.
        _computing = true;
        _computeCts = new CancellationTokenSource();
        var token = _computeCts.Token;

        // The token passed to Task.Run only prevents a task that has not yet started. A running
        // compute checks the token at its own loop points.
        _ = Task.Run(() =>
        {
            var result = _ComputeNewCache(candles, medianRange, token);
            if (token.IsCancellationRequested)
            {
                _computing = false;
                return;
            }
            // Publishing runs on the context captured in the constructor. The token is checked
            // again there, because a newer compute may have started after this post was queued.
            _syncContext.Post(_ =>
            {
                if (token.IsCancellationRequested)
                    return;
                _cacheLock.EnterWriteLock();
                try
                {
                    _cachedCandidates = result;
                }
                finally
                {
                    _cacheLock.ExitWriteLock();
                }
                _computing = false;
            }, null);
        }, token);
    }

    /// <summary>
    /// Works on its own copy of the window. It computes ATR, touch tolerance, volume baseline and
    /// swing size, builds anchors for each side, finds lines per side, then merges both sides and
    /// keeps the eight with the highest priority.
    /// </summary>
    private List<TrendLineCandidate> _ComputeNewCache(
        IReadOnlyList<VolumedOHLC> candles,
        double medianRange,
        CancellationToken ct)
    {
        // Too few candles for a meaningful fit
        var n = candles.Count;
        if (n < 50)
            return [];

        // -- Anchor detection --------------------------------------------
        var minTouches = Math.Max(2, _config.ChartGenericConfiguration.AutoTrendsMinTouches);
        var atrP14 = _ComputeAtr(candles, 14);
        var avgClose = candles.Average(x => x.Close);
        var tolerance = _config.ChartGenericConfiguration.AutoTrendsTouchToleranceAtr;
        if (tolerance <= 0) tolerance = DefaultTouchToleranceAtr;
        // The larger of a price-based and an ATR-based tolerance wins. Example: average close 100
        // and median range 0.002 give 0.2, ATR 1.0 at 0.35 ATRs gives 0.35, so touches must lie
        // within 0.35 of the line.
        var touchTolerance = Math.Max(avgClose * medianRange, atrP14 * tolerance);

        // Pre-compute volume baseline once
        var baseline = _ComputeVolumeBaseline(candles, VolumeContextWindow);

        // Example with the same numbers: max(1.0 × 1.0, 100 × 0.0025) = 1.0, so a swing needs a
        // counter-move of at least 1.0.
        var minMove = Math.Max(atrP14 * MinSeparationAtr, avgClose * MinMovePercent);
        var swings = _FindSwings(candles, minMove);
        var highSwings = swings.Where(x => x.GetIsHigh()).ToList();
        var lowSwings = swings.Where(x => !x.GetIsHigh()).ToList();
        // Swings seed the line pairs. The strict 3-bar pivots top up thin swing sets and also
        // serve as the touch points checked between anchors.
        var pivot3Anchors = _GetPivot3Anchors(candles, PivotLeftBars, PivotRightBars);
        var pivot3Highs = pivot3Anchors.Where(x => x.GetIsHigh()).OrderBy(x => x.GetIndex()).ToList();
        var pivot3Lows = pivot3Anchors.Where(x => !x.GetIsHigh()).OrderBy(x => x.GetIndex()).ToList();
        var highAnchors = _BuildSearchAnchors(highSwings, pivot3Highs, true, candles, atrP14);
        var lowAnchors = _BuildSearchAnchors(lowSwings, pivot3Lows, false, candles, atrP14);

        // -- Sequence detection -----------------------------------------
        var lastCandleTime = candles[^1].DateTime;
        // Render passes at most 5,000 candles, so this index is 0 and line overlap is judged
        // across the whole window.
        var recentCutoff = candles[Math.Max(0, n - RecentCandlesWindow)].DateTime;

        List<TrendLineCandidate> raw = new(16);
        raw.AddRange(_FindCirculationSequences(
            highAnchors, pivot3Highs, true, candles, atrP14, baseline, touchTolerance,
            minTouches, lastCandleTime, recentCutoff, ct));
        raw.AddRange(_FindCirculationSequences(
            lowAnchors, pivot3Lows, false, candles, atrP14, baseline, touchTolerance,
            minTouches, lastCandleTime, recentCutoff, ct));

        // -- Sort by priority desc and keep the top 8 -------------------
        raw.Sort((first, second) => second.GetPriorityScore().CompareTo(first.GetPriorityScore()));
        if (raw.Count > MaxCachedCandidates) raw = raw.GetRange(0, MaxCachedCandidates);

        return raw;
    }

    /// <summary>
    /// Scans candles after the end point and returns the first break time, or DateTime.MaxValue if
    /// none. The line is projected by time, unlike the per-bar projection between anchors. Example:
    /// tolerance 0.35, resistance at 100, candle range 1.0. A wick must reach max(0.35, 0.5) = 0.5,
    /// so a high of 100.6 breaks the line, and so does a close above 100.35.
    /// </summary>
    private static DateTime _FindBreakthrough(
        IReadOnlyList<VolumedOHLC> candles,
        int anchorRightIndex,
        DateTime anchorStartDateTime,
        double anchorStartPrice,
        double anchorSlopeRaw,
        double touchTolerance,
        bool isHigh)
    {
        var bodyConsecutive = 0;

        for (var i = anchorRightIndex + 1; i < candles.Count; i++)
        {
            var candle = candles[i];
            var price = anchorStartPrice + anchorSlopeRaw * (candle.DateTime - anchorStartDateTime).TotalSeconds;
            var candleRange = Math.Max(1e-12, candle.High - candle.Low);

            var bodyBreak = isHigh ? candle.Close > price + touchTolerance : candle.Close < price - touchTolerance;

            var bodyBreakDynamic = isHigh
                ? candle.Close > price + (touchTolerance * StrongBreakToleranceFactor)
                : candle.Close < price - (touchTolerance * StrongBreakToleranceFactor);

            var wickPenetration = isHigh ? Math.Max(0, candle.High - price) : Math.Max(0, price - candle.Low);
            var invalidation = wickPenetration >= Math.Max(touchTolerance * MinWickPenetrationAtr,
                candleRange * WickPenetrationMinRangeFactor);
            // A strong close or a deep wick breaks the line on a single candle, before the
            // consecutive-close count is considered.
            if (bodyBreakDynamic || invalidation)
                return candle.DateTime;

            if (bodyBreak)
            {
                bodyConsecutive++;
                if (bodyConsecutive >= ConsecutiveClosesBeforeBreak)
                    return candle.DateTime;
            }
            else
            {
                // A close back inside tolerance resets the run, so only consecutive closes add up.
                bodyConsecutive = 0;
            }
        }

        return DateTime.MaxValue;
    }

    /// <summary>
    /// Applies the same break rules as _FindBreakthrough, but only to candles strictly between the
    /// two anchors, with the slope in price per bar from the left anchor. Any break rejects the
    /// pair before touches are counted.
    /// </summary>
    private static bool _HasInvalidationViolation(
        IReadOnlyList<VolumedOHLC> candles,
        int anchorLeftIndex,
        int anchorRightIndex,
        double anchorStartPrice,
        double anchorSlopeRaw,
        double touchTolerance,
        bool isHigh)
    {
        var bodyConsecutive = 0;

        for (var i = anchorLeftIndex + 1; i < anchorRightIndex; i++)
        {
            var candle = candles[i];
            var price = anchorStartPrice + anchorSlopeRaw * (i - anchorLeftIndex);
            var candleRange = Math.Max(1e-12, candle.High - candle.Low);

            var bodyBreak = isHigh ? candle.Close > price + touchTolerance : candle.Close < price - touchTolerance;
            var bodyBreakDynamic = isHigh
                ? candle.Close > price + touchTolerance * StrongBreakToleranceFactor
                : candle.Close < price - touchTolerance * StrongBreakToleranceFactor;

            var wickPenetration = isHigh ? Math.Max(0, candle.High - price) : Math.Max(0, price - candle.Low);
            var wickBreak = wickPenetration >= Math.Max(touchTolerance * MinWickPenetrationAtr,
                candleRange * WickPenetrationMinRangeFactor);
            if (bodyBreakDynamic || wickBreak)
                return true;

            if (bodyBreak)
            {
                bodyConsecutive++;
                if (bodyConsecutive >= ConsecutiveClosesBeforeBreak)
                    return true;
            }
            else
            {
                bodyConsecutive = 0;
            }
        }

        return false;
    }

    /// <summary>
    /// Wilder-smoothed average true range. It is seeded with the mean true range of candles 1 to
    /// period, and each later candle updates it as (atr × (period − 1) + tr) / period. Fewer than
    /// period + 2 candles return 0; otherwise the result is at least 1e-12.
    /// </summary>
    private static double _ComputeAtr(IReadOnlyList<VolumedOHLC> candles, int period)
    {
        if (candles.Count < period + 2)
        {
            return 0d;
        }

        double sumTr = 0;
        for (var i = 1; i <= period; i++)
        {
            var h = candles[i].High;
            var l = candles[i].Low;
            var pc = PreviousClose(i);
            // True range is the largest of the bar's range and the gaps from the previous close to
            // its high and low.
            var tr = Math.Max(h - l, Math.Max(Math.Abs(h - pc), Math.Abs(l - pc)));
            sumTr += tr;
        }

        var atr = sumTr / period;
        var alpha = 1.0 / period;
        for (var i = period + 1; i < candles.Count; i++)
        {
            var h = candles[i].High;
            var l = candles[i].Low;
            var pc = PreviousClose(i);
            var tr = Math.Max(h - l, Math.Max(Math.Abs(h - pc), Math.Abs(l - pc)));
            atr = (atr * (period - 1) + tr) * alpha;
        }

        return Math.Max(1e-12, atr);

        // Index 0 has no previous candle, so it uses its own close. Both loops start at 1, so they
        // never reach this branch.
        double PreviousClose(int index) => index <= 0 ? candles[index].Close : candles[index - 1].Close;
    }

    /// <summary>Strict pivots: a high must exceed the highs of the <paramref name="left"/> candles before it
    /// and not be exceeded by the <paramref name="right"/> candles after it; lows likewise.</summary>
    private static List<PivotPoint> _GetPivot3Anchors(IReadOnlyList<VolumedOHLC> candles, int left, int right)
    {
        var anchors = new List<PivotPoint>();
        var n = candles.Count;
        // The bounds keep i − left and i + right inside the list. A candle can be both a high
        // pivot and a low pivot.
        var start = Math.Max(left, 1);
        var end = n - Math.Max(right, 1);     // exclusive

        for (var i = start; i < end; i++)
        {
            var isHigh = true;
            var isLow = true;
            var high = candles[i].High;
            var low = candles[i].Low;

            // Strict extremes in window
            for (var j = 1; j <= left; j++)
            {
                // Ties on the left disqualify a candle, ties on the right do not. In a run of
                // equal highs, only the first one counts.
                if (candles[i - j].High >= high) isHigh = false;
                if (candles[i - j].Low <= low) isLow = false;
            }
            for (var j = 1; j <= right; j++)
            {
                if (candles[i + j].High > high) isHigh = false;
                if (candles[i + j].Low < low) isLow = false;
            }

            if (isHigh) anchors.Add(new PivotPoint(i, high, true));
            if (isLow) anchors.Add(new PivotPoint(i, low, false));
        }

        return anchors;
    }

    /// <summary>
    /// Averages the spacing over up to the last 50 intervals and returns at least 1 second, or −1
    /// for fewer than three candles. Example: 100 one-minute candles give 50 intervals of 60
    /// seconds, so the result is 60.
    /// </summary>
    private static double _EstimateTimeframeSec(IReadOnlyList<VolumedOHLC> candles)
    {
        if (candles == null || candles.Count < 3)
            return -1;

        var sampleCount = Math.Min(50, candles.Count - 1);
        var totalSeconds = 0d;
        for (var i = candles.Count - sampleCount; i < candles.Count; i++)
        {
            totalSeconds += (candles[i].DateTime - candles[i - 1].DateTime).TotalSeconds;
        }

        return Math.Max(1, totalSeconds / sampleCount);
    }

    /// <summary>
    /// Trailing mean of volume over window candles. Until the window fills, each entry repeats the
    /// previous one. With window 20, indices 0 to 18 all equal the first candle's volume, and index
    /// 19 is the mean of candles 0 to 19.
    /// </summary>
    private static double[] _ComputeVolumeBaseline(IReadOnlyList<VolumedOHLC> candles, int window)
    {
        var n = candles.Count;
        var baseline = new double[n];
        if (window <= 1)
        {
            for (var i = 0; i < n; i++)
                baseline[i] = candles[i].Volume;
            return baseline;
        }

        var sum = 0d;
        for (var i = 0; i < n; i++)
        {
            sum += candles[i].Volume;
            // Removes the candle that left the window, so from index window − 1 on, the sum covers
            // exactly window candles.
            if (i >= window)
                sum -= candles[i - window].Volume;

            baseline[i] = i >= window - 1
                ? sum / window
                : i > 0 ? baseline[i - 1] : candles[0].Volume;
        }

        return baseline;
    }

    #endregion

    #region Impulse-based swing detection

    /// <summary>Detects swings by alternating via reversal confirmation. Each extremum requires
    /// a counter-move of at least minMove before a swing is registered.</summary>
    private static List<PivotPoint> _FindSwings(IReadOnlyList<VolumedOHLC> candles, double minMove)
    {
        var swings = new List<PivotPoint>();
        var n = candles.Count;
        // Fewer than 5 candles, or a non-positive move size, produce no swings.
        if (n < 5 || minMove <= 0)
            return swings;

        var lastIdx = 0;
        var lastHigh = candles[0].High;
        var lastLow = candles[0].Low;

        // Scanning tracks both extremes until the first reversal sets a direction. After that,
        // swings alternate between high and low.
        var state = 0; // 0=scan, 1=trackHigh, -1=trackLow

        for (var i = 1; i < n; i++)
        {
            var candle = candles[i];

            if (state == 0)
            {
                if (candle.High > lastHigh) { lastHigh = candle.High; lastIdx = i; }
                if (candle.Low < lastLow) { lastLow = candle.Low; lastIdx = i; }

                // Example with minMove 1.0: the running high reaches 110 and a candle's low is
                // 108.9, a drop of 1.1. A high swing at 110 is recorded, and tracking switches to
                // lows starting from that candle.
                if (lastHigh - candle.Low >= minMove)
                {
                    swings.Add(new PivotPoint(lastIdx, lastHigh, true));
                    state = -1;
                    // Tracking restarts from the confirming candle, so the next swing lies at or
                    // after it.
                    lastLow = candle.Low;
                    lastIdx = i;
                }
                else if (candle.High - lastLow >= minMove)
                {
                    swings.Add(new PivotPoint(lastIdx, lastLow, false));
                    state = 1;
                    lastHigh = candle.High;
                    lastIdx = i;
                }
            }
            else if (state == 1)
            {
                if (candle.High > lastHigh) { lastHigh = candle.High; lastIdx = i; }

                if (lastHigh - candle.Low >= minMove)
                {
                    swings.Add(new PivotPoint(lastIdx, lastHigh, true));
                    state = -1;
                    lastLow = candle.Low;
                    lastIdx = i;
                }
            }
            else // state == -1
            {
                if (candle.Low < lastLow) { lastLow = candle.Low; lastIdx = i; }

                if (candle.High - lastLow >= minMove)
                {
                    swings.Add(new PivotPoint(lastIdx, lastLow, false));
                    state = 1;
                    lastHigh = candle.High;
                    lastIdx = i;
                }
            }
        }

        return swings;
    }

    #endregion

    #region Sequence detection

    /// <summary>
    /// Keeps the swing anchors and, when there are too few, tops them up with the most prominent pivots.
    /// Result is ordered by index and limited to the most recent anchors.
    /// </summary>
    private static List<PivotPoint> _BuildSearchAnchors(
        List<PivotPoint> swings,
        List<PivotPoint> pivots,
        bool isHigh,
        IReadOnlyList<VolumedOHLC> candles,
        double atr)
    {
        var usedIndices = new HashSet<int>(swings.Select(x => x.GetIndex()));
        var anchors = new List<PivotPoint>(swings);
        // With enough swings, they are used alone, ordered by index, and only the latest
        // MaxSearchAnchors are kept.
        if (anchors.Count >= MinSwingAnchors)
        {
            anchors.Sort((first, second) => first.GetIndex().CompareTo(second.GetIndex()));
            if (anchors.Count > MaxSearchAnchors)
                anchors = anchors.GetRange(anchors.Count - MaxSearchAnchors, MaxSearchAnchors);
            return anchors;
        }

        // A pivot qualifies only if it reaches at least 0.8 ATR beyond the opposite extreme within
        // 25 bars each way. Qualifying pivots are added most prominent first until the total
        // reaches MaxSearchAnchors.
        var minProminence = atr * MinProminenceAtr;
        var extras = new List<(PivotPoint Pivot, double Prominence)>();
        foreach (var pivot in pivots)
        {
            if (usedIndices.Contains(pivot.GetIndex()))
                continue;

            var prominence = _ComputeProminence(candles, pivot.GetIndex(), isHigh, ProminenceWindowBars);
            if (prominence >= minProminence)
                extras.Add((pivot, prominence));
        }

        extras.Sort((first, second) => second.Prominence.CompareTo(first.Prominence));
        foreach (var (pivot, _) in extras)
        {
            anchors.Add(pivot);
            if (anchors.Count >= MaxSearchAnchors)
                break;
        }

        // Ordering by index lets the pair loop treat the left anchor as the earlier one, and lets
        // the recency bonus use an anchor's position from the end.
        anchors.Sort((first, second) => first.GetIndex().CompareTo(second.GetIndex()));
        if (anchors.Count > MaxSearchAnchors)
            anchors = anchors.GetRange(anchors.Count - MaxSearchAnchors, MaxSearchAnchors);
        return anchors;
    }

    /// <summary>
    /// For a high, the distance from its High down to the lowest Low within window bars each side;
    /// for a low, from the highest High down to its Low. The window is clamped to the list bounds.
    /// Example: a High of 105 with a lowest nearby Low of 102 gives 3.
    /// </summary>
    private static double _ComputeProminence(IReadOnlyList<VolumedOHLC> candles, int index, bool isHigh, int window)
    {
        var start = Math.Max(0, index - window);
        var end = Math.Min(candles.Count - 1, index + window);

        if (isHigh)
        {
            var lowest = double.MaxValue;
            for (var i = start; i <= end; i++)
            {
                if (candles[i].Low < lowest)
                    lowest = candles[i].Low;
            }
            return candles[index].High - lowest;
        }

        var highest = double.MinValue;
        for (var i = start; i <= end; i++)
        {
            if (candles[i].High > highest)
                highest = candles[i].High;
        }
        return highest - candles[index].Low;
    }

    /// <summary>
    /// Pairs anchors into candidate lines, collects pivot touches, scores them,
    /// clusters overlapping lines and keeps the best line of each cluster.
    /// </summary>
    private static List<TrendLineCandidate> _FindCirculationSequences(
        List<PivotPoint> seedAnchors,
        List<PivotPoint> validationAnchors,
        bool isHigh,
        IReadOnlyList<VolumedOHLC> candles,
        double atr,
        double[] volumeBaseline,
        double touchTolerance,
        int minTouches,
        DateTime lastCandleTime,
        DateTime recentCutoff,
        CancellationToken ct)
    {
        if (seedAnchors.Count < 2)
            return [];

        var sequences = new List<TrendLineCandidate>();
        var lastIdx = seedAnchors.Count - 1;

        // Each earlier anchor is paired with each later one, which is up to 120 pairs per side
        // with 16 anchors.
        for (var i = 0; i < seedAnchors.Count - 1; i++)
        {
            // Checked once per left anchor, so a cancellation discards this side's work after at
            // most one row of pairs.
            if (ct.IsCancellationRequested) return [];
            var left = seedAnchors[i];
            for (var j = i + 1; j < seedAnchors.Count; j++)
            {
                var right = seedAnchors[j];

                var span = right.GetIndex() - left.GetIndex();
                if (span < PivotMinBarsApart || span > MaxSegmentLengthBars)
                    continue;

                // The slope here is in price per bar. Resistance must fall and support must rise,
                // so flat lines are never produced.
                var slope = (right.GetPrice() - left.GetPrice()) / span;
                if (isHigh && slope >= 0)
                    continue;
                if (!isHigh && slope <= 0)
                    continue;

                if (_HasInvalidationViolation(candles, left.GetIndex(), right.GetIndex(), left.GetPrice(), slope, touchTolerance, isHigh))
                    continue;

                // Both anchors count as touches, so a minTouches of 3 needs at least one pivot in
                // between lying within tolerance.
                var sequenceIndices = new List<int>(SequenceWindow) { left.GetIndex(), right.GetIndex() };
                var segmentBroken = false;

                // Pivots are ordered by index, so the loop stops at the first one at or past the
                // right anchor.
                foreach (var pivot in validationAnchors)
                {
                    if (pivot.GetIndex() <= left.GetIndex())
                        continue;
                    if (pivot.GetIndex() >= right.GetIndex())
                        break;

                    var projectedY = left.GetPrice() + slope * (pivot.GetIndex() - left.GetIndex());
                    var delta = pivot.GetPrice() - projectedY;
                    // Example with tolerance 0.35: a high pivot 0.8 above the line exceeds 0.7 and
                    // discards the pair. One 0.5 above the line is neither a touch nor a break.
                    if (isHigh && delta > touchTolerance * IntersectionNoCrossingAtrMultiplier)
                    {
                        segmentBroken = true;
                        break;
                    }

                    if (!isHigh && delta < -touchTolerance * IntersectionNoCrossingAtrMultiplier)
                    {
                        segmentBroken = true;
                        break;
                    }

                    if (Math.Abs(delta) > touchTolerance)
                        continue;

                    sequenceIndices.Add(pivot.GetIndex());
                }

                if (segmentBroken || sequenceIndices.Count < minTouches)
                    continue;

                var (maxRejection, maxVolumeRatio) = _ComputeTouchStrength(
                    candles,
                    sequenceIndices,
                    left.GetIndex(),
                    left.GetPrice(),
                    slope,
                    atr,
                    volumeBaseline,
                    isHigh);

                var rightDateTime = candles[right.GetIndex()].DateTime;
                // Example: two touches over the minimum give 0.5, a 0.6 ATR rejection 0.5, an end
                // anchor 14 days old e^−1 ≈ 0.37, a 125-bar span 0.5, and 1.5× volume 0.5.
                // Together these give a score of about 0.47.
                var priorityScore = _ComputeCandidatePriority(
                    sequenceIndices.Count,
                    minTouches,
                    span,
                    rightDateTime,
                    maxRejection,
                    maxVolumeRatio);

                // Adds a bonus when the right anchor is one of the three latest seeds. Example:
                // 0.47 with the newest anchor becomes 0.59. The sum is capped at 1 and must reach
                // MinPriorityScore for the line to be kept.
                var recencyBonus = (lastIdx - j) switch
                {
                    0 => 0.12,
                    1 => 0.08,
                    2 => 0.04,
                    _ => 0d
                };
                priorityScore = Math.Min(1d, priorityScore + recencyBonus);
                if (priorityScore < MinPriorityScore)
                    continue;

                // Prefer the widest touch pair that keeps every other touch on the correct side
                var startIndex = left.GetIndex();
                var endIndex = right.GetIndex();
                var startPrice = left.GetPrice();
                var endPrice = right.GetPrice();
                // With three or more touches, every touch pair at least PivotMinBarsApart apart is
                // tried. The widest pair wins if its slope has the right sign and it keeps all
                // other touches on or inside the line; otherwise the original anchors stay. Prices
                // come from the candles' High or Low at those indices.
                if (sequenceIndices.Count >= 3)
                {
                    var bestSpan = -1;
                    for (var p = 0; p < sequenceIndices.Count - 1; p++)
                    {
                        for (var q = p + 1; q < sequenceIndices.Count; q++)
                        {
                            var first = sequenceIndices[p];
                            var second = sequenceIndices[q];
                            if (first > second)
                                (first, second) = (second, first);

                            var pairSpan = second - first;
                            if (pairSpan < PivotMinBarsApart || pairSpan <= bestSpan)
                                continue;

                            var firstPrice = isHigh ? candles[first].High : candles[first].Low;
                            var secondPrice = isHigh ? candles[second].High : candles[second].Low;
                            var pairSlope = (secondPrice - firstPrice) / pairSpan;
                            if (isHigh && pairSlope >= 0)
                                continue;
                            if (!isHigh && pairSlope <= 0)
                                continue;

                            var containsAll = true;
                            foreach (var touchIndex in sequenceIndices)
                            {
                                if (touchIndex == first || touchIndex == second)
                                    continue;

                                var touchPrice = isHigh ? candles[touchIndex].High : candles[touchIndex].Low;
                                var lineY = firstPrice + pairSlope * (touchIndex - first);
                                if (isHigh && touchPrice > lineY + 1e-9)
                                {
                                    containsAll = false;
                                    break;
                                }

                                if (!isHigh && touchPrice < lineY - 1e-9)
                                {
                                    containsAll = false;
                                    break;
                                }
                            }

                            if (!containsAll)
                                continue;

                            startIndex = first;
                            endIndex = second;
                            startPrice = firstPrice;
                            endPrice = secondPrice;
                            bestSpan = pairSpan;
                        }
                    }
                }

                // Converts the slope to price per second between the chosen endpoints, with at
                // least one second elapsed, so the line can be projected by time. The score still
                // comes from the original anchor pair.
                var startDateTime = candles[startIndex].DateTime;
                var endDateTime = candles[endIndex].DateTime;
                var elapsedSeconds = Math.Max(1d, (endDateTime - startDateTime).TotalSeconds);
                var slopePerSecond = (endPrice - startPrice) / elapsedSeconds;
                // Breaks are searched for only after the chosen end point.
                var breakthrough = _FindBreakthrough(candles, endIndex, startDateTime,
                    startPrice, slopePerSecond, touchTolerance, isHigh);

                sequences.Add(new TrendLineCandidate(
                    isHigh ? FractalDirection.Up : FractalDirection.Down,
                    startDateTime,
                    startPrice,
                    endDateTime,
                    endPrice,
                    slopePerSecond,
                    sequenceIndices.Count,
                    priorityScore,
                    breakthrough));
            }
        }

        if (sequences.Count == 0)
            return [];

        // Sort by priority desc, then group lines that overlap in the recent window
        sequences.Sort((first, second) => second.GetPriorityScore().CompareTo(first.GetPriorityScore()));

        var clusters = new List<List<TrendLineCandidate>>();
        // Greedy clustering: in priority order, each line joins the first cluster holding any line
        // it overlaps, or else starts a new cluster. Each cluster's first member is therefore its
        // highest-scored line.
        foreach (var sequence in sequences)
        {
            if (ct.IsCancellationRequested)
                return [];

            var added = false;
            foreach (var cluster in clusters)
            {
                if (cluster.Any(x => _LinesOverlap(x, sequence, touchTolerance, lastCandleTime, recentCutoff)))
                {
                    cluster.Add(sequence);
                    added = true;
                    break;
                }
            }

            if (!added)
                clusters.Add([sequence]);
        }

        // Pick one line per cluster: most touches, then nearest to price, then most extreme
        var lastClose = candles[^1].Close;
        // Distances within 0.3 tolerances of each other count as a tie, and the more extreme line
        // then wins.
        var distanceSlack = touchTolerance * 0.3;
        var result = new List<TrendLineCandidate>(clusters.Count);
        foreach (var cluster in clusters)
        {
            // Unbroken lines are preferred. A broken line can win only in a cluster made entirely
            // of broken lines.
            var hasLive = cluster.Any(x => x.GetBreakthroughDateTime() == DateTime.MaxValue);
            var pool = hasLive
                ? cluster.Where(x => x.GetBreakthroughDateTime() == DateTime.MaxValue).ToList()
                : cluster;

            var best = pool[0];
            var bestDistance = Math.Abs(best.PriceAt(lastCandleTime) - lastClose);
            for (var k = 1; k < pool.Count; k++)
            {
                var candidate = pool[k];
                var distance = Math.Abs(candidate.PriceAt(lastCandleTime) - lastClose);
                // The comparison is against the current best, so pool order matters. Example with
                // slack 0.1 and equal touches: 0.35 against a best of 0.50 wins outright. 0.45
                // against 0.50 wins only if it is also more extreme.
                if (candidate.GetTouches() > best.GetTouches())
                {
                    best = candidate;
                    bestDistance = distance;
                }
                else if (candidate.GetTouches() >= best.GetTouches())
                {
                    if (distance < bestDistance - distanceSlack)
                    {
                        best = candidate;
                        bestDistance = distance;
                    }
                    else if (!(distance > bestDistance + distanceSlack) && _IsMoreExtreme(candidate, best, isHigh))
                    {
                        best = candidate;
                        bestDistance = distance;
                    }
                }
            }

            result.Add(best);
        }

        // Each cluster contributes one line, and the top three by priority per side are returned.
        result.Sort((first, second) => second.GetPriorityScore().CompareTo(first.GetPriorityScore()));
        if (result.Count > MaxLinesPerDirection)
            result = result.GetRange(0, MaxLinesPerDirection);

        return result;
    }

    /// <summary>
    /// For resistance, the line with the higher endpoint is more extreme; for support, the line
    /// with the lower endpoint.
    /// </summary>
    private static bool _IsMoreExtreme(TrendLineCandidate candidate, TrendLineCandidate current, bool isHigh)
    {
        if (isHigh)
        {
            var candidateMax = Math.Max(candidate.GetStartPrice(), candidate.GetEndPrice());
            var currentMax = Math.Max(current.GetStartPrice(), current.GetEndPrice());
            return candidateMax > currentMax;
        }

        var candidateMin = Math.Min(candidate.GetStartPrice(), candidate.GetEndPrice());
        var currentMin = Math.Min(current.GetStartPrice(), current.GetEndPrice());
        return candidateMin < currentMin;
    }

    /// <summary>True when two same-direction lines come within tolerance or cross between the two times.</summary>
    private static bool _LinesOverlap(TrendLineCandidate lineA, TrendLineCandidate lineB, double tolerance, DateTime toTime, DateTime fromTime)
    {
        if (lineA.GetFractalDirection() != lineB.GetFractalDirection())
            return false;

        // Called with the last candle time as toTime and recentCutoff as fromTime. A zero or
        // negative span means the lines never overlap.
        var totalSeconds = (toTime - fromTime).TotalSeconds;
        if (totalSeconds <= 0)
            return false;

        var previousSign = 0;
        // Samples seven evenly spaced times from fromTime to toTime inclusive. Example:
        // differences of +5, +3 and −1 with tolerance 0.5 change sign at the third sample, so the
        // lines crossed.
        for (var step = 0; step < 7; step++)
        {
            var when = fromTime.AddSeconds(totalSeconds * step / 6d);
            var diff = lineA.PriceAt(when) - lineB.PriceAt(when);
            if (Math.Abs(diff) <= tolerance)
                return true;

            var sign = diff > 0 ? 1 : -1;
            if (previousSign != 0 && sign != previousSign)
                return true;

            previousSign = sign;
        }

        return false;
    }

    /// <summary>Strongest rejection (body distance or wick, in ATR) and strongest relative volume over the touches.</summary>
    private static (double MaxRejection, double MaxVolumeRatio) _ComputeTouchStrength(
        IReadOnlyList<VolumedOHLC> candles,
        List<int> touchIndices,
        int anchorIndex,
        double anchorPrice,
        double slope,
        double atr,
        double[] volumeBaseline,
        bool isHigh)
    {
        var maxRejection = 0d;
        var maxVolumeRatio = 0d;
        foreach (var index in touchIndices)
        {
            var candle = candles[index];
            // The line is projected with the per-bar slope from the left anchor.
            var projectedY = anchorPrice + slope * (index - anchorIndex);
            // Body distance is how far the close sits inside the line; a close beyond it scores 0.
            // Both body distance and wick are measured in ATRs, and the larger value at any touch
            // is kept.
            var bodyDistance = isHigh ? projectedY - candle.Close : candle.Close - projectedY;
            var wickLength = isHigh
                ? candle.High - Math.Max(candle.Open, candle.Close)
                : Math.Min(candle.Open, candle.Close) - candle.Low;

            var bodyScore = Math.Max(0, bodyDistance) / Math.Max(1e-12, atr);
            var wickScore = Math.Max(0, wickLength) / Math.Max(1e-12, atr);
            maxRejection = Math.Max(maxRejection, Math.Max(bodyScore, wickScore));

            var baseline = volumeBaseline[Math.Min(index, volumeBaseline.Length - 1)];
            // A zero baseline leaves that touch out of the volume ratio.
            if (baseline > 0)
                maxVolumeRatio = Math.Max(maxVolumeRatio, candle.Volume / baseline);
        }

        return (maxRejection, maxVolumeRatio);
    }

    /// <summary>
    /// A weighted blend of five scores, each from 0 to 1, with weights summing to 1. Touches beyond
    /// the minimum max out at four extra, rejection at 1.2 ATR, span at 250 bars and volume at 3×.
    /// Recency falls by a factor of e every 14 days from the current UTC time.
    /// </summary>
    private static double _ComputeCandidatePriority(
        int touches,
        int minTouches,
        int spanBars,
        DateTime rightDateTime,
        double maxRejection,
        double maxVolumeRatio)
    {
        var touchScore = Math.Clamp((touches - minTouches) / 4d, 0d, 1d);
        var recencyScore = Math.Exp(-(DateTime.UtcNow - rightDateTime).TotalDays / 14d);
        var spanScore = Math.Clamp(spanBars / 250d, 0d, 1d);
        var rejectionScore = Math.Clamp(maxRejection / 1.2, 0d, 1d);
        var volumeScore = Math.Clamp(maxVolumeRatio / 3d, 0d, 1d);
        return 0.3 * touchScore + 0.25 * rejectionScore + 0.2 * recencyScore + 0.15 * spanScore + 0.1 * volumeScore;
    }

    #endregion

    #region Candle cache maintenance

    /// <summary>
    /// Cancels any running compute and clears _computing, so the next Render can start a new one at
    /// once. It then loads the new source and drops the published lines, so the old source's lines
    /// are not drawn.
    /// </summary>
    private void _ReplaceSourceCandles(IReadOnlyList<VolumedOHLC> ohlc)
    {
        _computeCts.Cancel();
        _computing = false;

        _cachedCandles.Clear();
        _cachedCandles.AddRange(ohlc);
        // The timeframe is estimated on the full incoming set, before trimming.
        _cachedTimeframeSec = _EstimateTimeframeSec(_cachedCandles);
        _TrimSourceCandleCache();

        _cacheLock.EnterWriteLock();
        try
        {
            _cachedCandidates = [];
        }
        finally
        {
            _cacheLock.ExitWriteLock();
        }
    }

    /// <summary>
    /// Merges an updated source without reloading. If the last cached candle reappears, it is
    /// overwritten and anything after it appended; otherwise only candles newer than it are
    /// appended. A source holding neither changes nothing.
    /// </summary>
    private void _AppendMissingSourceCandles(IReadOnlyList<VolumedOHLC> ohlc)
    {
        if (ohlc == null || ohlc.Count == 0) return;

        // Source-matching: compute candle spacing from current source set
        var currentTf = _EstimateTimeframeSec(ohlc);
        if (_cachedCandles.Count == 0)
        {
            _ReplaceSourceCandles(ohlc);
            return;
        }

        // If timeframe drifted more than 40%, treat as changed source
        if (_cachedTimeframeSec > 0 && currentTf > 0)
        {
            // Example: cached 60 s against current 300 s gives a ratio of 5 and a reload. 60 s
            // against 75 s gives 1.25, and the merge proceeds.
            var ratio = _cachedTimeframeSec > currentTf ? _cachedTimeframeSec / currentTf : currentTf / _cachedTimeframeSec;
            if (ratio > 1.4)
            {
                _ReplaceSourceCandles(ohlc);
                return;
            }
        }

        var lastCachedDateTime = _cachedCandles[^1].DateTime;

        // Find existing candle at same date
        var updatedExistingIndex = -1;
        // Searched from the end, so with duplicate times the latest match is used.
        for (var i = ohlc.Count - 1; i >= 0; i--)
        {
            if (ohlc[i].DateTime == lastCachedDateTime)
            {
                updatedExistingIndex = i;
                break;
            }
        }

        // Case 1: existing candle updated in-place
        if (updatedExistingIndex >= 0)
        {
            // Overwrites the last cached candle with its newest values, which is the change that
            // lastCandleChanged in Render detects.
            _cachedCandles[^1] = ohlc[updatedExistingIndex];
            for (var i = updatedExistingIndex + 1; i < ohlc.Count; i++)
                _cachedCandles.Add(ohlc[i]);

            _TrimSourceCandleCache();
            return;
        }

        // Case 2: new candle appended
        var firstNewIndex = -1;
        for (var i = 0; i < ohlc.Count; i++)
        {
            if (ohlc[i].DateTime > lastCachedDateTime)
            {
                firstNewIndex = i;
                break;
            }
        }

        if (firstNewIndex >= 0)
        {
            for (var i = firstNewIndex; i < ohlc.Count; i++)
                _cachedCandles.Add(ohlc[i]);
            _TrimSourceCandleCache();
        }
    }

    /// <summary>
    /// Removes candles from the front and keeps the newest MaxCachedSourceCandles. Once full, each
    /// new candle drops one old one and the count stays fixed.
    /// </summary>
    private void _TrimSourceCandleCache()
    {
        if (_cachedCandles.Count <= MaxCachedSourceCandles)
            return;

        _cachedCandles.RemoveRange(0, _cachedCandles.Count - MaxCachedSourceCandles);
    }

    #endregion

    public void Dispose()
    {
        // Cancelling stops a running compute from posting; a post already queued sees the
        // cancellation and returns without touching the lock.
        _computeCts.Cancel();
        _computeCts.Dispose();
        _cacheLock.Dispose();
    }
}
