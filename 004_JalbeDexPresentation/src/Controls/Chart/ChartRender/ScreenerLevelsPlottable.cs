/*
 * Draws each screener level as a horizontal line on the bottom and right axes, running from the
 * time the level was found to the right edge of the figure. Line width and alpha scale with the
 * level's volume. A shaded band marks a price range when one exists, and a rounded label pill
 * shows the details chosen in the configuration. Render walks Levels once and calls
 * CalculateStrokeWidth, CalculateOpacity and BuildOverlayText for each level. BuildOverlayText
 * relies on FormatNumber and FormatTimeSpan. GetAxisLimits reports only the price span for
 * autoscaling.
 */
using JalbeDex.Presentation.Controls.Chart.ChartBase;
using ScottPlot;
using ScottPlot.Plottables;
using SkiaSharp;
using System;
using System.Collections.Generic;
using System.Linq;
using JalbeDex.ApplicationCore.Configurations.Chart;
using JalbeDex.ApplicationCore.Primitives.Enums.Chart;
using JalbeDex.ApplicationCore.Primitives.Models.Screener;

namespace JalbeDex.Presentation.Controls.Chart.ChartRender;

public class ScreenerLevelsPlottable : IPlottable
{
    private readonly ChartPalette m_palette;
    private readonly ChartGenericConfiguration m_chartConfiguration;

    public IAxes Axes { get; set; } = new Axes();
    public IEnumerable<LegendItem> LegendItems => [];

    public bool IsVisible { get; set; } = true;

    private List<ScreenerUpdate> _levels = [];
    public List<ScreenerUpdate> Levels
    {
        get => _levels;
        // Assigning null stores an empty list, so Render and GetAxisLimits can read Levels without
        // a null check.
        set => _levels = value ?? [];
    }

    /// <summary>
    /// Volume bounds for opacity scaling: volumes at or below the minimum get the lowest alpha, and
    /// volumes at or above the maximum get full alpha.
    /// </summary>
    private const int MinThresholdUsd = 50000;
    private const int MaxThresholdUsd = 2000000;

    public ScreenerLevelsPlottable(ChartPalette palette, AxisManager axes, ChartGenericConfiguration chartConfiguration)
    {
        m_chartConfiguration = chartConfiguration;
        m_palette = palette;
        // Using the shared bottom and right axes makes the pixel conversions in Render match the
        // chart's own time and price scales.
        Axes.XAxis = axes.Bottom;
        Axes.YAxis = axes.Right;
    }

