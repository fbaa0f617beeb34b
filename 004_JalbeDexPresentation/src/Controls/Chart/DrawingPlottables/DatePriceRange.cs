/*
 * Draws a two-anchor measuring figure that shows both the time span and the price change between
 * two chart points. Render converts both anchors to pixels and draws vertical sides, a horizontal
 * date arrow and a date label. DrawPriceRange then draws horizontal sides, a vertical price arrow
 * and a price label. The arrow endpoints are kept in fields for IsPointOverLine, so hit testing
 * reflects the last Render. AddCoordinate and ChangeCurrentCoordinate move only the second anchor,
 * and only while the state is Drawing.
 */
using JalbeDex.ApplicationCore.Primitives.Enums.Chart;
using JalbeDex.Presentation.Controls.Chart.ChartBase;
using JalbeDex.Presentation.Controls.Chart.Extensions;
using JalbeDex.Presentation.Controls.CommonWpfPlot.Utilities;
using ScottPlot;
using SkiaSharp;

namespace JalbeDex.Presentation.Controls.Chart.DrawingPlottables;

/// <summary>
/// Указатель перемещения цены на графике.
/// </summary>
public class DatePriceRange: AbstractDrawingPlottable
{
    #region private fields

    /// <summary>
    /// Arrow endpoints written by Render and DrawPriceRange; they hold default points until the
    /// first render and are read back by IsPointOverLine.
    /// </summary>
    private SKPoint _indicatorGraf1StartPoint;
    private SKPoint _indicatorGraf1EndPoint;
    private SKPoint _indicatorGraf2EndPoint;
    private SKPoint _indicatorGraf2StartPoint;

    #endregion

    #region ctor

    /// <summary>
    /// Конструктор класса "DatePriceRange".
    /// </summary>
    /// <param name="point1">Первая точка.</param>
    /// <param name="point2">Вторая точка.</param>
    /// <param name="chartPalette">Цветовая тема элементов рисования.</param>
    /// <param name="guid">Идентификатор элемента.</param>
    public DatePriceRange(Coordinates point1, Coordinates point2, ChartBase.ChartPalette chartPalette, Guid guid) : base(chartPalette)
    {
        // Points[0] is the first anchor and is never changed by this class's input methods;
        // Points[1] is the anchor that follows the mouse while drawing.
        Points = new([new(point1), new(point2)]);
        Id = guid;
        DrawingElementType = DrawElementType.DatePriceRange;
    }

    /// <summary>
    /// Пустой конструктор класса "DatePriceRange".
    /// </summary>
    public DatePriceRange()
    {
    }

    #endregion

    #region overrides

