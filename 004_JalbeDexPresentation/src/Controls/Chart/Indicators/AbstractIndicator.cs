namespace JalbeDex.Presentation.Controls.Chart.Indicators;

using System;
using System.Collections.Generic;
using ApplicationCore.Primitives.Enums.Chart;
using ApplicationCore.Primitives.Models.Chart;
using ApplicationCore.Localization.Enums;
using ApplicationCore.Localization.Notifications;
using SkiaSharp;
using ScottPlot;

/// <summary>
/// Abstract base class for indicators, besides ScottPlot's (https://scottplot.net/cookbook/5.0/chart-indicators/),
/// heavily updated copy of them.
/// Implements adding indicator.
/// </summary>
public abstract class AbstractIndicator : GenericIndicator
{
    /// <summary>
    /// Gets or sets whether the indicator should be shown.
    /// </summary>
    public bool IsVisible { get; set; } = true;

    protected TranslationKey TranslationKey { get; set; }

    /// <summary>
    /// Gets the display name of the indicator.
    /// </summary>
    [LocalizedProperty]
    public string Name => L[TranslationKey];

    /// <summary>
    /// Gets or sets the current type of the indicator.
    /// </summary>
    /// <remarks>
    /// This property is serialized with custom converter <see cref="AbstractIndicatorConverter"/>
    /// </remarks>
    public IndicatorType IndicatorType { get; set; }

    protected AbstractIndicator(TranslationKey translationKey, IndicatorType indicatorType)
    {
        TranslationKey = translationKey;
        // The type is assigned to both base.Type and the IndicatorType property, which the
        // converter reads and writes. The two are separate members here.
        base.Type = indicatorType;
        IndicatorType = indicatorType;
    }

    /// <summary>
    /// Renders the visible portion of the indicator.
    /// </summary>
    public abstract void Render(RenderPack rp, List<VolumedOHLC> ohlc, ChartBase.ChartPalette palette, IAxes axes, CurrencyPair currencyPair, List<VolumedOHLC> last24hCache);

    /// <summary>
    /// Renders the indicator on the right side of plot (usually with number on that position).
    /// </summary>
    public virtual void RenderLast(RenderPack rp, List<VolumedOHLC> ohlc, ChartBase.ChartPalette palette, IAxes axes) { }

    /// <summary>
    /// Unloads the loaded indicator resources that are not automatically disposed,
    /// such as SKPictures to be repopulated when its Render method is next invoked.
    /// </summary>
    public virtual void Removed() { }

    /// <summary>
    /// Full usable area, set by <see cref="IndicatorRenderer"/> before <see cref="Render"/> / <see cref="RenderLast"/>.
    /// Indicators that need to draw additional UI residing OUTSIDE the plot area "steal" space from this rect
    /// (e.g. right vertical scrollbar for Horizontal Volume claims its strip off the right side).
    /// </summary>
    public SKRect AvailableRect { get; set; }

    /// <summary>
    /// OADate under the cursor while hovering plot, <c>null</c> when cursor isn't hovering plot.
    /// Indicators with custom render (e.g. Horizontal Volume) use this to draw a highlight for the row under the cursor.
    /// </summary>
    public double? CrosshairOADateX { get; set; }

    /// <summary>
    /// Whether indicator renders into a separate pane below the main price plot
    /// (e.g. MACD / RSI) instead of overlaying it.
    /// </summary>
    public virtual bool IsPaneIndicator => false;

    /// <summary>
    /// Desired pane band height in pixels. Consumed by <see cref="ChartBase"/> when sizing the pane.
    /// </summary>
    public virtual int PaneBandHeight => 140;

    /// <summary>
    /// Renders the indicator inside a dedicated bottom pane.
    /// Only called when <see cref="IsPaneIndicator"/> is true.
    /// </summary>
    /// <param name="rp">Active RenderPack (needed for GeneratePaint / GetImage).</param>
    /// <param name="ohlc">Full OHLC series (already time-filtered by ChartBase).</param>
    /// <param name="palette">Active chart palette.</param>
    /// <param name="axes">Tooltip-backed axes (X = OADate, Y = pixel offset within pane).</param>
    /// <param name="currencyPair">Current currency pair (for per-pair tick size).</param>
    /// <param name="bandRect">Pixel rect of the pane band (x..right-axis, y..bottom of pane).</param>
    public virtual void RenderPane(
        RenderPack rp,
        IReadOnlyList<VolumedOHLC> ohlc,
        ChartBase.ChartPalette palette,
        IAxes axes,
        CurrencyPair currencyPair,
        SKRect bandRect)
    {
    }

