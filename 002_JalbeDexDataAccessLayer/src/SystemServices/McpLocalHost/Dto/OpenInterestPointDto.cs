using System.Text.Json.Serialization;

namespace JalbeDex.DataAccessLayer.SystemServices.McpLocalHost.Dto;

/// <summary>
/// Represents one normalized open-interest observation bucket for a tradable instrument.
/// </summary>
public sealed class OpenInterestPointDto
{
    /// <summary>
    /// Gets or initializes the UTC history bucket timestamp associated with the observation.
    /// </summary>
    [JsonPropertyName("bucket_time_utc")]
    public required DateTime BucketTimeUtc { get; init; }

    /// <summary>
    /// Gets or initializes the latest UTC timestamp captured inside the history bucket.
    /// </summary>
    [JsonPropertyName("sample_time_utc")]
    public required DateTime SampleTimeUtc { get; init; }

    /// <summary>
    /// Gets or initializes the latest open-interest value captured inside the history bucket.
    /// </summary>
    [JsonPropertyName("open_interest")]
    public required decimal OpenInterest { get; init; }

    /// <summary>
    /// Gets or initializes the latest quote-value open-interest metric captured inside the history bucket.
    /// </summary>
    [JsonPropertyName("open_interest_value")]
    public decimal? OpenInterestValue { get; init; }

    /// <summary>
    /// Gets or initializes the latest circulating-supply snapshot captured inside the history bucket.
    /// </summary>
    [JsonPropertyName("circulating_supply")]
    public decimal? CirculatingSupply { get; init; }
}
