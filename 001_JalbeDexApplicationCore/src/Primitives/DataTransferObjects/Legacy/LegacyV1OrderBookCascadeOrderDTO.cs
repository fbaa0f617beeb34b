/*
 * Describes one cascade order in a version 1 preset: an optional quantity and quantity type, a
 * custom-quantity flag and a distance. The migration copies each field unchanged into
 * OrderBookCascadeOrderDTO.
 */
using JalbeDex.ApplicationCore.Primitives.Enums.Configuration;
using System.Text.Json.Serialization;

namespace JalbeDex.ApplicationCore.Primitives.DataTransferObjects.Legacy;

public class LegacyV1OrderBookCascadeOrderDTO
{
    [JsonPropertyName("quantity")]
    public decimal? Quantity { get; set; }

    [JsonPropertyName("trading_quantity_type")]
    public TradingQuantityType? TradingQuantityType { get; set; }

    [JsonPropertyName("has_custom_quantity")]
    public bool HasCustomQuantity { get; set; }


    [JsonPropertyName("distance")]
    public decimal Distance { get; set; }
}
