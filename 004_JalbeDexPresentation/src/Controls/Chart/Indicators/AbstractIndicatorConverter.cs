namespace JalbeDex.Presentation.Controls.Chart.Indicators;

using System;
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;
using ApplicationCore.Primitives.Enums.Chart;
using Indicators;

/// <summary>
/// Serializes and deserializes <see cref="AbstractIndicator"/> by custom Type property,
/// using <see cref="IndicatorType"/> as a discriminator, so you can serialize them as <c>AbstractIndicator</c>,
/// without need of casting it to concrete type.
/// </summary>
public class AbstractIndicatorConverter : JsonConverter<AbstractIndicator>
{
    private static readonly Dictionary<IndicatorType, Type> IndicatorTypes = new()
    {
        { IndicatorType.ScalpBoard, typeof(NatrIndicator) },
        { IndicatorType.VolumeProfile, typeof(HorizontalVolume) }
    };

    public override AbstractIndicator Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
    {
        using var doc = JsonDocument.ParseValue(ref reader);
        var root = doc.RootElement;

        // The discriminator is looked up under the same name that Write uses, so the two must stay
        // in step.
        if (!root.TryGetProperty(nameof(AbstractIndicator.IndicatorType), out var typeProperty))
            throw new JsonException("Missing Type discriminator");

        // The discriminator is stored as a plain integer. Renumbering IndicatorType values would
        // change which class saved settings load into.
        var typeValue = (IndicatorType)typeProperty.GetInt32();

        // Only types listed in IndicatorTypes can be loaded. Any other value fails the whole read
        // instead of being skipped.
        if (!IndicatorTypes.TryGetValue(typeValue, out var concreteType))
            throw new JsonException($"Unknown Type value: {typeValue}");

        // The raw text is deserialized again as the concrete type with the same options. The
        // options must not route the concrete type back through this converter, or this call would
        // recurse.
        return (AbstractIndicator)JsonSerializer.Deserialize(root.GetRawText(), concreteType, options)!;
    }

    public override void Write(Utf8JsonWriter writer, AbstractIndicator value, JsonSerializerOptions options)
    {
        var element = JsonSerializer.SerializeToElement(value, value.GetType(), options);

        writer.WriteStartObject();
        // The discriminator is written first, so readers that check the leading property see it
        // before any other data.
        writer.WriteNumber(nameof(AbstractIndicator.IndicatorType), (int)value.IndicatorType);

        foreach (var prop in element.EnumerateObject())
        {
            // The serialized copy already holds the type property, so it is skipped here to avoid
            // writing the key twice.
            if (!prop.NameEquals(nameof(AbstractIndicator.IndicatorType)))
                prop.WriteTo(writer);
        }

        writer.WriteEndObject();
    }
}
