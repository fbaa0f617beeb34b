/*
 * Arc is a three-point drawing: a straight chord between a start and an end point, plus a curve
 * from the start through a third, control point to the end. While only two points exist, moves set
 * the end point and the first click adds the third point. After that, moves set the control point
 * and the next click ends drawing. Render converts coordinates to pixels and caches the
 * interpolated curve, which IsPointOverLine then tests.
 */
using JalbeDex.ApplicationCore.Primitives.Enums.Chart;
using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using JalbeDex.Presentation.Controls.Chart.Extensions;
using ScottPlot;
using SkiaSharp;
using System;

namespace JalbeDex.Presentation.Controls.Chart.DrawingPlottables;

public class Arc : AbstractDrawingPlottable
{
	/// <summary>
	/// Starts empty, so hit testing before a three-point Render checks only the chord. A zero
	/// length gives step 0, and the loop condition 0 &lt; -1 is false at once.
	/// </summary>
	private SKPoint[] interpolatedPixels = Array.Empty<SKPoint>();

	public Arc(Coordinates startCoordinate, Coordinates endCoordinate, ChartBase.ChartPalette chartPalette, Guid guid)
		: base(chartPalette)
	{
		base.Points.Add(new PixelCoordinates(startCoordinate));
		base.Points.Add(new PixelCoordinates(endCoordinate));
		base.Id = guid;
		base.DrawingElementType = DrawElementType.Arc;
	}

	public Arc()
	{
	}

	public override void Render(RenderPack rp)
	{
		Points[0].Pixel = Axes.GetSkPoint(Points[0].Coordinates);
		Points[1].Pixel = Axes.GetSkPoint(Points[1].Coordinates);
		using SKPaint paint = CreateResolvedPaint(base.Palette.PaintLine);
		rp.Canvas.DrawLine(Points[0].Pixel, Points[1].Pixel, paint);
		if (base.Points.Count == 3)
		{
			Points[2].Pixel = Axes.GetSkPoint(Points[2].Coordinates);
			// The control point sits in the middle of the array, so the curve runs from Points[0]
			// through Points[2] to Points[1].
			this.interpolatedPixels = DrawingExtensions.Cubic.InterpolatePixels(new SKPoint[3] { Points[0].Pixel, Points[2].Pixel, Points[1].Pixel }, 50);
			rp.DrawLines(paint, this.interpolatedPixels);
			if (base.Palette.MarkerStyle.Size > 0f && base.IsMouseOver)
			{
				rp.DrawMarker(paint, base.Palette.PaintMarker, Points[2].Pixel, 5f);
			}
		}
		if (base.Palette.MarkerStyle.Size > 0f && base.IsMouseOver)
		{
			rp.DrawMarker(paint, base.Palette.PaintMarker, Points[0].Pixel, 5f);
			rp.DrawMarker(paint, base.Palette.PaintMarker, Points[1].Pixel, 5f);
		}
	}

	public override DrawingState AddCoordinate(Coordinates coordinate)
	{
		if (base.DrawingState == DrawingState.Drawing && base.Points.Count == 2)
		{
			Points[1].Coordinates = coordinate;
			// The new third point starts at the end coordinate; later moves bend the curve away
			// from it.
			base.Points.Add(new PixelCoordinates(coordinate));
		}
		else
		{
			Points[2].Coordinates = coordinate;
			base.DrawingState = DrawingState.DrawingEnded;
		}
		return base.DrawingState;
	}

	public override void ChangeCurrentCoordinate(Coordinates coordinate)
	{
		if (base.DrawingState == DrawingState.Drawing && base.Points.Count == 2)
		{
			Points[1].Coordinates = coordinate;
		}
		else if (base.DrawingState == DrawingState.Drawing)
		{
			Points[2].Coordinates = coordinate;
		}
	}

	public override bool IsPointOverLine(SKPoint point)
	{
		bool isOverCurve = false;
		// Tests only every step-th segment, each against the next sample. For example, 50 samples
		// give step 5 and segments starting at 0, 5, ..., 45.
		int step = this.interpolatedPixels.Length / 10;
		for (int i = 0; i < this.interpolatedPixels.Length - 1; i += step)
		{
			isOverCurve = point.IsOverLine(this.interpolatedPixels[i], this.interpolatedPixels[i + 1], 4f);
			if (isOverCurve)
			{
				break;
			}
		}
		// The chord counts too, so a point within 4 pixels of either the straight line or a
		// sampled curve segment is a hit.
		return (point.IsOverLine(Points[0].Pixel, Points[1].Pixel, 4f) || isOverCurve) ? true : false;
	}
}
