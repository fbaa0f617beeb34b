/*
 * Draws a fixed-size filled downward arrow whose tip sits on one chart coordinate. On every frame,
 * Render rebuilds the outline in pixels around the tip and fills it with the falling paint. It
 * also caches the outline points so IsPointOverLine can test whether a pixel falls inside the same
 * polygon. The constructor already marks drawing as ended, so one coordinate is enough and mouse
 * movement is ignored.
 */
using JalbeDex.ApplicationCore.Primitives.Enums.Chart;
using JalbeDex.Presentation.Controls.Chart.ChartBase;
using JalbeDex.Presentation.Controls.Chart.Extensions;
using JalbeDex.Presentation.Controls.CommonWpfPlot.Utilities;
using ScottPlot;
using SkiaSharp;

namespace JalbeDex.Presentation.Controls.Chart.DrawingPlottables;

/// <summary>
/// Маркер вниз.
/// </summary>
public class DownArrow : AbstractDrawingPlottable
{
    #region private fields

    /// <summary>
    /// Reused path that is cleared with Reset on each render instead of being reallocated.
    /// </summary>
    private readonly SKPath _arrowPath = new();

    /// <summary>
    /// This holds the six outline points without the tip, and the hit test uses them with the tip
    /// in outline order.
    /// </summary>
    private readonly SKPoint[] _arrowPoints = new SKPoint[6];

    #endregion

    #region ctor

    /// <summary>
    /// Конструктор класса "DownArrow".
    /// </summary>
    /// <param name="position">Координаты маркера.</param>
    /// <param name="chartPalette">Цветовая тема элементов рисования.</param>
    /// <param name="guid">Идентификатор элемента.</param>
    public DownArrow(Coordinates position, ChartBase.ChartPalette chartPalette, Guid guid) : base(chartPalette)
    {
        // A single point, the arrow tip.
        Points = new() { new(position) };
        DrawingState = DrawingState.DrawingEnded;
        Id = guid;
        DrawingElementType = DrawElementType.DownArrow;
    }

    /// <summary>
    /// Пустой конструктор класса "DownArrow".
    /// </summary>
    public DownArrow() { }

    #endregion

    #region overrides

    /// <summary>
    /// Рендер.
    /// </summary>
    /// <param name="rp">Объект пакета рендера.</param>
    public override void Render(RenderPack rp)
    {
        Points[0].Pixel = Axes.GetSkPoint(Points[0].Coordinates);

        // Offsets from tip P: with P = (100, 100) the points are (80, 80), (120, 80), (90, 80),
        // (90, 60), (110, 80) and (110, 60). This gives a 40-pixel-wide head from Y 80 down to the
        // tip and a 20-pixel-wide shaft from Y 60 to 80; Skia's Y grows downward, so the tip is
        // lowest.
        _arrowPoints[0] = Points[0].Pixel;
        _arrowPoints[0].X -= 20;
        _arrowPoints[0].Y -= 20;

        _arrowPoints[1] = _arrowPoints[0];
        _arrowPoints[1].X = Points[0].Pixel.X + 20;

        _arrowPoints[2] = _arrowPoints[0];
        _arrowPoints[2].X += 10;

        _arrowPoints[3] = _arrowPoints[2];
        _arrowPoints[3].Y -= 20;

        _arrowPoints[4] = _arrowPoints[1];
        _arrowPoints[4].X -= 10;

        _arrowPoints[5] = _arrowPoints[4];
        _arrowPoints[5].Y -= 20;

        // Reset drops the previous frame's outline; without it, AddPoly would append another copy
        // to the path.
        _arrowPath.Reset();

        // Closed polygon order: tip, left head corner, shaft left base, shaft left top, shaft
        // right top, shaft right base, right head corner, then back to the tip.
        _arrowPath.AddPoly([Points[0].Pixel, _arrowPoints[0], _arrowPoints[2], _arrowPoints[3],
                _arrowPoints[5], _arrowPoints[4], _arrowPoints[1], Points[0].Pixel],
            true);

        using (SKPaint bailMarkerPaint = CreateResolvedPaint(Palette.PaintFalling))
        {
            rp.Canvas.DrawPath(_arrowPath, bailMarkerPaint);
        }

        // The handle is shown only while hovered and when the palette's marker size is positive.
        if (Palette.MarkerStyle.Size > 0 && IsMouseOver)
        {
            using SKPaint linePaint = CreateResolvedPaint(Palette.PaintLine);
            rp.DrawMarker(linePaint, Palette.PaintMarker, Points[0].Pixel);
        }

        // Rendering forces the ended state, so a later AddCoordinate has no effect.
        DrawingState = DrawingState.DrawingEnded;
    }

    /// <inheritdoc/>
    public override DrawingState AddCoordinate(Coordinates coordinate)
    {
        // Only an object still in the Drawing state moves its tip here; objects built with the
        // positioned constructor are already ended.
        if (DrawingState == DrawingState.Drawing)
        {
            Points[0].Coordinates = coordinate;
            DrawingState = DrawingState.DrawingEnded;
        }

        return DrawingState;
    }

    /// <inheritdoc/>
    public override void ChangeCurrentCoordinate(Coordinates coordinate) { }

    /// <inheritdoc/>
    public override bool IsPointOverLine(SKPoint point) => point.IsInPolygon(new[] { Points[0].Pixel,
        _arrowPoints[0], _arrowPoints[2], _arrowPoints[3], _arrowPoints[5], _arrowPoints[4], _arrowPoints[1] });

    #endregion
}
