/*
 * Draws an angle at a vertex in Points[0]: one ray runs horizontally right and one passes through
 * Points[1]. The angle between them is written as a whole number near the vertex. Points[2] and
 * Points[3] hold only the computed pixel ends of those rays. While Drawing,
 * ChangeCurrentCoordinate lets Points[1] follow the cursor, and one AddCoordinate fixes it and
 * ends drawing.
 */
using JalbeDex.ApplicationCore.Primitives.Enums.Chart;
using JalbeDex.ApplicationCore.Primitives.Interfaces.Chart;
using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using JalbeDex.Presentation.Controls.Chart.Extensions;
using ScottPlot;
using SkiaSharp;
using System;
using System.Globalization;
using JalbeDex.Presentation.Controls.Chart.ChartBase;

namespace JalbeDex.Presentation.Controls.Chart.DrawingPlottables;

/// <summary>
///     This class represents an Trend angle
/// </summary>
public class TrendAngle : AbstractDrawingPlottable
{
    public TrendAngle() { }
    
    public TrendAngle(
        Coordinates startCoordinate,
        Coordinates startAngleCoordinate,
        ChartPalette palette,
        Guid guid) : base(palette)
    {
        Points.Add(new PixelCoordinates(startCoordinate));
        Points.Add(new PixelCoordinates(startAngleCoordinate));
        Points.Add(new PixelCoordinates());
        Points.Add(new PixelCoordinates());
        Id                  = guid;
        DrawingElementType  = DrawElementType.TrendAngle;
    }
    
    public override void Render(RenderPack rp)
    {
        Points[0].Pixel = Axes.GetSkPoint(Points[0].Coordinates);
        Points[1].Pixel = Axes.GetSkPoint(Points[1].Coordinates);

        // The point 50 px right of the vertex only sets the horizontal direction. If either end
        // comes back null, nothing is drawn and Points[2] and Points[3] keep their earlier pixels.
        SKPoint? skAux1 = rp.FigureRect.GetLastSKPoint(Points[0].Pixel, Points[0].Pixel with{X = Points[0].Pixel.X + 50});
        SKPoint? skAux2 = rp.FigureRect.GetLastSKPoint(Points[0].Pixel, Points[1].Pixel);

        if (skAux1 is null || skAux2 is null)
            return;

        Points[2].Pixel = skAux1.Value;
        Points[3].Pixel = skAux2.Value;

        using SKPaint resolvedPaint = CreateResolvedPaint(Palette.PaintLine);
        rp.Canvas.DrawLine(Points[0].Pixel, Points[2].Pixel, resolvedPaint);
        rp.Canvas.DrawLine(Points[0].Pixel, Points[3].Pixel, resolvedPaint);

        SKPoint textPoint;
        // Screen Y grows downward. When the second ray's end is higher than the horizontal one,
        // the text goes 20 px below the vertex; otherwise it goes 15 px above.
        if (Points[2].Pixel.Y > Points[3].Pixel.Y)
            textPoint = Points[0].Pixel with { Y = Points[0].Pixel.Y + 20 };
        else
            textPoint = Points[0].Pixel with { Y = Points[0].Pixel.Y - 15 };
        
        // The angle is rounded to 0 decimals and formatted with the current culture.
        rp.Canvas.DrawText(
            Math.Round(
                Points[0].Pixel.GetAngleBetweenLines(Points[2].Pixel, Points[3].Pixel), 0
            ).ToString(CultureInfo.CurrentCulture), 
            textPoint, 
            Palette.PaintText);
        
        if (Palette.MarkerStyle.Size > 0 && IsMouseOver)
        {
            DrawingUtilities.DrawMarker(rp, resolvedPaint, Palette.PaintMarker, Points[0].Pixel);
            DrawingUtilities.DrawMarker(rp, resolvedPaint, Palette.PaintMarker, Points[1].Pixel);
        }
    }
    
    public override DrawingState AddCoordinate(Coordinates coordinate)
    {
        if (DrawingState == DrawingState.Drawing)
        {
            Points[1].Coordinates    = coordinate;
            DrawingState    = DrawingState.DrawingEnded;
        }
        
        return DrawingState;
    }
    
    public override void ChangeCurrentCoordinate(Coordinates coordinate)
    {
        if (DrawingState == DrawingState.Drawing)
            Points[1].Coordinates = coordinate;
    }

    public override bool IsPointOverLine(SKPoint pixel)
    {
        // Either ray counts as a hit within 4 px.
        return
            pixel.IsOverLine(Points[0].Pixel, Points[2].Pixel, 4f) ||
            pixel.IsOverLine(Points[0].Pixel, Points[3].Pixel, 4f);
    }
}
