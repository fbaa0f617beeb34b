/*
 * Curve draws a smooth line from a start point to an end point, bent through a control point that
 * the code places rather than the user. The constructor creates all three points, the third empty.
 * Each move while drawing sets the end point and recomputes the control point from the two ends,
 * and the next AddCoordinate ends drawing. Render caches the interpolated pixels that
 * IsPointOverLine tests.
 */
using JalbeDex.ApplicationCore.Primitives.Enums.Chart;
using JalbeDex.ApplicationCore.Primitives.Models.Chart;
using JalbeDex.Presentation.Controls.Chart.Extensions;
using ScottPlot;
using SkiaSharp;
using System;

namespace JalbeDex.Presentation.Controls.Chart.DrawingPlottables;

public class Curve : AbstractDrawingPlottable
{
	/// <summary>
	/// Null until the first Render, which fills it because this constructor always adds three
	/// points.
	/// </summary>
	private SKPoint[] interpolatedPixels;

	public Curve(Coordinates startCoordinate, Coordinates endCoordinate, ChartBase.ChartPalette chartPalette, Guid guid)
		: base(chartPalette)
	{
		base.Points.Add(new PixelCoordinates(startCoordinate));
		base.Points.Add(new PixelCoordinates(endCoordinate));
		// Placeholder control point, filled in by the first ChangeCurrentCoordinate; until then it
		// holds a default PixelCoordinates.
		base.Points.Add(new PixelCoordinates());
		base.Id = guid;
		base.DrawingElementType = DrawElementType.Curve;
	}

	public Curve()
	{
	}

	public override void Render(RenderPack rp)
	{
		Points[0].Pixel = Axes.GetSkPoint(Points[0].Coordinates);
		Points[1].Pixel = Axes.GetSkPoint(Points[1].Coordinates);
		using SKPaint paint = CreateResolvedPaint(base.Palette.PaintLine);
		// Unlike Arc, no straight chord is drawn here, only the curve.
		if (base.Points.Count == 3)
		{
			Points[2].Pixel = Axes.GetSkPoint(Points[2].Coordinates);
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
		// The state is set before the end point; ChangeCurrentCoordinate changes nothing after
		// drawing, so the control point stays where the last move put it.
		if (base.DrawingState == DrawingState.Drawing)
		{
			base.DrawingState = DrawingState.DrawingEnded;
			Points[1].Coordinates = coordinate;
		}
		return base.DrawingState;
	}

	public override void ChangeCurrentCoordinate(Coordinates coordinate)
	{
		if (base.DrawingState != DrawingState.Drawing)
		{
			return;
		}
		Points[1].Coordinates = coordinate;
		Coordinates centerBetween = DrawingExtensions.GetCenterBetween(Points[0].Coordinates, Points[1].Coordinates);
		// Offsets the midpoint in Y by one hundredth of the X span. For example, if
		// GetCenterBetween returns Y 15 and the end's X exceeds the start's by 200, the control Y
		// becomes 13. An end to the left of the start pushes it the other way.
		centerBetween.Y -= (Points[1].Coordinates.X - Points[0].Coordinates.X) / 100.0;
		Points[2].Coordinates = centerBetween;
	}

	public override bool IsPointOverLine(SKPoint point)
	{
		if (base.Points.Count != 3)
		{
			return false;
		}
		// Only the curve is tested, with a 2-pixel tolerance, tighter than the 4 pixels other
		// shapes use.
		return point.IsOverLines(this.interpolatedPixels, 2f);
	}
}