    public void Render(RenderPack rp)
    {
        // The configuration flag is read on every render, so toggling it takes effect on the next
        // frame without rebuilding the plottable.
        if (!IsVisible || !m_chartConfiguration.ShowScreenerLevels || Levels == null || Levels.Count == 0)
            return;

        foreach (var level in Levels)
        {
            // X is the OLE Automation date of the found timestamp, which is the same unit as the
            // bottom axis coordinates; Y is the price.
            Coordinates startCoord = new Coordinates(level.FoundTimestamp.ToOADate(), (double)level.PriceLevel);

            float xPixel = Axes.GetPixelX(startCoord.X);
            float yPixel = Axes.GetPixelY(startCoord.Y);

            SKPoint p1 = new SKPoint(xPixel, yPixel);
            // A level found before the visible range maps to a negative pixel, so its line starts
            // at the left edge instead. Only the left side is clamped.
            if (p1.X < 0)
            {
                p1.X = 0;
            }

            SKPoint p2 = new SKPoint(rp.FigureRect.Width, p1.Y);

            // Cloning keeps the width and alpha changes below off the shared palette paint.
            SKPaint paint = (level.IsBuyer ? m_palette.PaintScreenerBuyLevel : m_palette.PaintScreenerSellLevel).Clone();

            // Example: volume 1,000,000 gives normalized (1,000,000 − 50,000) / 1,950,000 ≈ 0.487,
            // alpha ≈ 149, and stroke width 0.5 + 6.0 × 0.3 ≈ 2.3.
            byte opacity = CalculateOpacity(level.PriceLevelVolume);
            paint.StrokeWidth = CalculateStrokeWidth(level.PriceLevelVolume);
            paint.Color = paint.Color.WithAlpha(opacity);

            // The band is drawn only for a non-empty range. Its fill uses a third of the line's
            // alpha, for example 149 / 3 = 49.
            if (level.PriceLevelHigh > level.PriceLevelLow)
            {
                float yLow = Axes.GetPixelY((double)level.PriceLevelLow);
                float yHigh = Axes.GetPixelY((double)level.PriceLevelHigh);

                // Taking the min and max makes the rectangle independent of which bound maps
                // higher on screen.
                float top = Math.Min(yLow, yHigh);
                float bottom = Math.Max(yLow, yHigh);

                using var fillPaint = paint.Clone();
                fillPaint.Style = SKPaintStyle.Fill;
                fillPaint.Color = paint.Color.WithAlpha((byte)(opacity / 3));

                rp.Canvas.DrawRect(p1.X, top, rp.FigureRect.Width - p1.X, bottom - top, fillPaint);
            }

            rp.Canvas.DrawLine(p1, p2, paint);

            string labelText = BuildOverlayText(level);
            // When no detail option is enabled, only the line is drawn and no pill appears.
            if (labelText == string.Empty)
                continue;

            const float paddingX = 6f;
            const float paddingY = 4f;
            SKPaint textPaint = level.IsBuyer
                ? m_palette.PaintScreenerBuyDensityText
                : m_palette.PaintScreenerSellDensityText;
            // The pill is sized by the widest line, with a height of one text size per line.
            string[] labelLines = labelText.Split(Environment.NewLine);
            float textWidth = labelLines.Max(l => textPaint.MeasureText(l));
            float textHeight = textPaint.TextSize * labelLines.Length;

            float pillWidth = textWidth + paddingX * 2f;
            float pillHeight = textHeight + paddingY * 2f;

            // Buyer pills sit 6 px below the line and seller pills 6 px above it.
            float pillY = level.IsBuyer
                ? p1.Y + 6f
                : p1.Y - pillHeight - 6f;

            bool labelOnLeft = m_chartConfiguration.ScreenerTextPositionConfigurationModel.Type == ScreenerTextPosition.Left;
            float pillLeft;
            if (labelOnLeft)
            {
                pillLeft = p1.X + 4f;
            }
            else
            {
                // Right placement anchors the pill to the pixel of the visible X maximum, less its
                // width and a 4 px margin.
                pillLeft = Axes.GetPixelX(Axes.XAxis.Max) - pillWidth - 4f;
            }
            float textX = pillLeft + paddingX;
            // The first line's baseline sits one text size below the top padding; the −2 nudges it
            // up for visual centring.
            float textY = pillY + paddingY + textPaint.TextSize - 2f;
            var backgroundPaint = level.IsBuyer
                ? m_palette.PaintScreenerBuyDensityBackground
                : m_palette.PaintScreenerSellDensityBackground;

            // The border reuses the palette's level paint, not the alpha-adjusted clone, so it
            // keeps full colour for any volume.
            rp.Canvas.DrawRoundRect(pillLeft, pillY, pillWidth, pillHeight, 2f, 2f, backgroundPaint);

            var borderPaint = level.IsBuyer ? m_palette.PaintScreenerBuyLevel : m_palette.PaintScreenerSellLevel;
            rp.Canvas.DrawRoundRect(pillLeft, pillY, pillWidth, pillHeight, 2f, 2f, borderPaint);

            // Each following line is drawn one text size lower than the previous one.
            for (int i = 0; i < labelLines.Length; i++)
                rp.Canvas.DrawText(labelLines[i], textX, textY + i * textPaint.TextSize, textPaint);
        }
    }
    
    /// <summary>
    /// Affects the thickness of the lines rendered on the chart.
    /// The thickness grows with the order of magnitude of the level's volume.
    /// </summary>
    private static float CalculateStrokeWidth(decimal volume)
    {
        // Examples: volume 0 or less gives 0.5, and volume 999 gives 0.5 + 3 × 0.3 = 1.4. The 4.0
        // cap is reached only near 4.6 × 10^11.
        if (volume <= 0)
            return 0.5f;

        double logValue = Math.Log10((double)volume + 1);
        return Math.Min(0.5f + (float)logValue * 0.3f, 4.0f);
    }

    /// <summary>
    /// Affects the intensity of the opacity of the lines rendered in the chart.
    /// </summary>
    private static byte CalculateOpacity(decimal volume)
    {
        // Non-positive volume gets the same minimum alpha of 50 as volumes up to the lower
        // threshold.
        if (volume <= 0)
            return 50;

        const double minThreshold = MinThresholdUsd;
        const double maxThreshold = MaxThresholdUsd;

        double normalized = ((double)volume - minThreshold) / (maxThreshold - minThreshold);
        normalized = Math.Clamp(normalized, 0.0, 1.0);

        return (byte)Math.Clamp(50 + normalized * 205, 50, 255);
    }
    
