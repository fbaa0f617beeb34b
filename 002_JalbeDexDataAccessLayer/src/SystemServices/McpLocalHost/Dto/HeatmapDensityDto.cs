using System.Text.Json.Serialization;

namespace JalbeDex.DataAccessLayer.SystemServices.McpLocalHost.Dto;

/// <summary>
/// Represents a single liquidity bucket with top-of-book and monthly aggregate volume values.
/// </summary>
public sealed class HeatmapDensityDto
{
    /// <summary>
    /// Gets or initializes the normalized side-book identifier. Expected values are:
    /// <c>"bid"</c>, <c>"ask"</c>, or <c>"both"</c>.
    /// </summary>
    [JsonPropertyName("side")]
    public required string Side { get; init; }

    /// <summary>
    /// Gets or initializes the exchange-native price-bucket value.
    /// </summary>
    [JsonPropertyName("price")]
    public required decimal Price { get; init; }

    /// <summary>
    /// Gets or initializes the accumulated volume tier for the price bucket.
    /// </summary>
    [JsonPropertyName("volume")]
    public required decimal Volume { get; init; }

    /// <summary>
    /// Gets or initializes the UTC start timestamp for the heatmap snapshot row.
    /// </summary>
    [JsonPropertyName("start_time_utc")]
    public required DateTime StartTimeUtc { get; init; }

    /// <summary>
    /// Gets or initializes the UTC end timestamp for the heatmap snapshot row, when available.
    /// </summary>
    [JsonPropertyName("end_time_utc")]
    public DateTime? EndTimeUtc { get; init; }
}
