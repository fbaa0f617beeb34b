/*
 * Base for user-drawn chart shapes that ScottPlot renders as plottables. Each shape keeps its
 * anchor Points, and each point pairs a pixel position with plot coordinates. Subclasses supply
 * rendering, the line hit test, and the step that adds a coordinate while drawing and reports the
 * resulting DrawingState. Hit testing checks the stored points first and then falls back to the
 * subclass line test. Moves shift every point by one shared delta, so the shape keeps its form.
 */
using JalbeDex.ApplicationCore.Configurations.Chart;
using JalbeDex.ApplicationCore.Primitives.Enums.Chart;
using JalbeDex.ApplicationCore.Primitives.Interfaces.Chart;
using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using JalbeDex.Presentation.Controls.Chart.Extensions;
using JalbeDex.Presentation.Controls.CommonWpfPlot.Utilities;
using ScottPlot;
using ScottPlot.Plottables;
using SkiaSharp;
using System.Text.Json.Serialization;
using ChartPalette = JalbeDex.Presentation.Controls.Chart.ChartBase.ChartPalette;

namespace JalbeDex.Presentation.Controls.Chart.DrawingPlottables;

public abstract class AbstractDrawingPlottable : IDrawingPlottable, IPlottable
{
    protected readonly ChartPalette Palette;

    /// <summary>
    /// Only the three-argument constructor sets this and Precision. The other constructors leave
    /// them at their defaults, so this is null and Precision is 0.
    /// </summary>
    protected readonly ChartGenericConfiguration ChartConfiguration;

    protected readonly int Precision;

    public Guid Id { get; set; }
    public DrawElementType DrawingElementType { get; set; }
    [JsonIgnore]
    public bool IsMouseOver { get; set; }
    public bool CanDrag { get; set; } = true;
    public bool IsDragging { get; set; }
    public bool IsTriggered { get; set; }

    /// <summary>
    /// The list itself is init-only, but both MoveFigureTo overloads replace each element's
    /// Coordinates in place.
    /// </summary>
    public List<PixelCoordinates> Points { get; init; } = [];

    public DrawingState DrawingState { get; set; }
    public bool IsVisible { get; set; } = true;

    /// <summary>
    /// When set (normalized <c>#RRGGBB</c>), overrides palette stroke for shape edges.
    /// </summary>
    public string? CustomStrokeColorHex { get; set; }

    /// <summary>
    /// When set and &gt; ~0.25, overrides palette stroke width for this drawing (persisted as part of each drawing object).
    /// </summary>
    public float? CustomStrokeWidth { get; set; }

    [JsonIgnore]
    public IAxes Axes { get; set; } = new Axes();

    [JsonIgnore]
    public IEnumerable<LegendItem> LegendItems { get; } = [];

    public virtual AxisLimits GetAxisLimits()
    {
        return AxisLimits.NoLimits;
    }

    /// <summary>
    /// The index is the first point within 4 pixels, or -1. The result can still be true with an
    /// index of -1 when the pointer is only over the line, so callers must check the index before
    /// using it.
    /// </summary>
    public bool IsPointNear(SKPoint pixel, out int index)
    {
        index = Points.FindIndex(a => a.Pixel.IsNear(pixel, 4));

        return index != -1 || IsPointOverLine(pixel);
    }

    /// <summary>
    /// Every point moves by newCoordinate minus lastCoordinate. For example, last (1,1) and new
    /// (3,0) shift each point by (+2,-1). The ref parameters are only read.
    /// </summary>
    public void MoveFigureTo(ref Coordinates lastCoordinate, ref Coordinates newCoordinate)
    {
        var deltaX = newCoordinate.X - lastCoordinate.X;
        var deltaY = newCoordinate.Y - lastCoordinate.Y;

        foreach (var pixelCoordinates in Points)
        {
            var newX = pixelCoordinates.Coordinates.X + deltaX;
            var newY = pixelCoordinates.Coordinates.Y + deltaY;

            pixelCoordinates.Coordinates = new Coordinates(newX, newY);
        }
    }

    public void MoveFigureTo(Coordinates newCoordinate)
    {
        if (Points.Count == 0)
        {
            return;
        }

        // The delta is taken once from the first point, so the first point ends up at
        // newCoordinate and the shape keeps its form.
        var deltaX = newCoordinate.X - Points[0].Coordinates.X;
        var deltaY = newCoordinate.Y - Points[0].Coordinates.Y;

        foreach (var pixelCoordinates in Points)
        {
            var newX = pixelCoordinates.Coordinates.X + deltaX;
            var newY = pixelCoordinates.Coordinates.Y + deltaY;

            pixelCoordinates.Coordinates = new Coordinates(newX, newY);
        }
    }

    public abstract void Render(RenderPack rp);

    public abstract bool IsPointOverLine(SKPoint point);

    public abstract DrawingState AddCoordinate(Coordinates coordinate);

    /// <summary>
    /// By default this does nothing. A subclass overrides it to follow the pointer while a shape is
    /// unfinished.
    /// </summary>
    public virtual void ChangeCurrentCoordinate(Coordinates coordinate) { }

    /// <summary>
    /// The palette paint is cloned, so the palette's own paint is never changed, and the caller
    /// owns the returned clone. The width override applies only above 0.25, so a stored width of
    /// 0.2 keeps the palette width.
    /// </summary>
    public SKPaint CreateResolvedPaint(SKPaint palettePaint)
    {
        var paint = palettePaint.Clone();

        if (CustomStrokeWidth is { } w && w > 0.25f)
        {
            paint.StrokeWidth = w;
        }

        var hex = CustomStrokeColorHex;
        if (string.IsNullOrWhiteSpace(hex))
        {
            return paint;
        }

        // If the stored hex fails to convert, the exception is swallowed and the palette colour
        // stays, so rendering does not fail.
        try
        {
            paint.Color = hex.Trim().ConvertToPlotColor().ToSKColor();
        }
        catch
        {
            // ignore invalid stored colors
        }

        return paint;
    }

    protected AbstractDrawingPlottable(ChartPalette chartPalette)
    {
        Palette = chartPalette;
    }

    protected AbstractDrawingPlottable(ChartPalette chartPalette, ChartGenericConfiguration chartConfiguration, int precision)
    {
        Palette = chartPalette;
        ChartConfiguration = chartConfiguration;
        Precision = precision;
    }

    /// <summary>
    /// This leaves Palette, ChartConfiguration and Precision at their default values.
    /// </summary>
    protected AbstractDrawingPlottable() { }
}
