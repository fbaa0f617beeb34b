using ScottPlot;
using SkiaSharp;
using System.Text.Json.Serialization;

namespace JalbeDex.ApplicationCore.Primitives.Models.Chart;

/// <summary>
/// Represents a pair of graphical and axis coordinates, providing both the pixel position and the corresponding axis location.
/// </summary>
public class PixelCoordinates
{
	/// <summary>
	/// Not serialized, so after a JSON round trip Pixel is empty and must be recomputed from
	/// Coordinates.
	/// </summary>
	[JsonIgnore] public SKPoint Pixel { get; set; }
	public Coordinates Coordinates { get; set; }

	public PixelCoordinates(SKPoint pixel, Coordinates coordinates)
	{
		Pixel = pixel;
		Coordinates = coordinates;
	}

	/// <summary>
	/// Starts at SKPoint.Empty and the axis origin.
	/// </summary>
	public PixelCoordinates()
	{
		Pixel = SKPoint.Empty;
		Coordinates = Coordinates.Origin;
	}

	/// <summary>
	/// Used by System.Text.Json, which can only restore the axis coordinates.
	/// </summary>
	[JsonConstructor]
	public PixelCoordinates(Coordinates coordinates)
	{
		Pixel = SKPoint.Empty;
		Coordinates = coordinates;
	}
}
