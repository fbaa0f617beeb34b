/*
 * Draws a measuring line between two points, coloured by whether the second point sits higher on
 * screen than the first. The constructor starts it in the drawing state. ChangeCurrentCoordinate
 * moves the second point with no state check, AddCoordinate never changes state, and it never
 * reports a hit. Its axis limits are the rectangle spanned by the two points.
 */
using JalbeDex.ApplicationCore.Configurations.Chart;
using JalbeDex.ApplicationCore.Primitives.Enums.Chart;
using JalbeDex.ApplicationCore.Primitives.Interfaces.Chart;
using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using JalbeDex.Presentation.Controls.Chart.ChartBase;
using JalbeDex.Presentation.Controls.Chart.ChartSouces;
using JalbeDex.Presentation.Controls.Chart.Extensions;
using ScottPlot;
using SkiaSharp;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;

namespace JalbeDex.Presentation.Controls.Chart.DrawingPlottables;


[DebuggerDisplay("{GetType()}")]
public partial class Ruler : AbstractDrawingPlottable, IRenderLast
{
    private bool _isRising;
    private double _priceChange;
    private string _priceChangeText;
    /// <summary>
    /// Price source built from the candle list passed to the constructor.
    /// </summary>
    private readonly IVolumedOHLCSource _source;
    private readonly StringBuilder _priceChangeStringBuilder = new();

    public Ruler(Coordinates firstPoint, Coordinates secondPoint, ChartPalette palette,
        ChartGenericConfiguration chartConfiguration, int precision, List<VolumedOHLC> ohlcs)
        : base(palette, chartConfiguration, precision)
    {
        _source = new VolumedOhlcSource(ohlcs);

        Points.Add(new(firstPoint));
        Points.Add(new(secondPoint));

        DrawingState = DrawingState.Drawing;
    }

    public Ruler() { }

    public override void Render(RenderPack rp)
    {
        Points[0].Pixel = Axes.GetSkPoint(Points[0].Coordinates);
        Points[1].Pixel = Axes.GetSkPoint(Points[1].Coordinates);

        // Change in data units, end minus start. Direction is taken from pixels, where a smaller Y
        // is higher on screen.
        _priceChange = Points[1].Coordinates.Y - Points[0].Coordinates.Y;
        _isRising = Points[1].Pixel.Y < Points[0].Pixel.Y;

        // The border paint is cloned so that widening its stroke to 3 leaves the palette's own
        // paint unchanged.
        using (var paintBorder = Palette.PaintBorder.Clone())
        using (var paintLine = CreateResolvedPaint(_isRising ? Palette.PaintRisingRulerLine : Palette.PaintFallingRulerLine))
        {
            paintBorder.StrokeWidth = 3;

            // A 3 pixel border-coloured line goes under the coloured line to give it an outline;
            // the end circles are layered the same way.
            rp.Canvas.DrawLine(Points[0].Pixel, Points[1].Pixel, paintBorder);
            rp.Canvas.DrawLine(Points[0].Pixel, Points[1].Pixel, paintLine);

            rp.Canvas.DrawCircle(Points[0].Pixel, 3, paintBorder);
            rp.Canvas.DrawCircle(Points[1].Pixel, 3, paintBorder);

            rp.Canvas.DrawCircle(Points[0].Pixel, 3, paintLine);
            rp.Canvas.DrawCircle(Points[1].Pixel, 3, paintLine);
        }
    }

    public override AxisLimits GetAxisLimits() =>
        new(new CoordinateRect(Points[0].Coordinates, Points[1].Coordinates));

    public override DrawingState AddCoordinate(Coordinates coordinates) => DrawingState;

    public override void ChangeCurrentCoordinate(Coordinates coordinate) => Points[1].Coordinates = coordinate;

    public override bool IsPointOverLine(SKPoint point) => false;
}
