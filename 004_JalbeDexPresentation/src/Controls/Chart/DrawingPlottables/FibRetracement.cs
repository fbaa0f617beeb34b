/*
 * Draws a Fibonacci retracement between two anchors: a diagonal line joining them, eleven
 * horizontal level lines with ratio labels, filled bands between neighbouring levels, and anchor
 * markers while hovered. Each Render call converts the anchors to pixels and picks the trend from
 * their screen heights. It reads the right-axis values at both anchors, computes a price for each
 * ratio and maps those prices back to pixel rows before drawing. The pixel rows' vertical extent
 * is kept in fields and reused by IsPointOverLine, so hit tests reflect the most recent Render.
 * AddCoordinate and ChangeCurrentCoordinate move only the second anchor, and only while the state
 * is Drawing.
 */
using JalbeDex.ApplicationCore.Primitives.Enums.Chart;
using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using JalbeDex.Presentation.Controls.Chart.ChartBase;
using JalbeDex.Presentation.Controls.Chart.Extensions;
using SkiaSharp;
using System.Globalization;
using ScottPlot;

namespace JalbeDex.Presentation.Controls.Chart.DrawingPlottables;

public class FibRetracement : AbstractDrawingPlottable
{
    /// <summary>
    /// Recomputed on every Render. It is UpTrend when the first anchor is lower on screen (larger
    /// pixel Y) than the second; equal heights give DownTrend.
    /// </summary>
    private FibonacciTrend _direction;
    /// <summary>
    /// Eleven colours whose indexes match _paints, so colour i fills level row i and band i.
    /// </summary>
    private readonly Color[] levelColors;
    /// <summary>
    /// Right-axis value at whichever anchor sits higher on screen (smaller pixel Y) in both trends,
    /// whatever its numeric size.
    /// </summary>
    private double _minRange;
    /// <summary>
    /// Right-axis value at whichever anchor sits lower on screen (larger pixel Y).
    /// </summary>
    private double _maxRange;
    private readonly SKPaint[] _paints = new SKPaint[11];
    /// <summary>
    /// Ratios in drawing order: extensions from 4.236 down to 1.618, then 1 and 0, then
    /// retracements from 0.786 down to 0.236. The eleven entries must stay in step with the eleven
    /// paints and with the loops that hard-code 11 and 10.
    /// </summary>
    private readonly double[] fibLevels = [4.236, 3.616, 2.618, 1.618, 1, 0, 0.786, 0.618, 0.5, 0.382, 0.236];
    /// <summary>
    /// Smallest and largest pixel Y of the level rows from the last Render; they bound the vertical
    /// range of the hit-test box.
    /// </summary>
    private float minYPosition;
    private float maxYPosition;

    /// <summary>
    /// Builds the per-level paints and adds both anchors. Render reads Points[0] and Points[1], so
    /// both anchors must exist before the first render.
    /// </summary>
    public FibRetracement(Coordinates startCoordinate,
        Coordinates endCoordinate,
        ChartPalette palette,
        Guid guid)
        : base(palette)
    {
        levelColors = [
            ColorsExtensions.SetTransparency(Colors.Red, 235),
            ColorsExtensions.SetTransparency(Color.FromHex(FibColorsSettings.WaterPlantFibColorPalette.Level383),
                235),
            ColorsExtensions.SetTransparency(Color.FromHex(FibColorsSettings.WaterPlantFibColorPalette.Level50), 235),
            ColorsExtensions.SetTransparency(Color.FromHex(FibColorsSettings.WaterPlantFibColorPalette.Level618), 235),
            ColorsExtensions.SetTransparency(Color.FromHex(FibColorsSettings.WaterPlantFibColorPalette.Level786), 235),
            ColorsExtensions.SetTransparency(Color.FromHex(FibColorsSettings.WaterPlantFibColorPalette.Level0), 235),
            ColorsExtensions.SetTransparency(Color.FromHex(FibColorsSettings.WaterPlantFibColorPalette.Level100), 235),
            ColorsExtensions.SetTransparency(Color.FromHex(FibColorsSettings.WaterPlantFibColorPalette.Level1618), 235),
            ColorsExtensions.SetTransparency(Color.FromHex(FibColorsSettings.WaterPlantFibColorPalette.Level383), 235),
            ColorsExtensions.SetTransparency(Color.FromHex(FibColorsSettings.WaterPlantFibColorPalette.Level2618), 235),
            ColorsExtensions.SetTransparency(Color.FromHex(FibColorsSettings.WaterPlantFibColorPalette.Level3618), 235)
        ];

        for (var i = 0; i < 11; i++)
        {
            _paints[i] = new SKPaint
            {
                Color = levelColors[i].ToSKColor(),
                IsAntialias = true,
                Shader = null // вимикаємо градієнти
            };
        }
        Points.Add(new PixelCoordinates(startCoordinate));
        Points.Add(new PixelCoordinates(endCoordinate));
        Id = guid;
        DrawingElementType = DrawElementType.FibRetracement;
    }

