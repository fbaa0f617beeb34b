/*
 * Draws a horizontal ray from an anchor to the right edge of the figure, with a marker while
 * hovered. When configuration allows, RenderLast adds a price label beside the axis. Render clamps
 * the start to the figure's left edge and stores the end point, and IsPointOverLine hit-tests that
 * segment. The ray is created finished and Render forces the state back to DrawingEnded. Level
 * holds an attached GenericLevel.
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

public class HorizontalRay : AbstractDrawingPlottable, IDrawingLevelPlottable
{
    /// <summary>
    /// Right end of the ray from the last Render, at figure width and the anchor's pixel Y.
    /// </summary>
    private SKPoint endPoint;
    private GenericLevel? _level;

    /// <summary>
    /// One anchor defines the ray, so construction leaves it in the DrawingEnded state.
    /// </summary>
    public HorizontalRay(Coordinates startCoordinate, ChartPalette palette,
        ChartGenericConfiguration chartGenericConfiguration, int precision, Guid guid)
        : base(palette, chartGenericConfiguration, precision)
    {
        Points.Add(new PixelCoordinates(startCoordinate));

        Id = guid;
        DrawingElementType = DrawElementType.HorizontalRay;
        DrawingState = DrawingState.DrawingEnded;
    }

    /// <summary>
    /// No anchor is added; Points[0] is required before rendering.
    /// </summary>
    public HorizontalRay()
    {
    }

    public override void Render(RenderPack rp)
    {
        DrawingState = DrawingState.DrawingEnded;

        Points[0].Pixel = Axes.GetSkPoint(Points[0].Coordinates);

        // An anchor scrolled off the left edge is pinned to x = 0. Because this overwrites the
        // stored pixel, hit testing uses the clamped start.
        if (Points[0].Pixel.X < 0)
            Points[0].Pixel = new SKPoint(0, Points[0].Pixel.Y);

        endPoint = new SKPoint(rp.FigureRect.Width, Points[0].Pixel.Y);

        using (var paint = CreateResolvedPaint(Palette.PaintHorizontalRay))
        {
            rp.Canvas.DrawLine(Points[0].Pixel, endPoint, paint);

            if (Palette.MarkerStyle.Size > 0 && IsMouseOver)
                DrawingUtilities.DrawMarker(rp, paint, Palette.PaintMarker, Points[0].Pixel, 5f);
        }
    }

    /// <summary>
    /// Requires IsPriceLevelEnabledForDrawings, and labels the anchor's data Y.
    /// </summary>
    public void RenderLast(RenderPack rp)
    {
        if (ChartConfiguration.IsPriceLevelEnabledForDrawings)
            DrawLevelLabel(rp, Axes, Points[0].Coordinates.Y, Palette);
    }

    /// <summary>
    /// Moves the anchor and finishes only while the state is Drawing; any other state is returned
    /// unchanged.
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
    /// Draws the tag in the strip right of the data area using the ray's label paints. It returns
    /// early if the strip is at most 1 px wide or the price lies above or below it. The text is
    /// rounded to Precision and passes through ToChartDisplayString.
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

        var paint = palette.PaintHorizontalRayLabelText;
        var textSize = RendererUtilities.Measure(paint, text);

        const float labelPadX = 6f;
        const float labelPadY = 4f;
        const float axisGap = 12f;
        const float edgePad = 6f;
        const float minWidthPadding = 8f;

        var labelHeight = textSize.Height + (labelPadY * 2f);
        var top = y - (labelHeight / 2f);
        var bottom = y + (labelHeight / 2f);

        // Default bounds run from 12 px inside the strip's left edge to 8 px beyond the device's
        // right edge.
        var chartLeft = scale.Left - axisGap;
        var chartRight = device.Right + 8f;
        var chartWidth = chartRight - chartLeft;
        var desiredWidth = edgePad + textSize.Width + minWidthPadding;

        var left = chartLeft;
        var right = chartRight;

        // Missing width is taken from the left until data.Left + 8, then added on the right.
        // Example: a default width of 120 and a required 144 with only 10 px free on the left
        // gives left - 10 and right + 14.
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

        // Keeps the tag at least 8 px right of the data area's left edge, widening the right side
        // to compensate.
        var minLeft = data.Left + 8f;
        if (left < minLeft)
        {
            left = minLeft;
            right = Math.Max(chartRight, left + desiredWidth);
        }

        var backgroundPaint = Palette.PaintHorizontalRayLabelBackground;
        var outlinePaint = Palette.PaintHorizontalRayLabelBackground;

        var labelRect = new SKRect(left, top, right, bottom);
        rp.Canvas.DrawRoundRect(labelRect, 2, 2, backgroundPaint);
        rp.Canvas.DrawRoundRect(labelRect, 2, 2, outlinePaint);

        var textX = labelRect.Left + labelPadX;
        var baselineY = y + (textSize.Height / 2f);
        // Text that would run past the right padding shifts left, but stays at least 1 px inside
        // the tag.
        var maxTextX = labelRect.Right - textSize.Width - 8f;
        if (textX > maxTextX)
            textX = Math.Max(labelRect.Left + 1f, maxTextX);

        rp.Canvas.DrawText(text, new SKPoint(textX, baselineY), paint);
    }

    /// <summary>
    /// Measures 4 px around the clamped start and the stored end point.
    /// </summary>
    public override bool IsPointOverLine(SKPoint point)
    {
        return point.IsOverLine(Points[0].Pixel, endPoint, 4);
    }

    public GenericLevel? Level
    {
        get => _level;
        set => _level = value;
    }
}
