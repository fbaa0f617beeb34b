using System.Text.Json;
using System.Text.Json.Serialization;
using JalbeDex.ApplicationCore.Primitives.Enums.Chart;

namespace JalbeDex.ApplicationCore.Primitives.Models.LocalIntegrationServer;

public sealed class LinkingTypeNullableJsonConverter : JsonConverter<LinkType?>
{
    /// <summary>
    /// Any token other than null, number or string, such as an object or array, fails the whole
    /// deserialization with a JsonException.
    /// </summary>
    public override LinkType? Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
    {
        switch (reader.TokenType)
        {
            case JsonTokenType.Null:
                return null;

            case JsonTokenType.Number:
                // The integer is cast without checking it is defined, so an undeclared value like
                // 99 passes through as LinkType 99.
                return (LinkType)reader.GetInt32();

            case JsonTokenType.String:
                var raw = reader.GetString();
                return Parse(raw);

            default:
                throw new JsonException("Unsupported LinkingType json token.");
        }
    }

    public override void Write(Utf8JsonWriter writer, LinkType? value, JsonSerializerOptions options)
    {
        if (value is null)
        {
            writer.WriteNullValue();
            return;
        }

        writer.WriteNumberValue((int)value.Value);
    }

    private static LinkType? Parse(string? raw)
    {
        // Empty or whitespace-only strings mean no linking type rather than an error.
        if (string.IsNullOrWhiteSpace(raw))
            return null;

        // Only non-negative numeric strings take this path; "-1" falls through to Enum.TryParse,
        // which still accepts it as a number.
        if (int.TryParse(raw, out var asInt) && asInt >= 0)
            return (LinkType)asInt;

        // An unknown name fails the deserialization with a JsonException, as other malformed input does.
        if (!Enum.TryParse<LinkType>(raw, ignoreCase: true, out var linkType))
            throw new JsonException($"Unknown linking type '{raw}'.");
        return linkType;
    }
}
