/*
 * Converts a data coordinate into a SkiaSharp pixel point using both axes and the plot's current
 * data rectangle.
 */
using ScottPlot;
using SkiaSharp;

namespace JalbeDex.Presentation.Controls.Chart.Extensions;

public static class AxesExtensions
{
    public static SKPoint GetSkPoint(this IAxes axes, Coordinates coordinates)
    {
        try
        {
            var xPixel = axes.XAxis.GetPixel(coordinates.X, axes.DataRect);
            var yPixel = axes.YAxis.GetPixel(coordinates.Y, axes.DataRect);
            return new SKPoint(xPixel, yPixel);
        }
        catch (Exception)
        {
            // An exception from either axis conversion gives the pixel origin instead of
            // propagating.
            return new SKPoint(0, 0);
        }
    }
}
