/*
 * Draws an RSI sub-pane inside a given band rectangle: RSI is computed from candle closes, an
 * optional moving average is computed on top of it, and the pane gets a zone fill, level lines,
 * the curves, a caption and right-side axis labels. Every setting is read from AppConfiguration on
 * each access, so a changed value shows up on the next RenderPane call, and TryResizePaneBand
 * writes the pane height back to that configuration. RenderPane drives the whole flow. It fills
 * reused buffers, makes sure the cached dashed paints match the palette colours, draws the clipped
 * content, restores the canvas, and then draws the caption and axis labels. The vertical scale
 * _paneYMin.._paneYMax is shared by the mapping, formatting and label code, and only SetPaneYRange
 * changes it. Removed disposes the cached paints, and the next render recreates them.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using JalbeDex.ApplicationCore.Configurations;
using JalbeDex.ApplicationCore.Localization.Enums;
using JalbeDex.ApplicationCore.Primitives.Enums.Chart;
using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using JalbeDex.Presentation.Controls.Chart.ChartBase;
using ScottPlot;
using SkiaSharp;

namespace JalbeDex.Presentation.Controls.Chart.Indicators;

/// <summary>
/// Параметры читаются из AppConfiguration при каждом обращении.
/// Нативные SKPaint-ресурсы утилизируются в Removed.
/// </summary>
public sealed class RsiIndicator : AbstractIndicator
{
    /// <summary>
    /// Configured RSI length, read live each time; RenderPane raises values below 2 to 2 before
    /// computing.
    /// </summary>
    public int Period
    {
        get => _appConfiguration.ChartGenericConfiguration.RsiPeriod;
    }

    public double OverboughtLevel
    {
        get => _appConfiguration.ChartGenericConfiguration.RsiOverbought;
    }

    public double OversoldLevel
    {
        get => _appConfiguration.ChartGenericConfiguration.RsiOversold;
    }

    public bool MaEnabled
    {
        get => _appConfiguration.ChartGenericConfiguration.RsiMaEnabled;
    }

    public int MaPeriod
    {
        get => _appConfiguration.ChartGenericConfiguration.RsiMaPeriod;
    }

    public NatrAverageType MaType
    {
        get => _appConfiguration.ChartGenericConfiguration.RsiMaType;
    }

    /// <summary>
    /// Pane height in pixels, stored in the configuration; TryResizePaneBand writes the same
    /// setting.
    /// </summary>
    public override int PaneBandHeight
    {
        get => _appConfiguration.ChartGenericConfiguration.RsiPaneHeight;
    }

    public RsiIndicator(AppConfiguration appConfiguration)
        : base(TranslationKey.Rsi, IndicatorType.Rsi)
    {
        _appConfiguration = appConfiguration;
    }

    /// <inheritdoc />
    public override bool IsPaneIndicator => true;

    /// <summary>
    /// Main-plot rendering is empty; all drawing for this indicator happens in RenderPane.
    /// </summary>
    public override void Render(RenderPack rp, List<VolumedOHLC> ohlc,
        ChartPalette palette, IAxes axes, CurrencyPair currencyPair,
        List<VolumedOHLC> last24hCache)
    {
    }

    /// <inheritdoc />
    public override string FormatPaneY(SKRect bandRect, float pixelY)
    {
        // A zero or negative height would make the division below meaningless, so no value is
        // shown.
        if (bandRect.Height <= 0) return string.Empty;

        // 0..1 в пределах ленты, где 1 = верхняя граница ленты.
        float t = (bandRect.Bottom - pixelY) / bandRect.Height;
        // Example: band top 100 and bottom 300 (height 200), pixelY 150 gives t = 0.75; with the
        // default 0..100 scale that is 75, printed as "75".
        double v = _paneYMin + t * (_paneYMax - _paneYMin);
        return v.ToString("0.#", CultureInfo.InvariantCulture);
    }

    /// <inheritdoc />
    public override void TryResizePaneBand(int newPixelHeight)
    {
        _appConfiguration.ChartGenericConfiguration.RsiPaneHeight = newPixelHeight;
    }

    /// <inheritdoc />
    public override (double min, double max) GetPaneYRange()
    {
        return (_paneYMin, _paneYMax);
    }

    /// <inheritdoc />
    public override void SetPaneYRange(double min, double max)
    {
        // Inverted or empty ranges are ignored silently and the current scale stays as it is.
        if (max <= min)
        {
            return;
        }

        double span = max - min;
        // Spans outside 5..200 are dropped without error, e.g. (40, 42) has span 2 and (-50, 160)
        // has span 210, so both keep the old scale.
        if (span < RsiMinSpan || span > RsiMaxSpan)
        {
            return;
        }

        _paneYMin = min;
        _paneYMax = max;
    }

    /// <inheritdoc />
    public override void RenderPane(
        RenderPack rp,
        IReadOnlyList<VolumedOHLC> ohlc,
        ChartPalette palette,
        IAxes axes,
        CurrencyPair currencyPair,
        SKRect bandRect)
    {
        // At least two candles are needed to form one close-to-close difference.
        if (!IsVisible || rp is null || ohlc is null || ohlc.Count < 2) return;
        if (bandRect.Height <= 1) return;

        // A period below 2 is raised to 2 here; the caption still prints the configured Period.
        int period = Math.Max(2, Period);
        // The returned array is the shared _rsiBuf with one slot per candle; leading slots are
        // NaN.
        double[]? rsi = ComputeRsi(ohlc, period);
        if (rsi.Length == 0) return;

        double[]? maArr = null;
        if (MaEnabled)
        {
            // The average runs over the RSI values themselves, skipping the NaN warm-up at the
            // start.
            maArr = ComputeMaOnArray(rsi, Math.Max(2, MaPeriod), MaType);
        }

        // Must run before the level lines below, because those paint fields are null until created
        // and again after Removed.
        EnsureObLevelPaints(palette);

        SKCanvas canvas = rp.Canvas;
        // Save plus RestoreToCount in finally removes the clip even if a draw call throws.
        int saveCount = canvas.Save();
        try
        {
            // Values beyond the current scale map outside the band; the clip keeps them from
            // drawing over neighbouring panes.
            canvas.ClipRect(bandRect, SKClipOperation.Intersect, false);

            // Разделительная ось.
            canvas.DrawLine(bandRect.Left, bandRect.Top, bandRect.Right, bandRect.Top,
                palette.PaintRsiAxis);

            // Заливка зоны между уровнями перекупленности и перепроданности.
            RenderRsiObRegion(canvas, palette, bandRect);

            // Горизонтальные уровни: середина, перекупленность, перепроданность.
            RenderHorizontalLevel(canvas, bandRect, 50, _midlineSolidPaint!);
            RenderHorizontalLevel(canvas, bandRect, OverboughtLevel, _obLevelPaint!);
            RenderHorizontalLevel(canvas, bandRect, OversoldLevel, _osLevelPaint!);

            // Visible X range in OADate units; RenderLineFor skips candles outside it.
            double xMin = axes.XAxis.Range.Min;
            double xMax = axes.XAxis.Range.Max;

            RenderLineFor(canvas, axes, ohlc, rsi, xMin, xMax, bandRect, palette.PaintRsiLine);

            if (maArr is not null)
            {
                RenderLineFor(canvas, axes, ohlc, maArr, xMin, xMax, bandRect, palette.PaintRsiMaLine);
            }
        }
        finally
        {
            canvas.RestoreToCount(saveCount);
        }

        // Подпись — вне области отсечения (чтобы не обрезать).
        RenderInfoText(canvas, palette, bandRect, ohlc, rsi, maArr);

        // Правая ось с числовыми метками — за пределами клиппинга.
        RenderPaneAxisLabels(rp, canvas, palette, bandRect);
    }

    /// <inheritdoc />
    public override void Removed()
    {
        // Each paint is disposed and nulled, so EnsureObLevelPaints builds fresh ones if this
        // indicator is rendered again.
        _obLevelPaint?.Dispose();
        _obLevelPaint = null;
        _osLevelPaint?.Dispose();
        _osLevelPaint = null;
        _midlineSolidPaint?.Dispose();
        _midlineSolidPaint = null;
    }

    /// <summary>
    /// Candidate right-axis values; RenderPaneAxisLabels thins them with a fixed step when the band
    /// is short.
    /// </summary>
    private static readonly int[] RsiStandardLevels = [10, 20, 30, 40, 50, 60, 70, 80, 90];

    /// <summary>
    /// Linear value-to-pixel map where higher values sit higher; e.g. scale 0..100, bottom 300,
    /// height 200: 70 gives t = 0.7 and y = 300 - 140 = 160.
    /// </summary>
    private float MapValueToPixelY(double value, SKRect bandRect)
    {
        double span = _paneYMax - _paneYMin;
        if (span <= 0) return bandRect.Bottom;
        double t = (value - _paneYMin) / span;
        return (float)(bandRect.Bottom - t * bandRect.Height);
    }

    /// <summary>
    /// The buffer is reallocated only when the candle count changes, and every slot is rewritten on
    /// each call, so the same array instance comes back each render.
    /// </summary>
    private double[] ComputeRsi(IReadOnlyList<VolumedOHLC> ohlc, int period)
    {
        int n = ohlc.Count;
        if (_rsiBuf.Length != n) _rsiBuf = new double[n];
        double[] rsi = _rsiBuf;

        // The first RSI needs period + 1 closes, e.g. period 14 needs 15 candles; with fewer,
        // every slot is NaN.
        if (n <= period)
        {
            for (int i = 0; i < n; i++) rsi[i] = double.NaN;
            return rsi;
        }

        // Seed sums over the first period differences (closes 0..period); a zero difference adds
        // nothing to either sum.
        double sumGain = 0, sumLoss = 0;
        for (int i = 1; i <= period; i++)
        {
            double d = ohlc[i].Close - ohlc[i - 1].Close;
            if (d >= 0) sumGain += d; else sumLoss += -d;
        }

        double avgGain = sumGain / period;
        double avgLoss = sumLoss / period;

        // Slots 0..period-1 stay NaN, and slot period is overwritten just below; with period 14
        // the first value lands at index 14.
        for (int x = 0; x <= period; x++) rsi[x] = double.NaN;
        rsi[period] = ComputeRsiFromAverages(avgGain, avgLoss);

        for (int i = period + 1; i < n; i++)
        {
            double d = ohlc[i].Close - ohlc[i - 1].Close;
            double gain = d > 0 ? d : 0;
            double loss = d < 0 ? -d : 0;
            // Recursive smoothing: with period 14, avgGain 1.0 and a new gain of 2.8 gives (13 +
            // 2.8) / 14 ≈ 1.129.
            avgGain = (avgGain * (period - 1) + gain) / period;
            avgLoss = (avgLoss * (period - 1) + loss) / period;
            rsi[i] = ComputeRsiFromAverages(avgGain, avgLoss);
        }

        return rsi;
    }

    /// <summary>
    /// RSI = 100 - 100 / (1 + RS); e.g. avgGain 2 and avgLoss 1 give RS 2 and RSI ≈ 66.67. With no
    /// losses the result is 100, or 50 when there was no movement at all, which avoids dividing by
    /// zero.
    /// </summary>
    private static double ComputeRsiFromAverages(double avgGain, double avgLoss)
    {
        if (avgLoss <= 0) return avgGain <= 0 ? 50 : 100;
        double rs = avgGain / avgLoss;
        return 100.0 - 100.0 / (1.0 + rs);
    }

    /// <summary>
    /// Буфер переиспользуется; сигнал рассчитывается на отрезке не короче периода.
    /// </summary>
    private double[] ComputeMaOnArray(double[] values, int period, NatrAverageType type)
    {
        // Returns _maBuf, which is reallocated only on a length change; slots without enough data
        // stay NaN.
        int n = values.Length;

        if (_maBuf.Length != n) _maBuf = new double[n];
        double[] ma = _maBuf;
        // Every slot starts as NaN and only computed ones are overwritten, so the line and caption
        // code skip the rest.
        for (int i = 0; i < n; i++) ma[i] = double.NaN;

        // first is the first non-NaN input; e.g. RSI period 14 makes first = 14, and an MA period
        // of 9 puts the first average at index 22.
        int first = 0;
        while (first < n && double.IsNaN(values[first])) first++;
        // Fewer valid inputs than the period leaves the whole result NaN.
        if (n - first < period) return ma;

        // An average type without a case here leaves the result all NaN.
        switch (type)
        {
            // Rolling simple mean: each step adds the newest value and subtracts the one that left
            // the window.
            case NatrAverageType.Sma:
                {
                    double sum = 0;
                    for (int i = first; i < first + period; i++) sum += values[i];
                    ma[first + period - 1] = sum / period;
                    for (int i = first + period; i < n; i++)
                    {
                        sum += values[i] - values[i - period];
                        ma[i] = sum / period;
                    }
                    break;
                }
            case NatrAverageType.Ema:
                {
                    // Exponential average seeded with the simple mean of the first window; e.g.
                    // period 9 gives alpha = 0.2.
                    double alpha = 2.0 / (period + 1);
                    double sum = 0;
                    for (int i = first; i < first + period; i++) sum += values[i];
                    ma[first + period - 1] = sum / period;
                    for (int i = first + period; i < n; i++)
                        ma[i] = alpha * values[i] + (1 - alpha) * ma[i - 1];
                    break;
                }
            case NatrAverageType.Rma:
                {
                    double sum = 0;
                    for (int i = first; i < first + period; i++) sum += values[i];
                    ma[first + period - 1] = sum / period;
                    for (int i = first + period; i < n; i++)
                        ma[i] = (ma[i - 1] * (period - 1) + values[i]) / period;
                    break;
                }
            case NatrAverageType.Wma:
                {
                    // Weights run from period for the newest value down to 1; e.g. period 3 gives
                    // weightSum 6 and (3·v[i] + 2·v[i-1] + v[i-2]) / 6.
                    double weightSum = (double)period * (period + 1) / 2.0;
                    for (int i = first + period - 1; i < n; i++)
                    {
                        double wsum = 0;
                        for (int j = 0; j < period; j++)
                            wsum += values[i - j] * (period - j);
                        ma[i] = wsum / weightSum;
                    }
                    break;
                }
        }

        return ma;
    }

    private void RenderHorizontalLevel(
        SKCanvas canvas, SKRect bandRect, double level, SKPaint paint)
    {
        float py = MapValueToPixelY(level, bandRect);
        canvas.DrawLine(bandRect.Left, py, bandRect.Right, py, paint);
    }

    /// <summary>
    /// Fills between the two configured levels; the swap keeps top above bottom even when
    /// overbought is set below oversold.
    /// </summary>
    private void RenderRsiObRegion(SKCanvas canvas, ChartPalette palette, SKRect bandRect)
    {
        float pyOb = MapValueToPixelY(OverboughtLevel, bandRect);
        float pyOs = MapValueToPixelY(OversoldLevel, bandRect);
        if (pyOs < pyOb) (pyOb, pyOs) = (pyOs, pyOb);

        canvas.DrawRect(new SKRect(bandRect.Left, pyOb, bandRect.Right, pyOs),
            palette.PaintRsiBandFill);
    }

    /// <summary>
    /// values is index-aligned with ohlc and x comes from each candle's OADate. NaN slots are
    /// skipped without breaking the path, so gaps are bridged. Candles left of xMin reset
    /// pathStarted, and the loop stops at the first candle past xMax, which relies on candles being
    /// in ascending time order.
    /// </summary>
    private void RenderLineFor(
        SKCanvas canvas,
        IAxes axes,
        IReadOnlyList<VolumedOHLC> ohlc,
        double[] values,
        double xMin,
        double xMax,
        SKRect bandRect,
        SKPaint paint)
    {
        // The native path is released when the method returns.
        using var path = new SKPath();
        bool pathStarted = false;

        for (int i = 0; i < values.Length; i++)
        {
            if (double.IsNaN(values[i])) continue;

            double oaX = ohlc[i].OADate;
            if (oaX < xMin) { pathStarted = false; continue; }
            if (oaX > xMax) break;

            float px = (float)axes.GetPixelX(oaX);
            float py = MapValueToPixelY(values[i], bandRect);

            if (!pathStarted)
            {
                path.MoveTo(px, py);
                pathStarted = true;
            }
            else
            {
                path.LineTo(px, py);
            }
        }

        if (!path.IsEmpty)
        {
            canvas.DrawPath(path, paint);
        }
    }

    /// <summary>
    /// При наведении перекрестия показывается значение ближайшей свечи; иначе — последнее рассчитанное.
    /// </summary>
    private void RenderInfoText(
        SKCanvas canvas,
        ChartPalette palette,
        SKRect bandRect,
        IReadOnlyList<VolumedOHLC> ohlc,
        double[] rsi,
        double[]? ma)
    {
        // Defaults to the last non-NaN RSI; idx stays -1 when no RSI value exists yet.
        int idx = rsi.Length - 1;
        while (idx >= 0 && double.IsNaN(rsi[idx])) idx--;

        if (CrosshairOADateX is double crosshairX && ohlc.Count > 0)
        {
            // The hovered index is used only when it is within the array and has a computed value;
            // otherwise the last value stays.
            int hover = FindNearestOhlcIndex(ohlc, crosshairX);
            if (hover >= 0 && hover < rsi.Length && !double.IsNaN(rsi[hover]))
            {
                idx = hover;
            }
        }

        string info;
        if (idx >= 0)
        {
            // Example output: "RSI 14 = 63.27   MA9 Sma: 58.4", with the MA part only when that
            // slot has a value.
            info = string.Format(CultureInfo.InvariantCulture,
                "RSI {0} = {1:0.##}", Period, rsi[idx]);
            if (ma is not null && idx < ma.Length && !double.IsNaN(ma[idx]))
            {
                info += string.Format(CultureInfo.InvariantCulture,
                    "   MA{0} {1}: {2:0.##}", MaPeriod, MaType, ma[idx]);
            }
        }
        else
        {
            info = $"RSI {Period}";
        }

        var paintText = palette.PaintText;
        var fm = paintText.FontMetrics;
        // Skia's Ascent is negative, so subtracting it puts the baseline just below the band top
        // and the text about 2 px inside the band.
        float textY = bandRect.Top - fm.Ascent + 2;
        canvas.DrawText(info, bandRect.Left + 6, textY, paintText);
    }

    private void RenderPaneAxisLabels(
        RenderPack rp, SKCanvas canvas, ChartPalette palette, SKRect bandRect)
    {
        // The labels sit right of bandRect.Right, so the shared canvas clipping is turned off
        // before drawing them.
        rp.CanvasState.DisableClipping();

        var paintText = palette.PaintText;
        var fm = paintText.FontMetrics;
        // Ascent is negative and Descent positive, so this offset centres text on the tick; e.g.
        // -12 and 3 give 4.5.
        float halfLabelH = -(fm.Ascent + fm.Descent) / 2f;

        canvas.DrawLine(bandRect.Right, bandRect.Top, bandRect.Right, bandRect.Bottom,
            palette.PaintRsiAxis);

        int maxFitting = ComputeMaxFittingLabels(bandRect.Height, paintText, 4f);
        // Shows every step-th level; e.g. maxFitting 4 gives step ceil(9 / 4) = 3 and labels 10,
        // 40, 70.
        int step = (int)Math.Ceiling(RsiStandardLevels.Length / (double)maxFitting);

        for (int i = 0; i < RsiStandardLevels.Length; i += step)
        {
            int level = RsiStandardLevels[i];
            // Levels outside the current scale are skipped, for example after SetPaneYRange zoomed
            // in.
            if (level < _paneYMin || level > _paneYMax) continue;

            float py = MapValueToPixelY(level, bandRect);
            string label = level.ToString(CultureInfo.InvariantCulture);

            canvas.DrawLine(bandRect.Right, py, bandRect.Right + 5, py, palette.PaintRsiAxis);
            // Tick marks are 5 px long and labels start 8 px past the tick end.
            canvas.DrawText(label, bandRect.Right + 5 + 8, py + halfLabelH, paintText);
        }
    }

    /// <summary>
    /// Recreates a paint only when it is missing or its palette colour changed, disposing the old
    /// one first. Overbought and oversold lines get 6-on/4-off dashes and the midline gets
    /// 2-on/4-off.
    /// </summary>
    private void EnsureObLevelPaints(ChartPalette palette)
    {
        var paintColor = palette.PaintRsiOverboughtLine.Color;
        if (_obLevelPaint is null || _obLevelPaintColorRef != paintColor)
        {
            _obLevelPaint?.Dispose();
            _obLevelPaint = CreateDashedLevelPaint(paintColor, new float[] { 6, 4 });
            _obLevelPaintColorRef = paintColor;
        }

        var osColor = palette.PaintRsiOversoldLine.Color;
        if (_osLevelPaint is null || _osLevelPaintColorRef != osColor)
        {
            _osLevelPaint?.Dispose();
            _osLevelPaint = CreateDashedLevelPaint(osColor, new float[] { 6, 4 });
            _osLevelPaintColorRef = osColor;
        }

        var midColor = palette.PaintRsiMidline.Color;
        if (_midlineSolidPaint is null || _midlineSolidPaintColorRef != midColor)
        {
            _midlineSolidPaint?.Dispose();
            _midlineSolidPaint = CreateDashedLevelPaint(midColor, new float[] { 2, 4 });
            _midlineSolidPaintColorRef = midColor;
        }
    }

    /// <summary>
    /// The caller owns the returned paint and must dispose it.
    /// </summary>
    private static SKPaint CreateDashedLevelPaint(SKColor color, float[] dashIntervals)
    {
        return new SKPaint
        {
            Color = color,
            StrokeWidth = 1,
            Style = SKPaintStyle.Stroke,
            PathEffect = SKPathEffect.CreateDash(dashIntervals, 0),
            IsAntialias = true,
        };
    }

    // Допустимый размах шкалы
    private const double RsiMinSpan = 5;
    /// <summary>
    /// Bounds checked by SetPaneYRange.
    /// </summary>
    private const double RsiMaxSpan = 200;

    // Текущий диапазон шкалы
    private double _paneYMin;
    /// <summary>
    /// Default scale is 0..100.
    /// </summary>
    private double _paneYMax = 100;

    // Кэш расчётов: RSI и сигнальная линия.
    private double[] _rsiBuf = [];
    /// <summary>
    /// Reused between renders to avoid allocating per frame.
    /// </summary>
    private double[] _maBuf = [];

    private readonly AppConfiguration _appConfiguration;

    // Нативные ресурсы кэшируются и пересоздаются при смене цвета; Removed утилизирует их.
    private SKPaint? _obLevelPaint;
    private SKPaint? _osLevelPaint;
    private SKPaint? _midlineSolidPaint;
    /// <summary>
    /// The last colours used to build each paint; the null check on the paint forces creation the
    /// first time.
    /// </summary>
    private SKColor _obLevelPaintColorRef;
    private SKColor _osLevelPaintColorRef;
    private SKColor _midlineSolidPaintColorRef;
}
