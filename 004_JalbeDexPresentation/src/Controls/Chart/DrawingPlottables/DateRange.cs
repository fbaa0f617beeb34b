/*
 * Draws a date-span measure between two chart points: vertical lines at each anchor's X, a
 * horizontal arrow between their midpoints, and a label with text built from the two dates. Render
 * caches anchor and arrow pixels that IsPointOverLine then reads, so hit testing matches the last
 * drawn frame. The second anchor follows the mouse through ChangeCurrentCoordinate while drawing,
 * and AddCoordinate fixes it and ends drawing.
 */
using JalbeDex.ApplicationCore.Primitives.Enums.Chart;
using JalbeDex.Presentation.Controls.Chart.ChartBase;
using JalbeDex.Presentation.Controls.Chart.Extensions;
using JalbeDex.Presentation.Controls.CommonWpfPlot.Utilities;
using ScottPlot;
using SkiaSharp;

namespace JalbeDex.Presentation.Controls.Chart.DrawingPlottables;

/// <summary>
/// Указатель перемещения.
/// </summary>
public class DateRange : AbstractDrawingPlottable
{
    #region private fields

    /// <summary>
    /// Midpoints of the two vertical lines, written by Render; the arrow shaft runs between them
    /// with its head at _indicatorGraf1StartPoint.
    /// </summary>
    private SKPoint _indicatorGraf1StartPoint;
    private SKPoint _indicatorGraf1EndPoint;

    #endregion

    #region ctor

    /// <summary>
    /// Конструктор класса "DateRange".
    /// </summary>
    /// <param name="point1">Первая точка.</param>
    /// <param name="point2">Вторая точка.</param>
    /// <param name="chartPalette">Цветовая тема элементов рисования.</param>
    /// <param name="guid">Идентификатор элемента.</param>
    public DateRange(Coordinates point1, Coordinates point2, ChartBase.ChartPalette chartPalette, Guid guid) : base(chartPalette)
    {
        // Points[0] is the first anchor; Points[1] is the one moved by both input methods.
        Points = new() { new(point1), new(point2) };
        Id = guid;
        DrawingElementType = DrawElementType.DateRange;
    }

    /// <summary>
    /// Пустой конструктор класса "DateRange".
    /// </summary>
    public DateRange() { }

    #endregion

    #region overrides

    /// <summary>
    /// Рендер.
    /// </summary>
    /// <param name="rp">Объект пакета рендера.</param>
    public override void Render(RenderPack rp)
    {
        // Pixels are recomputed from coordinates on each render, and the hit test reuses them.
        Points[0].Pixel = Axes.GetSkPoint(Points[0].Coordinates);
        Points[1].Pixel = Axes.GetSkPoint(Points[1].Coordinates);

        // p1 is (x0, y1) and p2 is (x1, y0), the far ends of the vertical lines through each
        // anchor.
        var p1 = new SKPoint(Points[0].Pixel.X, Points[1].Pixel.Y);
        var p2 = new SKPoint(Points[1].Pixel.X, Points[0].Pixel.Y);

        using SKPaint linePaint = CreateResolvedPaint(Palette.PaintLine);
        rp.Canvas.DrawLine(Points[0].Pixel, p1, linePaint);
        rp.Canvas.DrawLine(Points[1].Pixel, p2, linePaint);

        // Both midpoints have Y = (y0 + y1) / 2; for anchors (100, 50) and (300, 150), the arrow
        // runs at Y 100 from X 100 to X 300.
        _indicatorGraf1EndPoint = Points[0].Pixel.GetCenterBetween(p1);
        _indicatorGraf1StartPoint = Points[1].Pixel.GetCenterBetween(p2);
        
        var arrowPoints1 = _indicatorGraf1EndPoint.GetArrowPoints(_indicatorGraf1StartPoint, MathF.PI / 6, 20);

        rp.Canvas.DrawLine(_indicatorGraf1StartPoint, _indicatorGraf1EndPoint, linePaint);
        // The head is drawn only when the lines are more than 40 pixels apart, so a narrow range
        // shows only the shaft.
        if (Math.Abs(_indicatorGraf1StartPoint.X - _indicatorGraf1EndPoint.X) > 40)
        {
            rp.Canvas.DrawLine(arrowPoints1[0],  _indicatorGraf1StartPoint, linePaint);
            rp.Canvas.DrawLine(_indicatorGraf1StartPoint, arrowPoints1[1], linePaint);
        }

        // Markers are drawn before the label, so an overlapping label covers them.
        if (Palette.MarkerStyle.Size > 0 && IsMouseOver)
        {
            rp.DrawMarker(linePaint, Palette.PaintMarker, Points[0].Pixel);
            rp.DrawMarker(linePaint, Palette.PaintMarker, Points[1].Pixel);
        }

        // X values are read as OLE Automation dates; a later second date selects the rising paint
        // for the label.
        var firstDate = DateTime.FromOADate(Points[0].Coordinates.X);
        var secondDate = DateTime.FromOADate(Points[1].Coordinates.X);
        var graph1Text = secondDate.GetDateText(firstDate);
        
        // The label is placed along the horizontal from p2 to the first anchor, at the first
        // anchor's level, with a fixed -20 padding entry.
        rp.DrawRectangleWithText(p2, Points[0].Pixel, Palette.PaintText, firstDate < secondDate ? Palette.PaintRising : Palette.PaintFalling,
            Palette.PaintBorder, graph1Text, 5, SKTextAlign.Center, null, 90, 40, 2, new PixelPadding(0, 0, -20, 0));
    }

    /// <inheritdoc/>
    public override DrawingState AddCoordinate(Coordinates coordinate)
    {
        // Unlike ChangeCurrentCoordinate, there is no state check here: every call moves Points[1]
        // and reports DrawingEnded.
        DrawingState = DrawingState.DrawingEnded;
        Points[1].Coordinates = coordinate;
        return DrawingState;
    }

    /// <inheritdoc/>
    public override void ChangeCurrentCoordinate(Coordinates coordinate)
    {
        if (DrawingState == DrawingState.Drawing)
        {
            Points[1].Coordinates = coordinate;
        }
    }

    /// <inheritdoc/>
    public override bool IsPointOverLine(SKPoint point) =>
        point.IsOverLine(Points[0].Pixel,
            new SKPoint(Points[1].Pixel.X, Points[0].Pixel.Y)) ||
        point.IsOverLine(Points[1].Pixel,
            new SKPoint(Points[0].Pixel.X, Points[1].Pixel.Y)) ||
        point.IsOverLine(_indicatorGraf1EndPoint, _indicatorGraf1StartPoint);

    #endregion
}