    /// <summary>
    /// Builds the same paints but adds no anchors, so at least two Points must be added before
    /// Render runs.
    /// </summary>
    public FibRetracement() : base()
    {
        levelColors = [
            ColorsExtensions.SetTransparency(Colors.Red, 235),
            ColorsExtensions.SetTransparency(Color.FromHex(FibColorsSettings.WaterPlantFibColorPalette.Level383),
                235),
            ColorsExtensions.SetTransparency(Color.FromHex(FibColorsSettings.WaterPlantFibColorPalette.Level50), 235),
            ColorsExtensions.SetTransparency(Color.FromHex(FibColorsSettings.WaterPlantFibColorPalette.Level618), 235),
            ColorsExtensions.SetTransparency(Color.FromHex(FibColorsSettings.WaterPlantFibColorPalette.Level786), 235),
            ColorsExtensions.SetTransparency(Color.FromHex(FibColorsSettings.WaterPlantFibColorPalette.Level0), 235),
            ColorsExtensions.SetTransparency(Color.FromHex(FibColorsSettings.WaterPlantFibColorPalette.Level100), 235),
            ColorsExtensions.SetTransparency(Color.FromHex(FibColorsSettings.WaterPlantFibColorPalette.Level1618), 235),
            ColorsExtensions.SetTransparency(Color.FromHex(FibColorsSettings.WaterPlantFibColorPalette.Level383), 235),
            ColorsExtensions.SetTransparency(Color.FromHex(FibColorsSettings.WaterPlantFibColorPalette.Level2618), 235),
            ColorsExtensions.SetTransparency(Color.FromHex(FibColorsSettings.WaterPlantFibColorPalette.Level3618), 235)
        ];

        for (var i = 0; i < 11; i++)
        {
            _paints[i] = new SKPaint
            {
                Color = levelColors[i].ToSKColor(),
                IsAntialias = true,
                Shader = null
            };
        }
    }

    public override void Render(RenderPack rp)
    {
        // Pixels are recomputed from data coordinates every frame, so the drawing follows pan and
        // zoom.
        Points[0].Pixel = Axes.GetSkPoint(Points[0].Coordinates);
        Points[1].Pixel = Axes.GetSkPoint(Points[1].Coordinates);

        using (var paint = CreateResolvedPaint(Palette.PaintLine))
        {
            rp.Canvas.DrawLine(Points[0].Pixel, Points[1].Pixel, paint);
        }

        _direction = Points[0].Pixel.Y > Points[1].Pixel.Y ? FibonacciTrend.UpTrend : FibonacciTrend.DownTrend;
        // Pixel rows are converted back to right-axis values, which ComputeLevelValues needs.
        _minRange = rp.Plot.Axes.Right.GetCoordinate(_direction == FibonacciTrend.UpTrend ? Points[1].Pixel.Y : Points[0].Pixel.Y, rp.DataRect);
        _maxRange = rp.Plot.Axes.Right.GetCoordinate(_direction == FibonacciTrend.UpTrend ? Points[0].Pixel.Y : Points[1].Pixel.Y, rp.DataRect);

        var fibValues = ComputeLevelValues();
        var linePixels = GetHorizontalLinesSkPoints(rp, fibValues);

        // Labels are anchored to the leftmost anchor X, whichever anchor that is.
        DrawLeftLabels(rp, linePixels, Points[0].Pixel.X > Points[1].Pixel.X ? Points[1].Pixel.X : Points[0].Pixel.X);
        // Scans every row for the vertical extent used by IsPointOverLine; the first row seeds
        // both the minimum and the maximum.
        minYPosition = linePixels.Left[0].Y;
        maxYPosition = linePixels.Left[0].Y;
        for (int i = 1; i < linePixels.Left.Length; i++)
        {
            float y = linePixels.Left[i].Y;
            if (y < minYPosition) minYPosition = y;
            else if (y > maxYPosition) maxYPosition = y;
        }
        // Eleven rows give ten bands. In an UpTrend, band i spans row i's left end to row i+1's
        // right end and uses paint i+1. In a DownTrend, the same walk runs from the end of the
        // arrays, so band i spans Left[10-i] to Right[9-i] and uses paint 10-i.
        for(var i = 0; i<10;i++)
        {
            if (_direction == FibonacciTrend.UpTrend)
                rp.Canvas.DrawRect(new SKRect(linePixels.Left[i].X, linePixels.Left[i].Y, linePixels.Right[i+1].X, linePixels.Right[i+1].Y), _paints[i+1]);
            else
                rp.Canvas.DrawRect(new SKRect(linePixels.Left[^(i+1)].X, linePixels.Left[^(i+1)].Y, linePixels.Right[^(i+2)].X, linePixels.Right[^(i+2)].Y), _paints[^(i+1)]);
        }

        // Anchor markers appear only while the mouse is over the drawing and the marker size is
        // positive.
        if (Palette.MarkerStyle.Size > 0 && IsMouseOver is true)
        {
            using var paint = CreateResolvedPaint(Palette.PaintLine);
            DrawingUtilities.DrawMarker(rp, paint, Palette.PaintMarker, Points[0].Pixel, Palette.MarkerStyle.Size);
            DrawingUtilities.DrawMarker(rp, paint, Palette.PaintMarker, Points[1].Pixel, Palette.MarkerStyle.Size);
        }
    }

