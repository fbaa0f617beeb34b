/*
 * Draws a Stochastic sub-pane inside a given band rectangle. It computes raw %K from the high-low
 * range over kPeriod candles, smooths it with a simple average into %K, and averages that again
 * into %D. Then it paints the zone fill, level lines, both curves, a caption and right-side axis
 * labels. Settings are read from AppConfiguration on every access, and TryResizePaneBand writes
 * the pane height back there. RenderPane computes into reused buffers, ensures the cached dashed
 * paints match the palette, draws inside a clip, restores the canvas, and then draws the caption
 * and labels. The labels are placed outward from 50 and skip positions that would overlap. The
 * scale _paneYMin.._paneYMax changes only through SetPaneYRange, and Removed disposes the cached
 * paints.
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
public sealed class StochasticIndicator : AbstractIndicator
{
    /// <summary>
    /// Configured look-back length for %K; RenderPane raises values below 2 to 2, and DPeriod and
    /// Smoothing are raised to at least 1.
    /// </summary>
    public int KPeriod
    {
        get => _appConfiguration.ChartGenericConfiguration.StochasticKPeriod;
    }

    public int DPeriod
    {
        get => _appConfiguration.ChartGenericConfiguration.StochasticDPeriod;
    }

    public int Smoothing
    {
        get => _appConfiguration.ChartGenericConfiguration.StochasticSmoothing;
    }

    public double OverboughtLevel
    {
        get => _appConfiguration.ChartGenericConfiguration.StochasticOverbought;
    }

    public double OversoldLevel
    {
        get => _appConfiguration.ChartGenericConfiguration.StochasticOversold;
    }

    public override int PaneBandHeight
    {
        get => _appConfiguration.ChartGenericConfiguration.StochasticPaneHeight;
    }

    public StochasticIndicator(AppConfiguration appConfiguration)
        : base(TranslationKey.Stochastic, IndicatorType.Stochastic)
    {
        _appConfiguration = appConfiguration;
    }

    /// <inheritdoc />
    public override bool IsPaneIndicator => true;

    /// <summary>
    /// Main-plot rendering is empty; drawing happens only in RenderPane.
    /// </summary>
    public override void Render(RenderPack rp, List<VolumedOHLC> ohlc,
        ChartPalette palette, IAxes axes, CurrencyPair currencyPair,
        List<VolumedOHLC> last24hCache)
    {
    }

    /// <inheritdoc />
    public override string FormatPaneY(SKRect bandRect, float pixelY)
    {
        if (bandRect.Height <= 0) return string.Empty;

        // 0..1 в пределах ленты, где 1 = верхняя граница ленты.
        float t = (bandRect.Bottom - pixelY) / bandRect.Height;
        // Example: band bottom 300, height 200, pixelY 250 gives t = 0.25, which is 25 on the
        // default 0..100 scale.
        double v = _paneYMin + t * (_paneYMax - _paneYMin);
        return v.ToString("0.#", CultureInfo.InvariantCulture);
    }

    /// <inheritdoc />
    public override void TryResizePaneBand(int newPixelHeight)
    {
        _appConfiguration.ChartGenericConfiguration.StochasticPaneHeight = newPixelHeight;
    }

    /// <inheritdoc />
    public override (double min, double max) GetPaneYRange()
    {
        return (_paneYMin, _paneYMax);
    }

    /// <inheritdoc />
    public override void SetPaneYRange(double min, double max)
    {
        if (max <= min)
        {
            return;
        }

        double span = max - min;
        // Spans outside 5..200 are ignored and the previous scale is kept.
        if (span < StochasticMinSpan || span > StochasticMaxSpan)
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
        // At least two candles are required before anything is drawn.
        if (!IsVisible || rp is null || ohlc is null || ohlc.Count < 2) return;
        if (bandRect.Height <= 1) return;

        int kPeriod = Math.Max(2, KPeriod);
        int dPeriod = Math.Max(1, DPeriod);
        int smoothing = Math.Max(1, Smoothing);

        // kLine and dLine are the shared buffers, with one slot per candle and NaN where no value
        // exists.
        ComputeStochastic(ohlc, kPeriod, smoothing, dPeriod, out double[] kLine, out double[] dLine);
        if (kLine.Length == 0) return;

        // Must come before the level lines, which dereference these paint fields.
        EnsureObLevelPaints(palette);

        SKCanvas canvas = rp.Canvas;
        // Restoring to the saved count in finally removes the clip even on an exception.
        int saveCount = canvas.Save();
        try
        {
            canvas.ClipRect(bandRect, SKClipOperation.Intersect, false);

            // Разделительная ось.
            canvas.DrawLine(bandRect.Left, bandRect.Top, bandRect.Right, bandRect.Top,
                palette.PaintStochasticAxis);

            // Заливка зоны между уровнями перекупленности и перепроданности.
            RenderStochasticObRegion(canvas, palette, bandRect);

            // Горизонтальные уровни: середина, перекупленность, перепроданность.
            RenderHorizontalLevel(canvas, bandRect, 50, _midlineSolidPaint!);
            RenderHorizontalLevel(canvas, bandRect, OverboughtLevel, _obLevelPaint!);
            RenderHorizontalLevel(canvas, bandRect, OversoldLevel, _osLevelPaint!);

            double xMin = axes.XAxis.Range.Min;
            double xMax = axes.XAxis.Range.Max;

            // Линии
            RenderLineFor(canvas, axes, ohlc, kLine, xMin, xMax, bandRect, palette.PaintStochasticKLine);
            // %D is drawn after %K, so it lies on top where the curves cross.
            RenderLineFor(canvas, axes, ohlc, dLine, xMin, xMax, bandRect, palette.PaintStochasticDLine);
        }
        finally
        {
            canvas.RestoreToCount(saveCount);
        }

        // Подпись
        RenderInfoText(canvas, palette, bandRect, ohlc, kLine, dLine);

        // Правая ось с числовыми метками
        RenderPaneAxisLabels(rp, canvas, palette, bandRect);
    }

    /// <inheritdoc />
    public override void Removed()
    {
        // Paints are disposed and nulled; the next render recreates them through
        // EnsureObLevelPaints.
        _obLevelPaint?.Dispose();
        _obLevelPaint = null;
        _osLevelPaint?.Dispose();
        _osLevelPaint = null;
        _midlineSolidPaint?.Dispose();
        _midlineSolidPaint = null;
    }

    /// <summary>
    /// Стандартные уровни, которые рассматриваются как «круглые» при расчёте тиков.
    /// </summary>
    private static readonly int[] StochasticStandardLevels = [10, 20, 30, 40, 50, 60, 70, 80, 90];

    /// <summary>
    /// Higher values map to smaller y; e.g. scale 0..100, bottom 300, height 200: 80 gives y = 140.
    /// </summary>
    private float MapValueToPixelY(double value, SKRect bandRect)
    {
        double span = _paneYMax - _paneYMin;
        if (span <= 0) return bandRect.Bottom;
        double t = (value - _paneYMin) / span;
        return (float)(bandRect.Bottom - t * bandRect.Height);
    }

    private void ComputeStochastic(
        IReadOnlyList<VolumedOHLC> ohlc,
        int kPeriod,
        int smoothingK,
        int dPeriod,
        out double[] kLine,
        out double[] dLine)
    {
        // All three buffers are reallocated only when the candle count changes and are reset to
        // NaN on every call. The out arrays are assigned before any early return.
        int n = ohlc.Count;

        if (_rawKBuf.Length != n) _rawKBuf = new double[n];
        if (_kLineBuf.Length != n) _kLineBuf = new double[n];
        if (_dLineBuf.Length != n) _dLineBuf = new double[n];
        double[] kBuf = _kLineBuf;
        double[] dBuf = _dLineBuf;
        double[] rawK = _rawKBuf;

        for (int i = 0; i < n; i++)
        {
            kBuf[i] = double.NaN;
            dBuf[i] = double.NaN;
            rawK[i] = double.NaN;
        }

        kLine = kBuf;
        dLine = dBuf;

        // Fewer candles than kPeriod leaves both lines entirely NaN.
        if (n < kPeriod) return;

        // Первичный %K.
        for (int i = kPeriod - 1; i < n; i++)
        {
            // Highest high and lowest low over the kPeriod candles ending at i, rescanned for each
            // i.
            double hh = double.NegativeInfinity;
            double ll = double.PositiveInfinity;
            for (int j = i - kPeriod + 1; j <= i; j++)
            {
                var o = ohlc[j];
                if ((double)o.High > hh) hh = (double)o.High;
                if ((double)o.Low < ll) ll = (double)o.Low;
            }
            double range = hh - ll;
            // Example: HH 110, LL 100, close 107 gives 70; a flat window (range 0) gives 50.
            rawK[i] = range <= 0 ? 50.0 : 100.0 * (((double)ohlc[i].Close) - ll) / range;
        }

        // Smoothing starts at the first raw value (kPeriod - 1); a smoothing of 1 copies the raw
        // line unchanged.
        RunningMa(rawK, kBuf, smoothingK, kPeriod - 1);

        // First smoothed %K index; e.g. kPeriod 14 and smoothing 3 give 15, and dPeriod 3 then
        // puts the first %D at 17.
        int dStart = (kPeriod - 1) + (smoothingK - 1);
        RunningMa(kBuf, dBuf, dPeriod, dStart);
    }

    /// <summary>
    /// Простая скользящая средняя с периодом period, начиная с позиции start.
    /// </summary>
    private static void RunningMa(double[] source, double[] target, int period, int start)
    {
        // Slots before start + period - 1 are left untouched, so they keep the NaN written by the
        // caller.
        int n = source.Length;

        // A period of 1 or less copies the whole source, NaN slots included.
        if (period <= 1)
        {
            for (int i = 0; i < n; i++) target[i] = source[i];
            return;
        }

        // Not enough values after start leaves the target unchanged.
        if (start + period - 1 >= n) return;

        // Сумма первого периода
        double sum = 0;
        for (int i = start; i < start + period; i++) sum += source[i];
        target[start + period - 1] = sum / period;

        // Скользящий сдвиг
        for (int i = start + period; i < n; i++)
        {
            // Adds the newest value and drops the one leaving the window, keeping each step
            // constant-time.
            sum += source[i] - source[i - period];
            target[i] = sum / period;
        }
    }

    private void RenderHorizontalLevel(
        SKCanvas canvas, SKRect bandRect, double level, SKPaint paint)
    {
        float py = MapValueToPixelY(level, bandRect);
        canvas.DrawLine(bandRect.Left, py, bandRect.Right, py, paint);
    }

    /// <summary>
    /// The swap keeps the rectangle's top above its bottom whatever order the two levels are
    /// configured in.
    /// </summary>
    private void RenderStochasticObRegion(SKCanvas canvas, ChartPalette palette, SKRect bandRect)
    {
        float pyOb = MapValueToPixelY(OverboughtLevel, bandRect);
        float pyOs = MapValueToPixelY(OversoldLevel, bandRect);
        if (pyOs < pyOb) (pyOb, pyOs) = (pyOs, pyOb);

        canvas.DrawRect(new SKRect(bandRect.Left, pyOb, bandRect.Right, pyOs),
            palette.PaintStochasticBandFill);
    }

    /// <summary>
    /// Points are index-aligned with ohlc, and NaN slots are bridged rather than breaking the line.
    /// Candles before xMin restart the path, and the loop stops after xMax, which requires candles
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
    /// При наведении перекрестия показываются значения %K и %D ближайшей свечи; иначе — последние рассчитанные.
    /// </summary>
    private void RenderInfoText(
        SKCanvas canvas,
        ChartPalette palette,
        SKRect bandRect,
        IReadOnlyList<VolumedOHLC> ohlc,
        double[] kLine,
        double[] dLine)
    {
        // Starts from the last non-NaN %K; -1 means no %K exists yet and only the parameters are
        // shown.
        int idx = kLine.Length - 1;
        while (idx >= 0 && double.IsNaN(kLine[idx])) idx--;

        if (CrosshairOADateX is double crosshairX && ohlc.Count > 0)
        {
            int hover = FindNearestOhlcIndex(ohlc, crosshairX);
            // The hovered candle is used only if it is in range and has a %K value.
            if (hover >= 0 && hover < kLine.Length && !double.IsNaN(kLine[hover]))
            {
                idx = hover;
            }
        }

        string info;
        if (idx >= 0)
        {
            // Example: "Stoch 14,3,3   %K: 72.5", with "   %D: 68.1" appended when %D exists at
            // that index.
            info = string.Format(CultureInfo.InvariantCulture,
                "Stoch {0},{1},{2}   %K: {3:0.##}",
                KPeriod, DPeriod, Smoothing, kLine[idx]);
            // %D starts later than %K, so early indices show %K alone.
            if (idx < dLine.Length && !double.IsNaN(dLine[idx]))
            {
                info += string.Format(CultureInfo.InvariantCulture, "   %D: {0:0.##}", dLine[idx]);
            }
        }
        else
        {
            info = $"Stoch {KPeriod},{DPeriod},{Smoothing}";
        }

        var paintText = palette.PaintText;
        var fm = paintText.FontMetrics;
        // Ascent is negative, so the baseline falls about 2 px below the band top plus one ascent.
        float textY = bandRect.Top - fm.Ascent + 2;
        canvas.DrawText(info, bandRect.Left + 6, textY, paintText);
    }

    private void RenderPaneAxisLabels(
        RenderPack rp, SKCanvas canvas, ChartPalette palette, SKRect bandRect)
    {
        // Labels are drawn right of the band, outside the area it would clip to.
        rp.CanvasState.DisableClipping();

        var paintText = palette.PaintText;
        var fm = paintText.FontMetrics;
        // Shifts each label's baseline so the text is vertically centred on its tick.
        float halfLabelH = -(fm.Ascent + fm.Descent) / 2f;

        // Линия вдоль правой стороны ленты.
        canvas.DrawLine(bandRect.Right, bandRect.Top, bandRect.Right, bandRect.Bottom,
            palette.PaintStochasticAxis);

        // Минимальное расстояние между метками
        float labelHeightWithSpacing = fm.Descent - fm.Ascent + 4f;
        // y positions of labels already drawn, used for the overlap test.
        var pixelLabels = new List<float>(StochasticStandardLevels.Length);
        // Index 4 of the nine levels, i.e. 50.
        int startIdx = StochasticStandardLevels.Length / 2; // 50
        var order = new List<int>(StochasticStandardLevels.Length) { startIdx };

        // Builds the order 50, 60, 40, 70, 30, 80, 20, 90, 10, so the middle levels get priority.
        for (int k = 1; startIdx - k >= 0 || startIdx + k < StochasticStandardLevels.Length; k++)
        {
            if (startIdx + k < StochasticStandardLevels.Length)
            {
                order.Add(startIdx + k);
            }
            if (startIdx - k >= 0)
            {
                order.Add(startIdx - k);
            }
        }

        // Метки выводятся от середины к краям, пересекающиеся пропускаются.
        foreach (int origIdx in order)
        {
            int level = StochasticStandardLevels[origIdx];
            if (level < _paneYMin || level > _paneYMax) continue;

            float py = MapValueToPixelY(level, bandRect);

            bool collides = false;
            foreach (var existing in pixelLabels)
            {
                // Example: band height 100 on 0..100 is 10 px per level; with a 19 px gap, 50, 70,
                // 30, 90 and 10 are drawn and the others skipped.
                if (Math.Abs(py - existing) < labelHeightWithSpacing)
                {
                    collides = true;
                    break;
                }
            }
            if (collides)
            {
                continue;
            }

            pixelLabels.Add(py);
            string label = level.ToString(CultureInfo.InvariantCulture);

            // Each tick is 5 px long and its label starts 8 px past the tick end.
            canvas.DrawLine(bandRect.Right, py, bandRect.Right + 5, py, palette.PaintStochasticAxis);
            canvas.DrawText(label, bandRect.Right + 5 + 8, py + halfLabelH, paintText);
        }
    }

    /// <summary>
    /// Rebuilds a paint only when it is missing or its palette colour changed, disposing the old
    /// one first. Overbought and oversold lines use 6/4 dashes and the midline uses 2/4.
    /// </summary>
    private void EnsureObLevelPaints(ChartPalette palette)
    {
        var paintColor = palette.PaintStochasticOverboughtLine.Color;
        if (_obLevelPaint is null || _obLevelPaintColorRef != paintColor)
        {
            _obLevelPaint?.Dispose();
            _obLevelPaint = CreateDashedLevelPaint(paintColor, new float[] { 6, 4 });
            _obLevelPaintColorRef = paintColor;
        }

        var osColor = palette.PaintStochasticOversoldLine.Color;
        if (_osLevelPaint is null || _osLevelPaintColorRef != osColor)
        {
            _osLevelPaint?.Dispose();
            _osLevelPaint = CreateDashedLevelPaint(osColor, new float[] { 6, 4 });
            _osLevelPaintColorRef = osColor;
        }

        var midColor = palette.PaintStochasticMidline.Color;
        if (_midlineSolidPaint is null || _midlineSolidPaintColorRef != midColor)
        {
            _midlineSolidPaint?.Dispose();
            _midlineSolidPaint = CreateDashedLevelPaint(midColor, new float[] { 2, 4 });
            _midlineSolidPaintColorRef = midColor;
        }
    }

    /// <summary>
    /// The returned paint is owned by the caller, which must dispose it.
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

    // Допустимый размах шкалы.
    private const double StochasticMinSpan = 5;
    /// <summary>
    /// Bounds enforced by SetPaneYRange.
    /// </summary>
    private const double StochasticMaxSpan = 200;

    // Текущий диапазон шкалы
    private double _paneYMin;
    /// <summary>
    /// Default scale is 0..100.
    /// </summary>
    private double _paneYMax = 100;

    // Кэш расчётов
    private double[] _rawKBuf = [];
    private double[] _kLineBuf = [];
    /// <summary>
    /// Reused across renders; rebuilt only when the candle count changes.
    /// </summary>
    private double[] _dLineBuf = [];

    private readonly AppConfiguration _appConfiguration;

    // Нативные ресурсы кэшируются и пересоздаются при смене цвета; Removed утилизирует их.
    private SKPaint? _obLevelPaint;
    private SKPaint? _osLevelPaint;
    private SKPaint? _midlineSolidPaint;
    /// <summary>
    /// The colours each cached paint was built with, compared against the palette on every render.
    /// </summary>
    private SKColor _obLevelPaintColorRef;
    private SKColor _osLevelPaintColorRef;
    private SKColor _midlineSolidPaintColorRef;
}
