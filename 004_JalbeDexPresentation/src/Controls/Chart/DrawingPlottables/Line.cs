/*
 * Draws a straight segment between two anchors, with markers at both ends while hovered. The line
 * is created in the Drawing state with both anchors set. ChangeCurrentCoordinate drags the second
 * anchor and AddCoordinate fixes it and ends drawing. Render recomputes the pixels each frame, and
 * hit testing uses those pixels.
 */
using JalbeDex.ApplicationCore.Primitives.Enums.Chart;
using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using JalbeDex.Presentation.Controls.Chart.ChartBase;
using JalbeDex.Presentation.Controls.Chart.Extensions;
using SkiaSharp;
using ScottPlot;

namespace JalbeDex.Presentation.Controls.Chart.DrawingPlottables;

public class Line : AbstractDrawingPlottable
{
    /// <summary>
    /// Both anchors are supplied up front; the second one is then updated while the state stays
    /// Drawing.
    /// </summary>
    public Line(Coordinates firstPoint, Coordinates secondPoint, ChartPalette palette, Guid guid)
        : base(palette)
    {
        Points.Add(new PixelCoordinates(firstPoint));
        Points.Add(new PixelCoordinates(secondPoint));

        DrawingState = DrawingState.Drawing;

        Id = guid;
        DrawingElementType = DrawElementType.TrendLine;
    }

    /// <summary>
    /// Adds no anchors, although Render and GetAxisLimits both read two.
    /// </summary>
    public Line() :base()
    {
    }

    public override void Render(RenderPack rp)
    {
        // Pixels come from data coordinates on every frame, so IsPointOverLine sees the line's
        // current on-screen position.
        Points[0].Pixel = Axes.GetSkPoint(Points[0].Coordinates);
        Points[1].Pixel = Axes.GetSkPoint(Points[1].Coordinates);

        using (var paint = CreateResolvedPaint(Palette.PaintTrendLine))
        {
            rp.Canvas.DrawLine(Points[0].Pixel, Points[1].Pixel, paint);

            if (Palette.MarkerStyle.Size > 0 && IsMouseOver is true)
            {
                DrawingUtilities.DrawMarker(rp, paint, Palette.PaintMarker, Points[0].Pixel,
                    5f);
                DrawingUtilities.DrawMarker(rp, paint, Palette.PaintMarker, Points[1].Pixel,
                    5f);
            }
        }
    }

    /// <summary>
    /// Reports the rectangle spanned by both anchors, so autoscaling keeps the whole segment
    /// visible.
    /// </summary>
    public override AxisLimits GetAxisLimits()
    {
        return new AxisLimits(new CoordinateRect(Points[0].Coordinates, Points[1].Coordinates));
    }

    /// <summary>
    /// The first AddCoordinate made while drawing fixes the second anchor; later calls just return
    /// DrawingEnded.
    /// </summary>
    public override DrawingState AddCoordinate(Coordinates coordinates)
    {
        if (DrawingState == DrawingState.Drawing)
        {
            Points[1].Coordinates = coordinates;
            DrawingState = DrawingState.DrawingEnded;
        }

        return DrawingState;
    }

    public override void ChangeCurrentCoordinate(Coordinates coordinate)
    {
        if (DrawingState == DrawingState.Drawing)
            Points[1].Coordinates = coordinate;
    }

    /// <summary>
    /// Counts a hit within 4 px of the segment from the last Render.
    /// </summary>
    public override bool IsPointOverLine(SKPoint point)
    {
        return point.IsOverLine(Points[0].Pixel, Points[1].Pixel, 4);
    }
}
