using JalbeDex.Presentation.Controls.Chart.Extensions;
using ScottPlot;
using SkiaSharp;
using System;

namespace JalbeDex.Presentation.Controls.Chart.DrawingPlottables;

public partial class HorizontalVolumeProfile
{
    /// <summary>
    /// Draws the profile's frame between its two corner points and caches the pixels the hit test
    /// reads. The drawing holds no candles, so no volume bars are drawn.
    /// </summary>
    public override void Render(RenderPack rp)
    {
        if (Points.Count < 2)
            return;

        Points[0].Pixel = Axes.GetSkPoint(Points[0].Coordinates);
        Points[1].Pixel = Axes.GetSkPoint(Points[1].Coordinates);

        var rect = new SKRect(
            Math.Min(Points[0].Pixel.X, Points[1].Pixel.X),
            Math.Min(Points[0].Pixel.Y, Points[1].Pixel.Y),
            Math.Max(Points[0].Pixel.X, Points[1].Pixel.X),
            Math.Max(Points[0].Pixel.Y, Points[1].Pixel.Y));

        using var paintLine = CreateResolvedPaint(Palette.PaintHorizontalVolumeProfileLine);
        rp.Canvas.DrawRect(rect, paintLine);
    }
}