    /// <summary>
    /// Returns a formatted value label for a point on the pane's Y axis (right-axis value readout).
    /// </summary>
    public virtual string FormatPaneY(SKRect bandRect, float pixelY) => string.Empty;

    /// <summary>
    /// Resize the pane band to a new pixel height; real effect only on single-pane indicators (RSI, MACD).
    /// Overlapped, OHLC-driven indicators (Horizontal Volume) keep their geometry and just trigger a redraw.
    /// </summary>
    public virtual void TryResizePaneBand(int newPixelHeight) { }

    /// <summary>
    /// Current value range of the pane along its Y axis. The base renderer uses it to draw
    /// horizontal level lines (e.g. RSI's 20/50/80).
    /// </summary>
    public virtual (double min, double max) GetPaneYRange() => (0, 1);

    /// <summary>
    /// Set a custom pane value range (e.g. 0..100 for RSI, fixed gridlines set). User drag-pan/zoom like the main plot.
    /// </summary>
    public virtual void SetPaneYRange(double min, double max) { }

    /// <summary>
    /// Compute how many matching-font labels fit into <paramref name="paneHeight"/> pixels.
    /// Used adaptively to adjust value label count so they don't get clipped/overlap.
    /// </summary>
    protected static int ComputeMaxFittingLabels(float paneHeight, SKPaint paint, float extraGap = 4f)
    {
        // At least one label is always reported, even for a collapsed or zero-height pane, so
        // callers never size for zero labels.
        if (paneHeight <= 0f) return 1;
        var fm = paint.FontMetrics;
        // Line height covers the full glyph box plus the gap. For Ascent -10, Descent 3 and a gap
        // of 4 it is 17, so a 140 px pane fits floor(140 / 17) = 8 labels.
        float lineH = (fm.Descent - fm.Ascent) + extraGap;
        // Guards against dividing by zero or a negative height when the font metrics and gap add
        // up to nothing.
        if (lineH <= 0f) return 1;
        return Math.Max(1, (int)Math.Floor(paneHeight / lineH));
    }

    /// <summary>
    /// Binary search for nearest <see cref="VolumedOHLC"/> by <see cref="VolumedOHLC.OADate"/>;
    /// assumes the series is ordered by OADate (ChartBase always passes such).
    /// </summary>
    protected static int FindNearestOhlcIndex(IReadOnlyList<VolumedOHLC> ohlc, double oaDate)
    {
        var n = ohlc.Count;
        // An empty series returns -1, so callers must check for it before indexing.
        if (n == 0) return -1;
        // With one candle there is nothing to compare, so it is always the nearest.
        if (n == 1) return 0;

        // find smallest index with OADate >= oaDate
        var lo = 0;
        var hi = n - 1;
        // Loop invariant: the answer lies in [lo, hi]. If every OADate is below oaDate, lo ends at
        // n - 1, and the last candle is then compared with the one before it.
        while (lo < hi)
        {
            // The shift halves the sum. lo and hi both stay below Count, so the sum cannot
            // overflow for any list size an int can index.
            var mid = (lo + hi) >> 1;
            if (ohlc[mid].OADate < oaDate)
                lo = mid + 1;
            else
                hi = mid;
        }

        // When oaDate falls at or before the first candle there is no earlier neighbour, so index
        // 0 is the nearest.
        if (lo == 0) return 0;
        var before = ohlc[lo - 1].OADate;
        var after = ohlc[lo].OADate;
        // Ties go to the earlier candle: for 1.0 and 3.0 with oaDate 2.0, both distances are 1.0,
        // so index lo - 1 is returned.
        return Math.Abs(oaDate - before) <= Math.Abs(after - oaDate) ? lo - 1 : lo;
    }

}
