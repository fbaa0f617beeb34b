using System;
using f;
using System.Collections.Generic;
using System.Globalization;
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

/// <summary>
/// Pane indicator that plots a time series of open interest in its own band below the price chart.
///
/// The OI subscription is owned here and managed from <see cref="RenderPane"/>: the indicator attaches a
/// subscription when it first renders against the current symbol and timeframe, replaces it when either
/// changes, and detaches (<c>DisposeAsync</c>) when the indicator is removed.
/// </summary>
public sealed class OpenInterestIndicator : AbstractIndicator
{
    private readonly IOpenInterestService? _oiService;
    private readonly AppConfiguration _appConfiguration;

    private OpenInterestSubscription? _subscription;
    private CurrencyPair? _currentPair;
    private string? _currentTimeframe;

    // Subscribe-attempt guard flags. Without these, every render after a finished attempt
    // would issue a fresh subscribe for the same pair and timeframe.
    private volatile bool _subscribing;   // a subscribe attempt is in flight
    private bool _attempted;               // an attempt has been issued for (_currentPair, _currentTimeframe)
    private string? _lastErrorMessage;    // most recent subscribe failure (sticky, no polling timer)

    // ---- Pane Y range ----
    // Written by autorange unless the user has set the range manually (SetPaneYRange).
    private double _paneYMin;
    private double _paneYMax = 1d;
    private bool _paneYUserOverridden;

    public OpenInterestIndicator(IOpenInterestService? oiService, AppConfiguration appConfiguration)
        : base(TranslationKey.OpenInterest, IndicatorType.OpenInterest)
    {
        _oiService = oiService;
        _appConfiguration = appConfiguration;
    }

    /// <summary>Persisted pane band height.</summary>
    public override int PaneBandHeight
        => _appConfiguration.ChartGenericConfiguration.OpenInterestPaneHeight;

    public override bool IsPaneIndicator => true;

    /// <inheritdoc />
    public override void Render(RenderPack rp, List<VolumedOHLC> ohlc,
        JalbeDex.Presentation.Controls.Chart.ChartBase.ChartPalette palette,
        IAxes axes, CurrencyPair currencyPair, List<VolumedOHLC> last24hCache)
    {
        return;
    }

    /// <summary>Persists a committed drag height.</summary>
    public override void TryResizePaneBand(int newPixelHeight)
        => _appConfiguration.ChartGenericConfiguration.OpenInterestPaneHeight = newPixelHeight;

    // ---- Pane Y getters/setters/formatters ----

    /// <inheritdoc />
    public override (double min, double max) GetPaneYRange() => (_paneYMin, _paneYMax);

    /// <inheritdoc />
    public override void SetPaneYRange(double min, double max)
    {
        // An empty or inverted range is ignored and leaves the current range and override flag as
        // they were.
        if (max <= min) return;
        _paneYMin = min;
        _paneYMax = max;
        _paneYUserOverridden = true;
    }

    /// <inheritdoc />
    public override string FormatPaneY(SKRect bandRect, float pixelY)
    {
        // A zero-height band would divide by zero.
        if (bandRect.Height <= 0f) return string.Empty;
        // Invert the band's pixel → value formula. Linear scale — no log handling.
        var t = (bandRect.Bottom - pixelY) / bandRect.Height;
        return FormatValueLabel(_paneYMin + t * (_paneYMax - _paneYMin));
    }

