using System.Text.Json.Serialization;

namespace JalbeDex.DataAccessLayer.SystemServices.McpLocalHost.Dto;

/// <summary>
/// Auto-levels reply of get_auto_levels / reading_autolevel: the levels of one instrument and the path that produced them
/// (<see cref="SourceCache"/> or <see cref="SourceComputed"/>).
/// </summary>
public sealed class AutoLevelsSnapshotDto
{
    /// <summary>
    /// Source is one of these two strings; changing either changes the wire format clients compare
    /// against.
    /// </summary>
    public const string SourceCache = "cache";
    public const string SourceComputed = "computed_from_klines";

    /// <summary>
    /// The JSON names come from the attributes, so renaming a property leaves the wire name
    /// unchanged.
    /// </summary>
    [JsonPropertyName("exchange")]
    public required string Exchange { get; init; }

    [JsonPropertyName("market_type")]
    public required string MarketType { get; init; }

    [JsonPropertyName("symbol")]
    public required string Symbol { get; init; }

    /// <summary>
    /// Levels is a required member even when Empty is true, so callers always set it.
    /// </summary>
    [JsonPropertyName("empty")]
    public bool Empty { get; init; }

    [JsonPropertyName("source")]
    public required string Source { get; init; }

    [JsonPropertyName("interval")]
    public string? Interval { get; init; }

    [JsonPropertyName("klines_count")]
    public int? KlinesCount { get; init; }

    [JsonPropertyName("side")]
    public string? Side { get; init; }

    [JsonPropertyName("returned_count")]
    public int ReturnedCount { get; init; }

    [JsonPropertyName("levels")]
    public required IReadOnlyList<AutoLevelDto> Levels { get; init; }
}

/// <summary>
/// One auto level in <see cref="AutoLevelsSnapshotDto.Levels"/>.
/// </summary>
public sealed class AutoLevelDto
{
    [JsonPropertyName("price")]
    public decimal Price { get; init; }

    [JsonPropertyName("side")]
    public required string Side { get; init; }

    [JsonPropertyName("az_threshold")]
    public decimal? AzThreshold { get; init; }

    [JsonPropertyName("dz_threshold")]
    public decimal? DzThreshold { get; init; }

    [JsonPropertyName("route")]
    public string? Route { get; init; }

    [JsonPropertyName("color")]
    public string? Color { get; init; }
}
