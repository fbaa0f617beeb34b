/*
 * Draws a line through two anchor points, extended to the figure rectangle by GetLastSKPoint.
 * Points[0] and Points[1] are the anchors. Points[2] and Points[3] hold the pixel ends on the
 * rectangle, which are recomputed each render from the anchors in both directions. The second
 * anchor follows the mouse while drawing, and one AddCoordinate call fixes it and ends drawing.
 * Hit testing checks both the extended line and the anchor segment.
 */
using JalbeDex.ApplicationCore.Primitives.Enums.Chart;
using JalbeDex.Presentation.Controls.Chart.ChartBase;
using JalbeDex.Presentation.Controls.Chart.Extensions;
using JalbeDex.Presentation.Controls.CommonWpfPlot.Utilities;
using ScottPlot;
using SkiaSharp;

namespace JalbeDex.Presentation.Controls.Chart.DrawingPlottables;

/// <summary>
/// Класс, представляющий отрезок с неограниченным или одногранконеченным продолжением.
/// </summary>
public class ExtendedLine : AbstractDrawingPlottable
{
    #region ctor

    /// <summary>
    /// Конструктор класса "ExtendedLine".
    /// </summary>
    /// <param name="startCoordinate">Начальная координата отрезка.</param>
    /// <param name="endCoordinate">Конечная координата отрезка.</param>
    /// <param name="palette">Цветовая тема элементов рисования.</param>
    /// <param name="guid">Идентификатор элемента.</param>
    public ExtendedLine(Coordinates startCoordinate, Coordinates endCoordinate, ChartBase.ChartPalette palette, Guid guid) : base(palette)
    {
        // Points[2] and Points[3] start at the start coordinate only as slots; Render overwrites
        // their pixels but never their coordinates.
        Points.Add(new(startCoordinate));
        Points.Add(new(endCoordinate));
        Points.Add(new(startCoordinate));
        Points.Add(new(startCoordinate));
        Id = guid;
        DrawingElementType = DrawElementType.ExtendedLine;
    }

    /// <summary>
    /// Пустой конструктор класса "ExtendedLine".
    /// </summary>
    public ExtendedLine() { }

    #endregion

    #region overrides

    /// <summary>
    /// Рендер.
    /// </summary>
    /// <param name="rp">Объект пакета рендера.</param>
    public override void Render(RenderPack rp)
    {
        // Anchor pixels are refreshed every render from the stored coordinates.
        Points[0].Pixel = Axes.GetSkPoint(Points[0].Coordinates);
        Points[1].Pixel = Axes.GetSkPoint(Points[1].Coordinates);

        // GetLastSKPoint is called in both orders, once from Points[0] through Points[1] and once
        // reversed, to get the two ends on the figure rectangle.
        var point3 = rp.FigureRect.GetLastSKPoint(Points[0].Pixel, Points[1].Pixel);
        var point4 = rp.FigureRect.GetLastSKPoint(Points[1].Pixel, Points[0].Pixel);

        // When either end is null, nothing is drawn, and Points[2] and Points[3] keep their
        // previous pixels, which IsPointOverLine still tests.
        if (point3 is not null && point4 is not null)
        {
            Points[2].Pixel = point3.Value;
            Points[3].Pixel = point4.Value;

            using SKPaint linePaint = CreateResolvedPaint(Palette.PaintLine);
            rp.Canvas.DrawLine(Points[2].Pixel, Points[3].Pixel, linePaint);
        }

        // The markers create their own paint because the line paint above is scoped to its if
        // block.
        if (Palette.MarkerStyle.Size > 0 && IsMouseOver)
        {
            using SKPaint linePaint = CreateResolvedPaint(Palette.PaintLine);
            rp.DrawMarker(linePaint, Palette.PaintMarker, Points[0].Pixel);
            rp.DrawMarker(linePaint, Palette.PaintMarker, Points[1].Pixel);
        }
    }

    /// <inheritdoc/>
    public override DrawingState AddCoordinate(Coordinates coordinate)
    {
        // The first call while drawing fixes the second anchor and ends drawing; later calls only
        // return the state.
        if (DrawingState == DrawingState.Drawing)
        {
            Points[1].Coordinates = coordinate;
            DrawingState = DrawingState.DrawingEnded;
        }

        return DrawingState;
    }

    /// <inheritdoc/>
    public override void ChangeCurrentCoordinate(Coordinates coordinate)
    {
        // While drawing, the second anchor tracks the mouse so the extended line previews live.
        if (DrawingState == DrawingState.Drawing)
        {
            Points[1].Coordinates = coordinate;
        }
    }

    /// <inheritdoc/>
    public override bool IsPointOverLine(SKPoint point) =>
        point.IsOverLine(Points[2].Pixel, Points[3].Pixel) ||
        point.IsOverLine(Points[0].Pixel, Points[1].Pixel);

    #endregion
}
