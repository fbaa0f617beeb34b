/*
 * CyclicLines draws a vertical line at the start point and repeats it at equal pixel steps. The
 * step is the horizontal distance to the end point, and the lines continue toward the figure edge
 * on that side. Moves drag the end point while drawing, and the next AddCoordinate fixes it and
 * ends drawing.
 */
using JalbeDex.ApplicationCore.Primitives.Enums.Chart;
using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using JalbeDex.Presentation.Controls.Chart.Extensions;
using ScottPlot;
using SkiaSharp;
using System;

namespace JalbeDex.Presentation.Controls.Chart.DrawingPlottables;

public class CyclicLines : AbstractDrawingPlottable
{
	public CyclicLines(Coordinates startCoordinate, Coordinates endCoordinate, ChartBase.ChartPalette chartPalette, Guid guid)
		: base(chartPalette)
	{
		base.Points.Add(new PixelCoordinates(startCoordinate));
		base.Points.Add(new PixelCoordinates(endCoordinate));
		base.Id = guid;
		base.DrawingElementType = DrawElementType.CyclicLines;
	}

	public CyclicLines()
	{
	}

	public override void Render(RenderPack rp)
	{
		Points[0].Pixel = Axes.GetSkPoint(Points[0].Coordinates);
		Points[1].Pixel = Axes.GetSkPoint(Points[1].Coordinates);
		// Negative when the end lies left of the start, which makes the lines run leftward.
		float spacing = Points[1].Pixel.X - Points[0].Pixel.X;
		// Counts steps from the end point to the figure edge it faces. When the end is right of
		// the start, it uses the remaining width. Otherwise it uses the end's X, which divided by
		// a negative spacing gives a negative count.
		float spacingsToEdge = ((!(Points[1].Pixel.X > Points[0].Pixel.X)) ? Points[1].Pixel.X : (rp.FigureRect.Width - Points[1].Pixel.X)) / spacing;
		// Rounds away from zero, so a partial step still gets a line; for example, 4.2 becomes 5
		// and -4.2 becomes -5.
		float roundedSpacings = ((spacingsToEdge < 0f) ? float.Round(spacingsToEdge, MidpointRounding.ToNegativeInfinity) : float.Round(spacingsToEdge, MidpointRounding.ToPositiveInfinity));
		// Zero spacing makes the division above yield infinity or NaN, so the count is pinned to
		// one repeat.
		float repeatCount = ((spacing == 0f) ? 1f : float.Abs(roundedSpacings));
		float bottom = rp.FigureRect.Bottom;
		float top = rp.FigureRect.Top;
		SKPoint p = new SKPoint(Points[0].Pixel.X, bottom);
		SKPoint p2 = new SKPoint(Points[0].Pixel.X, top);
		using SKPaint paint = CreateResolvedPaint(base.Palette.PaintLine);
		rp.Canvas.DrawLine(Points[0].Pixel.X, bottom, Points[0].Pixel.X, top, paint);
		rp.Canvas.DrawLine(Points[0].Pixel, Points[1].Pixel, paint);
		// Draws repeatCount + 1 lines starting at the start X, the first on top of the line drawn
		// above. With start 100, end 150 and width 400, spacing 50 gives 5 steps and lines at 100
		// through 350.
		for (int i = 0; i < repeatCount + 1f; i++)
		{
			rp.Canvas.DrawLine(p, p2, paint);
			p.X += spacing;
			p2.X += spacing;
		}
		// Here the markers depend only on hover, not on the palette marker size.
		if (IsMouseOver)
		{
			rp.DrawMarker(paint, base.Palette.PaintMarker, Points[0].Pixel, 5f);
			rp.DrawMarker(paint, base.Palette.PaintMarker, Points[1].Pixel, 5f);
		}
	}

	public override DrawingState AddCoordinate(Coordinates coordinate)
	{
		if (base.DrawingState == DrawingState.Drawing)
		{
			base.DrawingState = DrawingState.DrawingEnded;
			Points[1].Coordinates = coordinate;
		}
		return base.DrawingState;
	}

	public override void ChangeCurrentCoordinate(Coordinates coordinate)
	{
		if (base.DrawingState == DrawingState.Drawing)
		{
			Points[1].Coordinates = coordinate;
		}
	}

	public override bool IsPointOverLine(SKPoint point)
	{
		// Only the connecting segment between the two points is hit-tested, not the vertical
		// lines.
		return point.IsOverLine(Points[0].Pixel, Points[1].Pixel, 4f);
	}
}
