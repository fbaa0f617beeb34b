/*
 * Draws a horizontal level across the whole figure at one anchor's price, with a marker while
 * hovered. When configuration allows, RenderLast adds a price label in the strip right of the data
 * area. Render stores the line's end points, and IsPointOverLine hit-tests against them. The
 * drawing is created finished and Render forces the state back to DrawingEnded, so a single
 * placement completes it. Level holds an attached GenericLevel.
 */
using JalbeDex.ApplicationCore.Configurations.Chart;
using JalbeDex.ApplicationCore.Primitives.Enums.Chart;
using JalbeDex.ApplicationCore.Primitives.Interfaces.Chart;
using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using JalbeDex.ApplicationCore.Primitives.Models.Drawings;
using JalbeDex.Presentation.Controls.Chart.ChartBase;
using JalbeDex.Presentation.Controls.CommonWpfPlot.Utilities;
using SkiaSharp;
using JalbeDex.Presentation.Controls.Chart.Extensions;
using ScottPlot;
using ScottPlot.Plottables;
using PixelRect = ScottPlot.PixelRect;

namespace JalbeDex.Presentation.Controls.Chart.DrawingPlottables;

public class HorizontalLine : AbstractDrawingPlottable, IDrawingLevelPlottable
{
    /// <summary>
    /// End points from the last Render, spanning x = 0 to the figure width at the anchor's pixel Y.
    /// </summary>
    private SKPoint leftPoint;
    private SKPoint rightPoint;
    private GenericLevel? _level;

    /// <summary>
    /// A single anchor is enough, so the line starts in the DrawingEnded state.
    /// </summary>
    public HorizontalLine(Coordinates startCoordinate, ChartPalette palette,
        ChartGenericConfiguration chartGenericConfiguration, int precision, Guid guid)
        : base(palette, chartGenericConfiguration, precision)
    {
        Points.Add(new PixelCoordinates(startCoordinate));

        Id = guid;
        DrawingElementType = DrawElementType.HorizontalLine;
        DrawingState = DrawingState.DrawingEnded;
    }

    /// <summary>
    /// Adds no anchor; Points[0] must exist before Render or RenderLast runs.
    /// </summary>
    public HorizontalLine()
    {
    }

    public override void Render(RenderPack rp)
    {
        DrawingState = DrawingState.DrawingEnded;

        Points[0].Pixel = Axes.GetSkPoint(Points[0].Coordinates);
        // The anchor's X is ignored; only its Y positions the line.
        leftPoint = new SKPoint(0, Points[0].Pixel.Y);
        rightPoint = new SKPoint(rp.FigureRect.Width, Points[0].Pixel.Y);

        using (var paint = CreateResolvedPaint(Palette.PaintLevel))
        {
            rp.Canvas.DrawLine(leftPoint, rightPoint, paint);

            if (Palette.MarkerStyle.Size > 0 && IsMouseOver)
                DrawingUtilities.DrawMarker(rp, paint, Palette.PaintMarker, Points[0].Pixel, 5f);
        }
    }

    /// <summary>
    /// Labels the anchor's data Y, not its pixel, and only when IsPriceLevelEnabledForDrawings is
    /// set.
    /// </summary>
    public void RenderLast(RenderPack rp)
    {
        if (ChartConfiguration.IsPriceLevelEnabledForDrawings)
            DrawLevelLabel(rp, Axes, Points[0].Coordinates.Y, Palette);
    }

