/*
 * Returns the text's advance width as SkiaSharp measures it with this paint. The bounds are filled
 * in by the call but then discarded.
 */
using ScottPlot;
using SkiaSharp;

namespace JalbeDex.Presentation.Controls.Chart.Extensions;

public static class PixelExtensions
{
    public static float MeasureText(SKPaint paint, string text)
    {
        var boundCheckRect = SKRect.Empty;
        return paint.MeasureText(text, ref boundCheckRect);
    }
}
