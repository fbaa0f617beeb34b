/*
 * Draws a signal trend line that starts at the first user point, passes through the second and
 * runs on to the pixel that GetLastSKPoint returns for that direction. It uses a different paint
 * once triggered. Points holds three entries: the two user points and a computed end pixel that
 * has no chart coordinate. The line is placed with one click after construction. While Drawing,
 * ChangeCurrentCoordinate moves the second point, and the first AddCoordinate sets it and ends
 * drawing.
 */
using JalbeDex.ApplicationCore.Configurations.Chart;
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
///     This class represents an Signal Trend Line and its level
/// </summary>
public class SignalTrendLine : AbstractDrawingPlottable, IDrawingLevelPlottable
{
    public GenericLevel Level { get; set; } = null!;

    public SignalTrendLine() { }
    public SignalTrendLine(
        Coordinates firstPoint, 
        Coordinates secondPoint, 
        ChartPalette palette, 
        ChartGenericConfiguration chartGenericConfiguration,
        int precision,
        bool isTriggered,
        Guid guid) : base(palette, chartGenericConfiguration, precision)
    {
        Points.Add(new PixelCoordinates(firstPoint));
        Points.Add(new PixelCoordinates(secondPoint));
        Points.Add(new PixelCoordinates());
        DrawingState    = DrawingState.Drawing;
        Id              = guid;
        DrawingElementType = DrawElementType.SignalTrendLine;
        IsTriggered     = isTriggered;
    }
    
    public override void Render(RenderPack rp)
    {
        Points[0].Pixel = Axes.GetSkPoint(Points[0].Coordinates);
        Points[1].Pixel = Axes.GetSkPoint(Points[1].Coordinates);
        // A null result becomes X = -1, which the check below reads as nothing to draw. The line
        // goes from Points[0] to this end, not to Points[1].
        Points[2].Pixel = rp.FigureRect.GetLastSKPoint(Points[0].Pixel, Points[1].Pixel) ?? new SKPoint(-1, 0);
        
        SKPaint paint = !IsTriggered 
            ? Palette.PaintSignalTrendLine
            : Palette.PaintTriggeredSignalTrendLine;

        using SKPaint resolvedPaint = CreateResolvedPaint(paint);
        
        if (Points[2].Pixel.X != -1)
            rp.Canvas.DrawLine(Points[0].Pixel, Points[2].Pixel, resolvedPaint);

        if (Palette.MarkerStyle.Size > 0 && IsMouseOver)
        {
            DrawingUtilities.DrawMarker(rp, resolvedPaint, Palette.PaintMarker, Points[0].Pixel);
            DrawingUtilities.DrawMarker(rp, resolvedPaint, Palette.PaintMarker, Points[1].Pixel);
        }
    }
    
    public override AxisLimits GetAxisLimits()
    {
        // Limits span only the two user points, so the computed end does not widen autoscaling.
        return new AxisLimits(new CoordinateRect(Points[0].Coordinates, Points[1].Coordinates));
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
        // Hit testing follows the drawn segment with 4 px tolerance, using the pixels from the
        // last render.
        return pixel.IsOverLine(Points[0].Pixel,  Points[2].Pixel, 4f);
    }
}