    /// <summary>
    /// Draws a rounded price tag in the strip between the data rectangle's right edge and the
    /// device's right edge. It exits early when that strip is 1 px wide or less, or when the
    /// price's pixel falls outside the strip's vertical range. The text is the value rounded to
    /// Precision and formatted with the configured shortening.
    /// </summary>
    private void DrawLevelLabel(RenderPack rp, IAxes axes, double value, ChartPalette palette)
    {
        var data = rp.DataRect;
        var device = rp.Canvas.DeviceClipBounds;
        var scale = new SKRect(data.Right, data.Top, device.Right, data.Bottom);
        if (scale.Width <= 1f)
            return;

        var y = (float)axes.GetPixelY(value);
        if (y < scale.Top || y > scale.Bottom)
            return;

        var text = Math.Round(value, Precision)
            .ToChartDisplayString(ChartConfiguration.PrecisionShortenFromEnabled,
                ChartConfiguration.PrecisionShortenFrom);

        var paint = palette.PaintLevelLabelText;
        var textSize = RendererUtilities.Measure(paint, text);

        const float labelPadX = 6f;
        const float labelPadY = 4f;
        const float axisGap = 12f;
        const float edgePad = 6f;
        const float minWidthPadding = 8f;

        var labelHeight = textSize.Height + (labelPadY * 2f);
        var top = y - (labelHeight / 2f);
        var bottom = y + (labelHeight / 2f);

        // The default span starts 12 px left of the strip and ends 8 px past the device edge.
        var chartLeft = scale.Left - axisGap;
        var chartRight = device.Right + 8f;
        var chartWidth = chartRight - chartLeft;
        var desiredWidth = edgePad + textSize.Width + minWidthPadding;

        var left = chartLeft;
        var right = chartRight;

        // Extra width comes from the left first, down to data.Left + 8; any remainder pushes the
        // right edge out. Example: chartLeft 588 and chartRight 708 give a width of 120, and 130
        // px of text needs 144. The 24 px shortfall fits on the left, so left becomes 564 and
        // right stays 708.
        if (desiredWidth > chartWidth)
        {
            var needExpand = desiredWidth - chartWidth;
            var leftLimit = data.Left + 8f;
            var availableLeft = Math.Max(0f, chartLeft - leftLimit);
            var takenLeft = Math.Min(needExpand, availableLeft);
            left = chartLeft - takenLeft;

            var remainder = needExpand - takenLeft;
            if (remainder > 0)
                right = chartRight + remainder;
        }

        if (right < chartRight)
            right = chartRight;

        if (right - left < desiredWidth)
            right = Math.Max(chartRight, left + desiredWidth);

        // The left edge never passes data.Left + 8, and the right edge is widened again afterwards
        // to keep the full width.
        var minLeft = data.Left + 8f;
        if (left < minLeft)
        {
            left = minLeft;
            right = Math.Max(chartRight, left + desiredWidth);
        }

        var backgroundPaint = Palette.PaintLevelLabelBackground;
        var outlinePaint = Palette.PaintLevelLabelBackground;

        var labelRect = new SKRect(left, top, right, bottom);
        rp.Canvas.DrawRoundRect(labelRect, 2, 2, backgroundPaint);
        rp.Canvas.DrawRoundRect(labelRect, 2, 2, outlinePaint);

        var textX = labelRect.Left + labelPadX;
        var baselineY = y + (textSize.Height / 2f);
        // Text keeps 8 px of clearance from the right edge but is never placed less than 1 px
        // inside the left edge.
        var maxTextX = labelRect.Right - textSize.Width - 8f;
        if (textX > maxTextX)
            textX = Math.Max(labelRect.Left + 1f, maxTextX);

        rp.Canvas.DrawText(text, new SKPoint(textX, baselineY), paint);
    }

    /// <summary>
    /// Only in the Drawing state does this move the anchor and finish; otherwise it returns the
    /// current state.
    /// </summary>
    public override DrawingState AddCoordinate(Coordinates coordinate)
    {
        if (DrawingState is DrawingState.Drawing)
        {
            Points[0].Coordinates = coordinate;
            DrawingState = DrawingState.DrawingEnded;
        }

        return DrawingState;
    }

    /// <summary>
    /// Tests within 4 px of the segment stored by the last Render.
    /// </summary>
    public override bool IsPointOverLine(SKPoint point)
    {
        return point.IsOverLine(leftPoint, rightPoint, 4);
    }

    public GenericLevel? Level
    {
        get => _level;
        set => _level = value;
    }
}
