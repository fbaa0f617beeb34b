/*
 * Turns a CurrencyPairKey into "Symbol|ExchangeType|MarketType" and back, both as a JSON string
 * value and as a dictionary property name, through shared Format and Parse helpers. Unlike the
 * aggregated key, the exchange comes before the market type, and no default is applied.
 */
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;
using JalbeDex.ApplicationCore.Primitives.Records;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace JalbeDex.ApplicationCore.Utilities.JsonConverters;

/// <summary>
/// Converts CurrencyPairKey to/from JSON or as dictionary key.
/// Format: "Symbol|ExchangeType|MarketType"
/// </summary>
public class CurrencyPairKeyConverter : JsonConverter<CurrencyPairKey>
{
    private const char Separator = '|';

    public override CurrencyPairKey Read(
        ref Utf8JsonReader reader,
        Type typeToConvert,
        JsonSerializerOptions options)
    {
        var value = reader.GetString()!;
        return Parse(value);
    }

    public override void Write(
        Utf8JsonWriter writer,
        CurrencyPairKey value,
        JsonSerializerOptions options)
    {
        writer.WriteStringValue(Format(value));
    }

    public override CurrencyPairKey ReadAsPropertyName(
        ref Utf8JsonReader reader,
        Type typeToConvert,
        JsonSerializerOptions options)
    {
        var value = reader.GetString()!;
        return Parse(value);
    }

    public override void WriteAsPropertyName(
        Utf8JsonWriter writer,
        CurrencyPairKey value,
        JsonSerializerOptions options)
    {
        writer.WritePropertyName(Format(value));
    }

    /// <summary>
    /// The segment order here must match the indices that Parse reads: symbol at 0, exchange at 1,
    /// market at 2.
    /// </summary>
    private static string Format(CurrencyPairKey key)
        => $"{key.Symbol}{Separator}{key.ExchangeType}{Separator}{key.MarketType}";

    private static CurrencyPairKey Parse(string value)
    {
        var parts = value.Split(Separator);
        const int expectedPartsCount = 3;
        // Exactly three segments are required, for example "BTCUSDT|Binance|Spot". A two-part
        // string or a symbol containing '|' throws here.
        if (parts.Length != expectedPartsCount)
            throw new JsonException($"Invalid CurrencyPairKey format: '{value}'");

        var symbol = parts[0];

        // The two-argument Enum.TryParse overload is case-sensitive, so a segment that differs
        // from the member name only in letter case is rejected.
        if (!Enum.TryParse<CommonExchangeType>(parts[1], out var exchangeType))
            throw new JsonException($"Invalid ExchangeType: '{parts[1]}'");

        if (!Enum.TryParse<MarketType>(parts[2], out var marketType))
            throw new JsonException($"Invalid MarketType: '{parts[2]}'");

        return new CurrencyPairKey(symbol, exchangeType, marketType);
    }
}
