/*
 * Draws a path of segments through the user's points, with an arrowhead at the last point. The
 * constructor adds the start point twice: the second copy is the moving end, which
 * ChangeCurrentCoordinate replaces through EditLast. Each AddCoordinate while Drawing appends
 * another point, and AddCoordinate does not change DrawingState.
 */
using JalbeDex.ApplicationCore.Primitives.Enums.Chart;
using JalbeDex.ApplicationCore.Primitives.Interfaces.Chart;
using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using JalbeDex.ApplicationCore.Primitives.Models.Drawings;
using JalbeDex.Presentation.Controls.Chart.Extensions;
using ScottPlot;
using SkiaSharp;
using System;
using JalbeDex.Presentation.Controls.Chart.ChartBase;

namespace JalbeDex.Presentation.Controls.Chart.DrawingPlottables;

/// <summary>
///     This class represents an trajectory 
/// </summary>
public class Trajectory : AbstractDrawingPlottable
{
    public Trajectory() { }

    public Trajectory(
        Coordinates startCoordinate,
        ChartPalette palette,
        Guid guid) : base(palette)
    {
        Points.Add(new PixelCoordinates(startCoordinate));
        Points.Add(new PixelCoordinates(startCoordinate));
        DrawingElementType  = DrawElementType.Trajectory;
        Id                  = guid;
    }

    public override void Render(RenderPack rp)
    {
        int pointsCount = Points.Count;

        if (pointsCount < 2)
            return;

        using SKPaint paint = CreateResolvedPaint(Palette.PaintLine);

        for (var i = 0; i <= pointsCount - 1; i++)
        {
            // Each pass refreshes point i's pixel. Points[i + 1].Pixel is not yet updated for this
            // frame, so the far end of the segment is converted directly.
            Points[i].Pixel = Axes.GetSkPoint(Points[i].Coordinates);

            if (i < pointsCount - 1)
                rp.Canvas.DrawLine(
                    Points[i].Pixel,
                    Axes.GetSkPoint(Points[i + 1].Coordinates),
                    paint
                );

            // The last point gets an arrowhead aimed along the final segment, with wings at π/6
            // (30°). Every other point gets a marker while hovered. With three points there are
            // segments 0–1 and 1–2, the arrow sits at 2 and markers sit at 0 and 1.
            if (i == pointsCount - 1)
            {
                SKPoint[] points = Axes.GetSkPoint(Points[i - 1].Coordinates).GetArrowPoints(Points[i].Pixel, MathF.PI / 6);
                rp.Canvas.DrawLine(points[0], Points[i].Pixel, paint);
                rp.Canvas.DrawLine(Points[i].Pixel, points[1], paint);
            }
            else
            {
                if (Palette.MarkerStyle.Size > 0 && IsMouseOver)
                    DrawingUtilities.DrawMarker(rp, paint, Palette.PaintMarker, Points[i].Pixel);
            }
        }
    }

    public override DrawingState AddCoordinate(Coordinates coordinate)
    {
        if (DrawingState == DrawingState.Drawing)
            Points.Add(new PixelCoordinates(coordinate));

        return DrawingState;
    }
    
    public override void ChangeCurrentCoordinate(Coordinates coordinate)
    {
        if (DrawingState == DrawingState.Drawing && Points.Count >= 2)
            Points.EditLast(new PixelCoordinates(coordinate));
    }

    public override bool IsPointOverLine(SKPoint pixel)
    {
        // Hit testing covers every segment with 4 px tolerance.
        return pixel.IsOverLines(Points, 4f);
    }
}
