/*
 * Measures the price change between two chart points. It draws horizontal lines at both prices and
 * an arrow between their centers, then adds a label with the absolute and percentage change,
 * coloured by direction. Only the first two of its four points come from input; Render derives
 * pixel corners for the other two on every frame and stores the center line's ends for hit
 * testing. Drawing ends on the first AddCoordinate call made while in progress.
 */
using JalbeDex.ApplicationCore.Primitives.Enums.Chart;
using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using JalbeDex.Presentation.Controls.Chart.ChartBase;
using JalbeDex.Presentation.Controls.Chart.Extensions;
using JalbeDex.Presentation.Controls.CommonWpfPlot.Utilities;
using ScottPlot;
using SkiaSharp;
using System;
using System.Diagnostics;
using System.Text;

namespace JalbeDex.Presentation.Controls.Chart.DrawingPlottables
{
    [DebuggerDisplay("{GetType()}")]
    public class PriceRange : AbstractDrawingPlottable
    {
        /// <summary>
        /// Centers of the end and start lines from the last render, used by IsPointOverLine.
        /// </summary>
        private SKPoint _endLineCenter;
        private SKPoint _startLineCenter;

        public PriceRange(Coordinates point1, Coordinates point2, ChartPalette palette, Guid guid)
            : base(palette)
        {
            Points.Add(new(point1));
            Points.Add(new(point2));
            // Slots 2 and 3 never get coordinates; Render fills only their pixels.
            Points.Add(new());
            Points.Add(new());
            Id = guid;
            DrawingElementType = DrawElementType.PriceRange;
        }
        public PriceRange() { }

        public override void Render(RenderPack rp)
        {
            // Converting coordinates to pixels for current axes limits (view)
            Points[0].Pixel = Axes.GetSkPoint(Points[0].Coordinates);
            Points[1].Pixel = Axes.GetSkPoint(Points[1].Coordinates);

            using (var paint = CreateResolvedPaint(Palette.PaintLine))
            {
                // Corner at point 1's X and point 0's height, so the start line runs horizontally
                // from point 0 to point 1's column; index 3 mirrors this at point 1's height.
                Points[2].Pixel = Points[1].Pixel with { Y = Points[0].Pixel.Y };
                rp.Canvas.DrawLine(Points[0].Pixel, Points[2].Pixel, paint);

                Points[3].Pixel = Points[0].Pixel with { Y = Points[1].Pixel.Y };
                rp.Canvas.DrawLine(Points[1].Pixel, Points[3].Pixel, paint);

                _endLineCenter = Points[1].Pixel.GetCenterBetween(Points[3].Pixel);
                _startLineCenter = Points[0].Pixel.GetCenterBetween(Points[2].Pixel);

                // Arrow head aimed at the end center, built from a 30 degree angle converted to
                // radians and a length of 20.
                var arrowPoints = _startLineCenter.GetArrowPoints(_endLineCenter, 30.0f * float.Pi / 180.0f, 20);

                rp.Canvas.DrawLine(_startLineCenter, _endLineCenter, paint);

                // The head is drawn only when the two centers are more than 40 pixels apart
                // vertically.
                if (float.Abs(_startLineCenter.Y - _endLineCenter.Y) > 40)   // bigger than spacing
                {
                    rp.Canvas.DrawLine(arrowPoints[0], _endLineCenter, paint);
                    rp.Canvas.DrawLine(_endLineCenter, arrowPoints[1], paint);
                }

                if (Palette.MarkerStyle.Size > 0 && IsMouseOver)
                {
                    rp.DrawMarker(paint, Palette.PaintMarker, Points[0].Pixel);
                    rp.DrawMarker(paint, Palette.PaintMarker, Points[1].Pixel);
                }
            }

            // Prices are read back from the pixel rows: y1 is the end height and y2 the start
            // height. A start at 100 and an end at 105 give a difference of 5 and a percentage of
            // 5, shown as the quantity text followed by " (5%)".
            var y1 = Axes.GetCoordinateY(Points[3].Pixel.Y);
            var y2 = Axes.GetCoordinateY(Points[2].Pixel.Y);

            var difference = y1 - y2;
            // If y2 is zero, this division gives infinity or NaN.
            var percentageDifference = double.Round(difference / y2 * 100, 2);

            var textBuilder = new StringBuilder().Append(PlotUtilities.GetQuantityText(Convert.ToDecimal(Math.Round(difference, 4)), true)).Append(" (").Append(percentageDifference).Append("%)");
            var text = textBuilder.ToString();

            // Direction picks the label background and moves the text padding 30 pixels one way or
            // the other.
            var isRising = y1 > y2;

            // The label box spans the end line, from point 1 to its mirrored corner.
            rp.DrawRectangleWithText(
                startPoint: Points[1].Pixel,
                endPoint: Points[3].Pixel,
                textPaint: Palette.PaintText,
                backgroundPaint: isRising ? Palette.PaintRising : Palette.PaintFalling,
                borderColor: Palette.PaintBorder,
                text: text,
                radius: 5.0f,
                horizontalTextAlignment: SKTextAlign.Center,
                textPadding: isRising ? new(0, 0, -30.0f, 0) : new(0, 0, 30.0f, 0));
        }

        public override DrawingState AddCoordinate(Coordinates coordinate)
        {
            // A single click after the start finishes the range by fixing point 1.
            if (DrawingState is DrawingState.Drawing)
            {
                DrawingState = DrawingState.DrawingEnded;
                Points[1].Coordinates = coordinate;
            }
            return DrawingState;
        }

        public override void ChangeCurrentCoordinate(Coordinates coordinate)
        {
            if (DrawingState is DrawingState.Drawing)
            {
                Points[1].Coordinates = coordinate;
            }
        }

        /// <summary>
        /// Tests the cached pixels of both horizontal lines and the center line from the last
        /// render.
        /// </summary>
        public override bool IsPointOverLine(SKPoint pixel) =>
            pixel.IsOverLine(Points[1].Pixel, Points[3].Pixel) ||
            pixel.IsOverLine(Points[0].Pixel, Points[2].Pixel) ||
            pixel.IsOverLine(_endLineCenter, _startLineCenter);
    }
}
