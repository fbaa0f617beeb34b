/*
 * Holds a two-corner rectangle drawing: its constants, its drawing-state handling and its edge hit
 * test. A click sets the second corner while drawing, and that click also ends the drawing. Hit
 * testing uses the corner pixels already stored in Points.
 */
using JalbeDex.ApplicationCore.Primitives.Enums.Chart;
using JalbeDex.ApplicationCore.Primitives.Interfaces.Chart;
using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using JalbeDex.ApplicationCore.Primitives.Models.Drawings;
using JalbeDex.Presentation.Controls.Chart.ChartBase;
using JalbeDex.Presentation.Controls.CommonWpfPlot.Utilities;
using JalbeDex.Presentation.Controls.Chart.Extensions;
using ScottPlot;
using System;
using SkiaSharp;

namespace JalbeDex.Presentation.Controls.Chart.DrawingPlottables;

public partial class HorizontalVolumeProfile : AbstractDrawingPlottable
{
    // MARK: Constants
    
    private const int DefaultBinCount = 50;
    private const float VolumeBarMaxWidthRatio = 0.6f; // 60% of rectangle width
    
    // MARK: Constructors
    
    public HorizontalVolumeProfile(Coordinates point1,
        Coordinates point2,
        ChartPalette palette,
        Guid guid)
        : base(palette)
    {
        Points.Add(new PixelCoordinates(point1));
        Points.Add(new PixelCoordinates(point2));

        Id = guid;
        DrawingElementType = DrawElementType.HorizontalVolumeProfile;
    }
    
    /// <summary>
    /// Adds no corners; IsPointOverLine indexes Points[0] and Points[1].
    /// </summary>
    public HorizontalVolumeProfile()
    {
    }

    // MARK: Drawing State Management
    
    public override DrawingState AddCoordinate(Coordinates coordinate)
    {
        // Any state other than Drawing leaves the corners and the state untouched.
        if (DrawingState == DrawingState.Drawing)
        {
            Points[1].Coordinates = coordinate;
            DrawingState = DrawingState.DrawingEnded;
        }

        return DrawingState;
    }

    /// <summary>
    /// The second corner tracks the cursor while drawing.
    /// </summary>
    public override void ChangeCurrentCoordinate(Coordinates coordinate)
    {
        if (DrawingState == DrawingState.Drawing)
            Points[1].Coordinates = coordinate;
    }

    // MARK: Hit Testing
    
    public override bool IsPointOverLine(SKPoint pixel)
    {
        // Points[0]'s Y gives one horizontal edge and Points[1]'s Y the other. X is sorted with
        // Min and Max, so corners placed right to left still form a valid span. Only those two
        // edges count within 4 px: the interior and the vertical sides never hit.
        var topLeft = Points[0].Pixel;
        var bottomRight = Points[1].Pixel;
        var left = Math.Min(topLeft.X, bottomRight.X);
        var right = Math.Max(topLeft.X, bottomRight.X);
        
        var topLeftPoint = new SKPoint(left, topLeft.Y);
        var topRightPoint = new SKPoint(right, topLeft.Y);
        var bottomLeftPoint = new SKPoint(left, bottomRight.Y);
        var bottomRightPoint = new SKPoint(right, bottomRight.Y);
        
        // Check if point is near the top or bottom edge
        return pixel.IsOverLine(topLeftPoint, topRightPoint, 4) ||
               pixel.IsOverLine(bottomLeftPoint, bottomRightPoint, 4);
    }
}
