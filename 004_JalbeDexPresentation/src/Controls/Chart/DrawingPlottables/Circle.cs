/*
 * Circle is drawn around Points[0], with its size set by Points[1], an edge point the user drags.
 * While the state is Drawing, moves set that edge point, and the next AddCoordinate fixes it and
 * ends drawing.
 */
using JalbeDex.ApplicationCore.Primitives.Enums.Chart;
using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using JalbeDex.Presentation.Controls.Chart.Extensions;
using ScottPlot;
using SkiaSharp;
using System;

namespace JalbeDex.Presentation.Controls.Chart.DrawingPlottables;

public class Circle : AbstractDrawingPlottable
{
	public Circle(Coordinates centerCoordinate, Coordinates radiusCoordinate, ChartBase.ChartPalette chartPalette, Guid guid)
		: base(chartPalette)
	{
		base.Points.Add(new PixelCoordinates(centerCoordinate));
		base.Points.Add(new PixelCoordinates(radiusCoordinate));
		base.Id = guid;
		base.DrawingElementType = DrawElementType.Circle;
	}

	public Circle()
	{
	}

	public override void Render(RenderPack rp)
	{
		// Pixels here come from GetPixel converted with ToSKPoint, rather than from the GetSkPoint
		// helper the other shapes use.
		Points[0].Pixel = Axes.GetPixel(Points[0].Coordinates).ToSKPoint();
		Points[1].Pixel = Axes.GetPixel(Points[1].Coordinates).ToSKPoint();
		// The value GetLineWidth gives for the centre and edge pixels is used as the radius. It is
		// recomputed from the current pixels on each render.
		float lineWidth = DrawingExtensions.GetLineWidth(Points[0].Pixel, Points[1].Pixel);
		using SKPaint paint = CreateResolvedPaint(base.Palette.PaintLine);
		rp.Canvas.DrawCircle(Points[0].Pixel, lineWidth, paint);
		if (base.Palette.MarkerStyle.Size > 0f && base.IsMouseOver)
		{
			rp.DrawMarker(paint, base.Palette.PaintMarker, Points[0].Pixel, 5f);
			rp.DrawMarker(paint, base.Palette.PaintMarker, Points[1].Pixel, 5f);
		}
	}

	public override DrawingState AddCoordinate(Coordinates coordinate)
	{
		if (base.DrawingState == DrawingState.Drawing)
		{
			Points[1].Coordinates = coordinate;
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
		// A point is a hit when it is within 20 pixels of the outline (as IsOverCircle judges) or
		// of the centre. This means the shape can also be grabbed at its middle.
		return point.IsOverCircle(Points[0].Pixel, Points[1].Pixel, 20f) || point.IsNear(Points[0].Pixel, 20f);
	}
}
