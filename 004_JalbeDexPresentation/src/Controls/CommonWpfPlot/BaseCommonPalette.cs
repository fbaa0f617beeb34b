/*
 * Base for palettes that prepare SkiaSharp paints from ScottPlot colours, using the theme and the
 * font family configuration taken from the application configuration. Each helper overwrites only
 * the paint settings it names and always turns on antialiasing.
 */
using JalbeDex.ApplicationCore.Configurations;
using JalbeDex.ApplicationCore.Primitives.Interfaces.Themes;
using ScottPlot;
using SkiaSharp;

namespace JalbeDex.Presentation.Controls.CommonWpfPlot;

public abstract class BaseCommonPalette(IToolsTheme toolsTheme, AppConfiguration appConfiguration)
{
    protected readonly JalbeDex.ApplicationCore.Configurations.Font.FontFamilyConfiguration FontFamilyConfiguration =
        appConfiguration.FontFamilyConfiguration;
    
    protected readonly TypefaceManager TypefaceManager = new();
    protected readonly IToolsTheme ToolsTheme = toolsTheme;
    
    /// <summary>
    /// Forces left alignment and fill mode, so a paint last used for strokes does not draw outlined
    /// text.
    /// </summary>
    protected void ApplyTextPaint(SKPaint paint, ScottPlot.Color color, SKTypeface typeFace, float size)
    {
        paint.TextAlign = SKTextAlign.Left;
        paint.IsStroke = false;
        paint.Typeface = typeFace;
        paint.TextSize = size;
        paint.Color = color.ToSKColor();
        paint.IsAntialias = true;
    }

    protected void ApplyFillPaint(SKPaint paint, ScottPlot.Color color)
    {
        paint.IsStroke = false;
        paint.Color = color.ToSKColor();
        paint.IsAntialias = true;
    }
    
    /// <summary>
    /// Leaves StrokeWidth as whatever the paint already held; use the overload with a width to set
    /// it.
    /// </summary>
    protected void ApplyStrokePaint(SKPaint paint, ScottPlot.Color color)
    {
        paint.IsStroke = true;
        paint.Color = color.ToSKColor();
        paint.IsAntialias = true;
    }

    protected void ApplyStrokePaint(SKPaint paint, ScottPlot.Color color, float width)
    {
        paint.IsStroke = true;
        paint.Color = color.ToSKColor();
        paint.IsAntialias = true;
        paint.StrokeWidth = width;
    }

    protected void ApplyLinePaint(SKPaint paint,
                                  ScottPlot.Color color,
                                  LinePattern? linePattern = null,
                                  float drawnLinesThickness = 2f)
    {
        // A null pattern means a solid line, and PathEffect is always reassigned, so a dash effect
        // from earlier use of the paint is replaced.
        linePattern ??= LinePattern.Solid;
        
        paint.Color = color.ToSKColor();
        paint.IsStroke = true;
        paint.StrokeWidth = drawnLinesThickness;
        paint.IsAntialias = true;
        paint.PathEffect = linePattern.Value.GetPathEffect();
    }
}