    /// <summary>
    /// Returns one price per ratio, indexed to match the label order. With the upper anchor at 100
    /// and the lower at 80: in an UpTrend, ratio 0 maps to 100, 1 to 80, 0.5 to 90 and 1.618 to
    /// 67.64. In a DownTrend, the ratios are read in reverse, so 0 maps to 80, 1 to 100 and 1.618
    /// to 112.36.
    /// </summary>
    private double[] ComputeLevelValues()
    {
        var result = new double[fibLevels.Length];
        if (_direction == FibonacciTrend.UpTrend)
        {
            for (var i = 0; i < fibLevels.Length; i++)
                result[i] = _minRange + (_maxRange - _minRange) * fibLevels[i];
        }
        else
        {
            var width = _maxRange - _minRange;
            for (var i = 0; i < fibLevels.Length; i++)
                result[i] = _maxRange - width * fibLevels[^(i+1)];
        }
        return result;
    }

    /// <summary>
    /// Draws each level line with its own paint, then writes that row's ratio 35 px left of
    /// leftBound. The ratio is rounded to three decimals with the invariant culture, so it prints
    /// as "0.618" in any locale. The ratio order is reversed in a DownTrend to match
    /// ComputeLevelValues.
    /// </summary>
    private void DrawLeftLabels(RenderPack rp, (SKPoint[] Left, SKPoint[] Right) linePixels, float leftBound)
    {
        var nums = linePixels.Left.Length;
        var pointPositions = new SKPoint[nums];
        var stringPositions = new string[nums];

        for (var i = 0; i < nums; i++)
        {
            stringPositions[i] = Math.Round(_direction == FibonacciTrend.UpTrend ? fibLevels[i] : fibLevels[^(i+1)], 3)
                .ToString(CultureInfo.InvariantCulture);
            pointPositions[i] = new SKPoint(leftBound - 35, linePixels.Left[i].Y);
            rp.Canvas.DrawLine(linePixels.Left[i], linePixels.Right[i], _paints[i]);
            rp.Canvas.DrawText(stringPositions[i], pointPositions[i], Palette.PaintText);
        }
    }

    /// <summary>
    /// Each row runs from the first anchor's X to the second anchor's X at the price's right-axis
    /// pixel Y, so rows can point leftward when the anchors are placed right to left.
    /// </summary>
    private (SKPoint[] Left, SKPoint[] Right) GetHorizontalLinesSkPoints(RenderPack rp, double[] levelValues)
    {
        var nums = levelValues.Length;
        var start = new SKPoint[nums];
        var end = new SKPoint[nums];

        var startX = Points[0].Pixel.X;
        var endX = Points[1].Pixel.X;
        for (var i = 0; i < nums; i++)
        {
            var y = rp.Plot.Axes.Right.GetPixel(levelValues[i], rp.DataRect);
            start[i] = new SKPoint(startX, y);
            end[i] = new SKPoint(endX, y);
        }

        return (start, end);
    }

    /// <summary>
    /// Outside the Drawing state the call changes nothing; otherwise it fixes the second anchor and
    /// ends the drawing.
    /// </summary>
    public override DrawingState AddCoordinate(Coordinates coordinate)
    {
        if (DrawingState != DrawingState.Drawing)
            return DrawingState;

        DrawingState = DrawingState.DrawingEnded;
        Points[1].Coordinates = coordinate;
        return DrawingState;
    }

    /// <summary>
    /// Lets the second anchor follow the cursor as a live preview while drawing.
    /// </summary>
    public override void ChangeCurrentCoordinate(Coordinates coordinate)
    {
        if (DrawingState == DrawingState.Drawing)
            Points[1].Coordinates = coordinate;
    }

    /// <summary>
    /// A hit is any point inside the box bounded by the anchors' X range and the level rows' Y
    /// range, or within 4 px of the diagonal. Before the first Render, both Y bounds are 0.
    /// </summary>
    public override bool IsPointOverLine(SKPoint point)
    {
        var left = Math.Min(Points[0].Pixel.X, Points[1].Pixel.X);
        var right = Math.Max(Points[0].Pixel.X, Points[1].Pixel.X);
        if (point.X >= left && point.X <= right && point.Y >= minYPosition && point.Y <= maxYPosition)
            return true;
        return point.IsOverLine(Points[0].Pixel, Points[1].Pixel, 4);
    }
}
