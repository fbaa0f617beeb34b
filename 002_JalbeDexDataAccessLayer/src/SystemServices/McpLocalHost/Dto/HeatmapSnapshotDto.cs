using System.Text.Json.Serialization;

namespace JalbeDex.DataAccessLayer.SystemServices.McpLocalHost.Dto;

/// <summary>
/// Represents the latest MARKET.db-backed heatmap snapshot for one context and scope.
/// </summary>
public sealed class HeatmapSnapshotDto
{
    /// <summary>
    /// Gets or initializes the exchange identifier for the heatmap snapshot.
    /// </summary>
    [JsonPropertyName("exchange")]
    public required string Exchange { get; init; }

    /// <summary>
    /// Gets or initializes the market type for the heatmap snapshot.
    /// </summary>
    [JsonPropertyName("market_type")]
    public required string MarketType { get; init; }

    /// <summary>
    /// Gets or initializes the instrument symbol for the heatmap snapshot.
    /// </summary>
    [JsonPropertyName("symbol")]
    public required string Symbol { get; init; }

    /// <summary>
    /// Gets or initializes the UTC start timestamp applied to the returned snapshot.
    /// </summary>
    [JsonPropertyName("start_utc")]
    public DateTime StartUtc { get; init; }

    /// <summary>
    /// Gets or initializes the UTC end timestamp applied to the returned snapshot.
    /// </summary>
    [JsonPropertyName("end_utc")]
    public DateTime EndUtc { get; init; }

    /// <summary>
    /// Gets or initializes the applied minimum-volume threshold.
    /// </summary>
    [JsonPropertyName("min_volume")]
    public decimal MinVolume { get; init; }

    /// <summary>
    /// Gets or initializes the number of rows returned by the MARKET.db source before post-filtering.
    /// </summary>
    [JsonPropertyName("returned_count")]
    public int ReturnedCount { get; init; }

    /// <summary>
    /// Gets or initializes the requested page-size limit.
    /// </summary>
    [JsonPropertyName("page_size_requested")]
    public int PageSizeRequested { get; init; }

    /// <summary>
    /// Gets or initializes the normalized side filter applied by the service.
    /// </summary>
    [JsonPropertyName("side")]
    public string Side { get; init; } = string.Empty;

    /// <summary>
    /// Gets or initializes the normalized sort column applied by the service.
    /// </summary>
    [JsonPropertyName("sort_by")]
    public string SortBy { get; init; } = string.Empty;

    /// <summary>
    /// Gets or initializes a value indicating whether history rows were sorted descending.
    /// </summary>
    [JsonPropertyName("sort_desc")]
    public bool SortDesc { get; init; }

    /// <summary>
    /// Gets or initializes the filtered heatmap density rows ready for MCP clients.
    /// </summary>
    [JsonPropertyName("records")]
    public required IReadOnlyList<HeatmapDensityDto> Records { get; init; }
}
