/*
 * Builds a ScottPlot color from another color's red, green and blue channels plus a new
 * transparency value.
 */
using ScottPlot;
using SkiaSharp;

namespace JalbeDex.Presentation.Controls.Chart.Extensions;

public static class ColorsExtensions
{
    public static Color SetTransparency(this Color color, int newTransparency)
    {
        return new Color(color.R,color.G,color.B, newTransparency);
    }
}
