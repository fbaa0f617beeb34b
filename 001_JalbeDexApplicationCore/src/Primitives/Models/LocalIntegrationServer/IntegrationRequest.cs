/*
 * Request body for the local integration server, read with System.Text.Json under snake_case
 * names; any field other than Method that is omitted stays null.
 */
using System.Text.Json.Serialization;
using JalbeDex.ApplicationCore.Primitives.Enums.Chart;
using JalbeDex.ApplicationCore.Primitives.Enums.Trade;

namespace JalbeDex.ApplicationCore.Primitives.Models.LocalIntegrationServer;

public class IntegrationRequest
{
    [JsonPropertyName("method")] public string Method { get; set; } = string.Empty;
    [JsonPropertyName("exchange")] public CommonExchangeType? Exchange { get; set; } = null;
    [JsonPropertyName("market_type")] public MarketType? MarketType { get; set; } = null;
    [JsonPropertyName("symbol")] public string? Symbol { get; set; } = null;
    /// <summary>
    /// The converter accepts a number, a numeric string or a case-insensitive enum name, and turns
    /// a blank string into null.
    /// </summary>
    [JsonPropertyName("linking_type")]
    [JsonConverter(typeof(LinkingTypeNullableJsonConverter))]
    public LinkType? LinkingType { get; set; }
    [JsonPropertyName("title")] public string? Title { get; set; } = null;
    [JsonPropertyName("message")] public string? Message { get; set; } = null;

    /// <summary>
    /// Free-form string pairs; null when the request has none.
    /// </summary>
    [JsonPropertyName("extra")] public Dictionary<string, string>? Extra { get; set; } = null;
}
