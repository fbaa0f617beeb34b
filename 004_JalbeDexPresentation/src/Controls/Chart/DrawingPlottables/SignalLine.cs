/*
 * Draws a horizontal signal line at one price across the full figure width, in a different paint
 * once triggered, plus an optional price label in the right margin. It is created already
 * finished, and Render sets the finished state again on each call. Render stores the line's pixel
 * ends for hit testing. RenderLast draws the label in a later pass, only when the configuration
 * enables price levels for drawings.
 */
using JalbeDex.ApplicationCore.Configurations.Chart;
using JalbeDex.ApplicationCore.Primitives.Enums.Chart;
using JalbeDex.ApplicationCore.Primitives.Interfaces.Chart;
using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using JalbeDex.ApplicationCore.Primitives.Models.Drawings;
using JalbeDex.Presentation.Controls.Chart.ChartBase;
using JalbeDex.Presentation.Controls.Chart.Extensions;
using JalbeDex.Presentation.Controls.CommonWpfPlot.Utilities;
using ScottPlot;
using SkiaSharp;
using System;
using System.Diagnostics;

namespace JalbeDex.Presentation.Controls.Chart.DrawingPlottables;


[DebuggerDisplay("{GetType()}")]
public class SignalLine : AbstractDrawingPlottable, IDrawingLevelPlottable, IRenderLast
{
    /// <summary>
    /// Backing field exposed through Level.
    /// </summary>
    private GenericLevel _level;

    public SignalLine(Coordinates startCoordinate, ChartPalette palette, ChartGenericConfiguration chartGenericConfiguration, int precision, bool isTriggered, Guid guid)
        : base(palette, chartGenericConfiguration, precision)
    {
        Points.Add(new(startCoordinate));
        Id = guid;
        DrawingElementType = DrawElementType.SignalLine;
        DrawingState = DrawingState.DrawingEnded;
        IsTriggered = isTriggered;
    }

    public SignalLine() { }

    /// <summary>
    /// Pixel ends of the line from the last render, read by IsPointOverLine.
    /// </summary>
    SKPoint _point1, _point2;
    public override void Render(RenderPack rp)
    {
        DrawingState = DrawingState.DrawingEnded;

        Points[0].Pixel = Axes.GetSkPoint(Points[0].Coordinates);
        // The line spans X from 0 to the figure width at the point's pixel height.
        _point1 = new(0, Points[0].Pixel.Y);
        _point2 = new(rp.FigureRect.Width, Points[0].Pixel.Y);

        using (var paintLine = CreateResolvedPaint(!IsTriggered ? Palette.PaintSignalLine : Palette.PaintTriggeredSignalLine))
        {
            rp.Canvas.DrawLine(_point1, _point2, paintLine);

            if (Palette.MarkerStyle.Size > 0 && IsMouseOver)
            {
                rp.DrawMarker(paintLine, Palette.PaintMarker, Points[0].Pixel);
            }
        }
    }

    public void RenderLast(RenderPack rp)
    {
        if (ChartConfiguration.IsPriceLevelEnabledForDrawings)
        {
            DrawPriceLabelOnMargin(rp, Axes, Points[0].Coordinates.Y, Palette);
        }
    }