    /// <summary>
    /// Рендер.
    /// </summary>
    /// <param name="rp">Объект пакета рендера.</param>
    public override void Render(RenderPack rp)
    {
        // Pixels are recomputed on every render from the stored coordinates, and IsPointOverLine
        // reads these cached pixels.
        Points[0].Pixel = Axes.GetSkPoint(Points[0].Coordinates);
        Points[1].Pixel = Axes.GetSkPoint(Points[1].Coordinates);

        // Opposite corners of the box: p1 is (x0, y1) and p2 is (x1, y0); with anchors (100, 50)
        // and (300, 150), p1 = (100, 150) and p2 = (300, 50).
        var p1 = new SKPoint(Points[0].Pixel.X, Points[1].Pixel.Y);
        var p2 = new SKPoint(Points[1].Pixel.X, Points[0].Pixel.Y);

        using SKPaint linePaint = CreateResolvedPaint(Palette.PaintLine);
        // The two vertical sides, at the first anchor's X and the second anchor's X.
        rp.Canvas.DrawLine(Points[0].Pixel, p1, linePaint);
        rp.Canvas.DrawLine(Points[1].Pixel, p2, linePaint);

        // Midpoints of the vertical sides share Y = (y0 + y1) / 2, so the date arrow is
        // horizontal; in the example both lie at Y 100, at X 100 and X 300.
        _indicatorGraf1EndPoint = Points[0].Pixel.GetCenterBetween(p1);
        _indicatorGraf2StartPoint = Points[1].Pixel.GetCenterBetween(p2);

        // Head strokes are computed for the shaft toward the second anchor's side, with π/6 and 20
        // passed as arguments.
        var arrowPoints1 = _indicatorGraf1EndPoint.GetArrowPoints(_indicatorGraf2StartPoint, MathF.PI / 6, 20);

        rp.Canvas.DrawLine(_indicatorGraf2StartPoint, _indicatorGraf1EndPoint, linePaint);
        // The head is drawn only when the sides are more than 40 pixels apart horizontally, so a
        // narrow box shows a bare shaft; the 200-pixel example gets a head.
        if (Math.Abs(_indicatorGraf2StartPoint.X - _indicatorGraf1EndPoint.X) > 40)
        {
            rp.Canvas.DrawLine(arrowPoints1[0],  _indicatorGraf2StartPoint, linePaint);
            rp.Canvas.DrawLine(_indicatorGraf2StartPoint, arrowPoints1[1], linePaint);
        }

        // X coordinates are read as OLE Automation dates; the label text comes from GetDateText on
        // the two dates.
        var firstDate = DateTime.FromOADate(Points[0].Coordinates.X);
        var secondDate = DateTime.FromOADate(Points[1].Coordinates.X);
        var graph1Text = secondDate.GetDateText(firstDate);

        // isRise is true when the second anchor is later in time; it picks the rising or falling
        // paint and a left padding value of -55 or 55.
        var isRise = firstDate < secondDate;

        rp.DrawRectangleWithText(Points[0].Pixel, p1, Palette.PaintText,
            isRise ? Palette.PaintRising : Palette.PaintFalling,
            Palette.PaintBorder, graph1Text, 5, SKTextAlign.Center, null, 90, 40,
            2, isRise ? new(-55, 0, 0, 0) : new(55, 0, 0, 0));

        // Drawn after the date label with the same line paint, so the price parts paint over the
        // date parts where they overlap.
        DrawPriceRange(rp, Points[0].Pixel, Points[1].Pixel, linePaint);

        // Anchor handles appear only while the mouse is over the figure and the palette's marker
        // size is positive.
        if (Palette.MarkerStyle.Size > 0 && IsMouseOver)
        {
            rp.DrawMarker(linePaint, Palette.PaintMarker, Points[0].Pixel);
            rp.DrawMarker(linePaint, Palette.PaintMarker, Points[1].Pixel);
        }
    }

    /// <inheritdoc/>
    public override DrawingState AddCoordinate(Coordinates coordinate)
    {
        // A click while drawing fixes the second anchor and ends drawing; later calls leave the
        // anchors alone and just report the state.
        if (DrawingState == DrawingState.Drawing)
        {
            DrawingState = DrawingState.DrawingEnded;
            Points[1].Coordinates = coordinate;
        }

        return DrawingState;
    }

    /// <inheritdoc/>
    public override void ChangeCurrentCoordinate(Coordinates coordinate)
    {
        // Lets the second anchor follow the mouse until AddCoordinate ends drawing.
        if (DrawingState == DrawingState.Drawing)
        {
            Points[1].Coordinates = coordinate;
        }
    }

    /// <inheritdoc/>
    public override bool IsPointOverLine(SKPoint point)
    {
        // Tests the four box edges and both arrow shafts, all in pixels cached by the last Render;
        // the price shaft's start has already been shifted 30 pixels left by DrawPriceRange.
        var cornerPoint1 = new SKPoint(Points[0].Pixel.X, Points[1].Pixel.Y);
        var cornerPoint2 = new SKPoint(Points[1].Pixel.X, Points[0].Pixel.Y);
        return point.IsOverLine(Points[0].Pixel, cornerPoint1) ||
               point.IsOverLine(cornerPoint1, Points[1].Pixel) ||
               point.IsOverLine(Points[1].Pixel, cornerPoint2) ||
               point.IsOverLine(cornerPoint2, Points[0].Pixel) ||
               point.IsOverLine(_indicatorGraf1EndPoint, _indicatorGraf2StartPoint) ||
               point.IsOverLine(_indicatorGraf1StartPoint, _indicatorGraf2EndPoint);
    }
    
