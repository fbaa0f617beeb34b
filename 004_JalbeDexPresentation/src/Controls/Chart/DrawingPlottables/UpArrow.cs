/*
 * Draws a filled up arrow whose tip is the single stored point. The shape is rebuilt in pixels on
 * every render and filled with the rising paint. The outline vertices stay in s_points after
 * Render, so IsPointOverLine tests the same polygon. The arrow starts as DrawingEnded, and Render
 * sets that state again each time.
 */
using JalbeDex.ApplicationCore.Primitives.Enums.Chart;
using JalbeDex.ApplicationCore.Primitives.Interfaces.Chart;
using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using JalbeDex.Presentation.Controls.Chart.Extensions;
using ScottPlot;
using SkiaSharp;
using System;
using JalbeDex.Presentation.Controls.Chart.ChartBase;

// ReSharper disable ConvertIfStatementToSwitchStatement

namespace JalbeDex.Presentation.Controls.Chart.DrawingPlottables;

/// <summary>
///     This class represents an Up Arrow.
/// </summary>
public class UpArrow : AbstractDrawingPlottable
{
    private readonly SKPath s_path  = new();
    private readonly SKPoint[] s_points = new SKPoint[8];

    /// <summary>
    ///     Simple constructor that represents an UpArrow.
    /// </summary>
    public UpArrow(Coordinates position, ChartPalette palette, Guid guid) : base(palette)
    {
        Points.Add(new PixelCoordinates(position));
        DrawingState        = DrawingState.DrawingEnded;
        DrawingElementType  = DrawElementType.UpArrow;
        Id                  = guid;
    }

    public UpArrow() { }

    public override void Render(RenderPack rp)
    {
        Points[0].Pixel = Axes.GetSkPoint(Points[0].Coordinates);

        //left bottom angle
        s_points[0]    = Points[0].Pixel;
        // The offsets build a head 40 px wide and 20 px tall over a stem 20 px wide and 20 px
        // tall. A tip at (100,100) gives head corners (80,120) and (120,120), stem tops (90,120)
        // and (110,120), and stem bottoms (90,140) and (110,140).
        s_points[0].X -= 20;
        s_points[0].Y += 20;
        
        //right bottom angle
        s_points[1]   = s_points[0];
        s_points[1].X = Points[0].Pixel.X + 20;

        //left right angle
        s_points[2]   = s_points[0];
        s_points[2].X += 10;
        
        //left down angle
        s_points[3]   = s_points[2];
        s_points[3].Y += 20;

        //right right angle
        s_points[4]    = s_points[1];
        s_points[4].X -= 10;
        
        //right down angle
        s_points[5]    = s_points[4];
        s_points[5].Y += 20;

        // The vertices run from the tip to the left head corner, down the left of the stem, across
        // and up its right side, to the right head corner and back to the tip.
        s_path.AddPoly(new[]
        {
            Points[0].Pixel,
            s_points[0],
            s_points[2],
            s_points[3],
            s_points[5],
            s_points[4],
            s_points[1],
            Points[0].Pixel
        });

        using (SKPaint resolvedPaint = CreateResolvedPaint(Palette.PaintRising))
        {
            rp.Canvas.DrawPath(s_path, resolvedPaint);
        }
        
        // The path is reused across renders, so it is reset after drawing; otherwise each frame
        // would add another copy of the polygon.
        s_path.Reset();

        if (Palette.MarkerStyle.Size > 0 && IsMouseOver)
        {
            using SKPaint resolvedPaint = CreateResolvedPaint(Palette.PaintLine);
            DrawingUtilities.DrawMarker(rp, resolvedPaint, Palette.PaintMarker, Points[0].Pixel);
        }
        
        DrawingState = DrawingState.DrawingEnded;
    }
    
    public override DrawingState AddCoordinate(Coordinates coordinate)
    {
        if (DrawingState == DrawingState.Drawing)
        {
            // This moves the tip only in the Drawing state, and the constructor sets DrawingEnded.
            Points[0].Coordinates    = coordinate;
            DrawingState      = DrawingState.DrawingEnded;
        }
        
        return DrawingState;
    }

    /// <summary>
    /// Hit testing uses the arrow outline, in drawing order, from the points set by the last render.
    /// </summary>
    public override bool IsPointOverLine(SKPoint pixel)
    {
        return pixel.IsInPolygon(new[]
        {
            Points[0].Pixel,
            s_points[0],
            s_points[2],
            s_points[3],
            s_points[5],
            s_points[4],
            s_points[1]
        });
    }
}