    /// <summary>
    /// Builds a label box centred on the price's pixel row. The box starts 12 pixels inside the
    /// data area and runs 8 pixels past the canvas clip edge. A box too wide for that span grows to
    /// the left first, no further than 8 pixels from the data area's left, and then to the right.
    /// </summary>
    private void DrawPriceLabelOnMargin(RenderPack rp, IAxes axes, double price, ChartPalette palette)
    {
        var dataRect = rp.DataRect;
        var clipBounds = rp.Canvas.DeviceClipBounds;

        var rightMarginPixels = new SKRect(dataRect.Right, dataRect.Top, clipBounds.Right, dataRect.Bottom);
        // Nothing is drawn when the margin is at most 1 pixel wide or the price lies above or
        // below it.
        if (rightMarginPixels.Width <= 1)
        {
            return;
        }

        var y = (float)axes.GetPixelY(price);
        if (y < rightMarginPixels.Top || y > rightMarginPixels.Bottom)
        {
            return;
        }

        var text = $"{Math.Round(price, Precision).ToChartDisplayString(ChartConfiguration.PrecisionShortenFromEnabled, ChartConfiguration.PrecisionShortenFrom)}";
        var paintText = palette.PaintSignalLabelText;
        var textSize = RendererUtilities.Measure(paintText, text);

        var boxHeight = textSize.Height + 8f;
        var boxTop = y - boxHeight / 2f;
        var boxBottom = y + boxHeight / 2f;

        // With a margin starting at 500 and a clip right of 560, the span runs from 488 to 568,
        // which is 80 wide. Text 90 wide needs 104, so the extra 24 moves the left edge to 464
        // when the data area starts at 0.
        var points4RelativeToDataMargin = rightMarginPixels.Left - 12;
        var points4MarginEdge = clipBounds.Right + 8f;

        var baseBoxRight = points4MarginEdge;
        var marginSpace = baseBoxRight - points4RelativeToDataMargin;

        // 6 pixels of padding before the text and 8 after it.
        var boxWidth = 6 + textSize.Width + 8;
        var boxLeft = points4RelativeToDataMargin;
        var boxRight = baseBoxRight;

        if (boxWidth > marginSpace)
        {
            var extraWidth = boxWidth - marginSpace;

            var boxLeftBound = dataRect.Left + 8;
            var availableLeftShift = Math.Max(0f, points4RelativeToDataMargin - boxLeftBound);

            var shiftLeft = Math.Min(extraWidth, availableLeftShift);
            boxLeft = points4RelativeToDataMargin - shiftLeft;

            var remaining = extraWidth - shiftLeft;
            if (remaining > 0)
            {
                boxRight = baseBoxRight + remaining;
            }
        }

        // These checks keep the right edge at least at the margin edge and the box at least as
        // wide as the text needs, even after the left edge is clamped.
        if (boxRight < points4MarginEdge)
        {
            boxRight = points4MarginEdge;
        }

        if (boxRight - boxLeft < boxWidth)
        {
            boxRight = Math.Max(points4MarginEdge, boxLeft + boxWidth);
        }

        var minVisibleLeft = dataRect.Left + 8;
        if (boxLeft < minVisibleLeft)
        {
            boxLeft = minVisibleLeft;
            boxRight = Math.Max(points4MarginEdge, boxLeft + boxWidth);
        }

        var paintFill = Palette.PaintSignalLineLabel;
        var paintBorder = Palette.PaintSignalLineLabel;
        var rect = new SKRect(boxLeft, boxTop, boxRight, boxBottom);

        rp.Canvas.DrawRoundRect(rect, 2f, 2f, paintFill);
        rp.Canvas.DrawRoundRect(rect, 2f, 2f, paintBorder);

        // Text starts 6 pixels in and is pulled left if it would cross the right padding, but
        // never past 1 pixel inside the box. A baseline at y plus half the text height puts the
        // text roughly level with the price.
        var textX = rect.Left + 6f;
        var textY = y + textSize.Height / 2f;

        var maxTextX = rect.Right - textSize.Width - 8f;
        if (textX > maxTextX)
        {
            textX = Math.Max(rect.Left + 1f, maxTextX);
        }

        rp.Canvas.DrawText(text, new SKPoint(textX, textY), paintText);
    }

    public override DrawingState AddCoordinate(Coordinates coordinate)
    {
        // Since the constructor already finishes the line, this changes the point only if the
        // state was set back to drawing elsewhere.
        if (DrawingState is DrawingState.Drawing)
        {
            Points[0].Coordinates = coordinate;
            DrawingState = DrawingState.DrawingEnded;
        }

        return DrawingState;
    }

    public override bool IsPointOverLine(SKPoint point) =>
        point.IsOverLine(_point1, _point2);

    /// <summary>
    /// Exposes the level field for IDrawingLevelPlottable.
    /// </summary>
    public GenericLevel Level { get => _level; set => _level = value; }
}