    #endregion

    #region private methods

    /// <summary>
    /// Отрисовка указателя изменения цены.
    /// </summary>
    /// <param name="rp">Объект пакета рендера.</param>
    /// <param name="start">Начальная точка.</param>
    /// <param name="end">Конечная точка.</param>
    /// <param name="linePaint">Кисть линий.</param>
    private void DrawPriceRange(RenderPack rp, SKPoint start, SKPoint end, SKPaint linePaint)
    {
        // startCorner is (x1, y0) and endCorner is (x0, y1), giving a horizontal side at each
        // anchor's level.
        var startCorner = new SKPoint(end.X, start.Y);
        rp.Canvas.DrawLine(start, startCorner, linePaint);
        var endCorner = new SKPoint(start.X, end.Y);
        rp.Canvas.DrawLine(end, endCorner, linePaint);

        // Midpoints of the horizontal sides share X = (x0 + x1) / 2, so the price arrow is
        // vertical; with the example anchors it runs at X 200 from Y 50 to Y 150.
        _indicatorGraf1StartPoint = end.GetCenterBetween(endCorner);
        _indicatorGraf2EndPoint = start.GetCenterBetween(startCorner);

        var arrowPoints = _indicatorGraf2EndPoint.GetArrowPoints(_indicatorGraf1StartPoint, MathF.PI / 6, 20);

        rp.Canvas.DrawLine(_indicatorGraf2EndPoint, _indicatorGraf1StartPoint, linePaint);
        // As with the date arrow, the head is drawn only when the two levels are more than 40
        // pixels apart.
        if (Math.Abs(_indicatorGraf2EndPoint.Y - _indicatorGraf1StartPoint.Y) > 40)
        {
            rp.Canvas.DrawLine(arrowPoints[0], _indicatorGraf1StartPoint, linePaint);
            rp.Canvas.DrawLine(_indicatorGraf1StartPoint, arrowPoints[1], linePaint);
        }

        // Both prices are derived from pixel levels through the right axis, not read from the
        // stored Y coordinates.
        var endPrice = rp.Plot.Axes.Right.GetCoordinate(endCorner.Y, rp.DataRect);
        var startPrice = rp.Plot.Axes.Right.GetCoordinate(startCorner.Y, rp.DataRect);

        // The difference is the second level's price minus the first; for example, start 200 and
        // end 210 give 10, 5 percent and 10000 for the ×1000 value.
        var priceDifference = endPrice - startPrice;
        var priceDifferencePercent = Math.Round(priceDifference * 100 / startPrice, 2);
        var priceDifference1K = priceDifference * 1000;
        SKPoint beginPoint = end;
        SKPoint endPoint = endCorner;
        // Moves the stored price arrow end 30 pixels left after the arrow has been drawn, so only
        // the following hit tests see the shift.
        _indicatorGraf1StartPoint.X -= 30;

        var graph2Text = $"{Math.Round(priceDifference, 4)}{LocalizationService.Current.GetString("Graph.Utils.End")}{priceDifferencePercent}{LocalizationService.Current.GetString("Graph.Utils.Start")}{Math.Round(priceDifference1K, 4)}";

        // down is true when the second level's price is higher; it selects the rising paint and a
        // padding entry of -30 instead of 30.
        var down = endPrice > startPrice;
        PixelPadding padding = down ? new(0, 0, -30, 0) : new(0, 0, 30, 0);

        // The price label sits on the horizontal side through the second anchor, between that
        // anchor and endCorner.
        rp.DrawRectangleWithText(beginPoint, endPoint, Palette.PaintText, down ? Palette.PaintRising : Palette.PaintFalling, Palette.PaintBorder, graph2Text, 5, SKTextAlign.Center, null, 120, 40, 2, padding);
    }

    #endregion
}
