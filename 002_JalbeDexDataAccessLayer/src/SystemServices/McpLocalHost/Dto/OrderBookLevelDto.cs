using System.Text.Json.Serialization;

namespace JalbeDex.DataAccessLayer.SystemServices.McpLocalHost.Dto;

/// <summary>
/// Represents a single normalized order book level.
/// </summary>
public sealed class OrderBookLevelDto
{
    /// <summary>
    /// Gets or initializes the price observed at this order book level.
    /// </summary>
    [JsonPropertyName("price")]
    public required decimal Price { get; init; }

    /// <summary>
    /// Gets or initializes the aggregate quantity available at this order book level.
    /// </summary>
    [JsonPropertyName("quantity")]
    public required decimal Quantity { get; init; }
}
