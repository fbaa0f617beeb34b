/*
 * Draws a ray that starts at the first point, passes through the second and runs on to the edge of
 * the figure. Each Render converts both points to pixels and asks the figure rectangle for the far
 * end, which it stores in the third point for drawing and hit testing. Drawing ends on the first
 * AddCoordinate call made while in progress.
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
    public class Ray : AbstractDrawingPlottable
    {
        public Ray(Coordinates startCoordinate, Coordinates endCoordinate, ChartPalette palette, Guid guid)
            : base(palette)
        {
            Points.Add(new(startCoordinate));
            Points.Add(new(endCoordinate));
            // Third slot carries only the computed far end, in pixels.
            Points.Add(new());
            Id = guid;
            DrawingElementType = DrawElementType.Ray;
        }

        public Ray() { }

        public override void Render(RenderPack rp)
        {
            // Converting coordinates to pixels for current axes limits (view)
            Points[0].Pixel = Axes.GetSkPoint(Points[0].Coordinates);
            Points[1].Pixel = Axes.GetSkPoint(Points[1].Coordinates);
            // When no far end is returned, an X of -1 marks that case, and the line and the second
            // marker are skipped.
            Points[2].Pixel = rp.FigureRect.GetLastSKPoint(Points[0].Pixel, Points[1].Pixel) ?? new SKPoint(-1, 0);

            using (var paint = CreateResolvedPaint(Palette.PaintLine))
            {
                if (Points[2].Pixel.X != -1)
                {
                    rp.Canvas.DrawLine(Points[0].Pixel, Points[2].Pixel, paint);
                }

                if (Palette.MarkerStyle.Size > 0 && IsMouseOver)
                {
                    rp.DrawMarker(paint, Palette.PaintMarker, Points[0].Pixel);

                    if (Points[2].Pixel.X != -1)
                    {
                        rp.DrawMarker(paint, Palette.PaintMarker, Points[1].Pixel);
                    }
                }
            }
        }

        public override DrawingState AddCoordinate(Coordinates coordinate)
        {
            if (DrawingState is DrawingState.Drawing)
            {
                DrawingState = DrawingState.DrawingEnded;
                // Until this click, ChangeCurrentCoordinate keeps moving the direction point with
                // the cursor.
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
        /// Uses the start and the far end from the last render, so the whole visible ray counts,
        /// not only the part between the two points.
        /// </summary>
        public override bool IsPointOverLine(SKPoint pixel) =>
            pixel.IsOverLine(Points[0].Pixel, Points[2].Pixel);
    }
}
