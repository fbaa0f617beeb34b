/*
 * Draws a filled, outlined rectangle between two corner points; the second corner follows the
 * cursor until AddCoordinate ends the drawing. Render converts the corners to pixels. Hit testing
 * covers the whole area between those pixels, not only the edges.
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
public class Rectangle : AbstractDrawingPlottable
{
    public Rectangle(Coordinates point1, Coordinates point2, ChartPalette palette, Guid guid)
        : base(palette)
    {
        Points.Add(new(point1));
        Points.Add(new(point2));
        Id = guid;
        DrawingElementType = DrawElementType.Rectangle;
    }

    public Rectangle() { }

    public override void Render(RenderPack rp)
    {
        Points[0].Pixel = Axes.GetSkPoint(Points[0].Coordinates);
        Points[1].Pixel = Axes.GetSkPoint(Points[1].Coordinates);

        // Width and height are signed, so dragging left or up gives a rectangle whose right or
        // bottom lies before its left or top.
        var width = Points[1].Pixel.X - Points[0].Pixel.X;
        var height = Points[1].Pixel.Y - Points[0].Pixel.Y;

        var rect = new SKRect(Points[0].Pixel.X, Points[0].Pixel.Y, Points[0].Pixel.X + width, Points[0].Pixel.Y + height);
        // The fill goes first, so the outline drawn next with the resolved paint sits on top of
        // it.
        rp.Canvas.DrawRect(rect, Palette.PaintRectangleBackground);

        using (var paint = CreateResolvedPaint(Palette.PaintRectangle))
        {
            rp.Canvas.DrawRect(rect, paint);

            // Corner markers appear only while hovered and only when the palette gives markers a
            // size.
            if (Palette.MarkerStyle.Size > 0 && IsMouseOver)
            {
                rp.DrawMarker(paint, Palette.PaintMarker, Points[0].Pixel);
                rp.DrawMarker(paint, Palette.PaintMarker, Points[1].Pixel);
            }
        }
    }

    public override DrawingState AddCoordinate(Coordinates coordinate)
    {
        if (DrawingState is DrawingState.Drawing)
        {
            Points[1].Coordinates = coordinate;
            DrawingState = DrawingState.DrawingEnded;
        }
        return DrawingState;
    }

    public override void ChangeCurrentCoordinate(Coordinates coordinate)
    {
        if (DrawingState is DrawingState.Drawing)
        {
            Points[1].Coordinates = coordinate;
        }
    }

    public override bool IsPointOverLine(SKPoint pixel)
    {
        var p1 = Points[0].Pixel;
        var p2 = Points[1].Pixel;

        // Sorting the corners makes the test work whichever way the rectangle was dragged. Corners
        // (50, 80) and (10, 20) give X from 10 to 50 and Y from 20 to 80, with the bounds
        // included.
        var minX = Math.Min(p1.X, p2.X);
        var maxX = Math.Max(p1.X, p2.X);
        var minY = Math.Min(p1.Y, p2.Y);
        var maxY = Math.Max(p1.Y, p2.Y);

        return (pixel.X >= minX && pixel.X <= maxX && pixel.Y >= minY && pixel.Y <= maxY);
    }
}
