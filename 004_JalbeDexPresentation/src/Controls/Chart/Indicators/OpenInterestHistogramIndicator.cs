/*
 * Draws the change in open interest between consecutive buckets as a histogram in its own chart
 * pane. Each RenderPane call derives a bucket size from the spacing of the first two candles,
 * starts or reuses a background subscription for that pair and bucket, and draws from the
 * subscription's Snapshot. The Y range auto-scales to the visible deltas until SetPaneYRange sets
 * a manual range, which holds until the pair or bucket changes. The render thread and the Task.Run
 * continuation share the loading flag, the error text and the subscription field, and Removed
 * detaches and disposes the subscription.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using JalbeDex.ApplicationCore.Configurations;
using JalbeDex.ApplicationCore.Localization.Enums;
using JalbeDex.ApplicationCore.Primitives.Enums.Chart;
using JalbeDex.ApplicationCore.Primitives.Interfaces;
using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using JalbeDex.ApplicationCore.Primitives.Models.OpenInterest;
using JalbeDex.Presentation.Controls.Chart.ChartBase;
using ScottPlot;
using SkiaSharp;

namespace JalbeDex.Presentation.Controls.Chart.Indicators;

public sealed class OpenInterestHistogramIndicator : AbstractIndicator
{
    private readonly IOpenInterestService _openInterestService;

    private readonly AppConfiguration _appConfiguration;

    /// <summary>
    /// Null while a new subscription is being created, after a failure, or after Removed;
    /// RenderPane reads its Snapshot every frame.
    /// </summary>
    private OpenInterestSubscription? _subscription;

    /// <summary>
    /// Target of the current or pending request; the background task compares its result against
    /// this and the bucket size, and disposes results that no longer match.
    /// </summary>
    private CurrencyPair? _currencyPair;

    private string? _bucketSize;

    /// <summary>
    /// Set on the render thread and cleared in the background task's finally block; while it is
    /// true EnsureSubscription does nothing, so at most one request is in flight.
    /// </summary>
    private volatile bool _isLoading;

    private bool _subscriptionRequested;

    /// <summary>
    /// First line of the last subscription failure, cut to 80 characters; DrawHeader shows it only
    /// when there is no snapshot, no load in progress and no subscription.
    /// </summary>
    private string? _errorMessage;

    /// <summary>
    /// Y range in data units, starting at 0..0, which ValueToPixelY maps entirely to the band
    /// bottom until the first auto-scale.
    /// </summary>
    private double _paneMin;

    private double _paneMax;

    /// <summary>
    /// Set by SetPaneYRange to stop per-frame auto-scaling; cleared only when EnsureSubscription
    /// switches to a new pair or bucket.
    /// </summary>
    private bool _hasManualRange;

    /// <summary>
    /// Read from configuration and written back by TryResizePaneBand, so the resized height lives
    /// in the shared configuration object.
    /// </summary>
    public override int PaneBandHeight => _appConfiguration.ChartGenericConfiguration.OpenInterestHistogramPaneHeight;

    public OpenInterestHistogramIndicator(IOpenInterestService oiService, AppConfiguration appConfiguration) : base(
        TranslationKey.OpenInterestHistogram, IndicatorType.OpenInterestHistogram)
    {
        _openInterestService = oiService;
        _appConfiguration = appConfiguration;
    }

    public override bool IsPaneIndicator => true;

    /// <summary>
    /// Left empty because all drawing for this pane indicator happens in RenderPane.
    /// </summary>
    public override void Render(RenderPack rp, List<VolumedOHLC> ohlc, ChartBase.ChartPalette palette, IAxes axes,
        CurrencyPair currencyPair, List<VolumedOHLC> last24hCache)
    {
    }

    public override void TryResizePaneBand(int newPixelHeight)
    {
        _appConfiguration.ChartGenericConfiguration.OpenInterestHistogramPaneHeight = newPixelHeight;
    }

    public override (double min, double max) GetPaneYRange()
    {
        return new ValueTuple<double, double>(_paneMin, _paneMax);
    }

    public override void SetPaneYRange(double min, double max)
    {
        // A range whose max is at or below min is ignored, leaving both the previous range and the
        // auto-scaling state unchanged.
        if (!(max <= min))
        {
            _paneMin = min;
            _paneMax = max;
            _hasManualRange = true;
        }
    }

    public override string FormatPaneY(SKRect bandRect, float pixelY)
    {
        if (bandRect.Height <= 0f)
        {
            return string.Empty;
        }

        // Inverse of ValueToPixelY: band top 100, bottom 200, pixelY 150 gives fraction 0.5, so a
        // 0..2000 range yields 1000, which is then passed to FormatValue.
        float fraction = (bandRect.Bottom - pixelY) / bandRect.Height;
        double value = _paneMin + (double)fraction * (_paneMax - _paneMin);
        return FormatValue(value);
    }

    public override void RenderPane(RenderPack rp, IReadOnlyList<VolumedOHLC> ohlc,
        ChartBase.ChartPalette palette, IAxes axes,
        CurrencyPair currencyPair, SKRect bandRect)
    {
        // At least two candles are needed because the bucket size and the bar width both come from
        // the spacing of the first two.
        if (!IsVisible || rp is null || ohlc is not { Count: >= 2 })
        {
            return;
        }

        if (bandRect.Height <= 1f)
        {
            return;
        }

        string bucketSize = ResolveBucketSize(ohlc);
        // Returns at once when the pair and bucket are unchanged, so calling it every frame does
        // not resubscribe.
        this.EnsureSubscription(currencyPair, bucketSize);

        IReadOnlyList<OpenInterestPoint>? list = _subscription?.Snapshot;
        SKCanvas canvas = rp.Canvas;
        // The clip applies only to the top line and the bars; the header and Y axis are drawn
        // after the restore so the axis labels can sit to the right of the band.
        int saveCount = canvas.Save();
        try
        {
            canvas.ClipRect(bandRect, SKClipOperation.Intersect);
            canvas.DrawLine(bandRect.Left, bandRect.Top, bandRect.Right, bandRect.Top,
                palette.PaintOpenInterestAxis);
            if (list != null && list.Count > 1)
            {
                double min = axes.XAxis.Range.Min;
                double max = axes.XAxis.Range.Max;
                // Auto-scaling runs every frame, so the range follows panning and zooming.
                if (!_hasManualRange)
                {
                    this.AutoScaleToVisibleRange(list, min, max);
                }

                this.DrawHistogramBars(canvas, axes, ohlc, list, min, max, bandRect, palette);
            }
        }
        finally
        {
            canvas.RestoreToCount(saveCount);
        }

        this.DrawHeader(canvas, palette, bandRect, list);
        this.DrawYAxis(rp, canvas, palette, bandRect);
    }

    private float ValueToPixelY(double value, SKRect bandRect)
    {
        double range = _paneMax - _paneMin;
        // With a zero range, such as the initial 0..0, every value maps to the bottom and bars get
        // zero height.
        if (range <= 0.0)
        {
            return bandRect.Bottom;
        }

        // Band bottom 200, height 100, range 0..1000, value 250: fraction 0.25 gives pixel 175.
        double fraction = (value - _paneMin) / range;
        return (float)((double)bandRect.Bottom - fraction * (double)bandRect.Height);
    }

    /// <summary>
    /// Considers only points whose timestamp lies inside the view, although each delta uses the
    /// preceding point even when that point is off-screen. With a largest visible delta of 5000 the
    /// range becomes 0..5500 (10% headroom); all-zero deltas give 0..1; with no visible points the
    /// range is left as it was.
    /// </summary>
    private void AutoScaleToVisibleRange(IReadOnlyList<OpenInterestPoint> snapshot, double viewLeft, double viewRight)
    {
        double maxDelta = 0.0;
        bool hasVisible = false;
        // Starts at 1 because the first point has no predecessor to take a delta from.
        for (int i = 1; i < snapshot.Count; i++)
        {
            double value = snapshot[i].BucketTimestampUtc.ToOADate();
            if (value < viewLeft || value > viewRight)
            {
                continue;
            }

            double delta = (double)Math.Abs(snapshot[i].OpenInterest - snapshot[i - 1].OpenInterest);
            if (delta > maxDelta)
            {
                maxDelta = delta;
            }

            hasVisible = true;
        }

        if (hasVisible)
        {
            _paneMin = 0.0;
            _paneMax = ((maxDelta > 0.0) ? (maxDelta * 1.1) : 1.0);
        }
    }

    private void DrawHistogramBars(SKCanvas canvas, IAxes axes, IReadOnlyList<VolumedOHLC> ohlc,
        IReadOnlyList<OpenInterestPoint> snapshot, double viewLeft, double viewRight, SKRect bandRect,
        ChartBase.ChartPalette palette)
    {
        float barWidth = ComputeBarWidth(axes, ohlc);
        float baseline = ValueToPixelY(0.0, bandRect);
        // Breaks at the first point past viewRight, so it relies on the snapshot being in
        // ascending time order.
        for (int i = 1; i < snapshot.Count; i++)
        {
            double x = snapshot[i].BucketTimestampUtc.ToOADate();
            if (x < viewLeft)
            {
                continue;
            }

            if (x > viewRight)
            {
                break;
            }

            // The sign picks the rising or falling paint, but the height uses the absolute value,
            // so falls are drawn upward from the baseline too.
            double delta = (double)(snapshot[i].OpenInterest - snapshot[i - 1].OpenInterest);
            if (delta != 0.0)
            {
                float pixelX = (float)axes.GetPixelX(x);
                float value = ValueToPixelY(Math.Abs(delta), bandRect);
                float halfWidth = barWidth / 2f;
                // With a manual range smaller than the delta, the top edge goes above the band and
                // is cut off by the clip set in RenderPane.
                var rect = new SKRect(pixelX - halfWidth, value, pixelX + halfWidth, baseline);
                SKPaint paint = ((delta >= 0.0) ? palette.PaintOpenInterestHistogramRising
                    : palette.PaintOpenInterestHistogramFalling);
                canvas.DrawRect(rect, paint);
            }
        }
    }

    /// <summary>
    /// Bar width is 75% of the pixel gap between the first two candles, clamped to 1..20; a 10 px
    /// gap gives 7.5 and a 40 px gap gives 20.
    /// </summary>
    private static float ComputeBarWidth(IAxes axes, IReadOnlyList<VolumedOHLC> ohlc)
    {
        if (ohlc.Count < 2)
        {
            return 4f;
        }

        float firstX = axes.GetPixelX(ohlc[0].DateTime.ToOADate());
        float pixelX = axes.GetPixelX(ohlc[1].DateTime.ToOADate());
        return Math.Clamp((float)Math.Abs(pixelX - firstX) * 0.75f, 1f, 20f);
    }

    private void DrawHeader(SKCanvas canvas, ChartBase.ChartPalette palette, SKRect bandRect,
        IReadOnlyList<OpenInterestPoint>? snapshot)
    {
        string text;
        // Header priority: the delta text when there are at least two points, then loading, then
        // no data if a subscription exists, then the error, then no data.
        if (snapshot is { Count: > 1 })
        {
            int index = snapshot.Count - 1;
            double? crosshairOADateX = CrosshairOADateX;
            if (crosshairOADateX.HasValue)
            {
                double valueOrDefault = crosshairOADateX.GetValueOrDefault();
                int nearest = FindNearestIndex(snapshot, valueOrDefault);
                // Index 0 has no predecessor to take a delta from, so the crosshair falls back to
                // the latest point in that case.
                if (nearest >= 1)
                {
                    index = nearest;
                }
            }

            OpenInterestPoint openInterestPoint = snapshot[index];
            OpenInterestPoint openInterestPoint2 = snapshot[index - 1];
            double delta = (double)(openInterestPoint.OpenInterest - openInterestPoint2.OpenInterest);
            // A zero delta is reported as an increase.
            string arg = ((!(delta >= 0.0)) ? JalbeDexTranslationSource.Instance[TranslationKey.Decrease]
                : JalbeDexTranslationSource.Instance[TranslationKey.Increase]);
            text = string.Format(CultureInfo.InvariantCulture,
                JalbeDexTranslationSource.Instance[TranslationKey.OpenInterestHistogramIndicatorDelta], arg,
                FormatValue(Math.Abs(delta)));
        }
        else if (_isLoading)
        {
            text = JalbeDexTranslationSource.Instance[TranslationKey.Loading];
        }
        else if (_subscription != null)
        {
            text = JalbeDexTranslationSource.Instance[TranslationKey.NoData];
        }
        else if (!string.IsNullOrEmpty(_errorMessage))
        {
            text = JalbeDexTranslationSource.Instance[TranslationKey.UnavailablePrefix] + _errorMessage;
        }
        else
        {
            text = JalbeDexTranslationSource.Instance[TranslationKey.NoData];
        }

        SKPaint paintText = palette.PaintText;
        SKFontMetrics fontMetrics = paintText.FontMetrics;
        // Ascent is negative, so subtracting it places the top of the text 2 px below the band
        // top.
        float baselineY = bandRect.Top - fontMetrics.Ascent + 2f;
        canvas.DrawText(text, bandRect.Left + 6f, baselineY, paintText);
    }

    private void DrawYAxis(RenderPack rp, SKCanvas canvas, ChartBase.ChartPalette palette, SKRect bandRect)
    {
        // Clipping is turned off so labels drawn right of the band are not cut off by the plot
        // area.
        rp.CanvasState.DisableClipping();
        SKPaint paintText = palette.PaintText;
        SKFontMetrics fontMetrics = paintText.FontMetrics;
        // Half of -(ascent + descent) moves the text baseline so each label is vertically centred
        // on its tick.
        float value = (0f - (fontMetrics.Ascent + fontMetrics.Descent)) / 2f;
        canvas.DrawLine(bandRect.Right, bandRect.Top, bandRect.Right, bandRect.Bottom,
            palette.PaintOpenInterestAxis);
        // At most six labels, fewer when ComputeMaxFittingLabels reports that the band height fits
        // less with 4 px spacing.
        int maxCount = Math.Min(6, ComputeMaxFittingLabels(bandRect.Height, paintText, 4f));
        foreach (double item in GenerateTicks(_paneMin, _paneMax, maxCount))
        {
            // Discards any tick that falls outside the pane range.
            if (!(item < _paneMin) && !(item > _paneMax))
            {
                float y = ValueToPixelY(item, bandRect);
                string text = FormatValue(item);
                canvas.DrawLine(bandRect.Right, y, bandRect.Right + 5f, y, palette.PaintOpenInterestAxis);
                canvas.DrawText(text, bandRect.Right + 5f + 8f, y + value, paintText);
            }
        }
    }

    private static IEnumerable<double> GenerateTicks(double min, double max, int maxCount)
    {
        if (max <= min || maxCount <= 0)
        {
            yield break;
        }

        // Rounds the step to 1, 2, 5 or 10 times a power of ten: range 0..5500 with 5 labels gives
        // a raw step of 1100, magnitude 1000, normalized 1.1, step 1000, and ticks 0 through 5000.
        double rawStep = (max - min) / maxCount;
        double magnitude = Math.Pow(10.0, Math.Floor(Math.Log10(rawStep)));
        double normalized = rawStep / magnitude;
        double step = (normalized < 1.5 ? (1.0 * magnitude) : (normalized < 3.0 ? (2.0 * magnitude) : (normalized < 7.0 ? (5.0 * magnitude) : (10.0 * magnitude))));
        for (double tick = Math.Ceiling(min / step) * step; tick <= max; tick += step)
        {
            yield return tick;
        }
    }

    /// <summary>
    /// Values from a thousand, a million and a billion are divided down and suffixed, all with the
    /// same N1d format and invariant culture.
    /// </summary>
    private static string FormatValue(double value)
    {
        double absValue = Math.Abs(value);
        if (absValue >= 1E+09)
        {
            return (value / 1E+09).ToString(JalbeDexTranslationSource.Instance.N1d,
                CultureInfo.InvariantCulture) + JalbeDexTranslationSource.Instance[TranslationKey.BAbbreviation];
        }

        if (absValue >= 1000000.0)
        {
            return (value / 1000000.0).ToString(JalbeDexTranslationSource.Instance.N1d,
                CultureInfo.InvariantCulture) + JalbeDexTranslationSource.Instance[TranslationKey.MAbbreviation];
        }

        if (absValue >= 1000.0)
        {
            return (value / 1000.0).ToString(JalbeDexTranslationSource.Instance.N1d,
                CultureInfo.InvariantCulture) + JalbeDexTranslationSource.Instance[TranslationKey.KAbbreviation];
        }

        return value.ToString(JalbeDexTranslationSource.Instance.N1d, CultureInfo.InvariantCulture);
    }

    private static string ResolveBucketSize(IReadOnlyList<VolumedOHLC> ohlc)
    {
        if (ohlc.Count < 2)
        {
            return JalbeDexTranslationSource.Instance[TranslationKey.Auto];
        }

        // The chosen bucket is one step finer than the candle interval: 60-minute candles get
        // ThirtyMinutes and daily candles get TwelveHours; anything under 15 minutes gets Auto.
        // The translated label is what gets passed to SubscribeAsync and compared
        // case-insensitively.
        return (ohlc[1].DateTime - ohlc[0].DateTime).TotalMinutes switch
        {
            < 15.0 => JalbeDexTranslationSource.Instance[TranslationKey.Auto],
            < 30.0 => JalbeDexTranslationSource.Instance[TranslationKey.FiveMinutes],
            < 60.0 => JalbeDexTranslationSource.Instance[TranslationKey.FifteenMinutes],
            < 120.0 => JalbeDexTranslationSource.Instance[TranslationKey.ThirtyMinutes],
            < 240.0 => JalbeDexTranslationSource.Instance[TranslationKey.OneHour],
            < 360.0 => JalbeDexTranslationSource.Instance[TranslationKey.TwoHours],
            < 720.0 => JalbeDexTranslationSource.Instance[TranslationKey.FourHours],
            < 1440.0 => JalbeDexTranslationSource.Instance[TranslationKey.SixHours],
            _ => JalbeDexTranslationSource.Instance[TranslationKey.TwelveHours]
        };
    }

    private void EnsureSubscription(CurrencyPair currencyPair, string bucketSize)
    {
        // A change of pair or bucket while loading is picked up on a later frame, after the
        // background task clears the loading flag.
        if (_openInterestService == null || _isLoading)
        {
            return;
        }

        bool sameTarget = _currencyPair != null && _currencyPair!.Equals(currencyPair)
                                  && string.Equals(_bucketSize, bucketSize, StringComparison.OrdinalIgnoreCase);
        if (sameTarget && _subscriptionRequested)
        {
            return;
        }

        _isLoading = true;
        _subscriptionRequested = true;
        // The old subscription is detached at once so renders stop reading it, and it is disposed
        // in the background before the new request.
        OpenInterestSubscription? oldSub = _subscription;
        _subscription = null;
        if (!sameTarget)
        {
            _currencyPair = currencyPair;
            _bucketSize = bucketSize;
            _hasManualRange = false;
        }

        _ = Task.Run(async () =>
        {
            OpenInterestSubscription? value = null;
            try
            {
                if (oldSub is not null)
                {
                    try
                    {
                        await oldSub.DisposeAsync();
                    }
                    catch
                    {
                    }
                }

                try
                {
                    value = await _openInterestService.SubscribeAsync(currencyPair, bucketSize);
                    // The target can change before this point, for example when Removed nulls it,
                    // and in that case the new subscription is disposed instead of stored.
                    if (_currencyPair != null && _currencyPair!.Equals(currencyPair)
                                    && string.Equals(_bucketSize, bucketSize, StringComparison.OrdinalIgnoreCase))
                    {
                        _subscription = value;
                        _errorMessage = null;
                        return;
                    }

                    await value.DisposeAsync();
                }
                catch (Exception ex)
                {
                    _subscription = null;
                    // Keeps a short message for the header, and disposes any subscription already
                    // obtained, ignoring errors from that dispose.
                    _errorMessage = ShortenErrorMessage(ex.Message);
                    if (value == null)
                    {
                        return;
                    }

                    try
                    {
                        await value.DisposeAsync();
                    }
                    catch
                    {
                    }
                }
            }
            finally
            {
                // Clearing the flag lets the next render issue a request again.
                _isLoading = false;
            }
        });
    }

    private static string ShortenErrorMessage(string? message)
    {
        if (string.IsNullOrEmpty(message))
        {
            return JalbeDexTranslationSource.Instance[TranslationKey.UnknownStatus];
        }

        // Keeps only the trimmed first line and cuts it to 80 characters plus an abbreviation
        // suffix.
        string text = message.Split('\n', '\r')[0].Trim();
        if (text.Length <= 80)
        {
            return text;
        }

        return text.Substring(0, 80) + JalbeDexTranslationSource.Instance[TranslationKey.NAbbreviatition];
    }

    /// <summary>
    /// Clearing the target makes a background task that is still running dispose its result instead
    /// of storing it.
    /// </summary>
    public override void Removed()
    {
        OpenInterestSubscription? openInterestSubscription = this._subscription;
        this._subscription = null;
        this._currencyPair = null;
        this._bucketSize = null;
        if (openInterestSubscription is not null)
        {
            _ = Task.Run(async () =>
            {
                try
                {
                    await openInterestSubscription.DisposeAsync();
                }
                catch
                {
                }
            });
        }
    }

    /// <summary>
    /// A binary search finds the first point at or after x, then picks whichever of it and its
    /// predecessor is closer, with ties going to the earlier one. Timestamps 1, 2, 3 and x = 2.5
    /// give low 2, equal distances, and a result of 1. An x at or before the first point returns 0.
    /// </summary>
    private static int FindNearestIndex(IReadOnlyList<OpenInterestPoint> snap, double x)
    {
        int count = snap.Count;
        if (count == 0)
        {
            return -1;
        }

        if (count == 1)
        {
            return 0;
        }

        int low = 0;
        int high = count - 1;
        while (low < high)
        {
            int mid = low + high >> 1;
            if (snap[mid].BucketTimestampUtc.ToOADate() < x)
            {
                low = mid + 1;
            }
            else
            {
                high = mid;
            }
        }

        if (low == 0)
        {
            return 0;
        }

        double previousX = snap[low - 1].BucketTimestampUtc.ToOADate();
        double currentX = snap[low].BucketTimestampUtc.ToOADate();
        if (!(Math.Abs(x - previousX) <= Math.Abs(currentX - x)))
        {
            return low;
        }

        return low - 1;
    }
}
