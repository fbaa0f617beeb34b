/*
 * Arrow is a two-point drawing: a shaft from Points[0] to Points[1] with a two-stroke head at
 * Points[1]. The constructor puts it in the Drawing state, and moves drag the tip. The next
 * AddCoordinate fixes the tip and ends drawing.
 */
using JalbeDex.ApplicationCore.Primitives.Enums.Chart;
using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using JalbeDex.Presentation.Controls.Chart.Extensions;
using ScottPlot;
using SkiaSharp;
using System;

namespace JalbeDex.Presentation.Controls.Chart.DrawingPlottables;

public class Arrow : AbstractDrawingPlottable
{
	public Arrow(Coordinates point1, Coordinates point2, ChartBase.ChartPalette chartPalette, Guid guid)
		: base(chartPalette)
	{
		base.Points.Add(new PixelCoordinates(point1));
		base.Points.Add(new PixelCoordinates(point2));
		base.DrawingState = DrawingState.Drawing;
		base.Id = guid;
		base.DrawingElementType = DrawElementType.Arrow;
	}

	public Arrow()
	{
	}

	public override void Render(RenderPack rp)
	{
		Points[0].Pixel = Axes.GetSkPoint(Points[0].Coordinates);
		Points[1].Pixel = Axes.GetSkPoint(Points[1].Coordinates);
		using SKPaint paint = CreateResolvedPaint(base.Palette.PaintLine);
		rp.Canvas.DrawLine(Points[0].Pixel, Points[1].Pixel, paint);
		// The two head strokes run to the tip from the two points GetArrowPoints derives from the
		// shaft's pixels.
		SKPoint[] arrowPoints = Points[0].Pixel.GetArrowPoints(Points[1].Pixel, 0.52359876f, 25f);
		rp.Canvas.DrawLine(arrowPoints[0], Points[1].Pixel, paint);
		rp.Canvas.DrawLine(arrowPoints[1], Points[1].Pixel, paint);
		// Endpoint markers appear only while hovered and only when the palette marker size is
		// positive.
		if (base.IsMouseOver && base.Palette.MarkerStyle.Size > 0f)
		{
			rp.DrawMarker(paint, base.Palette.PaintMarker, Points[0].Pixel, 5f);
			rp.DrawMarker(paint, base.Palette.PaintMarker, Points[1].Pixel, 5f);
		}
	}

	public override DrawingState AddCoordinate(Coordinates coordinates)
	{
		if (base.DrawingState == DrawingState.Drawing)
		{
			// Once the state has left Drawing, further calls change nothing and just report the
			// state.
			Points[1].Coordinates = coordinates;
			base.DrawingState = DrawingState.DrawingEnded;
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
		// Only the shaft is hit-tested, with 4 pixels of tolerance; the head strokes are not.
		return point.IsOverLine(Points[0].Pixel, Points[1].Pixel, 4f);
	}
}