    /// <summary>
    /// Builds one line per enabled option in a fixed order: price, volume, delta, erosion time,
    /// then volatility. The lines are joined with newlines, and an empty string comes back when
    /// none apply.
    /// </summary>
    private string BuildOverlayText(ScreenerUpdate level)
    {
        var lines = new List<string>();

        if (m_chartConfiguration.ShowScreenerDensityPriceLevel)
        {
            if (level.PriceLevelHigh > level.PriceLevelLow)
            {
                lines.Add($"{Resources.Chart_Plottables_Price} {level.PriceLevelLow} – {level.PriceLevelHigh}");
            }
            else
            {
                lines.Add($"{Resources.Chart_Plottables_Price} {level.PriceLevel}");
            }
        }

        if (m_chartConfiguration.ShowScreenerDensityVolume)
        {
            string volumeFormatted = FormatNumber((double)level.PriceLevelVolume);
            lines.Add($"{Resources.Chart_RibbonItems_Volume} {volumeFormatted} $");
        }

        if (m_chartConfiguration.ShowScreenerDensityDelta)
        {
            // The delta line is skipped when both the delta and its percentage are zero.
            if (level.Delta != 0 || level.PercentageDelta != 0)
            {
                string deltaFormatted = FormatNumber((double)level.Delta);
                string timeStr = FormatTimeSpan((double)level.DeltaTime);
                string deltaWithPercentage = $"{Resources.Chart_Plottables_OnTheLevel} {deltaFormatted} / {Math.Round(level.PercentageDelta, 1)}% - {timeStr}";
                lines.Add(deltaWithPercentage);
            }
        }

        if (m_chartConfiguration.ShowScreenerDensityErosionTime)
        {
            string timeStr = FormatTimeSpan(level.DensityErosionTime);
            lines.Add($"{Resources.Chart_Plottables_DensityErosionTime} {timeStr}");
        }

        // Volatility below 1 is omitted even when the option is on.
        if (level.Volatility >= 1 && m_chartConfiguration.ShowScreenerDensityVolatility)
        {
            string volatilityFormatted = FormatNumber((double)level.Volatility);
            lines.Add($"{Resources.Chart_Plottables_Volatility} {volatilityFormatted} %");
        }

        return lines.Count > 0
            ? string.Join(Environment.NewLine, lines)
            : string.Empty;
    }

    /// <summary>
    /// Examples: 3725 s gives 1 h 2 m, 125 s gives 2 m 5 s, and 45 s gives 45 s. Hours are not
    /// wrapped into days, so 90000 s gives 25 h 0 m.
    /// </summary>
    private static string FormatTimeSpan(double seconds)
    {
        TimeSpan ts = TimeSpan.FromSeconds(seconds);

        if (ts.TotalHours >= 1)
            return $"{(int)ts.TotalHours}{Resources.Chart_Plottables_TimeHours} {ts.Minutes}{Resources.Chart_Plottables_TimeMinutes}";

        if (ts.TotalMinutes >= 1)
            return $"{(int)ts.TotalMinutes}{Resources.Chart_Plottables_TimeMinutes} {ts.Seconds}{Resources.Chart_Plottables_TimeSeconds}";
        
        return $"{ts.Seconds}{Resources.Chart_Plottables_TimeSeconds}";
    }

    /// <summary>
    /// The "#.#" format keeps at most one decimal and drops a trailing zero. For example, 1,250,000
    /// gives "1.3" with the million suffix, 2,000,000 gives "2", and −1,500 gives "-1.5" with the
    /// thousand suffix. Values below 1000 use the default culture formatting.
    /// </summary>
    private static string FormatNumber(double value)
    {
        double absValue = Math.Abs(value);

        string formatted;
        if (absValue >= 1e9)
            formatted = $"{absValue / 1e9:#.#}{Resources.Chart_Plottables_BillionUnits}";
        else if (absValue >= 1e6)
            formatted = $"{absValue / 1e6:#.#}{Resources.Chart_Plottables_MillionUnits}";
        else if (absValue >= 1e3)
            formatted = $"{absValue / 1e3:#.#}{Resources.Chart_Plottables_ThousandUnits}";
        else
            formatted = absValue.ToString();

        return value < 0 ? $"-{formatted}" : formatted;
    }

    public AxisLimits GetAxisLimits()
    {
        // With no levels it reports no limits.
        if (Levels == null || Levels.Count == 0)
            return new AxisLimits(double.NaN, double.NaN, double.NaN, double.NaN);

        // Only PriceLevel is scanned; the decimals are converted to double for the limits.
        var minPrice = Levels.Min(l => l.PriceLevel);
        var maxPrice = Levels.Max(l => l.PriceLevel);

        // No X limits are reported; only the price span of the level lines counts, and zone
        // high/low bounds are not included.
        return new AxisLimits(double.NaN, double.NaN, (double)minPrice, (double)maxPrice);
    }
}
