/*
 * Draws a channel of two parallel lines from three clicks: the first two points give a base line
 * and the third sets how far a copy of it is shifted vertically. Points hold data coordinates, and
 * Render turns them into pixels for the current view on every frame. Render also stores the copy's
 * ends, which IsPointOverLine reads, so hit tests follow the last render.
 */
using JalbeDex.ApplicationCore.Primitives.Enums.Chart;
using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using JalbeDex.Presentation.Controls.Chart.ChartBase;
using JalbeDex.Presentation.Controls.Chart.Extensions;
using ScottPlot;
using SkiaSharp;
using System;
using System.Diagnostics;

namespace JalbeDex.Presentation.Controls.Chart.DrawingPlottables
{
    [DebuggerDisplay("{GetType()}")]
    public class ParallelChannel : AbstractDrawingPlottable
    {
        /// <summary>
        /// Pixel ends of the shifted line, recomputed by Render once three points exist and reused
        /// by IsPointOverLine.
        /// </summary>
        private SKPoint _parallelStart;
        private SKPoint _parallelEnd;

        public ParallelChannel(Coordinates startCoordinate, Coordinates firstLineEnd, ChartPalette palette, Guid guid) : base(palette)
        {
            // Index 0 is the base line start and index 1 its end; AddCoordinate appends the third
            // point later.
            Points.Add(new(startCoordinate));
            Points.Add(new(firstLineEnd));
            Id = guid;
            DrawingElementType = DrawElementType.ParallelChanel;
        }

        public ParallelChannel() { }

        public override void Render(RenderPack rp)
        {
            // Converting coordinates to pixels for current axes limits (view)
            Points[0].Pixel = Axes.GetSkPoint(Points[0].Coordinates);
            Points[1].Pixel = Axes.GetSkPoint(Points[1].Coordinates);

            using (var paint = CreateResolvedPaint(Palette.PaintLine))
            {
                rp.Canvas.DrawLine(Points[0].Pixel, Points[1].Pixel, paint);

                if (Points.Count == 3)
                {
                    Points[2].Pixel = Axes.GetSkPoint(Points[2].Coordinates);
                    // Vertical pixel offset from the base line end to the third point. A base end
                    // at Y 200 and a third point at Y 150 give 50, so the copy is drawn 50 pixels
                    // higher and its end lands at the third point's height.
                    var yDistance = (Points[1].Pixel.Y - Axes.GetPixelY(Points[2].Coordinates.Y));

                    _parallelStart =
                    new(Points[0].Pixel.X, Points[0].Pixel.Y - yDistance);

                    _parallelEnd =
                    new(Points[1].Pixel.X, Points[1].Pixel.Y - yDistance);

                    rp.Canvas.DrawLine(_parallelStart, _parallelEnd, paint);
                    // These two lines join the base line and its copy at both ends, closing the
                    // channel.
                    rp.Canvas.DrawLine(_parallelStart, Points[0].Pixel, paint);
                    rp.Canvas.DrawLine(_parallelEnd, Points[1].Pixel, paint);

                    if (Palette.MarkerStyle.Size > 0 && IsMouseOver)
                    {
                        rp.DrawMarker(paint, Palette.PaintMarker, _parallelStart);
                        rp.DrawMarker(paint, Palette.PaintMarker, _parallelEnd);
                    }
                }

                if (Palette.MarkerStyle.Size > 0 && IsMouseOver)
                {
                    rp.DrawMarker(paint, Palette.PaintMarker, Points[0].Pixel);
                    rp.DrawMarker(paint, Palette.PaintMarker, Points[1].Pixel);
                }
            }
        }

        public override DrawingState AddCoordinate(Coordinates coordinate)
        {
            // The first click while drawing fixes the base line end and appends a third point at
            // the same place, which then follows the cursor; the else branch sets the third point
            // and ends drawing.
            if (DrawingState is DrawingState.Drawing && Points.Count == 2)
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

        public override void ChangeCurrentCoordinate(Coordinates coordinate)
        {
            if (DrawingState is not DrawingState.Drawing) return;

            // Moves whichever point is last: the base line end before the third point exists, the
            // offset point after.
            if (Points.Count == 2)
            {
                Points[1].Coordinates = coordinate;
            }
            else
            {
                Points[2].Coordinates = coordinate;
            }
        }

        /// <summary>
        /// No hit until three points exist; the segment from the base end to the third point is
        /// tested too.
        /// </summary>
        public override bool IsPointOverLine(SKPoint point) =>
            Points.Count != 3 ? false :
            point.IsOverLine(Points[0].Pixel, Points[1].Pixel) ||
            point.IsOverLine(Points[1].Pixel, Points[2].Pixel) ||
            point.IsOverLine(_parallelStart, _parallelEnd) ||
            point.IsOverLine(Points[0].Pixel, _parallelStart) ||
            point.IsOverLine(Points[1].Pixel, _parallelEnd);
    }
}