    /// <inheritdoc />
    public override void RenderPane(RenderPack rp, IReadOnlyList<VolumedOHLC> ohlc,
        JalbeDex.Presentation.Controls.Chart.ChartBase.ChartPalette palette,
        IAxes axes, CurrencyPair currencyPair, SKRect bandRect)
    {
        // At least two candles are needed because DetectTimeframe reads the spacing of the first
        // pair.
        if (!IsVisible || rp == null || ohlc == null || ohlc.Count < 2)
            return;

        // Keep this guard against the band height so we do not divide by zero computing the Y mapping.
        if (bandRect.Height <= 1f)
            return;

        var timeframe = DetectTimeframe(ohlc);

        // Kick off (or keep) the subscription for the current pair/timeframe. Fire-and-forget.
        TrySubscribe(currencyPair, timeframe);

        // Snapshot read is copy-on-write — reference is immutable for its lifetime.
        IReadOnlyList<OpenInterestPoint>? snapshot = _subscription?.Snapshot;

        var canvas = rp.Canvas;
        // The clip is applied only between Save and RestoreToCount. The pane label and axis strip
        // are drawn after the restore, so they are not clipped to the band.
        var prev = canvas.Save();
        try
        {
            canvas.ClipRect(bandRect, SKClipOperation.Intersect);

            // Separator line along the band's top edge.
            canvas.DrawLine(bandRect.Left, bandRect.Top, bandRect.Right, bandRect.Top, palette.PaintOpenInterestAxis!);

            if (snapshot is not null && snapshot.Count > 0)
            {
                // Draw only the points inside the visible X window.
                var xMin = axes.XAxis.Range.Min;
                var xMax = axes.XAxis.Range.Max;

                // Autorange the Y axis to the visible window's min/max (linear, no log) unless the
                // user has set the range manually.
                if (!_paneYUserOverridden)
                    AutorangeYToSnapshot(snapshot, xMin, xMax);

                DrawSnapshot(canvas, axes, snapshot, xMin, xMax, bandRect, palette.PaintOpenInterestLine!);
            }
        }
        finally
        {
            canvas.RestoreToCount(prev);
        }

        DrawPaneLabel(canvas, palette, bandRect, snapshot);
        DrawRightAxisStrip(rp, canvas, palette, bandRect);
    }

    /// <summary>
    /// Maps an OI value to a pixel Y inside the band using the pane's own Y range
    /// (rather than the main chart's price axis).
    /// </summary>
    private float PixelYWithin(double value, SKRect bandRect)
    {
        var range = _paneYMax - _paneYMin;
        if (range <= 0d) return bandRect.Bottom;
        // t is 0 at _paneYMin and 1 at _paneYMax. Values outside that range map above or below the
        // band, where the clip cuts them off.
        var t = (value - _paneYMin) / range;
        return (float)(bandRect.Bottom - t * bandRect.Height);
    }

    private void AutorangeYToSnapshot(IReadOnlyList<OpenInterestPoint> snapshot, double xMin, double xMax)
    {
        // Points whose BucketTimestampUtc.ToOADate() is outside the X window do not factor into
        // the min/max, so the band rescales as the user pans.
        var vMin = double.MaxValue;
        var vMax = double.MinValue;
        var any = false;
        for (var i = 0; i < snapshot.Count; i++)
        {
            var t = snapshot[i].BucketTimestampUtc.ToOADate();
            // Both window bounds are inclusive, and the same test is used in DrawSnapshot.
            if (t < xMin || t > xMax) continue;
            var v = (double)snapshot[i].OpenInterest;
            if (v < vMin) vMin = v;
            if (v > vMax) vMax = v;
            any = true;
        }

        // No point inside the visible window: keep the previous range.
        if (!any)
            return;

        // Snapshot min == max (flat line): inflate so the line draws at band center with axis
        // labels still spread symmetrically around the constant value.
        if (vMax <= vMin)
        {
            // A flat series at 2,000,000 gets a pad of 100,000, giving a range of 1.9M to 2.1M. A
            // flat series at 0 gets the minimum pad of 1, so the range is never zero.
            var pad = Math.Max(Math.Abs(vMax) * 0.05, 1d);
            _paneYMin = vMin - pad;
            _paneYMax = vMax + pad;
            return;
        }

        var span = vMax - vMin;
        // A 10% margin on each side keeps the extremes off the band edges. Values from 100 to 200
        // give a range of 90 to 210.
        _paneYMin = vMin - span * 0.1;
        _paneYMax = vMax + span * 0.1;
    }

    private void DrawSnapshot(SKCanvas canvas, IAxes axes, IReadOnlyList<OpenInterestPoint> snapshot, double windowMin, double windowMax, SKRect bandRect, SKPaint linePaint)
    {
        // Build a polyline of the visible subset.
        using var path = new SKPath();
        var firstInWindow = false;

        for (var i = 0; i < snapshot.Count; i++)
        {
            var p = snapshot[i];
            var x = p.BucketTimestampUtc.ToOADate();
            // Points before the window are skipped and the loop stops at the first point past it.
            // The path is therefore one contiguous run that starts with a MoveTo.
            if (x < windowMin) { firstInWindow = false; continue; }
            if (x > windowMax) break;

            var pxX = (float)axes.GetPixelX(x);
            var pxY = PixelYWithin((double)p.OpenInterest, bandRect);

            if (!firstInWindow)
            { path.MoveTo(pxX, pxY); firstInWindow = true; }
            else
                path.LineTo(pxX, pxY);
        }

        if (!path.IsEmpty)
            canvas.DrawPath(path, linePaint);
    }

