/*
 * Turns an AggregatedCurrencyPairKey into one pipe-joined string and back, both as a JSON string
 * value and as a dictionary property name. Read, Write and their property-name versions all go
 * through the same Format and Parse helpers, so values and keys use one format. Parse accepts the
 * older two-segment form without an exchange and fills in Binance. It rejects any other segment
 * count or an enum name it cannot read with a JsonException.
 */
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using JalbeDex.ApplicationCore.Primitives.Records;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace JalbeDex.ApplicationCore.Utilities.JsonConverters;

/// <summary>
/// Converts AggregatedCurrencyPairKey to/from JSON or as dictionary key.
/// Format: "DisplaySymbol|MarketType|ExchangeType" (e.g. "BTC-USDT|Spot|Binance")
/// </summary>
public class AggregatedCurrencyPairKeyConverter : JsonConverter<AggregatedCurrencyPairKey>
{
    private const char Separator = '|';
    /// <summary>
    /// Used only when the input has two segments, so keys written before the exchange segment
    /// existed still parse.
    /// </summary>
    private const CommonExchangeType DefaultExchangeType = CommonExchangeType.Binance;

    public override AggregatedCurrencyPairKey Read(
        ref Utf8JsonReader reader,
        Type typeToConvert,
        JsonSerializerOptions options)
    {
        var value = reader.GetString()!;
        return Parse(value);
    }

    public override void Write(
        Utf8JsonWriter writer,
        AggregatedCurrencyPairKey value,
        JsonSerializerOptions options)
    {
        writer.WriteStringValue(Format(value));
    }

    public override AggregatedCurrencyPairKey ReadAsPropertyName(
        ref Utf8JsonReader reader,
        Type typeToConvert,
        JsonSerializerOptions options)
    {
        var value = reader.GetString()!;
        return Parse(value);
    }

    public override void WriteAsPropertyName(
        Utf8JsonWriter writer,
        AggregatedCurrencyPairKey value,
        JsonSerializerOptions options)
    {
        writer.WritePropertyName(Format(value));
    }

    /// <summary>
    /// Enum members are written with their default ToString form, which is the form Enum.TryParse
    /// in Parse reads back, so a key survives a round trip.
    /// </summary>
    private static string Format(AggregatedCurrencyPairKey key)
        => $"{key.DisplaySymbol}{Separator}{key.MarketType}{Separator}{key.ExchangeType}";

    private static AggregatedCurrencyPairKey Parse(string value)
    {
        // Split neither trims nor drops empty entries, so a DisplaySymbol that contains '|' adds a
        // segment and is then rejected by the count check.
        var parts = value.Split(Separator);
        const int partsWithoutExchange = 2;
        const int partsWithExchange = 3;
        if (parts.Length != partsWithoutExchange && parts.Length != partsWithExchange)
            throw new JsonException($"Invalid AggregatedCurrencyPairKey format: '{value}'");

        var displaySymbol = parts[0];

        if (!Enum.TryParse<MarketType>(parts[1], out var marketType))
            throw new JsonException($"Invalid MarketType: '{parts[1]}'");

        // Parse ExchangeType if present (new format), otherwise use default (backward compatibility)
        if (parts.Length == partsWithoutExchange)
            return new AggregatedCurrencyPairKey(displaySymbol, marketType, DefaultExchangeType);

        // A trailing separator, as in "BTC-USDT|Spot|", gives an empty third segment and fails
        // here rather than falling back to the default.
        if (!Enum.TryParse<CommonExchangeType>(parts[2], out var exchangeType))
            throw new JsonException($"Invalid ExchangeType: '{parts[2]}'");

        return new AggregatedCurrencyPairKey(displaySymbol, marketType, exchangeType);
    }
}
