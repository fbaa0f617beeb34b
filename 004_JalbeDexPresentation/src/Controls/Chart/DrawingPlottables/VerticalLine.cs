/*
 * Draws a vertical line at the stored point's X, spanning the figure from pixel row 0 to its
 * height, and marks the point when hovered. Render saves the two ends in _p1 and _p2.
 * IsPointOverLine tests against them with 4 px tolerance, so hit testing follows the last render.
 * The line is created as DrawingEnded, and AddCoordinate moves it only in the Drawing state.
 */
using JalbeDex.ApplicationCore.Primitives.Enums.Chart;
using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using JalbeDex.Presentation.Controls.Chart.Extensions;
using ScottPlot;
using SkiaSharp;
using System;
using JalbeDex.Presentation.Controls.Chart.ChartBase;

namespace JalbeDex.Presentation.Controls.Chart.DrawingPlottables;

/// <summary>
///     This class represents an Vertical line
/// </summary>
public class VerticalLine : AbstractDrawingPlottable
{
    private SKPoint _p1, _p2;
    
    public VerticalLine() { }

    /// <summary>
    ///     Simple constructor that represents an vertical line.
    /// </summary>
    public VerticalLine(Coordinates startCoordinate, ChartPalette palette, Guid guid) : base(palette)
    {
        Points.Add(new PixelCoordinates(new SKPoint(), startCoordinate));
        DrawingState        = DrawingState.DrawingEnded;
        DrawingElementType  = DrawElementType.VerticalLine;
        Id                  = guid;
    }
    
    public override void Render(RenderPack rp)
    {
        Points[0].Pixel = Axes.GetSkPoint(Points[0].Coordinates);
        // Only the point's X shapes the line; its Y matters only for the marker.
        _p1 = new SKPoint(Points[0].Pixel.X, 0);
        _p2 = new SKPoint(Points[0].Pixel.X, rp.FigureRect.Height);

        using SKPaint resolvedPaint = CreateResolvedPaint(Palette.PaintLine);
        rp.Canvas.DrawLine(_p1, _p2, resolvedPaint);
        
        if (Palette.MarkerStyle.Size > 0 && IsMouseOver)
            DrawingUtilities.DrawMarker(rp, resolvedPaint, Palette.PaintMarker, Points[0].Pixel);
        
        DrawingState = DrawingState.DrawingEnded;
    }
    
    public override DrawingState AddCoordinate(Coordinates coordinate)
    {
        if (DrawingState == DrawingState.Drawing)
        {
            Points[0].Coordinates   = coordinate;
            DrawingState            = DrawingState.DrawingEnded;
        }
        
        return DrawingState;
    }

    public override bool IsPointOverLine(SKPoint pixel)
    {
        return pixel.IsOverLine(_p1, _p2, 4f);
    }
}