    private void DrawPaneLabel(SKCanvas canvas, ChartPalette palette, SKRect bandRect, IReadOnlyList<OpenInterestPoint>? snapshot)
    {
        string text;
        if (snapshot is not null && snapshot.Count > 0)
        {
            // Read the latest point in the snapshot so the header mirrors the live indicator state.
            var latest = snapshot[^1];
            // Prefer the value under the crosshair.
            // When CrosshairOADateX is unset (no hover), keep the "last point" contract.
            if (CrosshairOADateX is { } xOa)
            {
                var idx = FindIndexAtOrBefore(snapshot, xOa);
                if (idx >= 0) latest = snapshot[idx];
            }

            // The invariant culture is used so the label format does not depend on the user's
            // locale.
            text = string.Format(CultureInfo.InvariantCulture, ua.Common.OpenInterest, FormatValueLabel((double)latest.OpenInterest));
        }
        else if (_subscribing)
        {
            text = ua.Common.Loading;
        }
        else if (_subscription is not null)
        {
            text = ua.Indicator.PaneOpenInterest;
        }
        else if (!string.IsNullOrEmpty(_lastErrorMessage))
        {
            text = ua.Indicator.Error + _lastErrorMessage;
        }
        else
        {
            text = ua.Indicator.PaneOpenInterest;
        }

        // Use the shared PaintText (matches the main price chart axis text) so the pane label and
        // the right-axis labels share the same fill (ChartPalette.PaintText).
        var paint = palette.PaintText!;
        var metrics = paint.FontMetrics;
        // Ascent is negative, so this places the top of the text 2 pixels below the band's top
        // edge.
        var baseline = bandRect.Top - metrics.Ascent + 2f;
        canvas.DrawText(text, bandRect.Left + 6f, baseline, paint);
    }

    /// <summary>
    /// Draws the right-side Y axis (vertical separator, tick marks, value labels) inside the
    /// pane band. Ticks are round-number steps across the pane's Y range, limited to the number
    /// of labels that fit the band height. Units are raw OI values formatted via FormatValueLabel.
    /// </summary>
    private void DrawRightAxisStrip(RenderPack rp, SKCanvas canvas, ChartPalette palette, SKRect bandRect)
    {
        // The right-axis labels sit to the right of bandRect.Right, so clipping has to be off for
        // them to show.
        rp.CanvasState.DisableClipping();

        var paint = palette.PaintText!;
        var metrics = paint.FontMetrics;
        // Ascent is negative. Half the glyph height is added to the tick Y so each label is
        // vertically centred on its tick.
        var halfHeight = -(metrics.Ascent + metrics.Descent) / 2f;

        canvas.DrawLine(bandRect.Right, bandRect.Top, bandRect.Right, bandRect.Bottom, palette.PaintOpenInterestAxis!);

        // The tick count is capped by how many labels fit the band height, with 4 pixels of
        // spacing, as well as by MaxTicks.
        var maxTicks = Math.Min(MaxTicks, ComputeMaxFittingLabels(bandRect.Height, paint, 4f));
        foreach (var tickValue in GenerateNiceTicks(_paneYMin, _paneYMax, maxTicks))
        {
            // Skip ticks outside the pane's Y range.
            if (tickValue < _paneYMin || tickValue > _paneYMax) continue;
            var pixelY = PixelYWithin(tickValue, bandRect);
            var safeMax = FormatValueLabel(tickValue);

            canvas.DrawLine(bandRect.Right, pixelY, bandRect.Right + 5f, pixelY, palette.PaintOpenInterestAxis!);
            canvas.DrawText(safeMax, bandRect.Right + 5f + 8f, pixelY + halfHeight, paint);
        }
    }

