using System.Text.Json.Serialization;

namespace JalbeDex.DataAccessLayer.SystemServices.McpLocalHost.Dto;

/// <summary>
/// Reply of get_heatmap_snapshot: the heatmap service's density strips of one instrument over a window.
/// </summary>
public sealed class HeatmapMcpSnapshotDto
{
    /// <summary>
    /// System.Text.Json writes properties in declaration order, so here symbol comes before
    /// market_type, unlike the other replies; reordering members reorders the JSON.
    /// </summary>
    [JsonPropertyName("exchange")]
    public required string Exchange { get; init; }

    [JsonPropertyName("symbol")]
    public required string Symbol { get; init; }

    [JsonPropertyName("market_type")]
    public required string MarketType { get; init; }

    /// <summary>
    /// A DateTime of kind Utc is written with a Z suffix and one of kind Unspecified without, so
    /// these values must carry Utc kind as the names say.
    /// </summary>
    [JsonPropertyName("start_time_utc")]
    public DateTime StartTimeUtc { get; init; }

    [JsonPropertyName("end_time_utc")]
    public DateTime EndTimeUtc { get; init; }

    [JsonPropertyName("coarse_density")]
    public decimal? CoarseDensity { get; init; }

    [JsonPropertyName("latest_server_timestamp")]
    public DateTime? LatestServerTimestamp { get; init; }

    [JsonPropertyName("min_volume")]
    public decimal MinVolume { get; init; }

    [JsonPropertyName("max_volume")]
    public decimal MaxVolume { get; init; }

    [JsonPropertyName("minimal_volume_filter")]
    public decimal MinimalVolumeFilter { get; init; }

    [JsonPropertyName("page_size")]
    public int PageSize { get; init; }

    [JsonPropertyName("strip_bucket_count")]
    public int StripBucketCount { get; init; }

    [JsonPropertyName("subscribe_mode")]
    public required string SubscribeMode { get; init; }

    [JsonPropertyName("label")]
    public string? Label { get; init; }

    [JsonPropertyName("elements")]
    public required IReadOnlyList<HeatmapMcpElementDto> Elements { get; init; }
}

/// <summary>
/// One density in <see cref="HeatmapMcpSnapshotDto.Elements"/>.
/// </summary>
public sealed class HeatmapMcpElementDto
{
    [JsonPropertyName("type")]
    public required string Type { get; init; }

    /// <summary>
    /// Prices and volumes are decimals, so they keep exact digits instead of binary floating-point
    /// rounding.
    /// </summary>
    [JsonPropertyName("price_usd")]
    public decimal PriceUsd { get; init; }

    [JsonPropertyName("volume")]
    public decimal Volume { get; init; }

    [JsonPropertyName("comment")]
    public string? Comment { get; init; }
}
