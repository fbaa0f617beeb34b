/*
 * Draws a triangle placed with clicks. The constructor holds two corners. The first AddCoordinate
 * while Drawing fixes the second corner and appends a third corner at the same spot, and the
 * second AddCoordinate fixes that third corner and ends drawing. Between clicks,
 * ChangeCurrentCoordinate moves whichever corner is last, chosen by Points.Count. Until the third
 * corner exists, only the first side is drawn.
 */
using JalbeDex.ApplicationCore.Primitives.Enums.Chart;
using JalbeDex.ApplicationCore.Primitives.Interfaces.Chart;
using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using JalbeDex.Presentation.Controls.Chart.Extensions;
using ScottPlot;
using SkiaSharp;
using System;
using JalbeDex.Presentation.Controls.Chart.ChartBase;

namespace JalbeDex.Presentation.Controls.Chart.DrawingPlottables;

/// <summary>
///     This class represents an Triangle.
/// </summary>
public class Triangle : AbstractDrawingPlottable
{
    public Triangle() { }

    public Triangle(
        Coordinates firstCoordinate,
        Coordinates secondCoordinate,
        ChartPalette palette,
        Guid guid) : base(palette)
    {
        Points.Add(new PixelCoordinates(firstCoordinate));
        Points.Add(new PixelCoordinates(secondCoordinate));
        Id                  = guid;
        DrawingElementType  = DrawElementType.Triangle;
    }

    public override void Render(RenderPack rp)
    {
        Points[0].Pixel = Axes.GetSkPoint(Points[0].Coordinates);
        Points[1].Pixel = Axes.GetSkPoint(Points[1].Coordinates);
        
        using SKPaint resolvedPaint = CreateResolvedPaint(Palette.PaintLine);

        rp.Canvas.DrawLine(Points[0].Pixel, Points[1].Pixel, resolvedPaint);

        if (Points.Count == 3)
        {
            Points[2].Pixel = Axes.GetSkPoint(Points[2].Coordinates);
            
            rp.Canvas.DrawLine(Points[2].Pixel, Points[0].Pixel, resolvedPaint);
            rp.Canvas.DrawLine(Points[2].Pixel, Points[1].Pixel, resolvedPaint);
            
            if (Palette.MarkerStyle.Size > 0 && IsMouseOver)
                DrawingUtilities.DrawMarker(rp, resolvedPaint, Palette.PaintMarker, Points[2].Pixel);
        }
        
        // Markers for the first two corners are drawn whenever the shape is hovered, whether or
        // not the third corner exists yet.
        if (Palette.MarkerStyle.Size > 0 && IsMouseOver)
        {
            DrawingUtilities.DrawMarker(rp, resolvedPaint, Palette.PaintMarker, Points[0].Pixel);
            DrawingUtilities.DrawMarker(rp, resolvedPaint, Palette.PaintMarker, Points[1].Pixel);
        }
    }
    
    public override DrawingState AddCoordinate(Coordinates coordinate)
    {
        if (DrawingState == DrawingState.Drawing)
            switch (Points.Count)
            {
                // A count of 2 means the second corner is being placed. Adding the copy raises the
                // count to 3, so the next click takes the case below. Any other count, or a call
                // after DrawingEnded, changes nothing and returns the current state.
                case 2:
                    Points[1].Coordinates    = coordinate;
                    Points.Add(new PixelCoordinates(coordinate));
                    break;
                
                case 3:
                    Points[2].Coordinates    = coordinate;
                    DrawingState    = DrawingState.DrawingEnded;
                    break;
            }
        
        return DrawingState;
    }
    
    /// <summary>
    /// Only while drawing does the last corner follow the mouse; a finished triangle keeps its
    /// corners.
    /// </summary>
    public override void ChangeCurrentCoordinate(Coordinates coordinate)
    {
        if (DrawingState != DrawingState.Drawing)
        {
            return;
        }

        switch (Points.Count)
        {
            case 2:
                Points[1].Coordinates = coordinate;
                break;
            
            case 3:
                Points[2].Coordinates = coordinate;
                break;
        }
    }

    public override bool IsPointOverLine(SKPoint pixel)
    {
        // An unfinished triangle never reports a hit, so it cannot be selected while it is being
        // drawn. Each side is tested with 4 px tolerance against the pixels from the last render.
        return
            DrawingState == DrawingState.DrawingEnded &&
            (pixel.IsOverLine(Points[0].Pixel, Points[1].Pixel, 4f) ||
             pixel.IsOverLine(Points[1].Pixel, Points[2].Pixel, 4f) ||
             pixel.IsOverLine(Points[0].Pixel, Points[2].Pixel, 4f));
    }
}