    /// <summary>Round-number tick generator (steps of 1, 2, 5 or 10 times a power of ten).</summary>
    private static IEnumerable<double> GenerateNiceTicks(double lo, double hi, int maxTicks)
    {
        if (hi <= lo || maxTicks <= 0) yield break;
        var raw = (hi - lo) / maxTicks;
        var magnitude = Math.Pow(10, Math.Floor(Math.Log10(raw)));
        var norm = raw / magnitude;
        double step;
        // With a range of 0 to 1000 and maxTicks of 6: raw is 166.7, magnitude is 100, norm is
        // 1.667, so the step is 200 and the ticks are 0, 200, 400, 600, 800 and 1000.
        if (norm < 1.5) step = 1 * magnitude;
        else if (norm < 3) step = 2 * magnitude;
        else if (norm < 7) step = 5 * magnitude;
        else step = 10 * magnitude;
        // The first tick is the lowest multiple of step at or above lo. For lo = 130 and step =
        // 50, that gives 150.
        var start = Math.Ceiling(lo / step) * step;
        for (var v = start; v <= hi; v += step)
            yield return v;
    }

    private static string FormatValueLabel(double value)
    {
        var abs = Math.Abs(value);
        // Values of 1e9 and above are shown in billions with up to two decimals, so 2,345,000,000
        // becomes 2.35 followed by the billion suffix.
        if (abs >= 1e9)  return (value / 1e9).ToString("0.##", CultureInfo.InvariantCulture) + ua.OpenInterest.SuffixBillion;
        if (abs >= 1e6)  return (value / 1e6).ToString("0.##", CultureInfo.InvariantCulture) + ua.OpenInterest.SuffixMillion;
        if (abs >= 1e3)  return (value / 1e3).ToString("0.##", CultureInfo.InvariantCulture) + ua.OpenInterest.SuffixThousand;
        return value.ToString("0.##", CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Derives the OI bucket interval from the spacing of the first two candles.
    /// </summary>
    private static string DetectTimeframe(IReadOnlyList<VolumedOHLC> ohlc)
    {
        if (ohlc.Count < 2)
            return ua.OpenInterest.TimeframeM5;

        // Only the first two candles are used. A gap between them changes the detected bucket.
        var delta = ohlc[1].DateTime - ohlc[0].DateTime;
        var minutes = delta.TotalMinutes;
        string bucket;
        // Spacings between thresholds round down to the lower bucket. A 90-minute spacing maps to
        // H1 and a 10-minute spacing maps to M5.
        if (minutes < 15) bucket = ua.OpenInterest.TimeframeM5;
        else if (minutes < 30) bucket = ua.OpenInterest.TimeframeM15;
        else if (minutes < 60) bucket = ua.OpenInterest.TimeframeM30;
        else if (minutes < 120) bucket = ua.OpenInterest.TimeframeH1;
        else if (minutes < 240) bucket = ua.OpenInterest.TimeframeH2;
        else if (minutes < 360) bucket = ua.OpenInterest.TimeframeH4;
        else if (minutes < 720) bucket = ua.OpenInterest.TimeframeH6;
        else if (minutes < 1440) bucket = ua.OpenInterest.TimeframeH12;
        else bucket = ua.OpenInterest.TimeframeD1;
        return bucket;
    }

    /// <summary>
    /// Subscribes on first render against a symbol/timeframe, and replaces the subscription when
    /// the pair or timeframe changes.
    /// </summary>
    private void TrySubscribe(CurrencyPair? currencyPair, string timeframe)
    {
        if (_oiService is null) return;
        if (_subscribing) return;

        // Pair and timeframe form one tuple. The timeframe comparison ignores case.
        var pairChanged = _currentPair is null ||
                          !_currentPair.Equals(currencyPair) ||
                          !string.Equals(_currentTimeframe, timeframe, StringComparison.OrdinalIgnoreCase);
        if (!pairChanged && _attempted)
        {
            // Same tuple as the previous attempt: do not re-fire regardless of outcome.
            return;
        }

        // Both flags are set before the task starts, so renders that arrive while it runs return
        // early at the _subscribing check instead of starting a second subscribe.
        _subscribing = true;
        // _attempted stays true after a failure. The same pair and timeframe is then never
        // retried, and the error label stays until the tuple changes.
        _attempted = true;

        // Detach the current subscription eagerly so renders during the async attach do not draw
        // the previous snapshot; it is disposed in the background task before the new subscribe.
        var old = _subscription;
        // The field is cleared before the task starts, so the label shows "loading" rather than
        // the previous pair's data.
        _subscription = null;

        if (pairChanged)
        {
            _currentPair = currencyPair;
            _currentTimeframe = timeframe;
            // Reset the user-override flag so the new pair autoranges immediately instead of
            // carrying forward a manual range across symbols.
            _paneYUserOverridden = false;
        }

        var pair = currencyPair;
        var tf = timeframe;

        _ = Task.Run(async () =>
        {
            var capturedPair = pair;
            var capturedTimeframe = tf;
            OpenInterestSubscription? newSubscription = null;

            if (old is not null)
            {
                // A failed dispose of the old subscription is swallowed so the new subscribe still
                // runs.
                try { await old.DisposeAsync(); } catch { }
            }

            try
            {
                try
                {
                    // This runs on a thread-pool thread. Its writes to _subscription and
                    // _lastErrorMessage are picked up by later renders.
                    newSubscription = await _oiService!.SubscribeAsync(capturedPair!, capturedTimeframe);

                    // The indicator was removed or re-targeted mid-await: discard the new subscription.
                    if (_currentPair is null
                        || !_currentPair.Equals(capturedPair)
                        || !string.Equals(_currentTimeframe, capturedTimeframe, StringComparison.OrdinalIgnoreCase))
                    {
                        await newSubscription.DisposeAsync();
                        return;
                    }

                    _subscription = newSubscription;
                    _lastErrorMessage = null;
                }
                catch (Exception ex)
                {
                    _subscription = null;
                    // The message is stored for DrawPaneLabel, which shows it only when no
                    // snapshot, pending attempt or subscription exists.
                    _lastErrorMessage = TruncateErrorMessage(ex.Message);
                    if (newSubscription is not null)
                    {
                        try { await newSubscription.DisposeAsync(); } catch { }
                    }
                }
            }
            finally
            {
                // The in-flight flag is cleared on every path, including a discarded result or an
                // exception. Otherwise TrySubscribe would stop issuing subscribes for good.
                _subscribing = false;
            }
        });
    }

    /// <summary>
    /// Collapses an error message to its first line and caps its length so a large server payload
    /// does not balloon the header width.
    /// </summary>
    private static string TruncateErrorMessage(string? message)
    {
        if (string.IsNullOrEmpty(message)) return ua.Indicator.UnknownError;
        // Single-line collapse so multi-line server payloads do not blow the header height.
        var firstLine = message.Split('\n', '\r')[0].Trim();
        if (firstLine.Length <= 80) return firstLine;
        // The 80-character cap is measured after trimming, and the suffix is added on top of it.
        return firstLine[..80] + ua.Indicator.TruncationSuffix;
    }

    /// <summary>
    /// Cleanup on indicator removal (detach from the chart): releases the subscription in the background.
    /// </summary>
    public override void Removed()
    {
        // Clearing _currentPair makes any in-flight subscribe task fail its re-check and dispose
        // what it receives.
        var old = _subscription;
        _subscription = null;
        _currentPair = null;
        _currentTimeframe = null;
        if (old is not null)
        {
            _ = Task.Run(async () => await old.DisposeAsync());
        }
    }

    /// <summary>Upper bound on the number of Y-axis ticks in the pane.</summary>
    private const int MaxTicks = 6;

    private static int FindIndexAtOrBefore(IReadOnlyList<OpenInterestPoint> snapshot, double xOa)
    {
        var n = snapshot.Count;
        if (n == 0) return -1;
        if (n == 1) return 0;

        // Find insertion point via binary search: first index where OADate >= xOa.
        var lo = 0;
        var hi = n - 1;
        while (lo < hi)
        {
            var mid = (lo + hi) >> 1;
            // The binary search relies on the snapshot being sorted by BucketTimestampUtc in
            // ascending order.
            if (snapshot[mid].BucketTimestampUtc.ToOADate() < xOa) lo = mid + 1;
            else hi = mid;
        }
        // lo = first index with OADate >= xOa (or the last index if xOa is beyond it).
        // Return the nearer of {lo-1, lo} by distance to xOa.
        if (lo == 0) return 0;

        var beforeOa = snapshot[lo - 1].BucketTimestampUtc.ToOADate();
        var afterOa  = snapshot[lo].BucketTimestampUtc.ToOADate();
        // Ties go to the earlier point. With points at 1.0 and 2.0 and xOa = 1.5, index lo-1 is
        // returned. This returns the nearer neighbour, not strictly the one at or before xOa.
        return Math.Abs(xOa - beforeOa) <= Math.Abs(afterOa - xOa) ? lo - 1 : lo;
    }
}
