/*
 * Draws a closed curve defined by three points: two anchors and a third point that shapes it.
 * While the third point does not exist yet, it previews a straight line between the first two
 * anchors. After that, Render builds a loop through the anchors, the third point and one derived
 * point, interpolates it into a pixel outline, draws it and caches it for hit testing.
 * AddCoordinate takes two calls while drawing: the first fixes the second anchor and adds the
 * third point, and the second fixes the third point and ends drawing.
 */
using JalbeDex.ApplicationCore.Primitives.Enums.Chart;
using JalbeDex.Presentation.Controls.Chart.ChartBase;
using JalbeDex.Presentation.Controls.Chart.Extensions;
using JalbeDex.Presentation.Controls.CommonWpfPlot.Utilities;
using ScottPlot;
using SkiaSharp;

namespace JalbeDex.Presentation.Controls.Chart.DrawingPlottables;

/// <summary>
/// Объект, отображающий элипс на графике.
/// </summary>
public class Ellipse : AbstractDrawingPlottable
{
    #region private fields

    /// <summary>
    /// Interpolated outline from the last three-point render; it stays empty before that, so the
    /// hit test gets no outline.
    /// </summary>
    private SKPoint[] _ellipsePoints = [];

    #endregion

    #region ctor

    /// <summary>
    /// Конструктор класса "Ellipse".
    /// </summary>
    /// <param name="startCoordinate">Начальная координата эллипса.</param>
    /// <param name="endCoordinate">Конечная координата эллипса.</param>
    /// <param name="chartPalette">Цветовая тема элементов рисования.</param>
    /// <param name="guid">Идентификатор элемента.</param>
    public Ellipse(Coordinates startCoordinate, Coordinates endCoordinate, ChartBase.ChartPalette chartPalette, Guid guid) : base(chartPalette)
    {
        Points.Add(new(startCoordinate));
        Points.Add(new(endCoordinate));
        Id = guid;
        DrawingElementType = DrawElementType.Ellipse;
    }

    /// <summary>
    /// Пустой конструктор класса "Ellipse".
    /// </summary>
    public Ellipse() { }

    #endregion

    #region overrides

    /// <summary>
    /// Рендер.
    /// </summary>
    /// <param name="rp">Объект пакета рендера.</param>
    public override void Render(RenderPack rp)
    {
        // Anchor pixels are refreshed every render and are used both for the curve and for the
        // markers.
        Points[0].Pixel = Axes.GetSkPoint(Points[0].Coordinates);
        Points[1].Pixel = Axes.GetSkPoint(Points[1].Coordinates);

        using SKPaint linePaint = CreateResolvedPaint(Palette.PaintLine);

        // A third point exists only after AddCoordinate's first step.
        if (Points.Count == 3)
        {
            Points[2].Pixel = Axes.GetSkPoint(Points[2].Coordinates);
            // Derived from Points[2] relative to the line through the two anchors, giving the
            // fourth point of the loop.
            var oppositePoint = DrawingExtensions.GetOppositePointBehindLine(Points[2].Pixel, Points[0].Pixel, Points[1].Pixel);
            // Loop order P0, P2, P1, derived point, P0 closes the curve back on the first anchor;
            // 200 is passed to the interpolation.
            _ellipsePoints = DrawingExtensions.Cubic.InterpolatePixels([Points[0].Pixel, Points[2].Pixel, Points[1].Pixel, oppositePoint, Points[0].Pixel], 200);
            rp.DrawLines(linePaint, _ellipsePoints);

            if (Palette.MarkerStyle.Size > 0 && IsMouseOver)
            {
                rp.DrawMarker(linePaint, Palette.PaintMarker, Points[2].Pixel);
            }
        }
        else
        {
            // Two-point preview while the second anchor is still being placed.
            rp.Canvas.DrawLine(Points[0].Pixel, Points[1].Pixel, linePaint);
        }

        if (Palette.MarkerStyle.Size > 0 && IsMouseOver)
        {
            rp.DrawMarker(linePaint, Palette.PaintMarker, Points[0].Pixel);
            rp.DrawMarker(linePaint, Palette.PaintMarker, Points[1].Pixel);
        }
    }

    /// <inheritdoc/>
    public override DrawingState AddCoordinate(Coordinates coordinate)
    {
        // Trace: an ellipse is constructed with 2 points and is in Drawing. The first call sets
        // Points[1], appends Points[2] at the same spot and keeps Drawing. The second call finds 3
        // points, takes the else branch, fixes Points[2] and ends drawing.
        if (DrawingState == DrawingState.Drawing && Points.Count == 2)
        {
            Points[1].Coordinates = coordinate;
            Points.Add(new(coordinate));
        }
        else
        {
            Points[2].Coordinates = coordinate;
            DrawingState = DrawingState.DrawingEnded;
        }

        return DrawingState;
    }

    /// <inheritdoc/>
    public override void ChangeCurrentCoordinate(Coordinates coordinate)
    {
        // With two points, dragging moves point 1; once the third exists, dragging moves point 2.
        // A finished ellipse no longer follows the mouse.
        if (DrawingState == DrawingState.Drawing && Points.Count == 2)
        {
            Points[1].Coordinates = coordinate;
        }
        else if (DrawingState == DrawingState.Drawing)
        {
            Points[2].Coordinates = coordinate;
        }
    }

    /// <inheritdoc/>
    public override bool IsPointOverLine(SKPoint point) => point.IsOverLines(_ellipsePoints, 2);

    #endregion
}
