/*
 * Draws an open polyline with any number of vertices. Each AddCoordinate call while drawing
 * appends a vertex, and ChangeCurrentCoordinate moves the last vertex so it follows the cursor.
 * Render converts the points to pixels, and hit testing reads those pixels.
 */
using JalbeDex.ApplicationCore.Primitives.Enums.Chart;
using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using JalbeDex.Presentation.Controls.Chart.ChartBase;
using JalbeDex.Presentation.Controls.Chart.Extensions;
using ScottPlot;
using SkiaSharp;
using System;
using System.Diagnostics;

namespace JalbeDex.Presentation.Controls.Chart.DrawingPlottables;


[DebuggerDisplay("{GetType()}")]
public class PolyLine : AbstractDrawingPlottable
{
    public PolyLine(Coordinates startCoordinate, ChartPalette palette, Guid guid) : base(palette)
    {
        // The start is added twice so that the second entry can act as the moving end that
        // EditLast overwrites.
        Points.Add(new PixelCoordinates(startCoordinate));
        Points.Add(new PixelCoordinates(startCoordinate));
        DrawingElementType = DrawElementType.LongLine;
        Id = guid;
    }

    public PolyLine() { }

    public override void Render(RenderPack rp)
    {
        var pointsCount = Points.Count;

        // Do nothing if there are less than two points
        if (pointsCount <= 1)
        {
            return;
        }

        using (var paint = CreateResolvedPaint(Palette.PaintLine))
        {
            // Each segment converts both of its ends. With markers on, inner points are converted
            // and marked twice per frame.
            for (var i = 0; i < pointsCount - 1; i++)
            {
                Points[i].Pixel = Axes.GetSkPoint(Points[i].Coordinates);
                Points[i + 1].Pixel = Axes.GetSkPoint(Points[i + 1].Coordinates);
                rp.Canvas.DrawLine(Points[i].Pixel, Points[i + 1].Pixel, paint);

                if (Palette.MarkerStyle.Size > 0 && IsMouseOver)
                {
                    rp.DrawMarker(paint, Palette.PaintMarker, Points[i].Pixel);
                    rp.DrawMarker(paint, Palette.PaintMarker, Points[i + 1].Pixel);
                }
            }
        }
    }

    public override DrawingState AddCoordinate(Coordinates coordinate)
    {
        // Never ends the drawing itself, so the state it returns stays as it was.
        if (DrawingState is DrawingState.Drawing)
        {
            Points.Add(new PixelCoordinates(coordinate));
        }

        return DrawingState;
    }

    public override void ChangeCurrentCoordinate(Coordinates coordinate)
    {
        if (DrawingState is DrawingState.Drawing && Points.Count >= 2)
        {
            Points.EditLast(new PixelCoordinates(coordinate));
        }
    }

    /// <summary>
    /// Tests the point against the whole vertex list, passing 4.0f.
    /// </summary>
    public override bool IsPointOverLine(SKPoint point) =>
        point.IsOverLines(Points, 4.0f);
}
