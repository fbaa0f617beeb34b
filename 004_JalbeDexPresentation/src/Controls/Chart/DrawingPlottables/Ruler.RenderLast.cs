using JalbeDex.Presentation.Controls.Chart.Extensions;
using ScottPlot;
using SkiaSharp;
using System;
using System.Globalization;

namespace JalbeDex.Presentation.Controls.Chart.DrawingPlottables;

/// <summary>
/// The ruler's label: price change, its percent, the number of candles and the time between the
/// two points, drawn after every other plottable beside the end point.
/// </summary>
public partial class Ruler
{
    public void RenderLast(RenderPack rp)
    {
        // Without both points or a candle source there is nothing to measure, and no label is
        // drawn.
        if (Points.Count < 2 || _source is null)
            return;

        var start = Points[0].Coordinates;
        var end = Points[1].Coordinates;
        // Measured against the start price and guarded against zero. A change of 5 from 100 gives
        // 5.
        var percent = start.Y == 0 ? 0 : _priceChange / start.Y * 100;
        var barsCount = 0;
        // The bounds are ordered, so a ruler dragged right to left counts the same candles. X
        // values are OLE Automation dates, which is why FromOADate reads them back.
        foreach (var _ in _source.GetRange(Math.Min(start.X, end.X), Math.Max(start.X, end.X)))
            barsCount++;

        var from = DateTime.FromOADate(Math.Min(start.X, end.X));
        var to = DateTime.FromOADate(Math.Max(start.X, end.X));

        // The builder is reused on every frame, so it is emptied first.
        _priceChangeStringBuilder.Clear();
        _priceChangeStringBuilder
            .Append(Math.Round(_priceChange, Precision).ToString(CultureInfo.InvariantCulture))
            .Append(" (").Append(Math.Round(percent, 2).ToString(CultureInfo.InvariantCulture)).Append("%)")
            .Append('\n').Append(barsCount).Append(", ").Append(from.GetDateText(to));
        _priceChangeText = _priceChangeStringBuilder.ToString();

        var background = _isRising ? Palette.PaintRulerBackgroundLong : Palette.PaintRulerBackgroundShort;
        // The label sits 8 px right of the end point: 48 px above it when rising, 8 px below
        // otherwise.
        var labelPoint = new SKPoint(Points[1].Pixel.X + 8, Points[1].Pixel.Y + (_isRising ? -48 : 8));

        rp.DrawRectangleWithText(labelPoint, Palette.PaintRulerText, background, _priceChangeText, 4,
            SKTextAlign.Left, new PixelPadding(6, 6, 4, 4));
    }
}
