using System.Text.Json.Serialization;

namespace JalbeDex.DataAccessLayer.SystemServices.McpLocalHost.Dto;

/// <summary>
/// Represents the latest cached MARKET.db-backed open-interest snapshot plus resampled history for one instrument.
/// </summary>
public sealed class OpenInterestSnapshotDto
{
    /// <summary>
    /// Gets or initializes the exchange code that owns the instrument.
    /// </summary>
    [JsonPropertyName("exchange")]
    public required string Exchange { get; init; }

    /// <summary>
    /// Gets or initializes the exchange-native symbol or instrument identifier.
    /// </summary>
    [JsonPropertyName("symbol")]
    public required string Symbol { get; init; }

    /// <summary>
    /// Gets or initializes the normalized history interval used for the returned series.
    /// </summary>
    [JsonPropertyName("interval")]
    public required string Interval { get; init; }

    /// <summary>
    /// Gets or initializes the newest persisted open-interest observation, or <c>null</c> when no data exists.
    /// </summary>
    [JsonPropertyName("current")]
    public OpenInterestPointDto? Current { get; init; }

    /// <summary>
    /// Gets or initializes the number of resampled history rows returned to the caller.
    /// </summary>
    [JsonPropertyName("history_count")]
    public int HistoryCount { get; init; }

    /// <summary>
    /// Gets or initializes a value indicating whether a non-current history window was available in MARKET.db.
    /// </summary>
    [JsonPropertyName("history_supported")]
    public bool HistorySupported { get; init; }

    /// <summary>
    /// Gets or initializes the resampled history series ordered from newest to oldest.
    /// </summary>
    [JsonPropertyName("history")]
    public required IReadOnlyList<OpenInterestPointDto> History { get; init; }
}
