/*
 * Converts drawing plottables to and from JSON polymorphically, using a numeric discriminator
 * property that holds the DrawElementType value. Write serializes the runtime subtype, then writes
 * the discriminator first, followed by every other property of that output. Read buffers the whole
 * object, reads the discriminator, finds the concrete class in the static map and deserializes the
 * buffered text as that class with the same options. Both directions take the discriminator name
 * from the same f.ua.걚걮() call.
 */
using System;
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;
using JalbeDex.ApplicationCore.Primitives.Enums.Chart;

namespace JalbeDex.Presentation.Controls.Chart.DrawingPlottables;

public class AbstractDrawingPlottableConverter : JsonConverter<AbstractDrawingPlottable>
{
	/// <summary>
	/// Only Read uses this lookup. An enum value missing here can still be written, but Read then
	/// throws. Some entries map to a class of another name, such as LongLine to PolyLine.
	/// </summary>
	private static readonly Dictionary<DrawElementType, Type> ElementTypes = new Dictionary<DrawElementType, Type>
	{
		{
			DrawElementType.TrendLine,
			typeof(Line)
		},
		{
			DrawElementType.Rectangle,
			typeof(Rectangle)
		},
		{
			DrawElementType.LongLine,
			typeof(PolyLine)
		},
		{
			DrawElementType.Ray,
			typeof(Ray)
		},
		{
			DrawElementType.ExtendedLine,
			typeof(ExtendedLine)
		},
		{
			DrawElementType.TrendAngle,
			typeof(TrendAngle)
		},
		{
			DrawElementType.HorizontalLine,
			typeof(HorizontalLine)
		},
		{
			DrawElementType.SignalLine,
			typeof(SignalLine)
		},
		{
			DrawElementType.SignalTrendLine,
			typeof(SignalTrendLine)
		},
		{
			DrawElementType.HorizontalRay,
			typeof(HorizontalRay)
		},
		{
			DrawElementType.VerticalLine,
			typeof(VerticalLine)
		},
		{
			DrawElementType.ParallelChanel,
			typeof(ParallelChannel)
		},
		{
			DrawElementType.FibRetracement,
			typeof(FibRetracement)
		},
		{
			DrawElementType.Triangle,
			typeof(Triangle)
		},
		{
			DrawElementType.Circle,
			typeof(Circle)
		},
		{
			DrawElementType.UpArrow,
			typeof(UpArrow)
		},
		{
			DrawElementType.DownArrow,
			typeof(DownArrow)
		},
		{
			DrawElementType.Arrow,
			typeof(Arrow)
		},
		{
			DrawElementType.Trajectory,
			typeof(Trajectory)
		},
		{
			DrawElementType.Curve,
			typeof(Curve)
		},
		{
			DrawElementType.Arc,
			typeof(Arc)
		},
		{
			DrawElementType.Ellipse,
			typeof(Ellipse)
		},
		{
			DrawElementType.PriceRange,
			typeof(PriceRange)
		},
		{
			DrawElementType.DateRange,
			typeof(DateRange)
		},
		{
			DrawElementType.DatePriceRange,
			typeof(DatePriceRange)
		},
		{
			DrawElementType.CyclicLines,
			typeof(CyclicLines)
		},
		{
			DrawElementType.HorizontalVolumeProfile,
			typeof(HorizontalVolumeProfile)
		}
	};

	public override AbstractDrawingPlottable Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
	{
		using JsonDocument jsonDocument = JsonDocument.ParseValue(ref reader);
		JsonElement rootElement = jsonDocument.RootElement;
		// The whole object is buffered in a JsonDocument, so the discriminator may appear anywhere
		// among the properties, not only first.
		if (!rootElement.TryGetProperty(f.ua.걚걮(), out var typeProperty))
		{
			throw new JsonException(f.ua.걚걎());
		}
		// GetInt32 throws if the value is not a JSON number that fits in an Int32. Any integer
		// that fits casts to the enum, and unknown values are caught by the lookup below.
		DrawElementType drawElementType = (DrawElementType)typeProperty.GetInt32();
		if (!AbstractDrawingPlottableConverter.ElementTypes.TryGetValue(drawElementType, out var concreteType))
		{
			throw new JsonException($"{f.ua.걚걇()}{drawElementType}");
		}
		// Passing the concrete type rather than AbstractDrawingPlottable keeps this converter from
		// being chosen again. Its default CanConvert matches only its own type, so it does not
		// recurse.
		return (AbstractDrawingPlottable)JsonSerializer.Deserialize(rootElement.GetRawText(), concreteType, options);
	}

	public override void Write(Utf8JsonWriter writer, AbstractDrawingPlottable value, JsonSerializerOptions options)
	{
		// Serializing by value.GetType() captures the subtype's own properties and likewise avoids
		// re-entering this converter.
		JsonElement jsonElement = JsonSerializer.SerializeToElement(value, value.GetType(), options);
		writer.WriteStartObject();
		writer.WriteNumber(f.ua.걚걮(), (int)value.DrawingElementType);
		foreach (JsonProperty item in jsonElement.EnumerateObject())
		{
			// Skips any property that already has the discriminator's name, so the object never
			// holds it twice. The value written above, taken from DrawingElementType, is the one
			// kept.
			if (!item.NameEquals(f.ua.걚걮()))
			{
				item.WriteTo(writer);
			}
		}
		writer.WriteEndObject();
	}
}
